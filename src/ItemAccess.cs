/*
 * Reads and maintains the BG_Item table of budget items, whose hierarchy is expressed by code
 * prefixes: the queries treat a row whose code starts with another code as its descendant, and
 * CodeRule supplies grades and parent codes. Every database call goes through the inherited
 * Transaction wrapper, and most public reads bracket their work with Transaction.Open and Close.
 * Load, insert, update and delete commands are built lazily and cached in fields, so they are
 * reused across calls. Update validates a batch with ValidityData and then inserts or updates each
 * item inside a serializable transaction. Delete and ConvertGroupItemsToCustom instead require the
 * caller to have begun a SQL transaction already.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access
{
	/// <summary>
	/// Data access for budget items, also exposed through IReference (GetCodeName, GetMatchedItems)
	/// for code/name lookups. An instance holds cached commands and a cached code rule, so it is
	/// tied to the TransactionWrapper it was built with.
	/// </summary>
	public class ItemAccess : AccessBase,IReference
	{
		/// <summary>
		/// Parameter names shared by the text queries and by the BG_Item_Insert, BG_Item_Update and
		/// BG_Item_Delete stored procedures; the procedures bind parameters by these names.
		/// </summary>
		private const string cItemCode_Parm = "@cItemCode";
		private const string cParentCode_Parm = "@cParentCode";
		private const string cItemName_Parm = "@cItemName";
		private const string cItemTypeCode_Parm = "@cItemTypeCode";
		private const string iSource_Parm = "@iSource";
		private const string ErrInfo_Parm = "@errinfo";

		/// <summary>
		/// Column names read by BindItem; every select that feeds BindItem must return all six,
		/// with tStamp already converted to a string.
		/// </summary>
		private const string cItemCode_Field = "cItemCode";
		private const string cItemName_Field = "cItemName";
		private const string cItemTypeCode_Field = "cItemTypeCode";
		private const string bEnd_Field = "bEnd";
		private const string iSource_Field = "iSource";
		private const string tStamp_Field = "tStamp";

		/// <summary>
		/// Cached commands. A cached command is reused unless a SQL transaction now exists and the
		/// command has none, in which case it is rebuilt through Transaction.NewCommand.
		/// </summary>
		private SqlCommand mLoadCmd = null;
		private SqlCommand mLoadByItemCodeCmd = null;
		private SqlCommand mLoadByItemCodesCmd = null;

		private SqlCommand mInsertCmd = null;
		private SqlCommand mDeleteCmd = null;
		private SqlCommand mUpdateCmd = null;

		/// <summary>
		/// Code rule for the "Item" key, loaded on first use by GetCodeRule and kept for the life
		/// of this instance.
		/// </summary>
		private CodeRule mCodeRule = null;

		private SqlCommand GetLoadCmd()
		{
			// The command is reused when it was built inside a transaction, or when no transaction
			// is active. A command built before a transaction began is not reused once one exists.
			if (mLoadCmd!=null && (mLoadCmd.Transaction != null || Transaction.IsSqlTransactionExist==false))
			{
				return mLoadCmd;
			}
			mLoadCmd = Transaction.NewCommand();
			mLoadCmd.CommandType = CommandType.Text;
			string strSQL = "select ";

			strSQL += cItemCode_Field + ",";
			strSQL += cItemName_Field + ",";
			strSQL += cItemTypeCode_Field + ",";
			strSQL += bEnd_Field + ",";
			strSQL += iSource_Field + ",";
			// The row version is turned into text by going through money and then nvarchar style
			// 2. Item.Stamp therefore holds a non-empty string for stored rows, and Update and
			// ValidityData treat an empty Stamp as meaning the item is new.
			strSQL += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";

			// Drops the trailing comma left by the column loop before the FROM clause is appended.
			strSQL = strSQL.Remove(strSQL.Length-1,1) + " from BG_Item order by cItemCode";

			mLoadCmd.CommandText = strSQL;
			return mLoadCmd;
		}

		private SqlCommand GetLoadCmd(string itemcode)
		{
			// Same cache rule as the parameterless overload, written as the condition for
			// rebuilding. The parameter value is set on every call, including when the cached
			// command is returned.
			if (mLoadByItemCodeCmd==null || (mLoadByItemCodeCmd.Transaction == null && Transaction.IsSqlTransactionExist))
			{
				string strSQL = "select ";

				strSQL += cItemCode_Field + ",";
				strSQL += cItemName_Field + ",";
				strSQL += cItemTypeCode_Field + ",";
				strSQL += bEnd_Field + ",";
				strSQL += iSource_Field + ",";
                strSQL += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";

				strSQL = strSQL.Remove(strSQL.Length-1,1) + " from BG_Item where cItemCode=" + cItemCode_Parm + " order by cItemCode";

				mLoadByItemCodeCmd = Transaction.NewCommand();
				mLoadByItemCodeCmd.CommandType = CommandType.Text;
				mLoadByItemCodeCmd.CommandText = strSQL;
				mLoadByItemCodeCmd.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar, 20);
			}
			mLoadByItemCodeCmd.Parameters[cItemCode_Parm].Value = itemcode;
			return mLoadByItemCodeCmd;
		}

		private SqlCommand GetLoadCmd(ArrayList itemCodes)
		{
			if (itemCodes.Count==0)
			{
				throw new AppException("ItemAccess::GetLoadCmd(ArrayList itemCodes)的itemCodes.Count==0");
			}

			// This command is rebuilt on every call, because its parameter count depends on the
			// list. For two codes the text becomes "... where  cItemCode=@cItemCode1 or
			// cItemCode=@cItemCode2 order by cItemCode".
			mLoadByItemCodesCmd = Transaction.NewCommand();
			string strSQL = "select ";

			strSQL += cItemCode_Field + ",";
			strSQL += cItemName_Field + ",";
			strSQL += cItemTypeCode_Field + ",";
			strSQL += bEnd_Field + ",";
			strSQL += iSource_Field + ",";
            strSQL += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";

			strSQL = strSQL.Remove(strSQL.Length-1,1) + " from BG_Item where ";

			for(int i=0;i<itemCodes.Count;i++)
			{
				string j = (i+1).ToString();
				strSQL = strSQL + " " + cItemCode_Field + "=" + cItemCode_Parm + j +" or";

				mLoadByItemCodesCmd.Parameters.Add(cItemCode_Parm + j, SqlDbType.NVarChar, 20);
			}  
			// Removes the "or" after the last condition and leaves its preceding space, so the
			// ORDER BY still parses.
			strSQL = strSQL.Remove(strSQL.Length-2,2);
			strSQL += " order by cItemCode";

			mLoadByItemCodesCmd.CommandType = CommandType.Text;
			mLoadByItemCodesCmd.CommandText = strSQL;

			// Parameter names are 1-based (@cItemCode1 for itemCodes[0]) and must match the names
			// added in the first loop.
			for(int i=0;i<itemCodes.Count;i++)
			{
				mLoadByItemCodesCmd.Parameters[cItemCode_Parm + (i+1).ToString() ].Value = itemCodes[i];
			}

			return mLoadByItemCodesCmd;
		}

		private SqlCommand GetInsertCmd()
		{
			if (mInsertCmd!=null && (mInsertCmd.Transaction != null || Transaction.IsSqlTransactionExist==false))
			{
				return mInsertCmd;
			}
			mInsertCmd = Transaction.NewCommand();

			mInsertCmd.CommandType = CommandType.StoredProcedure;
			
			string strSQL = "[BG_Item_Insert]";
			
			mInsertCmd.CommandText = strSQL;
			
			mInsertCmd.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar, 20);
			mInsertCmd.Parameters.Add(cParentCode_Parm, SqlDbType.NVarChar, 20);
			mInsertCmd.Parameters.Add(cItemName_Parm, SqlDbType.NVarChar, 120);
			mInsertCmd.Parameters.Add(cItemTypeCode_Parm, SqlDbType.NVarChar, 18);
			mInsertCmd.Parameters.Add(iSource_Parm, SqlDbType.SmallInt);
			mInsertCmd.Parameters.Add(ErrInfo_Parm, SqlDbType.NVarChar, 50);
			mInsertCmd.Parameters[ErrInfo_Parm].Direction = ParameterDirection.Output;

			return mInsertCmd;
		}

		private SqlCommand GetDeleteCmd()
		{
			if (mDeleteCmd!=null && (mDeleteCmd.Transaction != null || Transaction.IsSqlTransactionExist==false))
			{
				return mDeleteCmd;
			}
			mDeleteCmd = Transaction.NewCommand();

			mDeleteCmd.CommandType = CommandType.StoredProcedure;
			
			mDeleteCmd.CommandText = "[BG_Item_Delete]";
			
			mDeleteCmd.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar, 20);
			mDeleteCmd.Parameters.Add(cParentCode_Parm, SqlDbType.NVarChar, 20);
			mDeleteCmd.Parameters.Add(ErrInfo_Parm, SqlDbType.NVarChar, 50);
			mDeleteCmd.Parameters[ErrInfo_Parm].Direction = ParameterDirection.Output;

			return mDeleteCmd;
		}

		private SqlCommand GetUpdateCmd()
		{
			if (mUpdateCmd!=null && (mUpdateCmd.Transaction != null || Transaction.IsSqlTransactionExist==false))
			{
				return mUpdateCmd;
			}
			mUpdateCmd = Transaction.NewCommand();

			mUpdateCmd.CommandType = CommandType.StoredProcedure;
			
			string strSQL = "[BG_Item_Update]";
			
			mUpdateCmd.CommandText = strSQL;
			
			mUpdateCmd.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar, 20);
			mUpdateCmd.Parameters.Add(cParentCode_Parm, SqlDbType.NVarChar, 20);
			mUpdateCmd.Parameters.Add(cItemName_Parm, SqlDbType.NVarChar, 120);
			mUpdateCmd.Parameters.Add(iSource_Parm, SqlDbType.SmallInt);
			mUpdateCmd.Parameters.Add(cItemTypeCode_Parm, SqlDbType.NVarChar, 18);
		
			return mUpdateCmd;
		}

		private CodeRule GetCodeRule()
		{
			if (mCodeRule == null)
			{
				mCodeRule = new CodeRuleAccess(GetLoginData(),Transaction).GetCodeRule("Item");
			}
			return mCodeRule;
		}

		public ItemAccess(LoginData objLogin,TransactionWrapper objTrans):base(objLogin,objTrans)
		{
		}

		/// <summary>
		/// Maps the current reader row onto a new Item. It expects the six columns listed in the
		/// _Field constants.
		/// </summary>
		private Item BindItem(SqlDataReader dr)
		{
			Item objItem = new Item();
			objItem.ItemCode = Convert.ToString(dr[cItemCode_Field]);
			objItem.ItemName = Convert.ToString(dr[cItemName_Field]);
			objItem.ItemTypeCode = Convert.ToString(dr[cItemTypeCode_Field]);
			objItem.End = Convert.ToBoolean(dr[bEnd_Field]);
			objItem.Source = Convert.ToInt16(dr[iSource_Field]);
			objItem.Stamp = Convert.ToString(dr[tStamp_Field]);
			return objItem;
		}

		/// <summary>
		/// Returns the single row for an exact code, or null when none exists. The reader is closed
		/// on both branches before Transaction.Close runs in the finally block.
		/// </summary>
		public Item GetItem(string itemcode)
		{
			Transaction.Open();
			try
			{
				SqlDataReader dr = GetLoadCmd(itemcode).ExecuteReader();
				if (dr.Read())
				{
					Item val = BindItem(dr);
					dr.Close();
					return val;
				}
				else
				{
					dr.Close();
					return null;
				}
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				Transaction.Close();
			}
		}

		public ItemCollection GetDownItems(ItemCollection items)
		{
			// An empty input is returned as is, without opening the transaction, because the WHERE
			// clause would otherwise end up with no conditions.
			if (items.Count==0) return items;

			try
			{
				Transaction.Open();
				string strSQL = "select distinct ";

				strSQL += cItemCode_Field + ",";
				strSQL += cItemName_Field + ",";
				strSQL += cItemTypeCode_Field + ",";
				strSQL += bEnd_Field + ",";
				strSQL += iSource_Field + ",";
                strSQL += "CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp ";
                strSQL += " from BG_Item where ";

				SqlCommand cmd = Transaction.NewCommand();
				int paramIndex = 0;
				foreach(Item item in items)
				{
					paramIndex++;
					string paramName = cItemCode_Parm + paramIndex.ToString();
                    // The test is reversed: it keeps rows whose code is a prefix of the given
                    // code. For input "010203" it returns "01", "0102" and "010203" if they exist,
                    // so each item comes back with its prefix ancestors, and DISTINCT removes
                    // ancestors shared by several inputs.
                    strSQL = strSQL + "(" + paramName + " like " + cItemCode_Field +"+'%') or";
					cmd.Parameters.Add(paramName, SqlDbType.NVarChar).Value = item.ItemCode;
				}
				strSQL = strSQL.Remove(strSQL.Length-2,2);
				strSQL += " order by cItemCode";

				ItemCollection objs = new ItemCollection();
				cmd.CommandText = strSQL; 
				SqlDataReader dr = cmd.ExecuteReader();

				while(dr.Read())
				{
					objs.Add(BindItem(dr));
				}
				dr.Close();
				return objs;
			}
			finally
			{
				Transaction.Close();
			}
		}

		public bool Contains(string itemcode)
		{
			// Runs the same cached single-code query as GetItem, but only checks whether a row
			// came back.
			Transaction.Open();
			try
			{
				SqlDataReader dr = GetLoadCmd(itemcode).ExecuteReader();
				if (dr.Read())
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
				throw ex;
			}
			finally
			{
				Transaction.Close();
			}
		}

		public bool Contains(ItemCollection items,out ItemCollection delItems)
		{
			delItems = new ItemCollection();
			return true;
		}

		public bool IsHasChild(string itemcode)
		{
			Transaction.Open();
			try
			{
				SqlCommand cmd = Transaction.NewCommand();
				// Counts rows whose code starts with the given code, excluding the exact code
				// itself. For "01", rows "0101" and "010201" count and "01" does not.
				cmd.CommandText = "select count(*) iCount from BG_Item where cItemCode like @cItemCode+'%' and cItemCode <> @cItemCode";
				cmd.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar, 20);
				cmd.Parameters[cItemCode_Parm].Value = itemcode;
				if (Convert.ToInt16(cmd.ExecuteScalar())>0)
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
				throw ex;
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// Loads every item ordered by code through the cached unfiltered command.
		/// </summary>
		public ItemCollection GetItems()
		{
			Transaction.Open();
			try
			{
				ItemCollection objs = new ItemCollection();
				SqlDataReader dr = GetLoadCmd().ExecuteReader();
				while(dr.Read())
				{
					objs.Add(BindItem(dr));
				}
				dr.Close();
				return objs;
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// An empty list makes GetLoadCmd throw an AppException before any query runs. The
		/// Transaction.Close in finally still runs.
		/// </summary>
		public ItemCollection GetItems(ArrayList itemCodes)
		{
			try
			{
				Transaction.Open();
				ItemCollection objs = new ItemCollection();
				SqlCommand cmd = GetLoadCmd(itemCodes);
				SqlDataReader dr = cmd.ExecuteReader();
				while(dr.Read())
				{
					objs.Add(BindItem(dr));
				}
				dr.Close();
				return objs;
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				Transaction.Close();
			}
		}

		public ItemCollection GetChildItem(string itemCode)
		{
			try
			{
				Transaction.Open();
				ItemCollection objs = new ItemCollection();
				SqlCommand cmd = Transaction.NewCommand();
				// Returns every descendant by code prefix at any depth, not only the next grade;
				// for "01" this includes "0101" and "010101".
				cmd.CommandText = "select * from bg_item where cItemCode like " + cItemCode_Parm + "+'%' and cItemCode<>" + cItemCode_Parm;
				cmd.Parameters.Add(cItemCode_Parm, SqlDbType.NVarChar).Value = itemCode;
				SqlDataReader dr = cmd.ExecuteReader();
				while(dr.Read())
				{
					objs.Add(BindItem(dr));
				}
				dr.Close();
				return objs;
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				Transaction.Close();
			}
		}

		public void ConvertGroupItemsToCustom()
		{
			// Runs only inside a transaction the caller has already begun, and neither commits nor
			// closes it. It rewrites every row whose iSource is 0 to 1.
			if (Transaction.IsSqlTransactionExist==false)
			{
				throw new AppException("ConvertGroupItemsToCustom Needs SqlTransaction!",0);
			}
			SqlCommand cmd = Transaction.NewCommand();
			cmd.CommandText = "update BG_Item set iSource=1 where iSource=0";
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Validates a batch before Update writes it, and throws an AppException at the first
		/// violation. It returns true only when every check passes.
		/// </summary>
		private bool ValidityData(ItemCollection objs)
		{
			ItemCollection storedItems = new ItemCollection();
			// A single item is looked up directly; a larger batch loads the whole table once, so
			// the duplicate check does not cost one query per item.
			if (objs.Count==1)
			{
				foreach(Item obj in objs)
				{
					Item temp = GetItem(obj.ItemCode);
					if (temp!=null) storedItems.Add(temp);
				}
			}
			else
			{
				storedItems = GetItems();
			}
			
			Hashtable ht= new Hashtable();
			foreach(Item item in objs)
			{
				// An empty Stamp marks a new item, and inserting one whose code is already stored
				// is rejected.
				if (item.Stamp.ToString()=="") 
				{
					if(storedItems.Contains(item.ItemCode))
					{
						throw new AppException("System.Err.Insert");
					}
				}
				GetCodeRule().CheckCodeRule(item.ItemCode);

				// Grade-1 codes have no parent. Every other code needs a parent with the same item
				// type, compared case-insensitively, either elsewhere in this batch or already
				// stored, so a parent and child can be added together.
				if (GetCodeRule().GetCodeGrade(item.ItemCode)!=1)
				{
					string parentCode = GetCodeRule().GetParentCode(item.ItemCode);
					// Distinct parent codes are gathered here for the input-point check after the
					// loop.
					if(!ht.ContainsKey(parentCode))
					{
						ht.Add(parentCode,parentCode);
					}

					if (!objs.Contains(parentCode) )
					{
						Item org = GetItem(parentCode);
						if (org == null)
						{
							throw new AppException("项目[("+ item.ItemCode + ")" +  item.ItemName + "]的上级项目不存在！",9999);
						}
						if (org != null && org.ItemTypeCode.ToLower() != item.ItemTypeCode.ToLower())
						{
							throw new AppException("项目[("+ item.ItemCode + ")" +  item.ItemName + "]的项目类型必须与上级项目一致！",9999);
						}
					}
					else
					{
						if(objs[parentCode].ItemTypeCode.ToLower() != item.ItemTypeCode.ToLower())
						{
							throw new AppException("项目[("+ item.ItemCode + ")" +  item.ItemName + "]的项目类型必须与上级项目一致！",9999);
						}
					}
				}
				// Each check is passed the item's own code. An existing budget, actual or
				// reference formula on its parent blocks the item.
				if (new BudgetFormulaAccess(this.GetLoginData(),Transaction).IsHasFormulaForParentItem(item.ItemCode))
				{
					throw new AppException("编码为"+item.ItemCode+"的预算项目的上级项目已经存在预算公式，不允许扩展下级！",9999);
				}
				if (new FactFormulaAccess(this.GetLoginData(),Transaction).IsHasFormulaForParentItem(item.ItemCode))
				{
					throw new AppException("编码为"+item.ItemCode+"的预算项目的上级项目已经存在执行数公式，不允许扩展下级！",9999);
				}
				if (new RefFormulaAccess(this.GetLoginData(),Transaction).IsHasFormulaForParentItem(item.ItemCode))
				{
					throw new AppException("编码为"+item.ItemCode+"的预算项目的上级项目已经存在参照公式，不允许扩展下级！",9999);
				}
			}
			ArrayList parentCodes = new ArrayList();
			foreach(string pc in ht.Keys)
			{
				parentCodes.Add(pc);
			}

			FormAccess formAccess = new FormAccess(GetLoginData(),Transaction);
            // If any gathered parent already has an input point defined on a form, the whole batch
            // is rejected and the offending codes are listed in the message.
            ArrayList inputParentCodes = formAccess.GetInputItems(parentCodes);
            if ( inputParentCodes.Count > 0 )
            {
                string strText = "预算项目(" + SELSARO.U8.Budget.SystemFramework.Utility.SerializationFunction.ArrayListToString(inputParentCodes) + ")已经定义了录入点,不能增加下级项目！";
                throw new AppException(strText,0);
            }
            return true;
		}

		/// <summary>
		/// Saves a batch in one serializable transaction: all items are validated first, then each
		/// is updated or inserted, and everything is committed once at the end. Any failure rolls
		/// back the whole batch.
		/// </summary>
		public void Update(ItemCollection objs)
		{
			Transaction.Open();
			Transaction.Begin(IsolationLevel.Serializable);
			FormOrganItemAccess formOrganItemAccess = new FormOrganItemAccess(GetLoginData(),Transaction);

			try
			{
				ValidityData(objs);

				foreach(Item item in objs)
				{
					// A non-empty Stamp means the row exists and is updated. The parent code is
					// recomputed from the code rule rather than taken from the item.
					if (item.Stamp != "")
					{
						// Parameters are set through repeated GetUpdateCmd() calls, so they all
						// reach one command only while its cache check keeps returning the same
						// instance.
						GetUpdateCmd().Parameters[cItemCode_Parm].Value = item.ItemCode; //序号
						GetUpdateCmd().Parameters[cParentCode_Parm].Value = GetCodeRule().GetParentCode(item.ItemCode);
						GetUpdateCmd().Parameters[cItemName_Parm].Value = item.ItemName;	//名称
						GetUpdateCmd().Parameters[iSource_Parm].Value = item.Source;
						GetUpdateCmd().Parameters[cItemTypeCode_Parm].Value = item.ItemTypeCode;	//项目类型
						int i = GetUpdateCmd().ExecuteNonQuery();
						// Zero affected rows means the row was not found, and the batch fails.
						if (i<=0)
						{
							throw new AppException("System.Err.Delete");
						}
					}
					else
					{
						GetInsertCmd().Parameters[cItemCode_Parm].Value = item.ItemCode; //序号
						GetInsertCmd().Parameters[cParentCode_Parm].Value = GetCodeRule().GetParentCode(item.ItemCode);
						GetInsertCmd().Parameters[cItemName_Parm].Value = item.ItemName;	//名称
						GetInsertCmd().Parameters[cItemTypeCode_Parm].Value = item.ItemTypeCode;	//项目类型
						GetInsertCmd().Parameters[iSource_Parm].Value = item.Source;		//项目来源
						GetInsertCmd().ExecuteNonQuery();
                        // The insert procedure reports failure through the @errinfo output rather
                        // than an exception. A non-null value aborts the batch with that text;
                        // otherwise the new item is synced through FormOrganItemAccess.
                        if (GetInsertCmd().Parameters[ErrInfo_Parm].Value != DBNull.Value)
						{
							throw new AppException(GetInsertCmd().Parameters[ErrInfo_Parm].Value.ToString());
						}
						else
						{
							formOrganItemAccess.SnyChcItem(item.ItemCode);
						}

					}
				}
				Transaction.Commit();
			}
			catch(Exception ex)
			{
				Transaction.RollBack();
				// Maps a foreign-key failure on the item type to a readable message, and any
				// message containing "lock" (after its first character) to the "Making.5555" key.
				// Everything else is rethrown.
				if(ex.Message.IndexOf("FK_BG_Item_BG_ItemType") >-1)
					throw new Exception("所选项目类型已经不存在，请重新保存！");
				else  if (ex.Message.IndexOf("lock") > 0)
					throw new AppException("Making.5555");
				else
					throw ex;
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// Deletes one code or a comma-separated list. It must run inside a transaction the caller
		/// has begun, and it commits nothing itself.
		/// </summary>
		public void Delete(string itemcode)
		{
			//---新增检查引用代码
			AuthSetAccess auth = new AuthSetAccess(GetLoginData(),Transaction);
			// The usage check runs before the transaction check, so a used item is reported even
			// when no transaction exists.
			if (auth.IsItemsUsed("Item",itemcode)) throw new AppException(auth.ShareString,9999);
			
			if (Transaction.IsSqlTransactionExist==false)
			{
				throw new AppException("ItemAccess::Delete Needs SqlTransaction!",0);
			}

			string[] itemcodes = new string[1];
			if (itemcode.IndexOf(",") >= 0)
			{
				itemcodes = itemcode.Split(',');
			}
			else
				itemcodes[0] = itemcode;
			// Codes are processed from last to first. A list given parent-first, such as
			// "01,0101", deletes "0101" before "01", so the child check on "01" passes.
			for (int i = itemcodes.Length - 1; i >= 0;i--)
			{
				string itemcodeindex = itemcodes[i];
				
				if (IsHasChild(itemcodeindex))
				{
					throw new AppException("System.Err.HasChild");
				}

				GetDeleteCmd().Parameters[cItemCode_Parm].Value = itemcodeindex; //序号
				GetDeleteCmd().Parameters[cParentCode_Parm].Value = GetCodeRule().GetParentCode(itemcodeindex);
	
				try
				{	
					int i2 = GetDeleteCmd().ExecuteNonQuery();
                    // As with insert, the procedure's @errinfo output is turned into an
                    // AppException. That exception is caught just below and passes through the
                    // same message mapping.
                    if (GetDeleteCmd().Parameters[ErrInfo_Parm].Value != DBNull.Value)
					{
						throw new AppException(GetDeleteCmd().Parameters[ErrInfo_Parm].Value.ToString());
					}
					if (i2<=0)
					{
						throw new AppException("System.Err.Delete");
					}
				}
				catch(Exception ex)
				{
					#region 异常处理
					// Failures are mapped by searching the message for table names, and the first
					// match wins. The broad "BG_Item" test therefore comes after the more specific
					// BG_Item... names, and "BG_FormItemTarget" also catches messages naming
					// BG_FormItemTargetGroup.
					if (ex.Message.IndexOf("BG_BudgetFormula")>=0)
					{
						throw new AppException("预算项目(" + itemcodeindex + ")已经定义预算数公式！",9999);
					}
					if (ex.Message.IndexOf("BG_FactFormula")>=0)
					{
						throw new AppException("预算项目(" + itemcodeindex + ")已经定义实际数公式！",9999);
					}
					if (ex.Message.IndexOf("BG_RefFormula")>=0)
					{
						throw new AppException("预算项目(" + itemcodeindex + ")已经定义参照公式！",9999);
					}
					if (ex.Message.IndexOf("BG_RegulateEffect")>=0)
					{
						throw new AppException("预算项目(" + itemcodeindex + ")已经存在调整单！",9999);
					}
					if (ex.Message.IndexOf("BG_CtrlRulesMaster")>=0)
					{
						throw new AppException("预算项目(" + itemcodeindex + ")已经定义控制规则！",9999);
					}
					if (ex.Message.IndexOf("BG_ItemFormulaTarget")>=0)
					{
						throw new AppException("预算项目(" + itemcodeindex + ")已经定义表间审核公式！",9999);
					}
					if (ex.Message.IndexOf("BG_FormFactDatas")>=0)
					{
						throw new AppException("预算项目(" + itemcodeindex + ")已经存在执行数！",9999);
					}
					if (ex.Message.IndexOf("BG_FormBGDatas")>=0)
					{
						throw new AppException("预算项目(" + itemcodeindex + ")已经存在预算数！",9999);
					}
					if (ex.Message.IndexOf("BG_FormFactTextDatas")>=0)
					{
						throw new AppException("预算项目(" + itemcodeindex + ")已经存在执行数！",9999);
					}
					if (ex.Message.IndexOf("BG_FormBGTextDatas")>=0)
					{
						throw new AppException("预算项目(" + itemcodeindex + ")已经存在预算数！",9999);
					}
					if (ex.Message.IndexOf("BG_FormItemTarget")>=0)
					{
						throw new AppException("预算项目(" + itemcodeindex + ")已经被预算表引用！",9999);
					}
					if (ex.Message.IndexOf("BG_FormItemTargetGroup")>=0)
					{
						throw new AppException("预算项目(" + itemcodeindex + ")已经被预算表引用！",9999);
					}
					if (ex.Message.IndexOf("BG_MoneyAuth")>=0)
					{
						throw new AppException("预算项目(" + itemcodeindex + ")已经被超预算金额审批权限引用！",9999);
					}
					if (ex.Message.IndexOf("BG_Item")>=0)
					{
						throw new AppException("预算项目(" + itemcodeindex + ")已经被使用!详细错误："+ex.Message+"。",9999);
					}
					if (ex.Message.IndexOf("lock") > 0)
						throw new AppException("Making.5555");

					# endregion
					throw ex;
				}
			}
		}

		/// <summary>
		/// Throws at the first kind of reference found for the code: budget, actual or reference
		/// formulas, or cross-form audit formulas.
		/// </summary>
		private void CheckItemUse(string itemCode)
		{
			BudgetFormulaAccess budgetAccess = new BudgetFormulaAccess(GetLoginData(),Transaction);
			if (budgetAccess.IsUseItem(itemCode))
			{
				throw new AppException("预算项目(" + itemCode + ")已经定义预算数公式！",0);
			}
			FactFormulaAccess factAccess = new FactFormulaAccess(GetLoginData(),Transaction);
			if (factAccess.IsUseItem(itemCode))
			{
				throw new AppException("预算项目(" + itemCode + ")已经定义实际数公式！",0);
			}
			RefFormulaAccess refAccess = new RefFormulaAccess(GetLoginData(),Transaction);
			if (refAccess.IsUseItem(itemCode))
			{
				throw new AppException("预算项目(" + itemCode + ")已经定义参照公式！",0);
			}
			ItemformulatargetAccess itemformulatargetAccess = new ItemformulatargetAccess(GetLoginData(),this.Transaction);
			if(itemformulatargetAccess.IsUseItem(itemCode))
			{
				throw new AppException("预算项目(" + itemCode + ")已经表间审核公式！",0);
			}
		}

		public CodeName GetCodeName(string cKey,string text)
		{
			Transaction.Open();
			try
			{
				SqlCommand cmd = Transaction.NewCommand();
				// Matches the text against either the code or the name. Only the first row read is
				// used, and null is returned when nothing matches.
				cmd.CommandText = "select " + cItemCode_Field +"," + cItemName_Field + " from BG_Item where "+ cItemCode_Field +" = @Text or cItemName=@Text";
				cmd.Parameters.Add("@Text", SqlDbType.NVarChar).Value = text;
				SqlDataReader dr = cmd.ExecuteReader();
				CodeName objCodeName= new CodeName();
				if (dr.Read())
				{
					objCodeName.Code = dr[cItemCode_Field].ToString();
					objCodeName.Name = dr[cItemName_Field].ToString();
				}
				else
				{
					objCodeName = null;
				}
				dr.Close();
				return objCodeName;

			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				Transaction.Close();
			}
		}

		public ArrayList GetMatchedItems(string cKey,QueryCondition condition)
		{
			// With no match text, every item is returned as a plain list.
			if (condition.MatchCodeOrName==null)
			{
				return GetItems().Values;
			}

			try
			{
				Transaction.Open();
				SqlCommand cmd = Transaction.NewCommand();
                // Subquery B finds items whose code or name contains the text. The outer join
                // keeps every A whose code starts B's code (charindex = 1), so each match comes
                // back with its prefix ancestors. A match on "0102" also returns "01", and
                // DISTINCT removes repeats.
                cmd.CommandText =  " select distinct A." + cItemCode_Field + "," + cItemName_Field + "," + cItemTypeCode_Field + " " 
                    + " from BG_Item A, " 
                    + " (select " + cItemCode_Field + " from BG_Item where (" + cItemCode_Field + " like '%'+@Match+'%' or " + cItemName_Field + " like '%'+@Match+'%')) B "
                    + " where charindex(A." + cItemCode_Field + ",B." + cItemCode_Field + ")=1 order by  A."+ cItemCode_Field;

				SqlParameter param = cmd.Parameters.Add("@Match",SqlDbType.NVarChar);
				param.Value = condition.MatchCodeOrName;
				ArrayList objs = new ArrayList();
				SqlDataReader dr = cmd.ExecuteReader();
				while(dr.Read())
				{
					// These Items carry only code, name and type. End, Source and Stamp stay at
					// their defaults, unlike rows built by BindItem.
					Item objItem = new Item();
					objItem.ItemCode = dr[cItemCode_Field].ToString();
					objItem.ItemName = dr[cItemName_Field].ToString();
					objItem.ItemTypeCode = dr[cItemTypeCode_Field].ToString();
					objs.Add(objItem);
				}
				dr.Close();
				return  objs;
			}
			finally
			{
				Transaction.Close();
			}
		}
	}
}
