/*
 * Stores and reads calculation flags in the bg_calcflag table. Each version has one row with a
 * null organ code that stands for the whole version, plus one row per unit code taken from
 * bg_formorgan. The SetNeedCalcFlag overloads rewrite matching rows with bCalced 0 and the
 * SetCalcSucceed overloads rewrite them with 1, each by deleting and then reinserting in one
 * command batch; IsCalced and GetCalcFlagList read them back. Unit codes are matched as prefixes,
 * and most overloads taking a code fall back to a broader overload when given an empty string.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    /// Every query method opens the Transaction wrapper held by the base class on entry and closes
    /// it in its finally block.
    /// </summary>
    public class CalcFlagAccess : AccessBase
    {
        /// <summary>
        /// Hands the login and transaction wrapper to AccessBase, which exposes the Transaction
        /// used by every method below.
        /// </summary>
        public CalcFlagAccess(LoginData objLogin, TransactionWrapper objTrans)
            : base(objLogin, objTrans)
        {
 
        }

        /// <summary>
        /// 根据填入版本判断
        /// </summary>
        /// <param name="versionCode"></param>
        /// <returns></returns>
        public bool IsCalced(string versionCode)
        {
            Transaction.Open();
            try
            {
                SqlCommand selectCmd = Transaction.NewCommand();
                // Reads only the version-level row, the one whose cOrganCode is null; per-unit
                // rows play no part in this answer.
                selectCmd.CommandText = "select bCalced from bg_calcflag where cVersionCode=@versionCode and cOrganCode is null";
                selectCmd.Parameters.AddWithValue("@versionCode", (object)versionCode ?? DBNull.Value);
                SqlDataReader dr = selectCmd.ExecuteReader();
                // Stays false when the version has no version-level row yet, for example before
                // any SetNeedCalcFlag or SetCalcSucceed call has written one.
                bool isCalced=false;
                if (dr.Read())
                {
                    // Only the first matching row is read, so any further rows for the same
                    // version are ignored.
                    isCalced = Convert.ToBoolean (dr[0]);
                }
                dr.Close();
                return isCalced;
            }
            catch (Exception exp)
            {
                throw exp;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// 获取该版本下的各单位是否已进行取数计算
        /// </summary>
        /// <param name="versionCode"></param>
        /// <returns></returns>
        public IList<CalcFlag> GetCalcFlagList(string versionCode)
        {
            Transaction.Open();
            IList<CalcFlag> retList = new List<CalcFlag>();
            try
            {
                SqlCommand selectCmd = Transaction.NewCommand();
                // The subquery pairs every version with every unit code in bg_formorgan that has a
                // name in bg_organ (bg_version has no join condition, so this is a cross join),
                // and the left join attaches any flag row. IsNull turns a missing flag into 0, so
                // a unit with no row is listed as not calculated. Version-level rows never match
                // the join because their organ code is null.
                selectCmd.CommandText = @" select tbVersionOrgan.cOrganCode,tbVersionOrgan.cOrganName,IsNUll(bg_calcflag.bCalced,0)  as bCalced 
                                            from 
							                (select distinct bg_version.cVersionCode, bg_organ.cOrganName, bg_formOrgan.cOrganCode from bg_version,bg_formorgan,bg_organ where  bg_organ.cOrganCode=bg_formorgan.cOrganCode) 
                                            as tbVersionOrgan 
                                            left join bg_calcflag on tbVersionOrgan.cOrganCode= bg_calcflag.cOrganCode and tbVersionOrgan.cVersionCode = bg_calcflag.cversioncode

                                            where tbVersionOrgan.cVersionCode = @versionCode";
                selectCmd.Parameters.AddWithValue("@versionCode", (object)versionCode ?? DBNull.Value);
                SqlDataReader dr = selectCmd.ExecuteReader();
                while (dr.Read())
                {
                    CalcFlag calcFlag = new CalcFlag();
                    // The version is taken from the argument rather than the row, since the query
                    // already filters on it.
                    calcFlag.VersionCode = versionCode;
                    calcFlag.OrganCode = dr["cOrganCode"].ToString();
                    calcFlag.OrganName = dr["cOrganName"].ToString(); 
                    // bool.Parse works on the text form of the value, such as "True" or "False"
                    // for a bit column.
                    calcFlag.BeCalced = bool.Parse(dr["bCalced"].ToString());
                    retList.Add(calcFlag);                
                }
                dr.Close();
                return retList;
            }
            catch (Exception exp)
            {
                throw exp;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// 主要用于判断，版本方案是否已经经过取数步骤，现考虑的重点是可能跨单位的由于各方面因素造成运行不成功，那么我们需要根据
        /// 各单位各版本的取数情况，进行另存工作
        /// </summary>
        /// <param name="versionCode"></param>
        /// <param name="organCode"></param>
        /// <returns></returns>
        public bool IsCalced(string versionCode, string organCode)
        {
            // An empty unit code means the whole version, so the answer comes from the
            // version-level row instead of the unit rows.
            if (organCode.ToString() == "")
                return IsCalced(versionCode);

            Transaction.Open();
            try
            {
                SqlCommand selectCmd = Transaction.NewCommand();
                // Returns true when matching rows exist and none has bCalced=0; no matching rows at
                // all returns false. The organ code is matched as a prefix, so the answer covers that
                // unit and every unit whose code starts with it.
                selectCmd.CommandText = "select case when count(*)=0 then 1 else sum(case when bCalced=0 then 1 else 0 end) end as icount from bg_calcflag where cVersionCode=@versionCode and isnull(cOrganCode,'') like @organCode + '%'";
                selectCmd.Parameters.AddWithValue("@versionCode", (object)versionCode ?? DBNull.Value);
                // isnull turns the version-level row's null code into '', which a non-empty prefix
                // never matches, so only unit rows are counted.
                selectCmd.Parameters.AddWithValue("@organCode", organCode);
                // For unit "01" with rows 01 (bCalced 1) and 0101 (bCalced 0), the scalar is 1, so
                // the result is false. With both rows at 1 the scalar is 0, so the result is true.
                if (Convert.ToInt16(selectCmd.ExecuteScalar()) > 0)
                    return false;
                else
                    return true;

            }
            catch (Exception exp)
            {
                throw exp;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// 给指定的版本-单位加上计算状态 
        /// </summary>
        public void SetNeedCalcFlag()
        {
            Transaction.Open();
            try
            {
                SqlCommand insertCmd = Transaction.NewCommand();
                // Empties the whole table, then writes a 0 row for every version and unit-code
                // pair (a cross join, with distinct removing repeats) plus one null-organ row per
                // version. Unlike the unit overloads, it does not call Transaction.Begin.
                insertCmd.CommandText = "delete from bg_calcflag "
                    + "insert into bg_calcflag(cVersionCode,cOrganCode,bCalced) "
                    + "select distinct bg_version.cVersionCode, bg_formOrgan.cOrganCode, 0 as bCalced "
                    + "from bg_version,bg_formorgan "
                    + "insert into bg_calcflag(cVersionCode,cOrganCode,bCalced) select cVersionCode,null cOrganCode,0 from bg_version ";
                insertCmd.ExecuteNonQuery();
            }
            catch (Exception exp)
            {
                throw exp;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// 给指定的版本下的所有单位加上计算状态 
        /// </summary>
        /// <param name="versionCode"></param>
        public void SetNeedCalcFlag(string versionCode)
        {
            // An empty version code resets every version through the parameterless overload.
            if (versionCode.ToString() == "")
                SetNeedCalcFlag();
            else
            {
                Transaction.Open();
                try
                {
                    SqlCommand insertCmd = Transaction.NewCommand();
                    // Performs the same rebuild as the parameterless overload, limited to one
                    // version. If the version is not in bg_version, the delete still runs but
                    // nothing is inserted.
                    insertCmd.CommandText = "delete from bg_calcflag where cVersionCode=@versionCode\n"
                        + "insert into bg_calcflag(cVersionCode,cOrganCode,bCalced)\n"
                        + "select distinct bg_version.cVersionCode, bg_formOrgan.cOrganCode, 0 as bCalced\n"
                        + "from bg_version,bg_formorgan where bg_version.cVersionCode=@versionCode\n"
                        + "insert into bg_calcflag(cVersionCode,cOrganCode,bCalced) select cVersionCode,null cOrganCode,0 from bg_version where cVersionCode=@versionCode";
                    insertCmd.Parameters.AddWithValue("@versionCode", versionCode);
                    insertCmd.ExecuteNonQuery();
                }
                catch (Exception exp)
                {
                    throw exp;
                }
                finally
                {
                    Transaction.Close();
                }
            }
        }

        /// <summary>
        /// 给指定的版本-单位加上计算状态 
        /// </summary>
        /// <param name="versionCode"></param>
        /// <param name="organCode"></param>
        public void SetNeedCalcFlag(string versionCode, string organCode)
        {
            // An empty unit code resets the whole version, including its version-level row.
            if (organCode.ToString() == "")
                SetNeedCalcFlag(versionCode);
            else
            {
                Transaction.Open();
                try
                {
                    // The delete and the reinsert share an explicit transaction, so a failure
                    // rolls back and leaves the old flags in place.
                    Transaction.Begin();
                    SqlCommand insertCmd = Transaction.NewCommand();
                    // Only unit rows whose code starts with organCode are replaced; for example,
                    // "01" covers 01 and 0101. The version-level row is neither deleted (a null
                    // code never matches like) nor rewritten, so IsCalced(versionCode) keeps its
                    // previous answer.
                    insertCmd.CommandText = "delete from bg_calcflag where cVersionCode=@versionCode and cOrganCode like @organCode + '%'\n"
                        + "insert into bg_calcflag(cVersionCode,cOrganCode,bCalced)\n"
                        + "select distinct bg_version.cVersionCode, bg_formOrgan.cOrganCode, 0 as bCalced\n"
                        + "from bg_version,bg_formorgan where bg_version.cVersionCode=@versionCode and bg_formorgan.cOrganCode like @organCode + '%'";
                    insertCmd.Parameters.AddWithValue("@versionCode", (object)versionCode ?? DBNull.Value);
                    insertCmd.Parameters.AddWithValue("@organCode", organCode);
                    insertCmd.ExecuteNonQuery();
                    Transaction.Commit();

                }
                catch (Exception exp)
                {
                    Transaction.RollBack();
                    throw exp;
                }
                finally
                {
                    Transaction.Close();
                }
            }
        }

        /// <summary>
        /// 给指定的版本，取数成功的加上计算状态 
        /// </summary>
        /// <param name="versionCode"></param>
        public void SetCalcSucceed(string versionCode)
        {

            Transaction.Open();
            try
            {
                // Serializable isolation keeps other transactions from inserting into the range
                // this delete reads until the commit.
                Transaction.Begin(System.Data.IsolationLevel.Serializable);
                SqlCommand insertCmd = Transaction.NewCommand();
                // Rewrites every unit row and the version-level row of this version with bCalced
                // 1, so IsCalced(versionCode) and GetCalcFlagList then report the version as
                // calculated.
                insertCmd.CommandText = "delete from bg_calcflag where cVersionCode=@versionCode"
                    + " insert into bg_calcflag(cVersionCode,cOrganCode,bCalced) "
                    + "select distinct bg_version.cVersionCode, bg_formOrgan.cOrganCode, 1 as bCalced "
                    + "from bg_version,bg_formorgan where bg_version.cVersionCode=@versionCode"
                    + " insert into bg_calcflag(cVersionCode,cOrganCode,bCalced) select cVersionCode,null cOrganCode,1 from bg_version where  cVersionCode=@versionCode";
                insertCmd.Parameters.AddWithValue("@versionCode", (object)versionCode ?? DBNull.Value);
                insertCmd.ExecuteNonQuery();
                Transaction.Commit();

            }
            catch (Exception exp)
            {
                Transaction.RollBack();
                throw exp;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// 给指定的版本-单位，取数成功的加上计算状态 
        /// </summary>
        /// <param name="versionCode"></param>
        /// <param name="organCode"></param>
        public void SetCalcSucceed(string versionCode,string organCode)
        {
            // An empty unit code marks the whole version, including its version-level row.
            if (organCode.ToString() == "")
                SetCalcSucceed(versionCode);
            else
            {
                Transaction.Open();
                try
                {
                    Transaction.Begin(System.Data.IsolationLevel.Serializable);
                    SqlCommand insertCmd = Transaction.NewCommand();
                    // Marks only the prefix-matched unit rows. The version-level row keeps its old
                    // value, so even after every unit is marked this way, IsCalced(versionCode)
                    // still returns whatever that row held before.
                    insertCmd.CommandText = "delete from bg_calcflag where cVersionCode=@versionCode and cOrganCode like @organCode + '%'"
                        + " insert into bg_calcflag(cVersionCode,cOrganCode,bCalced) "
                        + "select distinct bg_version.cVersionCode, bg_formOrgan.cOrganCode, 1 as bCalced "
                        + "from bg_version,bg_formorgan where bg_version.cVersionCode=@versionCode and bg_formorgan.cOrganCode like @organCode + '%'";
                    insertCmd.Parameters.AddWithValue("@versionCode", (object)versionCode ?? DBNull.Value);
                    insertCmd.Parameters.AddWithValue("@organCode", organCode);
                    insertCmd.ExecuteNonQuery();
                    Transaction.Commit();

                }
                catch (Exception exp)
                {
                    // Undoes the delete as well, so a failed insert does not leave the matched
                    // units without rows.
                    Transaction.RollBack();
                    throw exp;
                }
                finally
                {
                    Transaction.Close();
                }
            }
        }
    }
}
