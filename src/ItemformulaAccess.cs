/*
 * Stores formulas in BG_ItemFormula, keyed by a cUID bound as nvarchar of length 36. Each
 * formula's item and target links live in bg_itemformulatarget and are read and written through an
 * ItemformulatargetAccess that shares the same TransactionWrapper. Commands are cached per
 * instance and rebuilt when the wrapper reports a transaction their cached copy lacks; only the
 * item-target query is rebuilt on every call. Reads bind each row, close the reader, then fill
 * each formula's TargetAndItem. Update checks names and stamps against all stored formulas before
 * writing each formula with its links, and Delete removes the links before the formula.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.BO;

namespace SELSARO.U8.Budget.Access
{
    /// <summary>
    /// An instance caches its commands and a link access object, so it belongs to the
    /// TransactionWrapper given to its constructor.
    /// </summary>
    public class ItemformulaAccess : AccessBase
    {
        private const string cUID_Parm = "@cUID";
        private const string cName_Parm = "@cName";
        private const string iType_Parm = "@iType";
        private const string cErrInfo_Parm = "@cErrInfo";
        private const string cFormula_Parm = "@cFormula";

        private const string cUID_Field = "cUID";
        private const string cName_Field = "cName";
        private const string iType_Field = "iType";
        private const string cErrInfo_Field = "cErrInfo";
        private const string cFormula_Field = "cFormula";
        /// <summary>
        /// Alias given to the converted stamp in every select here. BindItemformula reads it into
        /// Stampe.
        /// </summary>
        private const string tStampe_Field = "tStampe";

        private SqlCommand mLoadCmd;
        /// <summary>
        /// Select of every formula ordered by cName, cached and rebuilt under the same transaction
        /// rule as the other commands.
        /// </summary>
        private SqlCommand GetLoadCmd()
        {
            if (mLoadCmd == null || (mLoadCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                mLoadCmd = Transaction.NewCommand();
                mLoadCmd.CommandType = System.Data.CommandType.Text;

                string cmdText = "select ";

                cmdText += "cUID,";
                cmdText += "cName,";
                cmdText += "iType,";
                cmdText += "cErrInfo,";
                cmdText += "cFormula,";
                // The stamp is converted through money to nvarchar with style 2, which gives plain
                // digits with four decimals. The result is a text value that ValidityData compares
                // for equality.
                cmdText += "CONVERT(nvarchar, CONVERT(money, tStampe), 2) AS tStampe,";

                cmdText = cmdText.Remove(cmdText.Length - 1, 1) + " from BG_ItemFormula order by cName";
                mLoadCmd.CommandText = cmdText;
                
            }
            return mLoadCmd;
        }

        private SqlCommand mLoadByUIDCmd;
        /// <summary>
        /// Loads one formula by cUID, with the value bound on every call even when the cached
        /// command is reused. GetItemformula and Contains pass their argument, which is named name,
        /// here, so it is matched against cUID and not cName.
        /// </summary>
        private SqlCommand GetLoadCmd(string id)
        {
            if (mLoadByUIDCmd == null || (mLoadByUIDCmd!= null && mLoadByUIDCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                string cmdText = "select ";

                cmdText += "cUID,";
                cmdText += "cName,";
                cmdText += "iType,";
                cmdText += "cErrInfo,";
                cmdText += "cFormula,";
                cmdText += "CONVERT(nvarchar, CONVERT(money, tStampe), 2) AS tStampe,"; 

                cmdText = cmdText.Remove(cmdText.Length - 1, 1) + " from BG_ItemFormula where cUID=@cUID order by cName";

                mLoadByUIDCmd = Transaction.NewCommand();
mLoadByUIDCmd.CommandType = System.Data.CommandType.Text;
                mLoadByUIDCmd.CommandText = cmdText;
                

                mLoadByUIDCmd.Parameters.Add(cUID_Parm, System.Data.SqlDbType.NVarChar, 36);
            }
            mLoadByUIDCmd.Parameters[cUID_Parm].Value = id;
            return mLoadByUIDCmd;
        }

        private SqlCommand mLoadByItemTargetCmd;
        private SqlCommand GetLoadByItemTargetCmd(ItemTargetCollection itemtargetList)
        {
            string cmdText = "select ";

            cmdText += "cUID,";
            cmdText += "cName,";
            cmdText += "iType,";
            cmdText += "cErrInfo,";
            cmdText += "cFormula,";
            cmdText += "CONVERT(nvarchar, CONVERT(money, tStampe), 2) AS tStampe,";

            // The subquery picks formula ids from bg_itemformulatarget whose item and target
            // codes, joined with a space, equal one of the parameter values.
            cmdText = cmdText.Remove(cmdText.Length - 1, 1) + " from BG_ItemFormula where cUID  in (select cFormulaUID from bg_itemformulatarget where cItemCode+' '+cTargetCode in (";
            mLoadByItemTargetCmd = Transaction.NewCommand();
            mLoadByItemTargetCmd.CommandType = System.Data.CommandType.Text;
            int index = 0;
            foreach (ItemTarget tItemTarget in itemtargetList)
            {
                string parmName = "@cItemTarget" + index;
                cmdText += parmName + ",";
                mLoadByItemTargetCmd.Parameters.Add(parmName, System.Data.SqlDbType.NVarChar).Value = tItemTarget.ItemCode + " " + tItemTarget.TargetCode;
                index++;
            }
            // Drops the comma after the last parameter, then closes the in list and the subquery.
            // With an empty collection the character removed would be the opening bracket, which
            // is why GetItemformulasByItemTarget calls this only for a non-empty list.
            cmdText = cmdText.Remove(cmdText.Length - 1, 1) + "))";
            mLoadByItemTargetCmd.CommandText = cmdText;
            return mLoadByItemTargetCmd;
        }

        private SqlCommand mInsertCmd;
        /// <summary>
        /// The insert writes the five stored columns and gives no value for tStampe.
        /// </summary>
        private SqlCommand GetInsertCmd()
        {
            if (mInsertCmd == null || (mInsertCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                mInsertCmd = Transaction.NewCommand();
                mInsertCmd.CommandType = System.Data.CommandType.Text;

                string cmdText = "insert into BG_ItemFormula(";
                
                cmdText += "cUID,";
                cmdText += "cName,";
                cmdText += "iType,";
                cmdText += "cErrInfo,";
                cmdText += "cFormula,";

                cmdText = cmdText.Remove(cmdText.Length - 1, 1) + ") values(";

                cmdText += "@cUID,";
                cmdText += "@cName,";
                cmdText += "@iType,";
                cmdText += "@cErrInfo,";
                cmdText += "@cFormula,";

                cmdText = cmdText.Remove(cmdText.Length - 1, 1) + ")";

                mInsertCmd.CommandText = cmdText;

                // The sizes bound each value: 36 for the id, 50 for the name, 200 for cErrInfo and
                // 3000 for cFormula. The update command declares the same sizes.
                mInsertCmd.Parameters.Add(cUID_Parm, System.Data.SqlDbType.NVarChar, 36);
                mInsertCmd.Parameters.Add(cName_Parm, System.Data.SqlDbType.NVarChar, 50);
                mInsertCmd.Parameters.Add(iType_Parm, System.Data.SqlDbType.Int);
                mInsertCmd.Parameters.Add(cErrInfo_Parm, System.Data.SqlDbType.NVarChar, 200);
                mInsertCmd.Parameters.Add(cFormula_Parm, System.Data.SqlDbType.NVarChar, 3000);
            }
            return mInsertCmd;
        }

        private SqlCommand mDeleteCmd;
        /// <summary>
        /// Deletes the formula row only. Its links are removed separately through DeleteByFormula.
        /// </summary>
        private SqlCommand GetDeleteCmd()
        {
            if (mDeleteCmd == null || (mDeleteCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                mDeleteCmd = Transaction.NewCommand();
                mDeleteCmd.CommandType = System.Data.CommandType.Text;

                mDeleteCmd.CommandText = "Delete from BG_ItemFormula where cUID=@cUID";

                mDeleteCmd.Parameters.Add(cUID_Parm, System.Data.SqlDbType.NVarChar, 36);
            }
            return mDeleteCmd;
        }

        private SqlCommand mUpdateCmd;
        /// <summary>
        /// Rewrites name, type, cErrInfo and formula of the row with the given cUID. The cUID
        /// appears only in the where clause and is never changed.
        /// </summary>
        private SqlCommand GetUpdateCmd()
        {
            if (mUpdateCmd == null || (mUpdateCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                mUpdateCmd = Transaction.NewCommand();
                mUpdateCmd.CommandType = System.Data.CommandType.Text;

                string cmdText = "UPdate BG_ItemFormula set ";

                cmdText += "cName=@cName,";
                cmdText += "iType=@iType,";
                cmdText += "cErrInfo=@cErrInfo,";
                cmdText += "cFormula=@cFormula,";

                cmdText = cmdText.Remove(cmdText.Length - 1, 1) + " where cUID=@cUID";

                mUpdateCmd.CommandText = cmdText;

                mUpdateCmd.Parameters.Add(cUID_Parm, System.Data.SqlDbType.NVarChar, 36);
                mUpdateCmd.Parameters.Add(cName_Parm, System.Data.SqlDbType.NVarChar, 50);
                mUpdateCmd.Parameters.Add(iType_Parm, System.Data.SqlDbType.Int);
                mUpdateCmd.Parameters.Add(cErrInfo_Parm, System.Data.SqlDbType.NVarChar, 200);
                mUpdateCmd.Parameters.Add(cFormula_Parm, System.Data.SqlDbType.NVarChar, 3000);
            }
            return mUpdateCmd;
        }

        public ItemformulaAccess(LoginData objLogin, TransactionWrapper objTrans)
            :base(objLogin,objTrans)
        {
        }

        private ItemformulatargetAccess mItemFormulaTargetAccess;
        /// <summary>
        /// Created on first use with this object's login data and the same TransactionWrapper, so
        /// link reads and writes run under the transaction begun by Update or Delete here.
        /// </summary>
        private ItemformulatargetAccess GetItemFormulaTargetAccess()
        {
            if (mItemFormulaTargetAccess == null)
            {
                mItemFormulaTargetAccess = new ItemformulatargetAccess(GetLoginData(),Transaction);
            }
            return mItemFormulaTargetAccess;
        }

        /// <summary>
        /// Maps the current reader row, with cUID going to Code and the stamp alias to Stampe.
        /// Convert.ToString turns a null text column into an empty string.
        /// </summary>
        private Itemformula BindItemformula(SqlDataReader dr)
        {
            Itemformula objitemformula = new Itemformula();
            objitemformula.Code = Convert.ToString(dr[cUID_Field]);
            objitemformula.Name = Convert.ToString(dr[cName_Field]);
            objitemformula.Type = Convert.ToInt32(dr[iType_Field]);
            objitemformula.ErrInfo = Convert.ToString(dr[cErrInfo_Field]);
            objitemformula.Formula = Convert.ToString(dr[cFormula_Field]);
            objitemformula.Stampe = Convert.ToString(dr[tStampe_Field]);
            return objitemformula;
        }

        /// <summary>
        /// Loads one formula by its cUID and fills TargetAndItem from the link table, keyed by the
        /// same Code. Returns null when no row matches.
        /// </summary>
        public Itemformula GetItemformula(string name)
        {
            Transaction.Open();
            try
            {
                SqlDataReader dr = GetLoadCmd(name).ExecuteReader();
                if (dr.Read())
                {
                    Itemformula objitemformula = BindItemformula(dr);
                    // The reader is closed before the link lookup, so that query does not start
                    // while this reader is still open.
                    dr.Close();
                    objitemformula.TargetAndItem = GetItemFormulaTargetAccess().GetItemformulatargetsByName(objitemformula.Code);
                    return objitemformula;
                }
                dr.Close();
                return null;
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

        /// <summary>
        /// Checks by cUID whether a formula exists, using the same query as GetItemformula but
        /// without binding the row or loading links.
        /// </summary>
        public bool Contains(string name)
        {
            Transaction.Open();
            try
            {
                SqlDataReader dr = GetLoadCmd(name).ExecuteReader();
                if (dr.Read())
                {
                    dr.Close();
                    return true;
                }
                dr.Close();
                return false;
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

        /// <summary>
        /// Unlike the loads, this matches on cName. It counts other formulas whose name begins with
        /// the given one: for "Cost", a stored "Cost2" counts and "Cost" itself does not. The
        /// command is built fresh on each call.
        /// </summary>
        public bool IsHasChild(string name)
        {
            Transaction.Open();
            try
            {
                SqlCommand cmd = Transaction.NewCommand();
                cmd.CommandText = "select count(*) iCount from BG_ItemFormula where cName like @cName+'%' and cName <> @cName";

                cmd.Parameters.Add(cName_Parm, System.Data.SqlDbType.NVarChar, 50);

                cmd.Parameters[cName_Parm].Value = name;

                if (Convert.ToInt16(cmd.ExecuteScalar()) > 0)
                {
                    return true;
                }
                return false;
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

        /// <summary>
        /// Loads all formulas ordered by cName, then runs one link lookup per formula after the
        /// reader is closed, so n formulas cost n+1 queries.
        /// </summary>
        public ItemformulaCollection  GetItemformulas()
        {
            Transaction.Open();
            try
            {                
                ItemformulaCollection itemformulasList = new ItemformulaCollection();
                SqlDataReader dr = GetLoadCmd().ExecuteReader();
                while (dr.Read())
                {
                    itemformulasList.Add(BindItemformula(dr));
                }
                dr.Close();
                foreach (Itemformula tItemformula in itemformulasList)
                {
                    tItemformula.TargetAndItem = GetItemFormulaTargetAccess().GetItemformulatargetsByName(tItemformula.Code);
                }

                return itemformulasList;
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

        /// <summary>
        /// Returns the formulas linked to at least one of the given pairs. Each one is then given
        /// all of its links, not only the matching ones. An empty list returns an empty collection
        /// without querying.
        /// </summary>
        public ItemformulaCollection GetItemformulasByItemTarget(ItemTargetCollection itemtargetList)
        {
            Transaction.Open();
            try
            {
                ItemformulaCollection itemformulasList = new ItemformulaCollection();
                if (itemtargetList.Count > 0)
                {
                    SqlDataReader dr = GetLoadByItemTargetCmd(itemtargetList).ExecuteReader();
                    while (dr.Read())
                    {
                        itemformulasList.Add(BindItemformula(dr));
                    }
                    dr.Close();
                    foreach (Itemformula tItemformula in itemformulasList)
                    {
                        tItemformula.TargetAndItem = GetItemFormulaTargetAccess().GetItemformulatargetsByName(tItemformula.Code);
                    }
                }
                return itemformulasList;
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

        /// <summary>
        /// Validates against every stored formula. For each incoming object, ContainsName is first
        /// asked with its code and name, and a true result throws an AppException with code 0. Then
        /// the stamp rules apply: an empty Stampe means new and its cUID must not be stored; a set
        /// Stampe must equal the stored one or System.Err.Update is thrown; a set Stampe for a cUID
        /// no longer stored is cleared so Update inserts it.
        /// </summary>
        private bool ValidityData(ItemformulaCollection objs)
        {            
            ItemformulaCollection oldobjs = new ItemformulaCollection();
            oldobjs = GetItemformulas();
            foreach (Itemformula tItemformula in objs)
            {
                if (oldobjs.ContainsName(tItemformula.Code,tItemformula.Name) == true)
                    throw new AppException("公式名称重复，请更改后保存！", 0);
                if (tItemformula.Stampe.ToString() == "")
                {
                    if (oldobjs.Contains(tItemformula.Code) == true)
                        throw new AppException("System.Err.Insert");
                }
                else if (oldobjs.Contains(tItemformula.Code) ==true)
                {
                    if (tItemformula.Stampe != oldobjs[tItemformula.Code].Stampe)
                        throw new AppException("System.Err.Update");
                }
                else
                {                    
                    tItemformula.Stampe = "";
                }
            }
            return true;
        }

        /// <summary>
        /// ValidityData runs first over the whole collection, so no row is written when any object
        /// fails its check. Then each object with a stamp updates its row and replaces its links,
        /// and each object without one is inserted along with its links. All of this runs in one
        /// serializable transaction, and a failure anywhere rolls back every formula and link
        /// already written.
        /// </summary>
        public void Update(ItemformulaCollection objs)
        {
            Transaction.Open();
            Transaction.Begin(System.Data.IsolationLevel.Serializable);
            try
            {
                ValidityData(objs);

                foreach (Itemformula objItemformula in objs)
                {

                    // This is the Stampe as left by ValidityData, which may have blanked it to
                    // force an insert.
                    if (objItemformula.Stampe != "")
                    {
                        GetUpdateCmd().Parameters[cUID_Parm].Value = objItemformula.Code;
                        GetUpdateCmd().Parameters[cName_Parm].Value = objItemformula.Name;
                        GetUpdateCmd().Parameters[iType_Parm].Value = objItemformula.Type;
                        GetUpdateCmd().Parameters[cErrInfo_Parm].Value = objItemformula.ErrInfo;
                        GetUpdateCmd().Parameters[cFormula_Parm].Value = objItemformula.Formula;

                        GetUpdateCmd().ExecuteNonQuery();

                        // Existing links are removed before the new set is written, which replaces
                        // them rather than merging, so their stamps are cleared to insert each one
                        // again. A new formula has no links yet, so the insert branch skips the delete.
                        GetItemFormulaTargetAccess().DeleteByFormula(objItemformula.Code);
                        foreach (Itemformulatarget objTarget in objItemformula.TargetAndItem)
                            objTarget.Stamp = "";
                        GetItemFormulaTargetAccess().Update(objItemformula.TargetAndItem);
                    }
                    else
                    {
                        GetInsertCmd().Parameters[cUID_Parm].Value = objItemformula.Code;
                        GetInsertCmd().Parameters[cName_Parm].Value = objItemformula.Name;
                        GetInsertCmd().Parameters[iType_Parm].Value = objItemformula.Type;
                        GetInsertCmd().Parameters[cErrInfo_Parm].Value = objItemformula.ErrInfo;
                        GetInsertCmd().Parameters[cFormula_Parm].Value = objItemformula.Formula;

                        GetInsertCmd().ExecuteNonQuery();
                        // The new formula's links are passed to the link access Update with
                        // whatever Stamp each one carries, unlike the update branch, which clears
                        // them first.
                        GetItemFormulaTargetAccess().Update(objItemformula.TargetAndItem);
                    }
                }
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

        /// <summary>
        /// Deletes one formula by cUID inside its own transaction, with its links deleted first. If
        /// the formula is found and another formula's name extends its name, System.Err.HasChild is
        /// thrown and the rollback restores the links.
        /// </summary>
        public void Delete(string id)
        {
            Transaction.Open();
            Transaction.Begin(System.Data.IsolationLevel.Serializable);
            try
            {
                GetItemFormulaTargetAccess().DeleteByFormula(id);
                // IsHasChild matches against cName, so the formula's name is read by its cUID first.
                // Their own Open and Close run inside the transaction already begun here.
                Itemformula objitemformula = GetItemformula(id);
                if (objitemformula != null && IsHasChild(objitemformula.Name))
                    throw new AppException("System.Err.HasChild");

                GetDeleteCmd().Parameters[cUID_Parm].Value = id;
                // For an unknown cUID, GetItemformula returned null and the child check was
                // skipped, so this delete affects no row. System.Err.Delete then rolls back the
                // link delete as well.
                if (GetDeleteCmd().ExecuteNonQuery() <= 0)
                    throw new AppException("System.Err.Delete");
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
