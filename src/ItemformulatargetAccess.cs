/*
 * Reads and writes BG_ItemFormulaTarget rows, each linking a formula UID to an item code and a
 * target code. Private getters cache one SqlCommand per statement and rebuild it when it is
 * missing, or when it was created before the wrapper held a SQL transaction. Every public method
 * opens the shared TransactionWrapper and closes it in finally. The write methods and IsUseItem
 * also begin a serializable transaction and then commit or roll back. Loaded rows carry a Stamp
 * that later tells Update whether to update or insert, and the list loads then fill display text
 * through form, item and target access objects.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.BO;

namespace SELSARO.U8.Budget.Access
{
	public class ItemformulatargetAccess : AccessBase
	{		
		#region Const strings for parameters and fields.
		//Fields
		private const string cUID_Field="cUID";
        private const string cFormulaUID_Field = "cFormulaUID";
		private const string cItemCode_Field="cItemCode";
		private const string cTargetCode_Field="cTargetCode";
        private const string tStamp_Field = "tStamp";

		//parameters
		private const string cUID_Parm="@cUID";
        private const string cFormulaUID_Parm = "@cFormulaUID";
		private const string cItemCode_Parm="@cItemCode";
		private const string cTargetCode_Parm="@cTargetCode";

        #endregion
        #region Class Level Member Variable

        /// <summary>
        /// Each cached command is reused across calls while its getter's rebuild condition is
        /// false. Parameter values left by an earlier call stay on it until they are overwritten.
        /// </summary>
        private SqlCommand mLoadCmd;
        private SqlCommand mLoadByFormulaCmd;
        private SqlCommand mLoadByUIDdCmd;
        private SqlCommand mInsertCmd;
        private SqlCommand mDeleteCmd;
        private SqlCommand mDeleteByFormulaCmd;
        private SqlCommand mUpdateCmd;
        /// <summary>
        /// Created on the first GetFormNameforTarget call and reused by later loads on this
        /// instance.
        /// </summary>
        private TargetAccess mTarAccess;
        #endregion

        //构造命令对象
        #region Create Command
        private SqlCommand GetLoadCmd()
        {
            // Rebuilt when null, or when it has no transaction while one is now open, so a command
            // built outside a transaction is not run inside one.
            if (mLoadCmd == null || (mLoadCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                mLoadCmd = Transaction.NewCommand();
                mLoadCmd.CommandType = CommandType.Text;
                string fields = "select ";
                fields += cUID_Field + ",";
                fields += cFormulaUID_Field + ",";
                fields += cItemCode_Field + ",";
                fields += cTargetCode_Field + ",";
                // Turns tStamp into text by converting it to money and then to nvarchar with style
                // 2. A NULL tStamp stays NULL, and Update only tests whether the resulting Stamp
                // is empty.
                fields += "CONVERT(nvarchar, CONVERT(money, " + tStamp_Field + "), 2) AS " + tStamp_Field + ",";
                fields = fields.Remove(fields.Length - 1, 1) +
                    " from BG_ItemFormulaTarget order by cUID";
                mLoadCmd.CommandText = fields;
            }

            return mLoadCmd;
        }
        private SqlCommand GetLoadCmd(string uid)
        {
            if (mLoadByUIDdCmd == null || (mLoadByUIDdCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                mLoadByUIDdCmd = Transaction.NewCommand();
                mLoadByUIDdCmd.CommandType = CommandType.Text;
                string fields = "select ";
                fields += cUID_Field + ",";
                fields += cFormulaUID_Field + ",";
                fields += cItemCode_Field + ",";
                fields += cTargetCode_Field + ",";
                fields += "CONVERT(nvarchar, CONVERT(money, " + tStamp_Field + "), 2) AS " + tStamp_Field + ",";
                fields = fields.Remove(fields.Length - 1, 1) +
                    " from BG_ItemFormulaTarget where " + cUID_Field + 
                    " = " + cUID_Parm;
                mLoadByUIDdCmd.CommandText = fields;
                mLoadByUIDdCmd.Parameters.Add(cUID_Parm, SqlDbType.NVarChar, 50);
            }
            mLoadByUIDdCmd.Parameters[cUID_Parm].Value = uid;
            return mLoadByUIDdCmd;
        }
        private SqlCommand GetLoadByFormulaCmd(string formulaUID)
        {
            if (mLoadByFormulaCmd == null || (mLoadByFormulaCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                string fields = "select ";
                fields += cUID_Field + ",";
                fields += cFormulaUID_Field + ",";
                fields += cItemCode_Field + ",";
                fields += cTargetCode_Field + ",";
                fields += "CONVERT(nvarchar, CONVERT(money, " + tStamp_Field + "), 2) AS " + tStamp_Field + ",";
                fields = fields.Remove(fields.Length - 1, 1) +
                    " from BG_ItemFormulaTarget where " + cFormulaUID_Field + 
                    "=" + cFormulaUID_Parm + " order by cUID";
                mLoadByFormulaCmd = Transaction.NewCommand();
                mLoadByFormulaCmd.CommandType = CommandType.Text;
                mLoadByFormulaCmd.CommandText = fields;
                mLoadByFormulaCmd.Parameters.Add(cFormulaUID_Parm, SqlDbType.NVarChar, 36);
            }
            mLoadByFormulaCmd.Parameters[cFormulaUID_Parm].Value = formulaUID;
            return mLoadByFormulaCmd;
        }
        /// <summary>
        /// Writes only the four key and link columns, leaving tStamp to the database. Update
        /// assigns the parameter values for each row.
        /// </summary>
        private SqlCommand GetInsertCmd()
        {
            if (mInsertCmd == null || (mInsertCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                mInsertCmd =  Transaction.NewCommand();
                mInsertCmd.CommandType = CommandType.Text;
                string fields = "insert into BG_ItemFormulaTarget(";
                fields += cUID_Field + ",";
                fields += cFormulaUID_Field + ",";
                fields += cItemCode_Field + ",";
                fields += cTargetCode_Field + ",";
                fields = fields.Remove(fields.Length - 1, 1)+") values(";
                fields += cUID_Parm+",";
                fields += cFormulaUID_Parm + ",";
                fields += cItemCode_Parm+",";
                fields += cTargetCode_Parm + ",";
                fields = fields.Remove(fields.Length - 1, 1) + ")";
                mInsertCmd.CommandText = fields;

                mInsertCmd.Parameters.Add(cUID_Parm, SqlDbType.NVarChar , 50);
                mInsertCmd.Parameters.Add(cFormulaUID_Parm, SqlDbType.NVarChar, 36);
                mInsertCmd.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar , 50);
                mInsertCmd.Parameters.Add(cTargetCode_Parm, SqlDbType.NVarChar , 50);
            }
            return mInsertCmd;
        }
        private SqlCommand GetDeleteCmd()
        {
            if (mDeleteCmd == null || (mDeleteCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                mDeleteCmd = Transaction.NewCommand();
                mDeleteCmd.CommandType = CommandType.Text;
                mDeleteCmd.CommandText = "Delete from BG_ItemFormulaTarget where " +
                    cUID_Field+"="+cUID_Parm;
                mDeleteCmd.Parameters.Add(cUID_Parm, SqlDbType.NVarChar, 50);
            }
            return mDeleteCmd;
        }
        /// <summary>
        /// Targets every row of one formula, and the formula UID is assigned here on each call.
        /// </summary>
        private SqlCommand GetDeleteByFormulaCmd(string formulaUID)
        {
            if (mDeleteByFormulaCmd == null || (mDeleteByFormulaCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                mDeleteByFormulaCmd = Transaction.NewCommand();
                mDeleteByFormulaCmd.CommandType = CommandType.Text;
                mDeleteByFormulaCmd.CommandText = "Delete from BG_ItemFormulaTarget where " +
                    cFormulaUID_Field + "=" + cFormulaUID_Parm;
                mDeleteByFormulaCmd.Parameters.Add(cFormulaUID_Parm, SqlDbType.NVarChar, 36);
            }
            mDeleteByFormulaCmd.Parameters[cFormulaUID_Parm].Value = formulaUID;
            return mDeleteByFormulaCmd;
        }
        /// <summary>
        /// Rewrites formula UID, item code and target code of the row with the given cUID; cUID
        /// itself is never changed.
        /// </summary>
        private SqlCommand GetUpdateCmd()
        {
            if (mUpdateCmd == null || (mUpdateCmd.Transaction == null && Transaction.IsSqlTransactionExist))
            {
                mUpdateCmd = Transaction.NewCommand();
                mUpdateCmd.CommandType = CommandType.Text;
                string fields = "UPdate BG_ItemFormulaTarget set ";
                fields += cFormulaUID_Field + "=" + cFormulaUID_Parm + ",";
                fields += cItemCode_Field + "=" + cItemCode_Parm + ",";
                fields += cTargetCode_Field + "=" + cTargetCode_Parm + ",";
                fields = fields.Remove(fields.Length - 1, 1) +
                    " where "+cUID_Field+"="+cUID_Parm;
                mUpdateCmd.CommandText = fields;

                mUpdateCmd.Parameters.Add(cUID_Parm, SqlDbType.NVarChar, 50);
                mUpdateCmd.Parameters.Add(cFormulaUID_Parm, SqlDbType.NVarChar, 36);
                mUpdateCmd.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar, 50);
                mUpdateCmd.Parameters.Add(cTargetCode_Parm, SqlDbType.NVarChar, 50);
            }
            return mUpdateCmd;
        }
		#endregion

		#region 构造函数
        public ItemformulatargetAccess(LoginData objLogin, TransactionWrapper objTrans)
            : base(objLogin, objTrans)
        {
        }
		#endregion


		/// <summary>
		/// 绑定DataReader到BO
		/// </summary>
		/// <param name="dr">DataReader</param>
		/// <returns>BO.Itemformulatarget</returns>
		private BO.Itemformulatarget BindItemformulatarget(SqlDataReader dr)
		{
			// Convert.ToString turns a DBNull column into an empty string. A row with a NULL
			// tStamp therefore gets an empty Stamp and is later inserted rather than updated.
			BO.Itemformulatarget item = new BO.Itemformulatarget();
            item.UID=Convert.ToString(dr[cUID_Field]);
            item.Name = Convert.ToString(dr[cFormulaUID_Field]); // 临时借用一下Name属性用来保存公式UID
			item.ItemCode=Convert.ToString(dr[cItemCode_Field]); 
			item.TargetCode=Convert.ToString(dr[cTargetCode_Field]);
            ///临时赋给Stamp是用来判断是Insert还是Update用的
            item.Stamp = Convert.ToString(dr[tStamp_Field]);
            return item;
		}

		/// <summary>
		/// 从数据库中获取数据
		/// </summary>
		/// <param name="uid">UID</param>
		/// <returns>BO.Itemformulatarget</returns>
		public BO.Itemformulatarget GetItemformulatarget(string uid)
		{
			// Returns the single row for uid, or null when none exists, and closes the reader on
			// both paths before finally closes the wrapper.
			this.Transaction.Open();
			try
			{
				SqlCommand cmd=GetLoadCmd(uid);
				SqlDataReader dr = cmd.ExecuteReader();
				if(dr.Read())
				{
					BO.Itemformulatarget item = BindItemformulatarget(dr);
					dr.Close();
					return item;
				}
				else
				{
					dr.Close();
					return null;
				}
			}
			catch(Exception ex)
			{
                        
				throw(ex);
			}
			finally
			{
				this.Transaction.Close();
			}	
		}
		/// <summary>
		/// 判断是否存在该uid
		/// </summary>
		/// <param name="uid">UID</param>
		/// <returns>true 或者 false</returns>
		public bool Contains(string uid)
		{
			// Runs the same load as GetItemformulatarget but only reports whether a row came back.
			this.Transaction.Open();
			try
			{
				SqlCommand cmd=GetLoadCmd(uid);
				SqlDataReader dr = cmd.ExecuteReader();
				if(dr.Read())
				{
					dr.Close();
					return true;
				}
				else
				{
					dr.Close();
					return false;
				}
			}
			catch(Exception ex)
			{
                        
				throw(ex);
			}
			finally
			{
				this.Transaction.Close();
			}	
		}
		
		/// <summary>
		/// Treats UIDs as a prefix hierarchy, where a child is any row whose cUID starts with uid
		/// and differs from it. For example, uid 01 counts 0101 and 0102 but not 01 or 02. A % or _
		/// inside uid acts as a LIKE wildcard.
		/// </summary>
		public bool IsHasChild(string uid)
		{
			this.Transaction.Open();
			try
			{
                                              

				SqlCommand cmd = this.Transaction.NewCommand();
                cmd.CommandText = "select count(*) iCount from BG_ItemFormulaTarget where cUID like @cUID+'%' and cUID <> @cUID";
                cmd.Parameters.Add(cUID_Parm, SqlDbType.NVarChar, 50);
                cmd.Parameters[cUID_Parm].Value = uid;
				if(Convert.ToInt16(cmd.ExecuteScalar())>0)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			catch(Exception ex)
			{
				throw(ex);
			}
			finally
			{
				this.Transaction.Close();
			}	
		}
		/// <summary>
		/// 获取预算对象
		/// </summary>
		/// <returns></returns>
		public BO.ItemformulatargetCollection GetItemformulatargets()
		{
			this.Transaction.Open();
			try
			{
				// Rows come back ordered by cUID.
				SqlCommand cmd=GetLoadCmd();
				SqlDataReader dr = cmd.ExecuteReader();
				BO.ItemformulatargetCollection items=new SELSARO.U8.Budget.BO.ItemformulatargetCollection();

				while(dr.Read())
				{
					items.Add(BindItemformulatarget(dr));
				}
				// The reader is closed before GetFormNameforTarget, which issues its own queries
				// through the same TransactionWrapper.
				dr.Close();
                GetFormNameforTarget(items);
				return items;
			}
			catch(Exception ex)
			{

				throw(ex);
			}
			finally
			{
				this.Transaction.Close();
			}	
		}

        /// <summary>
        /// 按规则名称取得规则对象
        /// </summary>
        /// <returns></returns>
        public BO.ItemformulatargetCollection GetItemformulatargetsByName(string formulaUID)
        {
            // Same as GetItemformulatargets but limited to one formula UID; an unknown UID yields
            // an empty collection.
            Transaction.Open();
            try
            {
                BO.ItemformulatargetCollection items = new BO.ItemformulatargetCollection();
                SqlCommand cmd = GetLoadByFormulaCmd(formulaUID);
                SqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    items.Add(BindItemformulatarget(dr));
                }
                dr.Close();
                GetFormNameforTarget(items);
                return items;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            finally
            {
                Transaction.Close();
            }
        }


        /// <summary>
        /// 获得公式名,增加公式中的目标值获取方式的解析
        /// </summary>
        /// <param name="objs"></param>
        private void GetFormNameforTarget(BO.ItemformulatargetCollection objs)
        {
            // For each row, looks up the input form by item code and by the target group code
            // derived from the target code. A found form gives FormName "(code)name", and no form
            // gives an empty string. ItemShow becomes "(itemcode)itemname", so item 101 named
            // Travel shows (101)Travel, and TargetShow is the bare target name. FormAccess and
            // ItemAccess are built anew for each row, while mTarAccess is shared.
            if (mTarAccess == null)
                mTarAccess = new TargetAccess(this.GetLoginData(), Transaction);
            foreach (BO.Itemformulatarget obj in objs)
            {
                FormAccess frmAccess = new FormAccess(this.GetLoginData(), Transaction);
                string FormCode = frmAccess.GetInputFormCode(obj.ItemCode,
                    BO.BudgetTarget.GetTargetGroupCode(obj.TargetCode));
                if (FormCode != null && FormCode != "")
                {
                    BO.Form formbo = frmAccess.GetForm(FormCode);
                    obj.FormName = "(" + formbo.Code + ")" + formbo.Name;                
                }
                else
                    obj.FormName = "";
                ItemAccess itemAccess = new ItemAccess(this.GetLoginData(), Transaction);
                string sItemName = itemAccess.GetItem(obj.ItemCode).ItemName;
                obj.ItemShow = "(" + obj.ItemCode + ")" + sItemName;
                string sTargetName = mTarAccess.GetTarget(obj.TargetCode).Name;
                obj.TargetShow = sTargetName;
            }
        }

        private bool ValidityData(BO.ItemformulatargetCollection objs)
        {
            return true;
        }
		/// <summary>
		/// 把DataSet更新到数据库中
		/// </summary>
		/// <param name="objs">BO.ItemformulatargetCollection</param>
		public void Update(BO.ItemformulatargetCollection objs)
		{
			// Writes every row in one serializable transaction, so a single failure rolls back all
			// of them. A non-empty Stamp takes the update path and only an exactly empty Stamp
			// takes the insert path, so a null Stamp also updates.
			this.Transaction.Open();
			this.Transaction.Begin(IsolationLevel.Serializable);
			try
			{
                ValidityData(objs);
				foreach(BO.Itemformulatarget obj in objs)
				{
					if(obj.Stamp != "")
					{
						// Each getter call can rebuild the command. The values end up on one
						// command only while the getter keeps returning the cached instance, which
						// holds as long as that command keeps its transaction.
						this.GetUpdateCmd().Parameters[cUID_Parm].Value=obj.UID;
						this.GetUpdateCmd().Parameters[cFormulaUID_Parm].Value = obj.Name;
						this.GetUpdateCmd().Parameters[cItemCode_Parm].Value=obj.ItemCode;
						this.GetUpdateCmd().Parameters[cTargetCode_Parm].Value=obj.TargetCode;
						this.GetUpdateCmd().ExecuteNonQuery();
					}
					else
					{
                        // Same per-row pattern as the update branch, but the row's UID is inserted
                        // as a new cUID.
                        this.GetInsertCmd().Parameters[cUID_Parm].Value = obj.UID;
                        this.GetInsertCmd().Parameters[cFormulaUID_Parm].Value = obj.Name;
						this.GetInsertCmd().Parameters[cItemCode_Parm].Value=obj.ItemCode;
						this.GetInsertCmd().Parameters[cTargetCode_Parm].Value=obj.TargetCode;
						this.GetInsertCmd().ExecuteNonQuery();
					}
				}
				this.Transaction.Commit();
			}
			catch(Exception ex)
			{
				this.Transaction.RollBack();
                // Any failure whose message mentions BG_Item is replaced by a fixed message
                // without the original exception attached. That includes messages naming
                // BG_ItemFormulaTarget itself.
                if (ex.Message.Contains("BG_Item"))
                {
                    throw new Exception("预算项目不存在或者已经被修改！");
                }
                else
                {
                    throw(ex);
                }
			}
			finally
			{
				this.Transaction.Close();
			}	
		}


		/// <summary>
		/// 删除
		/// </summary>
		/// <param name="uid">UID</param>
		public void Delete(string uid)
		{
			// Refuses a uid that has prefix children with System.Err.HasChild, and raises
			// System.Err.Delete when no row was removed. In both cases the transaction is rolled
			// back and the exception rethrown.
			this.Transaction.Open();
			this.Transaction.Begin(System.Data.IsolationLevel.Serializable);
			try
			{
				// IsHasChild opens and closes the wrapper itself while this method's transaction
				// is already begun.
				if(IsHasChild(uid))
				{
					throw(new AppException("System.Err.HasChild"));
				}
				this.GetDeleteCmd().Parameters[cUID_Parm].Value=uid;
				int RowsAffected=this.GetDeleteCmd().ExecuteNonQuery();
				if(RowsAffected <1)
				{
					throw(new AppException("System.Err.Delete"));
				}
				this.Transaction.Commit();
			}
			catch(Exception ex)
			{
				this.Transaction.RollBack();
				throw(ex);
			}
			finally
			{
				this.Transaction.Close();
			}
		}

        /// <summary>
        /// 删除,按公式给出的FormulaUID
        /// </summary>
        /// <param name="formulaName"></param>
        public void DeleteByFormula(string formulaName)
        {
            // Removes all rows whose formula UID equals the argument; finding no rows is not an
            // error.
            Transaction.Open();
            Transaction.Begin(System.Data.IsolationLevel.Serializable);
            try
            {
                SqlCommand cmd = GetDeleteByFormulaCmd(formulaName);

                cmd.ExecuteNonQuery();

                Transaction.Commit();
            }
            catch (Exception ex)
            {
                Transaction.RollBack();
                throw ex;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// Reports whether any row references itemCode, returning true for a count of one or more.
        /// The count runs in a serializable transaction that is committed before the result is
        /// returned.
        /// </summary>
        public bool IsUseItem(string itemCode)
        {
            int count = 0;
            Transaction.Open();
            Transaction.Begin(System.Data.IsolationLevel.Serializable);
            try
            {
                SqlCommand cmd = Transaction.NewCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "select count(*) from BG_ItemFormulaTarget"
                    + " where " + cItemCode_Field + "=" + cItemCode_Parm;

                cmd.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar, 50);
                cmd.Parameters[cItemCode_Parm].Value = itemCode;

                count = Convert.ToInt32(cmd.ExecuteScalar());

                Transaction.Commit();
            }
            catch (Exception ex)
            {
                Transaction.RollBack();
                throw ex;
            }
            finally
            {
                Transaction.Close();
            }
            if (count >= 1)
                return true;
            else
                return false;
        }
    }
}
//end namespace SELSARO.U8.Budget.Access
