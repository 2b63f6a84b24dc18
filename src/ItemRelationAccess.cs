/*
 * Reads and rewrites the BG_ItemRelation table, whose rows pair a left item, group and organ code
 * with a right one under an iOrder sequence. The load, insert and delete commands are built lazily
 * from the field and parameter constants and cached in fields for reuse on the same instance.
 * GetItemRelations maps rows through BindItemRelation, and Update replaces the whole table with
 * the relations whose two item codes both exist. The delete methods remove all rows, the rows for
 * one left item, or the rows with no matching formula. Every public method opens the wrapper and
 * closes it in finally; the writing methods also begin a serializable transaction and roll back on
 * failure.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    /// ItemRelationAccess 的摘要说明。
    /// </summary>
    public class ItemRelationAccess : AccessBase
    {
        #region Defines
        // Parameter
        private const string iOrder_Parm = "@iOrder";
        private const string cLeftItemCode_Parm = "@cLeftItemCode";
        private const string cLeftGroupCode_Parm = "@cLeftGroupCode";
        private const string cLeftOrganCode_Parm = "@cLeftOrganCode";
        private const string cRightItemCode_Parm = "@cRightItemCode";
        private const string cRightGroupCode_Parm = "@cRightGroupCode";
        private const string cRightOrganCode_Parm = "@cRightOrganCode";

        // Table Fields
        private const string iOrder_Field = "iOrder";
        private const string cLeftItemCode_Field = "cLeftItemCode";
        private const string cLeftGroupCode_Field = "cLeftGroupCode";
        private const string cLeftOrganCode_Field = "cLeftOrganCode";
        private const string cRightItemCode_Field = "cRightItemCode";
        private const string cRightGroupCode_Field = "cRightGroupCode";
        private const string cRightOrganCode_Field = "cRightOrganCode";
        private const string tStamp_Field = "tStamp";

        private SqlCommand mLoadCmd = null;
        private SqlCommand mInsertCmd = null;
        private SqlCommand mDeleteCmd = null;

        /// <summary>
        /// The cached command is rebuilt when it does not exist yet, or when it has no
        /// SqlTransaction while the wrapper now holds one. Because &amp;&amp; binds tighter than
        /// ||, the condition reads null || (no transaction &amp;&amp; transaction exists), so a
        /// command made before Begin is not reused outside the active transaction.
        /// </summary>
        private SqlCommand GetLoadCmd()
        {
            if (mLoadCmd == null || mLoadCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                mLoadCmd = Transaction.NewCommand();
                mLoadCmd.CommandType = CommandType.Text;
                string strSql = "select ";
                strSql += iOrder_Field + ",";
                strSql += cLeftItemCode_Field + ",";
                strSql += cLeftGroupCode_Field + ",";
                strSql += cLeftOrganCode_Field + ",";
                strSql += cRightItemCode_Field + ",";
                strSql += cRightGroupCode_Field + ",";
                strSql += cRightOrganCode_Field + ",";
                // tStamp is cast to money and then to nvarchar with style 2, so the stamp is
                // returned as text for ItemRelation.Stamp instead of as raw bytes.
                strSql += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS " + tStamp_Field + ",";
                // Each field is appended with a trailing comma, and Remove drops the last one
                // before the FROM clause: "...AS tStamp," becomes "...AS tStamp from
                // BG_ItemRelation order by iOrder".
                strSql = strSql.Remove(strSql.Length - 1, 1) + " from BG_ItemRelation order by " + iOrder_Field;
                mLoadCmd.CommandText = strSql;
            }
            return mLoadCmd;
        }

        private SqlCommand GetInsertCmd()
        {
            if (mInsertCmd == null || mInsertCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                mInsertCmd = Transaction.NewCommand();
                mInsertCmd.CommandType = CommandType.Text;

                string strSql = "insert into BG_ItemRelation(";
                strSql += iOrder_Field + ",";
                strSql += cLeftItemCode_Field + ",";
                strSql += cLeftGroupCode_Field + ",";
                strSql += cLeftOrganCode_Field + ",";
                strSql += cRightItemCode_Field + ",";
                strSql += cRightGroupCode_Field + ",";
                strSql += cRightOrganCode_Field + ",";
                // The same trailing-comma trim closes the column list with ") values(" and, below,
                // the value list with ")". Columns and parameters must stay in the same order.
                strSql = strSql.Remove(strSql.Length - 1, 1) + ") values(";
                strSql += iOrder_Parm + ",";
                strSql += cLeftItemCode_Parm + ",";
                strSql += cLeftGroupCode_Parm + ",";
                strSql += cLeftOrganCode_Parm + ",";
                strSql += cRightItemCode_Parm + ",";
                strSql += cRightGroupCode_Parm + ",";
                strSql += cRightOrganCode_Parm + ",";
                strSql = strSql.Remove(strSql.Length - 1, 1) + ")";

                mInsertCmd.CommandText = strSql;

                // Parameters are declared once with fixed types and sizes: item codes as nvarchar
                // 20, group codes as nchar 3 and organ codes as nvarchar 18. Update only assigns
                // their values before each execution.
                mInsertCmd.Parameters.Add(iOrder_Parm, SqlDbType.Int);
                mInsertCmd.Parameters.Add(cLeftItemCode_Parm, SqlDbType.NVarChar, 20);
                mInsertCmd.Parameters.Add(cLeftGroupCode_Parm, SqlDbType.NChar, 3);
                mInsertCmd.Parameters.Add(cLeftOrganCode_Parm, SqlDbType.NVarChar, 18);
                mInsertCmd.Parameters.Add(cRightItemCode_Parm, SqlDbType.NVarChar, 20);
                mInsertCmd.Parameters.Add(cRightGroupCode_Parm, SqlDbType.NChar, 3);
                mInsertCmd.Parameters.Add(cRightOrganCode_Parm, SqlDbType.NVarChar, 18);
            }
            return mInsertCmd;
        }

        private SqlCommand GetDeleteCmd()
        {
            if (mDeleteCmd == null || mDeleteCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                mDeleteCmd = Transaction.NewCommand();
                mDeleteCmd.CommandType = CommandType.Text;

                // There is no WHERE clause, so executing this command removes every row in
                // BG_ItemRelation.
                mDeleteCmd.CommandText = "Delete from BG_ItemRelation ";
            }
            return mDeleteCmd;
        }

        #endregion

        public ItemRelationAccess(LoginData objLogin, TransactionWrapper objTrans) : base(objLogin, objTrans)
        {
        }

        /// <summary>
        /// 绑定参照关系
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        private SELSARO.U8.Budget.BO.ItemRelation BindItemRelation(SqlDataReader dr)
        {
            // Every listed column, including the tStamp alias, must be in the reader.
            // Convert.ToString maps a DBNull to an empty string, while Convert.ToInt32 throws on a
            // DBNull iOrder.
            SELSARO.U8.Budget.BO.ItemRelation objItemRelation = new ItemRelation();
            objItemRelation.Order = Convert.ToInt32(dr[iOrder_Field]);
            objItemRelation.LeftItemCode = Convert.ToString(dr[cLeftItemCode_Field]);
            objItemRelation.LeftGroupCode = Convert.ToString(dr[cLeftGroupCode_Field]);
            objItemRelation.LeftOrganCode = Convert.ToString(dr[cLeftOrganCode_Field]);
            objItemRelation.RightItemCode = Convert.ToString(dr[cRightItemCode_Field]);
            objItemRelation.RightGroupCode = Convert.ToString(dr[cRightGroupCode_Field]);
            objItemRelation.RightOrganCode = Convert.ToString(dr[cRightOrganCode_Field]);
            objItemRelation.Stamp = Convert.ToString(dr[tStamp_Field]);

            return objItemRelation;
        }

        public ItemRelationCollection GetItemRelations()
        {
            Transaction.Open();
            try
            {
                ItemRelationCollection objItemRelations = new ItemRelationCollection();
                // Rows arrive sorted by iOrder, so the collection keeps that order.
                SqlDataReader dr = GetLoadCmd().ExecuteReader();
                while (dr.Read())
                {
                    objItemRelations.Add(BindItemRelation(dr));
                }

                dr.Close();
                return objItemRelations;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                Transaction.Close();
            }
        }

        public void Update(ItemRelationCollection objs)
        {
            Transaction.Open();
            Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                // The table is emptied first, so relations not in objs are gone afterwards; an
                // empty objs leaves the table empty once committed.
                Delete();

                // The item list, loaded through the same wrapper, acts as a filter: a relation is
                // inserted only when both its left and right item codes are in it, and any other
                // relation is skipped without error. For example, a relation from A to Z, where Z
                // is not an item, is dropped.
                ItemCollection myItems = new ItemAccess(GetLoginData(), Transaction).GetItems();
                foreach (ItemRelation objItemRelation in objs)
                {
                    if (myItems.Contains(objItemRelation.LeftItemCode) && myItems.Contains(objItemRelation.RightItemCode))
                    {
                        // GetInsertCmd returns the cached command after its first call, so every
                        // assignment here and the execute below act on one command object.
                        GetInsertCmd().Parameters[iOrder_Parm].Value = objItemRelation.Order;
                        GetInsertCmd().Parameters[cLeftItemCode_Parm].Value = objItemRelation.LeftItemCode;
                        GetInsertCmd().Parameters[cLeftGroupCode_Parm].Value = objItemRelation.LeftGroupCode;
                        GetInsertCmd().Parameters[cLeftOrganCode_Parm].Value = objItemRelation.LeftOrganCode;
                        GetInsertCmd().Parameters[cRightItemCode_Parm].Value = objItemRelation.RightItemCode;
                        GetInsertCmd().Parameters[cRightGroupCode_Parm].Value = objItemRelation.RightGroupCode;
                        GetInsertCmd().Parameters[cRightOrganCode_Parm].Value = objItemRelation.RightOrganCode;

                        GetInsertCmd().ExecuteNonQuery();
                    }
                }

                // Commit runs only after the delete and every insert have succeeded; any exception
                // goes to the catch, which calls RollBack and rethrows.
                Transaction.Commit();
            }
            catch (Exception e)
            {
                Transaction.RollBack();
                throw e;
            }
            finally
            {
                Transaction.Close();
            }
        }

        public void Delete()
        {
            Transaction.Open();
            Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                GetDeleteCmd().ExecuteNonQuery();

                Transaction.Commit();
            }
            catch (Exception e)
            {
                Transaction.RollBack();
                throw e;
            }
            finally
            {
                Transaction.Close();
            }
        }

        public void DeleteByLeftItemCode(string leftItemCode)
        {
            Transaction.Open();
            Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                SqlCommand deleteCommand = Transaction.NewCommand();
                // The left item code is passed as a parameter instead of being concatenated into
                // the SQL. A null code is sent as an empty string, which matches only rows whose
                // cLeftItemCode is empty.
                deleteCommand.CommandText = "delete from bg_itemRelation where cLeftItemCode =" + cLeftItemCode_Parm;
                deleteCommand.Parameters.AddWithValue(cLeftItemCode_Parm, leftItemCode ?? "");

                deleteCommand.ExecuteNonQuery();

                Transaction.Commit();
            }
            catch (Exception e)
            {
                Transaction.RollBack();
                throw e;
            }
            finally
            {
                Transaction.Close();
            }
        }
       


        public void ClearErrorRelation()
        {
            Transaction.Open();
            Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                SqlCommand deleteCommand = Transaction.NewCommand();
                // Inside the SQL literal, '''' is one quote character used as a separator. A
                // relation survives only if its left item code, a quote and its group code equal
                // some formula's item code, a quote and the last three characters of its target
                // code. For example, left item "A1" with group "001" survives when a formula has
                // item "A1" and a target ending in "001".
                deleteCommand.CommandText =
                    "delete from bg_itemrelation where cLeftItemCode+''''+cLeftGroupCode not in ( select cItemCode+''''+right(cTargetCode,3) from bg_budgetformula)";

                deleteCommand.ExecuteNonQuery();

                Transaction.Commit();
            }
            catch (Exception e)
            {
                Transaction.RollBack();
                throw e;
            }
            finally
            {
                Transaction.Close();
            }
        }
    }
}
