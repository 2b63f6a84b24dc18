/*
 * Reads and writes rows of BG_ItemType through the shared TransactionWrapper from AccessBase. The
 * tree of types is held in the codes themselves: a child's code starts with its parent's code, and
 * the "ItemType" code rule gives a code's grade and parent. Read methods open and close the
 * wrapper around one query and map each row through BindItemType, which returns the stamp as text.
 * Update first validates the whole batch, then inserts rows with an empty stamp and updates the
 * rest, all in one serializable transaction that is rolled back as a whole on any error. Delete
 * refuses codes that still have descendants.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.BO;

namespace SELSARO.U8.Budget.Access
{
    public class ItemTypeAccess : AccessBase, IReference
    {
        #region 参数
        //数据库公共变量
        private const string cItemTypeCode_Parm = "@cItemTypeCode";
        private const string cParentCode_Parm = "@cParentCode";
        private const string cItemTypeName_Parm = "@cItemTypeName";
        private const string iSource_Parm = "@iSource";
        /// <summary>
        /// This is an output parameter on the insert and delete procedures; a non-null value after
        /// the call is taken as the error text and aborts the operation.
        /// </summary>
        private const string ErrInfo_Parm = "@errinfo";

        //数据库公共常量
        private const string cItemTypeCode_Field = "cItemTypeCode";
        private const string cItemTypeName_Field = "cItemTypeName";
        private const string bEnd_Field = "bEnd";
        private const string iSource_Field = "iSource";
        /// <summary>
        /// Every select aliases a converted tStamp under this name, so stamps reach callers as
        /// strings; ValidityData and Update treat an empty string as "not yet stored".
        /// </summary>
        private const string tStamp_Field = "tStamp";

        #endregion

        #region 变量
        //使用的COMMAND对象
        private SqlCommand mLoadCmd = null;
        private SqlCommand mLoadByItemTypeCodeCmd = null;
        private SqlCommand mInsertCmd = null;
        private SqlCommand mDeleteCmd = null;
        private SqlCommand mUpdateCmd = null;

        /// <summary>
        /// The code rule is loaded on first use and kept for this instance's lifetime.
        /// </summary>
        private CodeRule mCodeRule = null;

        #endregion

        #region "Private Methods"
        private SqlCommand GetLoadCmd()
        {
            // && binds tighter than ||, so this rebuilds when there is no command yet, or when the
            // wrapper has a SQL transaction and the cached command has no transaction.
            if (this.mLoadCmd == null || this.mLoadCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                this.mLoadCmd = Transaction.NewCommand();
                this.mLoadCmd.CommandType = CommandType.Text;

                string cmdText = "select ";

                cmdText += cItemTypeCode_Field + ",";
                cmdText += cItemTypeName_Field + ",";
                cmdText += bEnd_Field + ",";
                cmdText += iSource_Field + ",";
                // The stamp is turned into money and then into text with style 2, so it can be
                // compared as a plain string.
                cmdText += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";

                // Drops the comma after the last column, then orders by code; because a parent's
                // code is a prefix of its children's codes, "01" sorts before "0102" and parents
                // come before their children.
                cmdText = cmdText.Remove(cmdText.Length - 1, 1) + " from BG_ItemType order by " + cItemTypeCode_Field;

                this.mLoadCmd.CommandText = cmdText;
            }

            return this.mLoadCmd;
        }

        private SqlCommand GetLoadCmd(string itemtypecode)
        {
            if (this.mLoadByItemTypeCodeCmd == null || this.mLoadByItemTypeCodeCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                string cmdText = "select ";

                cmdText += cItemTypeCode_Field + ",";
                cmdText += cItemTypeName_Field + ",";
                cmdText += bEnd_Field + ",";
                cmdText += iSource_Field + ",";
                cmdText += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";

                cmdText = cmdText.Remove(cmdText.Length - 1, 1) + " from BG_ItemType where cItemTypeCode=@cItemTypeCode order by " + cItemTypeCode_Field;

                this.mLoadByItemTypeCodeCmd = Transaction.NewCommand();
                this.mLoadByItemTypeCodeCmd.CommandType = CommandType.Text;
                this.mLoadByItemTypeCodeCmd.CommandText = cmdText;

                // The parameter is added only when the command is built; the value below is
                // reassigned on every call, including when the cached command is reused.
                this.mLoadByItemTypeCodeCmd.Parameters.Add(cItemTypeCode_Parm, SqlDbType.NVarChar, 18);
            }

            this.mLoadByItemTypeCodeCmd.Parameters[cItemTypeCode_Parm].Value = itemtypecode;

            return this.mLoadByItemTypeCodeCmd;
        }

        private SqlCommand GetInsertCmd()
        {
            // The insert procedure takes the code, the parent code, the name and the source, and
            // reports failure through @errinfo; Update fills the values.
            if (this.mInsertCmd == null || this.mInsertCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                this.mInsertCmd = Transaction.NewCommand();
                this.mInsertCmd.CommandType = CommandType.StoredProcedure;

                string cmdText = "[BG_ItemType_Insert]";

                this.mInsertCmd.CommandText = cmdText;

                this.mInsertCmd.Parameters.Add(cItemTypeCode_Parm, SqlDbType.NVarChar, 18);
                this.mInsertCmd.Parameters.Add(cParentCode_Parm, SqlDbType.NVarChar, 18);
                this.mInsertCmd.Parameters.Add(cItemTypeName_Parm, SqlDbType.NVarChar, 50);
                this.mInsertCmd.Parameters.Add(iSource_Parm, SqlDbType.SmallInt);
                this.mInsertCmd.Parameters.Add(ErrInfo_Parm, SqlDbType.NVarChar, 50);
                this.mInsertCmd.Parameters[ErrInfo_Parm].Direction = ParameterDirection.Output;
            }

            return this.mInsertCmd;
        }

        private SqlCommand GetDeleteCmd()
        {
            // The delete procedure takes the code and its parent code and reports failure through
            // @errinfo.
            if (this.mDeleteCmd == null || this.mDeleteCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                this.mDeleteCmd = Transaction.NewCommand();
                this.mDeleteCmd.CommandType = CommandType.StoredProcedure;
                this.mDeleteCmd.CommandText = "[BG_ItemType_Delete]";

                this.mDeleteCmd.Parameters.Add(cItemTypeCode_Parm, SqlDbType.NVarChar, 18);
                this.mDeleteCmd.Parameters.Add(cParentCode_Parm, SqlDbType.NVarChar, 18);
                this.mDeleteCmd.Parameters.Add(ErrInfo_Parm, SqlDbType.NVarChar, 50);
                this.mDeleteCmd.Parameters[ErrInfo_Parm].Direction = ParameterDirection.Output;
            }

            return this.mDeleteCmd;
        }

        private SqlCommand GetUpdateCmd()
        {
            // Unlike insert and delete, this command has no @errinfo output, so Update checks no
            // error text after running it.
            if (this.mUpdateCmd == null || this.mUpdateCmd.Transaction == null && Transaction.IsSqlTransactionExist)
            {
                this.mUpdateCmd = Transaction.NewCommand();
                this.mUpdateCmd.CommandType = CommandType.StoredProcedure;

                string cmdText = "[BG_ItemType_Update]";

                this.mUpdateCmd.CommandText = cmdText;

                this.mUpdateCmd.Parameters.Add(cItemTypeCode_Parm, SqlDbType.NVarChar, 18);
                this.mUpdateCmd.Parameters.Add(cParentCode_Parm, SqlDbType.NVarChar, 18);
                this.mUpdateCmd.Parameters.Add(cItemTypeName_Parm, SqlDbType.NVarChar, 50);
                this.mUpdateCmd.Parameters.Add(iSource_Parm, SqlDbType.SmallInt);
            }

            return this.mUpdateCmd;
        }

        private CodeRule GetCodeRule()
        {
            if (this.mCodeRule == null)
            {
                this.mCodeRule = new CodeRuleAccess(GetLoginData(), Transaction).GetCodeRule("ItemType");
            }

            return this.mCodeRule;
        }

        #endregion

        #region "Interface"
        public ItemTypeAccess(LoginData objLogin, TransactionWrapper objTrans)
            : base(objLogin, objTrans)
        {
        }

        /// <summary>
        /// Maps the reader's current row to an ItemType; the caller must already have called Read
        /// and is responsible for closing the reader.
        /// </summary>
        private ItemType BindItemType(SqlDataReader dr)
        {
            ItemType objItemType = new ItemType();

            objItemType.ItemTypeCode = Convert.ToString(dr[cItemTypeCode_Field]);
            objItemType.ItemTypeName = Convert.ToString(dr[cItemTypeName_Field]);
            objItemType.End = Convert.ToBoolean(dr[bEnd_Field]);
            objItemType.Source = Convert.ToInt16(dr[iSource_Field]);
            objItemType.Stamp = Convert.ToString(dr[tStamp_Field]);

            return objItemType;
        }
        /// <summary>
        /// 取得所有成员的下级帐户类型
        /// </summary>
        public ItemTypeCollection GetDownItemTypes(ItemTypeCollection itemTypes)
        {
            // An empty input comes back as it is, without a query; running the loop below with no
            // inputs would leave a WHERE clause with no condition.
            if (itemTypes.Count == 0)
                return itemTypes;
            try
            {
                Transaction.Open();
                SqlCommand mLoadByParentIDCmd = Transaction.NewCommand();
                // A single query ORs one prefix test per input code, so a row under several input
                // codes, such as 010201 under both 01 and 0102, is returned once.
                string cmdText = "select distinct ";
                cmdText += cItemTypeCode_Field + ",";
                cmdText += cItemTypeName_Field + ",";
                cmdText += bEnd_Field + ",";
                cmdText += iSource_Field + ",";
                cmdText += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp";
                cmdText += " from BG_ItemType where ";
                int parmIndex = 0;
                foreach (ItemType objItemType in itemTypes)
                {
                    // Each input code gets its own numbered parameter, such as @cItemTypeCode0,
                    // @cItemTypeCode1 and so on.
                    string parmName = cItemTypeCode_Parm + parmIndex++;
                    // The row code must start with the input code, so this selects each input code
                    // together with every descendant stored in the table. For example, with input
                    // 01, rows 01 and 0102 both match.
                    cmdText = cmdText + "(" + cItemTypeCode_Field + " like " + parmName + "+'%') or";
                    // A null code becomes "", and "" + '%' matches every row in the table.
                    mLoadByParentIDCmd.Parameters.AddWithValue(parmName, objItemType.ItemTypeCode ?? "");
                }
                // Removes the "or" after the last condition, so "(cItemTypeCode like
                // @cItemTypeCode0+'%') or" ends as "(...) ".
                cmdText = cmdText.Remove(cmdText.Length - 2, 2);
                cmdText += " order by " + cItemTypeCode_Field;
                mLoadByParentIDCmd.CommandText = cmdText;

                ItemTypeCollection objItemTypes = new ItemTypeCollection();
                SqlDataReader dr = mLoadByParentIDCmd.ExecuteReader();

                while (dr.Read())
                {
                    objItemTypes.Add(BindItemType(dr));
                }
                dr.Close();

                return objItemTypes;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// Returns the row with exactly this code, or null when there is none.
        /// </summary>
        public ItemType GetItemType(string itemtypecode)
        {
            Transaction.Open();
            try
            {
                SqlDataReader dr = GetLoadCmd(itemtypecode).ExecuteReader();
                if (dr.Read())
                {
                    ItemType ItemType = BindItemType(dr);
                    dr.Close();
                    return ItemType;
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
        /// Runs the same exact-code query as GetItemType but only reports whether a row came back.
        /// </summary>
        public Boolean Contains(string itemtypecode)
        {
            Transaction.Open();
            try
            {
                SqlDataReader dr = GetLoadCmd(itemtypecode).ExecuteReader();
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
        /// Counts rows whose code starts with the given code but is not equal to it. With rows 01
        /// and 0102 and input 01 the count is 1, so the method returns true; with input 0102 alone
        /// it returns false.
        /// </summary>
        public Boolean IsHasChild(string itemtypecode)
        {
            Transaction.Open();
            try
            {
                SqlCommand mLoadByParentIDCmd = Transaction.NewCommand();
                mLoadByParentIDCmd.CommandText = "select count(*) iCount from BG_ItemType where cItemTypeCode like @cItemTypeCode+'%' and cItemTypeCode <> @cItemTypeCode";
                mLoadByParentIDCmd.Parameters.Add(cItemTypeCode_Parm, SqlDbType.NVarChar, 18);
                mLoadByParentIDCmd.Parameters[cItemTypeCode_Parm].Value = itemtypecode;
                if (Convert.ToInt16(mLoadByParentIDCmd.ExecuteScalar()) > 0)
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
        /// Loads every row, ordered by code.
        /// </summary>
        public ItemTypeCollection GetItemTypes()
        {
            Transaction.Open();
            try
            {
                ItemTypeCollection objItemTypes = new ItemTypeCollection();
                SqlDataReader dr = GetLoadCmd().ExecuteReader();

                while (dr.Read())
                {
                    objItemTypes.Add(BindItemType(dr));
                }
                dr.Close();

                return objItemTypes;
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

        public ItemTypeCollection GetLastItemTypes()
        {
            ItemTypeCollection coll = new ItemTypeCollection();

            return coll;
        }

        /// <summary>
        /// Does not open, begin or commit anything itself, so the caller must already have begun a
        /// SQL transaction and must commit it. Every row with source 0 is set to source 1.
        /// </summary>
        public void ConvertGroupItemTypesToCustom()
        {
            if (!Transaction.IsSqlTransactionExist)
            {
                throw new AppException("ConvertGroupItemTypesToCustom needs SqlTransaction!", 0);
            }

            SqlCommand mConvertItemTypesCmd = Transaction.NewCommand();

            mConvertItemTypesCmd.CommandText = "update BG_ItemType set iSource=1 where iSource=0";
            mConvertItemTypesCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// With exactly one input, only that code is loaded; otherwise the whole table is loaded
        /// once to check the batch. An input with an empty stamp must not exist yet. An input with
        /// a stamp must still carry the stored stamp, or another change happened since it was read.
        /// Each code must also pass the code rule, and any code below grade 1 needs a parent in the
        /// batch or in the table. The method throws on the first failure and otherwise returns
        /// true.
        /// </summary>
        private bool ValidityData(ItemTypeCollection objs)
        {
            ItemTypeCollection ItemTypes = new ItemTypeCollection();
            if (objs.Count == 1)
            {
                foreach (ItemType objItemType in objs)
                {
                    ItemType loobjItemType = GetItemType(objItemType.ItemTypeCode);
                    if (loobjItemType != null) ItemTypes.Add(loobjItemType);
                }
            }
            else
            {
                ItemTypes = GetItemTypes();
            }

            foreach (ItemType objItemType in objs)
            {
                if (objItemType.Stamp.ToString() == "")
                {
                    // A new row whose code is already stored is a duplicate, so the batch is
                    // rejected with System.Err.Insert.
                    if (ItemTypes.Contains(objItemType.ItemTypeCode))
                    {
                        //System.Err.Insert, 重复录入数据
                        throw new AppException("System.Err.Insert");
                    }
                }
                else
                {
                    if (ItemTypes.Contains(objItemType.ItemTypeCode))
                    {
                        //如果从SF中取出的数据和从DB中调出的不同，则报错
                        if (objItemType.Stamp != ItemTypes[objItemType.ItemTypeCode].Stamp)
                        {
                            //System.Err.Update,
                            throw new AppException("System.Err.Update");
                        }
                    }
                    else
                    {
                        // The row was deleted after it was read, so clearing the stamp sends it
                        // down the insert path in Update.
                        objItemType.Stamp = "";
                    }
                }
                //代码规则校验
                GetCodeRule().CheckCodeRule(objItemType.ItemTypeCode);
                // Grade-1 codes are top level and need no parent; for example, under the code rule
                // 0102 would be grade 2 with parent 01.
                if (this.GetCodeRule().GetCodeGrade(objItemType.ItemTypeCode) != 1) //非一级科目，需要有上级科目
                {
                    string parentCode = this.GetCodeRule().GetParentCode(objItemType.ItemTypeCode);
                    // Accepting a parent from the same batch lets a parent and its child be added
                    // in one call.
                    if (!objs.Contains(parentCode) && !this.Contains(parentCode))
                    {
                        throw new AppException("System.Err.NotParentCode");
                    }
                }
            }
            return true;
        }

        public void Update(ItemTypeCollection objs)
        {
            Transaction.Open();
            // Begin comes before validation, so the getters' rebuild check sees an open SQL
            // transaction and gives the reads in ValidityData fresh commands.
            Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                //有效性检验
                this.ValidityData(objs);

                foreach (ItemType objItemType in objs)
                {
                    //根据时间戳判断是Update还是Insert数据
                    if (objItemType.Stamp != "")
                    {
                        GetUpdateCmd().Parameters[cItemTypeCode_Parm].Value = objItemType.ItemTypeCode;
                        // The parent code is not taken from the object; it is derived from the
                        // code through the code rule for every row.
                        GetUpdateCmd().Parameters[cParentCode_Parm].Value = GetCodeRule().GetParentCode(objItemType.ItemTypeCode);
                        GetUpdateCmd().Parameters[cItemTypeName_Parm].Value = objItemType.ItemTypeName;
                        GetUpdateCmd().Parameters[iSource_Parm].Value = objItemType.Source;

                        GetUpdateCmd().ExecuteNonQuery();
                    }
                    else
                    {
                        GetInsertCmd().Parameters[cItemTypeCode_Parm].Value = objItemType.ItemTypeCode;
                        GetInsertCmd().Parameters[cParentCode_Parm].Value = GetCodeRule().GetParentCode(objItemType.ItemTypeCode);
                        GetInsertCmd().Parameters[cItemTypeName_Parm].Value = objItemType.ItemTypeName;
                        GetInsertCmd().Parameters[iSource_Parm].Value = objItemType.Source;

                        GetInsertCmd().ExecuteNonQuery();

                        // A non-null @errinfo aborts the loop, and the catch block below rolls
                        // back every row already written in this batch.
                        if (GetInsertCmd().Parameters[ErrInfo_Parm].Value != DBNull.Value)
                        {
                            throw new AppException(GetInsertCmd().Parameters[ErrInfo_Parm].Value.ToString());
                        }
                    }
                }
                Transaction.Commit();
            }
            catch (Exception e)
            {
                Transaction.RollBack();
                // A message in which "lock" occurs after its first character is replaced by the
                // Making.5555 error; any other exception is rethrown as it is.
                if (e.Message.IndexOf("lock") > 0)
                    throw new AppException("Making.5555");
                throw e;   
            }
            finally
            {
                Transaction.Close();
            }
        }

        public void Delete(string itemtypecode)
        {
            Transaction.Open();
            Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                // The child check runs first, so a code with descendants, such as 01 while 0102
                // exists, never reaches the delete procedure.
                if (this.IsHasChild(itemtypecode))
                {
                    //删除的时候，存在子类，需报错
                    throw new AppException("System.Err.HasChild");
                }

                GetDeleteCmd().Parameters[cItemTypeCode_Parm].Value = itemtypecode;
                GetDeleteCmd().Parameters[cParentCode_Parm].Value = GetCodeRule().GetParentCode(itemtypecode);

                int ret = GetDeleteCmd().ExecuteNonQuery();

                if (GetDeleteCmd().Parameters[ErrInfo_Parm].Value != DBNull.Value)
                {
                    // Procedure errors here are raised as a plain Exception, not an AppException,
                    // carrying the @errinfo text.
                    throw new Exception(GetDeleteCmd().Parameters[ErrInfo_Parm].Value.ToString());
                }

                // ret is the affected-row count from ExecuteNonQuery; zero or a negative value is
                // treated as a failed delete.
                if (ret <= 0)
                {
                    throw new AppException("System.Err.Delete");
                }
                Transaction.Commit();
            }
            catch (Exception e)
            {
                Transaction.RollBack();
                // The same lock-message mapping as in Update applies after the rollback.
                if (e.Message.IndexOf("lock") > 0)
                    throw new AppException("Making.5555");
                throw e; 
            }
            finally
            {
                Transaction.Close();
            }
        }

        #region IReference 成员

        public ArrayList GetMatchedItems(string cKey, QueryCondition condition)
        {
            // Returns every item type ordered by code; the key and the condition are not used.
            return  this.GetItemTypes().Values;
        }

        public CodeName GetCodeName(string cKey, string text)
        {
            return new CodeName();
        }
        #endregion

        #endregion
    }
}
