/*
 * Answers permission questions from the BG_AuthData table, where each row ties a user or group
 * (cUserID plus bGroup) and a relation ID to up to four key/code pairs and a cAuths string of
 * '0'/'1' flags, one flag per end-grade row of BG_Auth. A caller passes a map of key to code. The
 * class first looks for a relation whose keys match the map exactly, and otherwise falls back to
 * single-key relations. It then reads the matching rows for the user and for every group the user
 * belongs to. Rows for one relation are ORed together (getMaxedAuth), and the results of several
 * relations are ANDed together (getMixedAuth). The settable state (AuthUserID, AuthUserIsGroup,
 * ControlType, ControlCorresponding) is read by later calls, so it has to be set before the lookup
 * methods run. The remaining methods load, rewrite and delete BG_AuthData rows, read the BG_Auth
 * flag definitions, and report through ShareString when an archive key or code is still
 * referenced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access
{
	/// <summary>
	/// Every database method calls Transaction.Open and then Transaction.Close in a finally block.
	/// Only Update and delFormDatas also call Begin, Commit and RollBack. The three archive checks
	/// leave their message in the inherited ShareString, and GetErrorMessage returns it.
	/// </summary>
	public class AuthSetAccess : AccessBase, ICaliberArchiveUsed
	{
		#region "Parameters"
		private const string cUID_Parm = "@cUID";
		private const string cUserID_Parm = "@cUserID";
		private const string bGroup_Parm = "@bGroup";
		private const string cRelAuthID_Parm = "@cRelAuthID";
		private const string cAuthKey1_Parm = "@cAuthKey1";
		private const string cAuthCode1_Parm = "@cAuthCode1";
		private const string cAuthKey2_Parm = "@cAuthKey2";
		private const string cAuthCode2_Parm = "@cAuthCode2";
		private const string cAuthKey3_Parm = "@cAuthKey3";
		private const string cAuthCode3_Parm = "@cAuthCode3";
		private const string cAuthKey4_Parm = "@cAuthKey4";
		private const string cAuthCode4_Parm = "@cAuthCode4";
		private const string cAuths_Parm = "@cAuths";
		#endregion

		#region "Database Fields"
		/// <summary>
		/// Column names read by BindAuthData; each must appear in the select list of whatever
		/// reader is passed to it.
		/// </summary>
		private const string cUID_Field = "cUID";
		private const string cUserID_Field = "cUserID";
		private const string bGroup_Field = "bGroup";
		private const string cRelAuthID_Field = "cRelAuthID";
		private const string cAuthKey1_Field = "cAuthKey1";
		private const string cAuthCode1_Field = "cAuthCode1";
		private const string cAuthKey2_Field = "cAuthKey2";
		private const string cAuthCode2_Field = "cAuthCode2";
		private const string cAuthKey3_Field = "cAuthKey3";
		private const string cAuthCode3_Field = "cAuthCode3";
		private const string cAuthKey4_Field = "cAuthKey4";
		private const string cAuthCode4_Field = "cAuthCode4";
		private const string cAuths_Field = "cAuths";
		/// <summary>
		/// An empty string means "use the logged-in user"; the AuthUserID getter fills it from the
		/// login data on first read.
		/// </summary>
		private string mAuthUserID = "";
		/// <summary>
		/// Makes GetExactModuleAuth and GetCombinModuleAuth query AuthUserID as a group (bGroup =
		/// 1) and skip the administrator check.
		/// </summary>
		private bool bIsGroup = false;
		/// <summary>
		/// Read only by GetIsControlled. Value 1 judges a relation by BudgetMaking, 2 by
		/// BudgetControl, and 3 by BudgetItem together with BudgetMaking. Any other value treats
		/// every relation as controlled.
		/// </summary>
		private int iControlType = 3;
		/// <summary>
		/// Read only by the multi-relation GetAuth when it adjusts Organ rights: with Making the
		/// flag at index 1 sets index 15, with Regulate the flag at index 7 does.
		/// </summary>
		private ControlCorrespondingEnum iControlCorresponding = ControlCorrespondingEnum.Making;
		/// <summary>
		/// Selects which flag of an Organ result sets index 15 in the multi-relation GetAuth.
		/// </summary>
		public enum ControlCorrespondingEnum
		{
			Making,
			Regulate
		}
		#endregion

		#region "SqlCommands"
		/// <summary>
		/// These commands are built lazily by the GetLoadCmd, GetDeleteByParmsCmd and GetInsertCmd
		/// builders and reused afterwards. A builder creates a new command only when none is
		/// cached, or when the wrapper now has a SQL transaction but the cached command has none.
		/// </summary>
		private SqlCommand mLoadCmd;
		private SqlCommand mLoadByUIDCmd;
		private SqlCommand mLoadByParmsCmd;
		private SqlCommand mLoadByRelAuthIDCmd;
		private SqlCommand mDeleteByParmsCmd;
		private SqlCommand mInsertCmd;
		#endregion

		#region	"Constructors"
		//构造函数
		public AuthSetAccess(LoginData objLogin, TransactionWrapper objTrans)
			: base(objLogin, objTrans)
		{
		}
		#endregion

		#region "Static Methods"
		//根据传入的authkey和code 返回byte类型的authDataCode
		public Hashtable GetAuthDataCode(Hashtable authKeyCollection, ref bool isAll, int iDigit)
		{
			// isAll is reset first, so an early return only reports true where a branch below sets
			// it. A true isAll with an empty table means no restriction applies, while an empty
			// table with isAll false means nothing is granted.
			isAll = false;
			Hashtable ht = new Hashtable();
			// The administrator check indexes GetAllUsers by the login UserID, not by AuthUserID.
			// An administrator gets isAll = true without any query.
			UserAccess user = new UserAccess(GetLoginData(),this.Transaction);
			//判断用户是否是系统管理员
			bool isAdmin = user.GetAllUsers()[GetLoginData().UserID].IsAdmin;
			//1是系统管理员
			if (isAdmin)
			{
				isAll = true;
				return ht;
			}
			AuthData auths = new AuthData();
			
			// The Hashtable is copied into a SortedList so that it can be passed to the relation
			// matchers. iNullCount counts keys whose code is an empty string; when exactly one is
			// empty, the result is re-keyed below.
			SortedList list = new SortedList();
			int iNullCount = 0;
			foreach (string authKey in authKeyCollection.Keys)
			{//填充权限关键字
				list.Add(authKey, authKeyCollection[authKey]);
				if (authKeyCollection[authKey].ToString() == "")
					iNullCount++;
			}
			// Returns the first relation whose key count equals list.Count and whose keys are all
			// present in the list. It returns null when none qualifies.
			AuthRelation relAuth=this.GetAuthRelationByKeys(list);
			//如果有匹配的关系存在
			if (relAuth != null)
			{
				//判断该受控对象是否受控，如果不受控返回一个空的哈希表
				bool isControlled = this.GetIsControlled(relAuth);
				// An uncontrolled relation grants everything.
				if (!isControlled)
				{
					isAll = true;
					return ht;
				}
				// Temporary "" entry so that list[RelAuthKeyN] for an unused key slot (an empty
				// string) yields "" instead of null, which ToString() could not handle. It is
				// removed again so that list.Count and the later lookups see only the caller's
				// keys.
				list.Add("", "");
				auths.UID = relAuth.RelAuthID;
				auths.RelAuthID = relAuth.RelAuthID;
				auths.AuthKey1 = relAuth.RelAuthKey1;
				auths.AuthCode1 = list[relAuth.RelAuthKey1].ToString();
				auths.AuthKey2 = relAuth.RelAuthKey2;
				auths.AuthCode2 = list[relAuth.RelAuthKey2].ToString();
				auths.AuthKey3 = relAuth.RelAuthKey3;
				auths.AuthCode3 = list[relAuth.RelAuthKey3].ToString();
				auths.AuthKey4 = relAuth.RelAuthKey4;
				auths.AuthCode4 = list[relAuth.RelAuthKey4].ToString();
				list.Remove("");
				AuthDataCollection authDatas = new AuthDataCollection();
				authDatas.Add(auths);
				AuthRelationCollection relAuths = new AuthRelationCollection();
				relAuths.Add(relAuth);
				// An exact relation is matched with isExact = true, which also forces isAllControl
				// inside the callee.
				ht = GetMatchingAuthDataCode(true, true, relAuths, authDatas, iDigit, ref isAll);
			}
			else
			{
				// Without an exact relation, the single-key relations whose key is among the
				// passed keys are kept, but only those that GetIsControlled accepts under the
				// current ControlType.
				ArrayList retList = this.GetSingleAuthRelationByKeys(list);
				AuthRelationCollection relAuths = new AuthRelationCollection();
				foreach (AuthRelation relAuth1 in retList)
				{
					if (GetIsControlled(relAuth1))
						relAuths.Add(relAuth1);
				}
				// If none of the matching single-key relations is controlled, the caller is told
				// nothing is restricted.
				if (relAuths.Count == 0)
				{
					isAll = true;
					return ht;
				}
				AuthDataCollection authDatas = new AuthDataCollection();
				foreach (AuthRelation relAuth1 in relAuths)
				{
					//如果存在受控对象，并且关键字不为空，那么在匹配档案级时，AuthRelation的isReturnValue参数
					//应该被设为false
					if (Convert.ToString(list[relAuth1.RelAuthKey1]) != "")
						relAuth1.isReturnValue = false;
					auths = new AuthData();
					auths.UID = relAuth1.RelAuthID;
					auths.RelAuthID = relAuth1.RelAuthID;
					auths.AuthKey1 = relAuth1.RelAuthKey1;
					auths.AuthCode1 = list[relAuth1.RelAuthKey1].ToString();
					auths.AuthKey2 = "";
					auths.AuthKey3 = "";
					auths.AuthKey4 = "";
					auths.AuthCode2 = "";
					auths.AuthCode3 = "";
					auths.AuthCode4 = "";
					authDatas.Add(auths);
				}
				// Example: the keys Organ and Item are passed, but only the Organ single-key
				// relation is controlled, so 1 < 2 and the value becomes false. It is passed as
				// isAllControl, while the callee's isExact argument is always false on this path.
				bool isExact = true;
				//受控对象少于传入的关键字时，不做全部匹配
				if (relAuths.Count < list.Count)
				{
					isExact = false;
				}
				ht = GetMatchingAuthDataCode(false, isExact, relAuths, authDatas, iDigit, ref isAll);
			}
			//只有一个关键字的编码为空时，按该关键字的编码返回结果
			if (iNullCount == 1)
			{
				Hashtable singleHt = new Hashtable();
				foreach (DictionaryEntry entry in ht)
				{
					// Keys of ht are the string[] arrays built in GetMatchingAuthDataCode, one
					// code per key of the relation.
					string[] codes = (string[])entry.Key;
					if (relAuth != null && codes.Length > 1)
					{
						if (list[relAuth.RelAuthKey1].ToString() == "")
							singleHt.Add(codes[0], entry.Value);
						if (list.Contains(relAuth.RelAuthKey2) && list[relAuth.RelAuthKey2].ToString() == "")
							singleHt.Add(codes[1], entry.Value);
						if (list.Contains(relAuth.RelAuthKey3) && list[relAuth.RelAuthKey3].ToString() == "")
							singleHt.Add(codes[2], entry.Value);
						if (list.Contains(relAuth.RelAuthKey4) && list[relAuth.RelAuthKey4].ToString() == "")
							singleHt.Add(codes[3], entry.Value);
					}
					else
						singleHt.Add(codes[0], entry.Value);
				}
				// Only singleHt goes back to the caller; the array-keyed table is emptied.
				ht.Clear();
				return singleHt;
			}
			return ht;
		}
		//返回受控查询人的AuthUserID（受控查询人的登陆账套中的登录名称）
		public string AuthUserID
		{
			// Assigning "" restores the default, because the next read refills the field from the
			// login data.
			get
			{
				if (mAuthUserID == "") mAuthUserID = GetLoginData().UserID;
				return mAuthUserID;
			}
			set { mAuthUserID = value; }
		}
		//返回受控查询人是否为分组
		public bool AuthUserIsGroup
		{
			// Read by GetExactModuleAuth and GetCombinModuleAuth to choose the group query instead
			// of the user query.
			get { return bIsGroup; }
			set { bIsGroup = value; }
		}
		//设置用户进入该类型的权限设置界面
		public ControlCorrespondingEnum ControlCorresponding
		{
			// Write-only; it is consulted only in the Organ adjustment of the multi-relation
			// GetAuth.
			set { iControlCorresponding = value; }
		}
		//设置受控类型
		public int ControlType
		{
			// Write-only; it is consulted only by GetIsControlled.
			set { iControlType = value; }
		}
		#endregion   

		#region "Functions"
		//匹配AuthDataCode
		//参数：isExact是否精确匹配
		//isAllControl是否必须全部匹配relAuth才能受控
		private Hashtable GetMatchingAuthDataCode(bool isExact, bool isAllControl, AuthRelationCollection relAuths, 
			AuthDataCollection auths, int iDigit, ref bool isAll)
		{
			// Runs one query per AuthData, fetching the rows of the login user (bGroup = 0) and of
			// the groups the user belongs to. For relations with isReturnValue set, it collects a
			// ModuleAuth from the cAuths column, keyed by that row's code array. With isExact
			// false, one relation with no rows ends everything with an empty table. A relation
			// that has rows but no returned values sets isAll.
			AuthRelation curRelAuth = new AuthRelation();
			if (relAuths.Count == 1)
				curRelAuth = relAuths[0];
			// Exact matching always requires every relation to apply, so the later isAll shortcut
			// can only fire when both flags are false.
			if (isExact) isAllControl = true;
			string userId = this.GetLoginData().UserID;
			// The user's own rows are always read with bGroup = 0. Group rows come in through the
			// membership subquery instead.
			bool bGroup = false;
			// string[] keys would otherwise compare by reference; the structural comparer makes
			// Contains at the dedup step compare array contents.
			Hashtable retHt = new Hashtable(StructuralComparisons.StructuralEqualityComparer);
			//以父本的概念去查询权限表
			try
			{
				// Opened once for the whole loop and closed in finally, including on the early
				// returns.
				this.Transaction.Open();
				foreach (AuthData auth in auths)
				{
					curRelAuth = relAuths[auth.RelAuthID];
					ArrayList results = new ArrayList();
					SqlCommand cmd = this.Transaction.NewCommand();
					string sql = "";
					string sqlOrder = "";
					// The first part selects the user's own rows. The union part adds rows stored
					// under any group ID linked to the user through UA_Group, UA_Role and UA_User,
					// with bGroup = 1.
					sql += "select * from BG_AuthData where cUserID = @cUserID and bGroup=@bGroup\n";
					sqlOrder += "\n union\nselect distinct * from BG_AuthData\nwhere (cUserID in (SELECT ufsystem.dbo.UA_Group.cGroup_Id FROM ufsystem.dbo.UA_Group INNER JOIN \n" +
                   "                   ufsystem.dbo.UA_Role ON ufsystem.dbo.UA_Group.cGroup_Id = ufsystem.dbo.UA_Role.cGroup_Id INNER JOIN \n                   ufsystem.dbo.UA_User ON ufsystem.dbo.UA_Role.cUser_Id = ufsystem.dbo.UA_User.cUser_Id \n                   WHERE ufsystem.dbo.UA_User.cUser_Id = @cUserID)\n" +
                   "   and bGroup = 1)";

					// A code filter is added only when both key and code are non-empty. An empty
					// code therefore matches every code in that slot, which is how a blank key
					// returns all of its codes.
					if (auth.AuthKey1 != "" && auth.AuthCode1 != "")
					{
						sql += " and cAuthCode1=@cAuthCode1";
						sqlOrder += " and cAuthCode1=@cAuthCode1";
					}
					if (auth.AuthKey2 != "" && auth.AuthCode2 != "")
					{
						sql += " and cAuthCode2=@cAuthCode2";
						sqlOrder += " and cAuthCode2=@cAuthCode2";
					}
					if (auth.AuthKey3 != "" && auth.AuthCode3 != "")
					{
						sql += " and cAuthCode3=@cAuthCode3";
						sqlOrder += " and cAuthCode3=@cAuthCode3";
					}
					if (auth.AuthKey4 != "" && auth.AuthCode4 != "")
					{
						sql += " and cAuthCode4=@cAuthCode4";
						sqlOrder += " and cAuthCode4=@cAuthCode4";
					}
					sql += " and cRelAuthID=@cRelAuthID";
					sqlOrder += " and cRelAuthID=@cRelAuthID";

					// iDigit is a 0-based flag position and SQL substring is 1-based. For example,
					// iDigit 3 checks substring(cAuths,4,1) = 1. A negative iDigit keeps rows
					// regardless of flags.
					if (iDigit >= 0)
					{
						sql = sql + " and substring(cAuths," + (iDigit + 1) + ",1) = 1";
						sqlOrder = sqlOrder + " and substring(cAuths," + (iDigit + 1) + ",1) = 1";
					}
					cmd.CommandText = sql + sqlOrder;
					//后面的SQL需要预算单位（组织机构）和预算项目编码
					cmd.Parameters.Add(cUserID_Parm, SqlDbType.NVarChar, 20);
					cmd.Parameters.Add(bGroup_Parm, SqlDbType.Bit, 1);
					cmd.Parameters.Add(cRelAuthID_Parm, SqlDbType.UniqueIdentifier, 16);
					cmd.Parameters.Add(cAuthCode1_Parm, SqlDbType.NVarChar, 90);
					cmd.Parameters.Add(cAuthCode2_Parm, SqlDbType.NVarChar, 90);
					cmd.Parameters.Add(cAuthCode3_Parm, SqlDbType.NVarChar, 90);
					cmd.Parameters.Add(cAuthCode4_Parm, SqlDbType.NVarChar, 90);

					cmd.Parameters[cUserID_Parm].Value = userId;
					cmd.Parameters[bGroup_Parm].Value = bGroup;
					cmd.Parameters[cRelAuthID_Parm].Value = new Guid(auth.RelAuthID);
					cmd.Parameters[cAuthCode1_Parm].Value = auth.AuthCode1;
					cmd.Parameters[cAuthCode2_Parm].Value = auth.AuthCode2;
					cmd.Parameters[cAuthCode3_Parm].Value = auth.AuthCode3;
					cmd.Parameters[cAuthCode4_Parm].Value = auth.AuthCode4;
					SqlDataReader dr = cmd.ExecuteReader();
					// i counts every row read, including rows of relations that do not return
					// values; the checks after the loop depend on this count.
					int i = 0;
					while (dr.Read())
					{
						i++;
						if (curRelAuth.isReturnValue)
						{
							AuthData tmpAuthData = this.BindAuthData(dr);
							tmpAuthData.Auths = this.DealSpecialAuthString(curRelAuth, tmpAuthData.Auths);
							// A relation with Count 0 still yields a one-element key array.
							// Example: an Item+Organ relation gives {GetCodes(0), GetCodes(1)}.
							int iCodeNum = curRelAuth.Count;
							if (iCodeNum == 0)
								iCodeNum = 1;
							string[] strCodeArray = new string[iCodeNum];
							for (int iDealCode = 0; iDealCode < iCodeNum; iDealCode++)
							{
								strCodeArray[iDealCode] = tmpAuthData.GetCodes(iDealCode);
							}
							// The first row for a code array wins; later rows with the same codes
							// are not merged.
							if (!retHt.Contains(strCodeArray))
								retHt.Add(strCodeArray, new ModuleAuth(dr[cAuths_Field].ToString()));
						}
					}
					dr.Close();
					//不是精确匹配时，没有查到权限则返回空结果
					if (!isExact && i == 0)
						return new Hashtable();
					// A relation whose code was given (isReturnValue false) and that has rows
					// means the user holds rights on that code, so no restriction is returned.
					if (!isExact && !isAllControl && i > 0)
					{
						if (!curRelAuth.isReturnValue)
						{
							isAll = true;
							return new Hashtable();
						}
					}
				}
				return retHt;
			}
			catch (Exception e)
			{
				throw e;
			}
			//操作结束：关闭数据库连接
			finally
			{
				// Runs after every return and every rethrow, so each Open in this method is
				// matched by a Close.
				this.Transaction.Close();
			}
		}
		//处理特殊档案类型的权限：当受控对象只是组织机构，或者是项目（及项目和组织机构）时，
		//对不受控的权限位置1
		private string DealSpecialAuthString(AuthRelation relAuth, string retStr)
		{
			//如果查询的受控对象是组织机构档案
			if (relAuth.Count == 1 && relAuth.RelAuthKey1 == "Organ")
			{
				// Organ-only relation without BudgetMaking: the first 12 flags are forced to 1.
				// Example: "0000000000000000" becomes "1111111111110000". The input needs at least
				// 12 characters for Substring(12).
				if (!relAuth.BudgetMaking)
				{
                    // Flags 0-11 are the positions this code ties to BudgetMaking.
                    retStr = "111111111111" + retStr.Substring(12);
                }
				if (!relAuth.BudgetControl)
				{
					// Without BudgetControl, flags 12 and 13 are forced to 1. This needs at least
					// 14 characters.
					retStr = retStr.Substring(0, 12) + "11" + retStr.Substring(14);
				}
			}
			//如果查询的受控对象是项目档案，或者是项目和组织机构档案
			if ((relAuth.Count == 1 && relAuth.RelAuthKey1 == "Item") ||
				(relAuth.Count == 2 && relAuth.RelAuthKey1 == "Item" && relAuth.RelAuthKey2 == "Organ"))
			{
				// For an Item-only or Item+Organ relation without BudgetItem, flags 14-15 become
				// 1.
				if (!relAuth.BudgetItem)
				{
					// Everything after index 15 is dropped, so the result is exactly 16 characters
					// whatever the input length was.
					retStr = retStr.Substring(0, 14) + "11";
				}
				if (!relAuth.BudgetControl)
				{
					retStr = retStr.Substring(0, 12) + "11" + retStr.Substring(14);
				}
			}
			return retStr;
		}
		//不同的查询条件返回是否受控
		private bool GetIsControlled(AuthRelation relAuth)
		{
			// Traced case by case. With ControlType 3 and BudgetItem false, the relation is
			// uncontrolled only when BudgetMaking is also false. With type 1 it is uncontrolled
			// when BudgetMaking is false, and with type 2 when BudgetControl is false. All other
			// combinations, including type 3 with BudgetItem true, return true.
			if (!relAuth.BudgetItem && iControlType == 3)//不考虑项目制单权限控制
			{
				if (!relAuth.BudgetMaking && !relAuth.BudgetItem)
					return false;
			}
			else if (!relAuth.BudgetMaking && iControlType == 1)//不考虑预算制单权限控制
			{
				return false;
			}
			else if (!relAuth.BudgetControl && iControlType == 2)//不考虑预算控制权限
			{
				return false;
			}
			return true;
		}
		//表构建器

		private SqlCommand GetLoadCmd()
		{
			// Rebuilt when nothing is cached, or when a SQL transaction now exists but the cached
			// command was created without one.
			if (mLoadCmd == null || (mLoadCmd.Transaction == null && this.Transaction.IsSqlTransactionExist))
			{
				//查询语句
				string sql = "select ";
				sql += "cUID,";
				sql += "cUserID,";
				sql += "bGroup,";
				sql += "cRelAuthID,";
				sql += "cAuthKey1,";
				sql += "cAuthCode1,";
				sql += "cAuthKey2,";
				sql += "cAuthCode2,";
				sql += "cAuthKey3,";
				sql += "cAuthCode3,";
				sql += "cAuthKey4,";
				sql += "cAuthCode4,";
				sql += "cAuths,";
				// Every column is appended with a trailing comma; this Remove drops the last comma
				// before FROM.
				sql = sql.Remove(sql.Length - 1, 1) + " from BG_AuthData";
				sql += " order by cAuthCode1,cAuthCode2,cAuthCode3,cAuthCode4";

				//创建查询方法
				mLoadCmd = this.Transaction.NewCommand();
				mLoadCmd.CommandType = CommandType.Text;
				mLoadCmd.CommandText = sql;
			}
			return mLoadCmd;
		}

		/// <summary>
		/// Loads a single row by cUID. The parameter is created once, and its value is replaced on
		/// every call.
		/// </summary>
		private SqlCommand GetLoadCmd(string uid)
		{
			if (mLoadByUIDCmd == null || (mLoadByUIDCmd.Transaction == null && this.Transaction.IsSqlTransactionExist))
			{
				//查询语句
				string sql = "select ";
				sql += "cUID,";
				sql += "cUserID,";
				sql += "bGroup,";
				sql += "cRelAuthID,";
				sql += "cAuthKey1,";
				sql += "cAuthCode1,";
				sql += "cAuthKey2,";
				sql += "cAuthCode2,";
				sql += "cAuthKey3,";
				sql += "cAuthCode3,";
				sql += "cAuthKey4,";
				sql += "cAuthCode4,";
				sql += "cAuths,";
				sql = sql.Remove(sql.Length - 1, 1) + " from BG_AuthData where cUID=@cUID";
				sql += " order by cAuthCode1,cAuthCode2,cAuthCode3,cAuthCode4";

				//创建查询方法
				mLoadByUIDCmd = this.Transaction.NewCommand();
				mLoadByUIDCmd.CommandType = CommandType.Text;
				mLoadByUIDCmd.CommandText = sql;
				//创建一个查询变量
				mLoadByUIDCmd.Parameters.Add(cUID_Parm, SqlDbType.UniqueIdentifier, 16);
			}
			// The value is set outside the build block, so a reused cached command always carries
			// the current uid.
			mLoadByUIDCmd.Parameters[cUID_Parm].Value = uid;
			return mLoadByUIDCmd;
		}

		/// <summary>
		/// Reads all rows stored for one user or group under one relation. GetAuthsByTerms uses it.
		/// </summary>
		private SqlCommand GetLoadCmd(string userID, string relAuthID, bool bGroup)
		{
			if (mLoadByParmsCmd == null || (mLoadByParmsCmd.Transaction == null && this.Transaction.IsSqlTransactionExist))
			{
				//查询语句
				string sql = "select ";
				sql += "cUID,";
				sql += "cUserID,";
				sql += "bGroup,";
				sql += "cRelAuthID,";
				sql += "cAuthKey1,";
				sql += "cAuthCode1,";
				sql += "cAuthKey2,";
				sql += "cAuthCode2,";
				sql += "cAuthKey3,";
				sql += "cAuthCode3,";
				sql += "cAuthKey4,";
				sql += "cAuthCode4,";
				sql += "cAuths,";
				sql = sql.Remove(sql.Length - 1, 1) + " from BG_AuthData where cUserID=@cUserID and cRelAuthID=@cRelAuthID and bGroup=@bGroup";
				sql += " order by cAuthCode1,cAuthCode2,cAuthCode3,cAuthCode4";

				//创建查询方法
				mLoadByParmsCmd = this.Transaction.NewCommand();
				mLoadByParmsCmd.CommandType = CommandType.Text;
				mLoadByParmsCmd.CommandText = sql;
				//创建三个查询变量
				mLoadByParmsCmd.Parameters.Add(cUserID_Parm, SqlDbType.NVarChar, 20);
				mLoadByParmsCmd.Parameters.Add(cRelAuthID_Parm, SqlDbType.UniqueIdentifier, 16);
				mLoadByParmsCmd.Parameters.Add(bGroup_Parm, SqlDbType.Bit, 1);

			}
			mLoadByParmsCmd.Parameters[cUserID_Parm].Value = userID;
			// new Guid throws FormatException when relAuthID is not a GUID string, before any
			// query runs.
			mLoadByParmsCmd.Parameters[cRelAuthID_Parm].Value = new Guid(relAuthID);
			mLoadByParmsCmd.Parameters[bGroup_Parm].Value = bGroup;
			return mLoadByParmsCmd;
		}
		/// <summary>
		/// Reads every user's and group's row under one relation, in code order.
		/// </summary>
		private SqlCommand GetLoadCmdByRelAuthID(string relAuthID)
		{
			if (mLoadByRelAuthIDCmd == null || (mLoadByRelAuthIDCmd.Transaction == null && this.Transaction.IsSqlTransactionExist))
			{
				//查询语句
				string sql = "select ";
				sql += "cUID,";
				sql += "cUserID,";
				sql += "bGroup,";
				sql += "cRelAuthID,";
				sql += "cAuthKey1,";
				sql += "cAuthCode1,";
				sql += "cAuthKey2,";
				sql += "cAuthCode2,";
				sql += "cAuthKey3,";
				sql += "cAuthCode3,";
				sql += "cAuthKey4,";
				sql += "cAuthCode4,";
				sql += "cAuths,";
				sql = sql.Remove(sql.Length - 1, 1) + " from BG_AuthData where  cRelAuthID=@cRelAuthID";
				sql += " order by cAuthCode1,cAuthCode2,cAuthCode3,cAuthCode4";

				//创建查询方法
				mLoadByRelAuthIDCmd = this.Transaction.NewCommand();
				mLoadByRelAuthIDCmd.CommandType = CommandType.Text;
				mLoadByRelAuthIDCmd.CommandText = sql;
				//创建一个查询变量
				mLoadByRelAuthIDCmd.Parameters.Add(cRelAuthID_Parm, SqlDbType.UniqueIdentifier, 16);
			}
			mLoadByRelAuthIDCmd.Parameters[cRelAuthID_Parm].Value = new Guid(relAuthID);
			return mLoadByRelAuthIDCmd;

		}

		/// <summary>
		/// The parameters are created without values; Update fills them before executing.
		/// </summary>
		private SqlCommand GetDeleteByParmsCmd()
		{
			if (mDeleteByParmsCmd == null || (mDeleteByParmsCmd.Transaction == null && this.Transaction.IsSqlTransactionExist))
			{
				//查询语句
				string sql = "delete ";
				sql += " from BG_AuthData where cUserID=@cUserID and cRelAuthID=@cRelAuthID and bGroup=@bGroup";

				//创建查询方法
				mDeleteByParmsCmd = this.Transaction.NewCommand();
				mDeleteByParmsCmd.CommandType = CommandType.Text;
				mDeleteByParmsCmd.CommandText = sql;
				mDeleteByParmsCmd.Parameters.Add(cUserID_Parm, SqlDbType.NVarChar, 20);
				mDeleteByParmsCmd.Parameters.Add(cRelAuthID_Parm, SqlDbType.UniqueIdentifier, 16);
				mDeleteByParmsCmd.Parameters.Add(bGroup_Parm, SqlDbType.Bit, 1);
			}
			return mDeleteByParmsCmd;
		}
		/// <summary>
		/// cUID is not in the column list, so the new row's cUID comes from the table itself.
		/// Parameter values are set by Update for each row.
		/// </summary>
		private SqlCommand GetInsertCmd()
		{
			if (mInsertCmd == null || (mInsertCmd.Transaction == null && this.Transaction.IsSqlTransactionExist))
			{
				//查询语句
				string sql = "insert into BG_AuthData(";
				sql += "cUserID,";
				sql += "bGroup,";
				sql += "cRelAuthID,";
				sql += "cAuthKey1,";
				sql += "cAuthCode1,";
				sql += "cAuthKey2,";
				sql += "cAuthCode2,";
				sql += "cAuthKey3,";
				sql += "cAuthCode3,";
				sql += "cAuthKey4,";
				sql += "cAuthCode4,";
				sql += "cAuths,";
				// The same trailing-comma removal is used for both the column list and the values
				// list.
				sql = sql.Remove(sql.Length - 1, 1) + ") values(";
				sql += "@cUserID,";
				sql += "@bGroup,";
				sql += "@cRelAuthID,";
				sql += "@cAuthKey1,";
				sql += "@cAuthCode1,";
				sql += "@cAuthKey2,";
				sql += "@cAuthCode2,";
				sql += "@cAuthKey3,";
				sql += "@cAuthCode3,";
				sql += "@cAuthKey4,";
				sql += "@cAuthCode4,";
				sql += "@cAuths,";
				sql = sql.Remove(sql.Length - 1, 1) + ")";
				//创建查询方法
				mInsertCmd = this.Transaction.NewCommand();
				mInsertCmd.CommandType = CommandType.Text;
				mInsertCmd.CommandText = sql;
				mInsertCmd.Parameters.Add(cUserID_Parm, SqlDbType.NVarChar, 20);
				mInsertCmd.Parameters.Add(bGroup_Parm, SqlDbType.Bit, 1);
				mInsertCmd.Parameters.Add(cRelAuthID_Parm, SqlDbType.UniqueIdentifier, 16);
				mInsertCmd.Parameters.Add(cAuthKey1_Parm, SqlDbType.NVarChar, 20);
				mInsertCmd.Parameters.Add(cAuthCode1_Parm, SqlDbType.NVarChar, 90);
				mInsertCmd.Parameters.Add(cAuthKey2_Parm, SqlDbType.NVarChar, 20);
				mInsertCmd.Parameters.Add(cAuthCode2_Parm, SqlDbType.NVarChar, 90);
				mInsertCmd.Parameters.Add(cAuthKey3_Parm, SqlDbType.NVarChar, 20);
				mInsertCmd.Parameters.Add(cAuthCode3_Parm, SqlDbType.NVarChar, 90);
				mInsertCmd.Parameters.Add(cAuthKey4_Parm, SqlDbType.NVarChar, 20);
				mInsertCmd.Parameters.Add(cAuthCode4_Parm, SqlDbType.NVarChar, 90);
				mInsertCmd.Parameters.Add(cAuths_Parm, SqlDbType.NVarChar, 20);
			}
			return mInsertCmd;
		}
		# endregion

		#region "Database Operations"
		//绑定权限数据
		private AuthData BindAuthData(SqlDataReader dr)
		{
			// Null columns become "" through Convert.ToString, so callers see empty keys and codes
			// rather than DBNull.
			AuthData authData = new AuthData();
			authData.UID = Convert.ToString(dr[cUID_Field]);
			authData.UserID = Convert.ToString(dr[cUserID_Field]);
			authData.IsGroup = Convert.ToBoolean(dr[bGroup_Field]);
			authData.RelAuthID = Convert.ToString(dr[cRelAuthID_Field]);
			authData.AuthKey1 = Convert.ToString(dr[cAuthKey1_Field]);
			authData.AuthCode1 = Convert.ToString(dr[cAuthCode1_Field]);
			authData.AuthKey2 = Convert.ToString(dr[cAuthKey2_Field]);
			authData.AuthCode2 = Convert.ToString(dr[cAuthCode2_Field]);
			authData.AuthKey3 = Convert.ToString(dr[cAuthKey3_Field]);
			authData.AuthCode3 = Convert.ToString(dr[cAuthCode3_Field]);
			authData.AuthKey4 = Convert.ToString(dr[cAuthKey4_Field]);
			authData.AuthCode4 = Convert.ToString(dr[cAuthCode4_Field]);
			authData.Auths = Convert.ToString(dr[cAuths_Field]);
			return authData;
		}
		//绑定基本权限数据
		private Auth BindAuth(SqlDataReader dr)
		{
			// Maps a BG_Auth row. iDigit is the flag's index in cAuths, and bEndGrade marks the
			// flags that count toward the string length.
			Auth auth = new Auth();
			auth.AuthID = Convert.ToString(dr["cAuthID"]);
			auth.AuthName = Convert.ToString(dr["cAuthName"]);
			auth.SupAuthID = Convert.ToString(dr["cSupAuthID"]);
			auth.Order = Convert.ToInt32(dr["iOrder"]);
			auth.Digit = Convert.ToInt32(dr["iDigit"]);
			auth.IsEndGrade = Convert.ToBoolean(dr["bEndGrade"]);
			auth.FlowObj = Convert.ToInt32(dr["iFlowObj"]);
			return auth;
		}


		//查询，根据用户ID、关系关键字和是否为分组，并返回受控对象对于该用户的状态，如预算制单权限等
		public AuthDataCollection GetAuthsByTerms(string userID, string relAuthID, bool bGroup)
		{
			// Reads everything before Close, so the returned collection does not depend on an open
			// reader.
			AuthDataCollection authdataColl = new AuthDataCollection();
			this.Transaction.Open();
			try
			{
				SqlDataReader dr = this.GetLoadCmd(userID, relAuthID, bGroup).ExecuteReader();
				while (dr.Read())
				{
					AuthData authdata = this.BindAuthData(dr);
					authdataColl.Add(authdata);
				}
				dr.Close();
			}
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				this.Transaction.Close();
			}
			return authdataColl;
		}
		//查找所有受控对象关系
		public AuthDataCollection GetAuthsByRelAuthID(string relAuthID)
		{
			// Also called inside RegulateAuthData, which has opened the transaction already.
			AuthDataCollection authdataColl = new AuthDataCollection();
			this.Transaction.Open();
			try
			{
				SqlDataReader dr = this.GetLoadCmdByRelAuthID(relAuthID).ExecuteReader();
				while (dr.Read())
				{
					AuthData authdata = this.BindAuthData(dr);
					authdataColl.Add(authdata);
				}
				dr.Close();
			}
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				this.Transaction.Close();
			}
			return authdataColl;
		}
		//调整所有受控对象的权限
		public bool RegulateAuthData(int iControl, string relAuthID, bool isHaveAuth)
		{
			// Sets or clears every flag of one flow object (iControl) in every row of the
			// relation, one UPDATE per row by cUID. No Begin is called here, unlike Update.
			try
			{
				this.Transaction.Open();

				//获取authcode的位置
				ArrayList digits = this.GetDigits(iControl);
				//获取受控对象信息
				AuthDataCollection auths = this.GetAuthsByRelAuthID(relAuthID);
				//批量调整所有受控对象
				foreach (AuthData auth in auths)
				{
					// Example: auths "0000", digits [0,2], isHaveAuth true → "1010".
					string retAuth = auth.Auths;
					//更新
					retAuth = this.RegulateAuths(digits, retAuth, isHaveAuth);
					string sql = "UPDATE BG_AuthData SET cAuths = @cAuths WHERE cUID = @cUID";
					SqlCommand cmd = this.Transaction.NewCommand();
					cmd.CommandText = sql;
					cmd.Parameters.Add(cAuths_Parm, SqlDbType.NVarChar, 20).Value = retAuth;
					// cUID is passed as NVarChar here, while the load commands bind it as
					// UniqueIdentifier.
					cmd.Parameters.Add(cUID_Parm, SqlDbType.NVarChar, 50).Value = auth.UID;
					cmd.ExecuteNonQuery();
				}
				return true;
			}
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				this.Transaction.Close();
			}
		}
		//获取权限的位数
		public ArrayList GetDigits(int control)
		{
			// Returns the cAuths indexes of the end-grade flags whose iFlowObj equals control. The
			// list is empty when none match.
			this.Transaction.Open();
			try
			{
				ArrayList digits = new ArrayList();
				// control is an int, so it is written straight into the SQL text.
				string sql = "SELECT iDigit FROM BG_Auth WHERE bEndGrade = 1 and iFlowObj=" + control.ToString();
				SqlCommand cmd = this.Transaction.NewCommand();
				cmd.CommandText = sql;
				SqlDataReader dr = cmd.ExecuteReader();
				while (dr.Read())
				{
					digits.Add(Convert.ToInt32(dr["iDigit"]));
				}
				dr.Close();
				return digits;
			}
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				this.Transaction.Close();
			}
		}
		//调整auth，用于批量修改
		private string RegulateAuths(ArrayList digits, string authStr, bool isHaveAuth)
		{
			// Each listed index is overwritten with "1" or "0" from Convert.ToInt16(bool). Every
			// index has to be below the string length, or Substring throws.
			string retStr = authStr;
			foreach (int i in digits)
			{
				// Index 0 has no prefix to keep, so only the tail after it is appended.
				if (i == 0)
					retStr = Convert.ToInt16(isHaveAuth).ToString() + retStr.Substring(i + 1);
				else
					retStr = retStr.Substring(0, i) + Convert.ToInt16(isHaveAuth).ToString() + retStr.Substring(i + 1);
			}
			return retStr;
		}
		//根据AuthID获取AuthCode
		public Auth GetAuthByAuthID(string authID)
		{
			this.Transaction.Open();
			try
			{
				// When no row matches, a new empty Auth is returned instead of null.
				Auth authCode = new Auth();
				string sql = "SELECT * FROM BG_Auth WHERE cAuthID = @cAuthID";
				SqlCommand cmd = this.Transaction.NewCommand();
				cmd.CommandText = sql;
				cmd.Parameters.Add("@cAuthID", SqlDbType.NVarChar, 50).Value = (object)authID ?? DBNull.Value;
				SqlDataReader dr = cmd.ExecuteReader();
				if (dr.Read())
				{
					authCode = BindAuth(dr);
				}
				dr.Close();
				return authCode;
			}
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				this.Transaction.Close();
			}
		}
		//根据AuthDigit获取Auth
		public Auth GetAuthByDigit(string authDigit)
		{
			this.Transaction.Open();
			try
			{
				Auth authCode = new Auth();
				string sql = "SELECT * FROM BG_Auth WHERE iDigit = @iDigit";
				SqlCommand cmd = this.Transaction.NewCommand();
				cmd.CommandText = sql;
				// The digit is sent as NVarChar and compared against the iDigit column; only the
				// first row read is used.
				cmd.Parameters.Add("@iDigit", SqlDbType.NVarChar, 20).Value = (object)authDigit ?? DBNull.Value;
				SqlDataReader dr = cmd.ExecuteReader();
				if (dr.Read())
				{
					authCode = BindAuth(dr);
				}
				dr.Close();
				return authCode;
			}
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				this.Transaction.Close();
			}
		}
		//根据AuthDigit获取AuthID
		public string GetAuthIDByAuthDigit(int authDigit)
		{
			this.Transaction.Open();
			try
			{
				// Returns "" when no BG_Auth row has that digit.
				string authID = "";
				string sql = "SELECT cAuthID FROM BG_Auth WHERE iDigit =" + authDigit.ToString();
				SqlCommand cmd = this.Transaction.NewCommand();
				cmd.CommandText = sql;
				SqlDataReader dr = cmd.ExecuteReader();
				if (dr.Read())
				{
					authID = dr["cAuthID"].ToString();
				}
				dr.Close();
				return authID;
			}
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				this.Transaction.Close();
			}
		}
		//根据AuthID获取AuthDigit
		public int GetAuthDigitByAuthID(string authCode)
		{
			this.Transaction.Open();
			try
			{
				// Returns 0 both when the ID is missing and when the flag is at index 0.
				int authCodeDigit = 0;
				string sql = "SELECT iDigit FROM BG_Auth WHERE cAuthID = @cAuthID";
				SqlCommand cmd = this.Transaction.NewCommand();
				cmd.CommandText = sql;
				cmd.Parameters.Add("@cAuthID", SqlDbType.NVarChar, 50).Value = (object)authCode ?? DBNull.Value;
				SqlDataReader dr = cmd.ExecuteReader();
				if (dr.Read())
				{
					authCodeDigit = Convert.ToInt32(dr["iDigit"]);
				}
				dr.Close();
				return authCodeDigit;
			}
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				this.Transaction.Close();
			}
		}
		//占位
		public string GetAuthString(int num)
		{
			this.Transaction.Open();
			try
			{
				// The string length equals the number of end-grade flags. Example: 16 flags and
				// num 1 give sixteen "1"s. The lookups use 1 for full rights and 0 for none.
				int count = 0;
				string sql = "SELECT Count(*) FROM BG_Auth WHERE bEndGrade = 1";
				SqlCommand cmd = this.Transaction.NewCommand();
				cmd.CommandText = sql;
				SqlDataReader dr = cmd.ExecuteReader();
				if (dr.Read())
				{
					count = Convert.ToInt32(dr[0]);
				}
				dr.Close();
				string auth = "";
				// num is an int appended as text, so each pass adds its decimal digits.
				for (int i = 0; i < count; i++)
				{
					auth += num;
				}
				return auth;
			}
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				this.Transaction.Close();
			}
		}
		//获取权限码列表
		public ArrayList GetAllAuthCodes()
		{
			this.Transaction.Open();
			try
			{
				// Order follows whatever the server returns, since the query has no ORDER BY.
				ArrayList codes = new ArrayList();
				string sql = "SELECT cAuthID FROM BG_Auth WHERE bEndGrade = 1";
				SqlCommand cmd = this.Transaction.NewCommand();
				cmd.CommandText = sql;
				SqlDataReader dr = cmd.ExecuteReader();
				while (dr.Read())
				{
					codes.Add(dr["cAuthID"].ToString());
				}
				dr.Close();
				return codes;
			}
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				this.Transaction.Close();
			}
		}
		#endregion

		#region	"Public Methods"
		/// <summary>
		/// 根据用户的AuthKey-AuthCode键值对列表返回ModuleAuth，并考虑AuthUser的设置，得到最终的权限结果
		/// </summary>
		/// <param name="ht">AuthKey-AuthCode键值对列表</param>
		/// <returns>返回ModuleAuth权限字符串</returns>
		public ModuleAuth GetModuleAuth(Hashtable ht)
		{
			// Same matching as GetAuthDataCode, but returns one combined flag string for
			// AuthUserID rather than a table of codes, and does not check GetIsControlled.
			AuthData auth = new AuthData();
			SortedList list = new SortedList();
			foreach (string key in ht.Keys)
			{
				list.Add(key, ht[key].ToString());
			}
			// This has to run before the "" entry is added, because that entry would change
			// list.Count.
			AuthRelation relAuthObj = GetAuthRelationByKeys(list);
			if (relAuthObj != null)
			{
				// Same temporary "" entry as in GetAuthDataCode, so unused key slots read as "".
				list.Add("", "");
				auth.RelAuthID = relAuthObj.RelAuthID;
				auth.AuthKey1 = relAuthObj.RelAuthKey1;
				auth.AuthCode1 = list[relAuthObj.RelAuthKey1].ToString();
				auth.AuthKey2 = relAuthObj.RelAuthKey2;
				auth.AuthCode2 = list[relAuthObj.RelAuthKey2].ToString();
				auth.AuthKey3 = relAuthObj.RelAuthKey3;
				auth.AuthCode3 = list[relAuthObj.RelAuthKey3].ToString();
				auth.AuthKey4 = relAuthObj.RelAuthKey4;
				auth.AuthCode4 = list[relAuthObj.RelAuthKey4].ToString();
				list.Remove("");
				return GetExactModuleAuth(relAuthObj, auth);
			}
			else
			{
				// When no single-key relation matches any passed key, every flag is granted.
				ArrayList relAuths = GetSingleAuthRelationByKeys(list);
				if (relAuths.Count == 0)
				{
					string moduleAuth = GetAuthString(1);
					return new ModuleAuth(moduleAuth);
				}
				ArrayList authList = new ArrayList();
				foreach (AuthRelation relAuth in relAuths)
				{
					auth = new AuthData();
					auth.RelAuthID = relAuth.RelAuthID;
					auth.AuthKey1 = relAuth.RelAuthKey1;
					auth.AuthCode1 = list[relAuth.RelAuthKey1].ToString();
					authList.Add(auth);
				}
				return GetCombinModuleAuth(relAuths, authList);
			}
		}
		//开始权限设置时动态返回权限代码
		public ModuleAuth GetExactModuleAuth(AuthRelation relAuth, AuthData auth)
		{
			// Group IDs skip the administrator lookup; an administrator user gets every flag.
			if (AuthUserIsGroup)
				return new ModuleAuth(GetAuth(AuthUserID, true, relAuth, auth));
			else
			{
			    // GetAllUsers is indexed by AuthUserID, so that ID has to exist in the returned
			    // user set.
			    string maStr = new UserAccess(GetLoginData(), this.Transaction).GetAllUsers()[AuthUserID].IsAdmin ? GetAuthString(1) :
					GetAuth(AuthUserID, false, relAuth, auth);
				return new ModuleAuth(maStr);
			}
		}
		//开始权限设置时动态返回权限代码
		public ModuleAuth GetCombinModuleAuth(ArrayList relAuths, ArrayList auths)
		{
			// Same decision as GetExactModuleAuth, but it feeds several single-key relations into
			// the combining GetAuth.
			if (AuthUserIsGroup)
				return new ModuleAuth(GetAuth(AuthUserID, true, relAuths, auths));
			else
			{
				string maStr = new UserAccess(GetLoginData(), this.Transaction).GetAllUsers()[AuthUserID].IsAdmin ? GetAuthString(1) :
					GetAuth(AuthUserID, false, relAuths, auths);
				return new ModuleAuth(maStr);
			}
		}
		//精确匹配
		public AuthRelation GetAuthRelationByKeys(SortedList list)
		{
			// Relations are scanned in the order GetAuthRelations returns them, and the first
			// match wins.
			AuthRelationAccess access = new AuthRelationAccess(GetLoginData(), this.Transaction);
			ArrayList relAuthObjs = access.GetAuthRelations();
			AuthRelation retObj = null;
			foreach (AuthRelation relObj in relAuthObjs)
			{
				// Together with IsMatched this is a set match: the same number of keys, and all
				// relation keys present.
				if (relObj.Count == list.Count)
					if (IsMatched(relObj, list))
					{
						retObj = relObj;
						break;
					}
			}
			return retObj;
		}
		//隶属匹配
		public ArrayList GetSingleAuthRelationByKeys(SortedList list)
		{
			AuthRelationAccess access = new AuthRelationAccess(GetLoginData(), this.Transaction);
			ArrayList relAuthObjs = access.GetAuthRelations();
			ArrayList retObjs = new ArrayList();
			// Only one-key relations are considered, even if a multi-key relation covers some of
			// the passed keys.
			foreach (AuthRelation relObj in relAuthObjs)
			{
				if (relObj.Count == 1)
					if (list.Contains(relObj.RelAuthKey1))
					{
						retObjs.Add(relObj);
					}
			}
			return retObjs;
		}
		//判断是否和传入的权限设置代码相吻合
		public Boolean IsMatched(AuthRelation relAuth, SortedList list)
		{
			// Counts the relation's non-empty keys found in the list. Example: relation Item,
			// Organ with Count 2 and list {Item, Organ} gives count 2, so true.
			int count = 0;
			//判断是否匹配
			if (relAuth.RelAuthKey1 != "")
			{
				if (list.Contains(relAuth.RelAuthKey1)) count++;
			}
			if (relAuth.RelAuthKey2 != "")
			{
				if (list.Contains(relAuth.RelAuthKey2)) count++;
			}
			if (relAuth.RelAuthKey3 != "")
			{
				if (list.Contains(relAuth.RelAuthKey3)) count++;
			}
			if (relAuth.RelAuthKey4 != "")
			{
				if (list.Contains(relAuth.RelAuthKey4)) count++;
			}
			// The match depends on relAuth.Count agreeing with the number of non-empty key slots.
			if (count == relAuth.Count)
				return true;
			else
				return false;
		}

		//通过登录用户ID、是否组、关系对象、权限数据对象获取权限
		public string GetAuth(string userID, bool IsGroup, AuthRelation relAuth, AuthData auth)
		{
			// Reads every distinct cAuths for userID under the relation, plus group rows linked to
			// userID through the membership join. It ORs them together, or uses all zeros when
			// none exist, then applies DealSpecialAuthString.
			ArrayList auths = new ArrayList();
			string sql = "";
			string sqlorder = "";
			try
			{
				// 连接数据库
				Transaction.Open();

				SqlCommand command = this.Transaction.NewCommand();
				// 设置SQL语句
				sql += "select distinct cAuths from BG_AuthData where cUserID=@cUserID and bGroup=@bGroup";
				sqlorder += " union select distinct cAuths from BG_AuthData where (cUserID in ";
				sqlorder += " (SELECT ufsystem.dbo.UA_Group.cGroup_Id FROM ufsystem.dbo.UA_Group INNER JOIN ";
				sqlorder += " ufsystem.dbo.UA_Role ON ufsystem.dbo.UA_Group.cGroup_Id = ufsystem.dbo.UA_Role.cGroup_Id INNER ";
				sqlorder += " JOIN ufsystem.dbo.UA_User ON ufsystem.dbo.UA_Role.cUser_Id = ufsystem.dbo.UA_User.cUser_Id ";
				sqlorder += " WHERE ufsystem.dbo.UA_User.cUser_Id = @cUserID) and bGroup=1)";

				// As in GetMatchingAuthDataCode, an empty code leaves that slot unfiltered.
				if (auth.AuthKey1 != "" && auth.AuthCode1 != "")
				{
					sql += " and cAuthCode1=@cAuthCode1";
					sqlorder += " and cAuthCode1=@cAuthCode1";
				}
				if (auth.AuthKey2 != "" && auth.AuthCode2 != "")
				{
					sql += " and cAuthCode2=@cAuthCode2";
					sqlorder += " and cAuthCode2=@cAuthCode2";
				}
				if (auth.AuthKey3 != "" && auth.AuthCode3 != "")
				{
					sql += " and cAuthCode3=@cAuthCode3";
					sqlorder += " and cAuthCode3=@cAuthCode3";
				}
				if (auth.AuthKey4 != "" && auth.AuthCode4 != "")
				{
					sql += " and cAuthCode4=@cAuthCode4";
					sqlorder += " and cAuthCode4=@cAuthCode4";
				}
				sql += " and cRelAuthID=@cRelAuthID";
				sqlorder += " and cRelAuthID=@cRelAuthID";
				// 设置SQL字符串
				command.CommandText = sql + sqlorder;
				// 加入后面语句执行需要的用户ID查询参数
				command.Parameters.Add(cUserID_Parm, SqlDbType.NVarChar, 20);
				// 加入后面语句执行需要的是否组查询参数
				command.Parameters.Add(bGroup_Parm, SqlDbType.Bit, 1);
				// 加入后面语句执行需要的受控ID查询参数
				command.Parameters.Add(cRelAuthID_Parm, SqlDbType.UniqueIdentifier, 16);
				// 加入后面语句执行需要的受控编码1查询参数
				command.Parameters.Add(cAuthCode1_Parm, SqlDbType.NVarChar, 90);
				// 加入后面语句执行需要的受控编码2查询参数
				command.Parameters.Add(cAuthCode2_Parm, SqlDbType.NVarChar, 90);
				// 加入后面语句执行需要的受控编码3查询参数
				command.Parameters.Add(cAuthCode3_Parm, SqlDbType.NVarChar, 90);
				command.Parameters.Add(cAuthCode4_Parm, SqlDbType.NVarChar, 90);
				// 设置后面语句执行需要的用户ID查询参数
				command.Parameters[cUserID_Parm].Value = userID;
				// 设置后面语句执行需要的组查询参数
				command.Parameters[bGroup_Parm].Value = IsGroup;
				// 设置后面语句执行需要的受控对象ID查询参数
				command.Parameters[cRelAuthID_Parm].Value = new Guid(auth.RelAuthID);
				// 设置后面语句执行需要的受控对象编码1查询参数
				command.Parameters[cAuthCode1_Parm].Value = auth.AuthCode1;
				// 设置后面语句执行需要的受控对象编码2查询参数
				command.Parameters[cAuthCode2_Parm].Value = auth.AuthCode2;
				// 设置后面语句执行需要的受控对象编码3查询参数
				command.Parameters[cAuthCode3_Parm].Value = auth.AuthCode3;
				command.Parameters[cAuthCode4_Parm].Value = auth.AuthCode4;
				// 执行数据库查找命令
				SqlDataReader dr = command.ExecuteReader();
				// 如果读到结果
				while (dr.Read())
				{
					// 存入数组列表
					auths.Add(dr[cAuths_Field].ToString());
				}
				dr.Close();
			}
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				//连接关闭

				Transaction.Close();
			}
			// Combining happens after Close; GetAuthString opens and closes on its own.
			string auth1 = "";
			if (auths.Count > 0)
			{
				auth1 = getMaxedAuth(auths);
			}
			else
			{
				// No row means no rights: one "0" per end-grade flag.
				auth1 = GetAuthString(0);
			}
			// Uncontrolled parts of the relation are still forced to 1 even when no row was found.
			return DealSpecialAuthString(relAuth, auth1);
		}
		public string GetAuth(string userID, bool IsGroup, ArrayList relAuths, ArrayList auths)
		{
			// Each AuthData in auths is resolved on its own; the per-relation strings are ANDed at
			// the end.
			ArrayList retAuth = new ArrayList();
			ArrayList remAuthObjs = new ArrayList();//里面存的是受控关键字

			//特殊类型档案：受控对象只有组织机构，或者只有项目和组织机构
			bool isSpecial = false;
			// remAuthObjs collects the distinct first keys, to detect the special Organ-only and
			// Item+Organ cases.
			foreach (AuthRelation relAuth in relAuths)
			{
				if (!remAuthObjs.Contains(relAuth.RelAuthKey1)) remAuthObjs.Add(relAuth.RelAuthKey1);
			}
			// Special when there is one relation keyed Organ, or two relations whose keys include
			// Item and Organ. In that case the key list is discarded, since only isSpecial is used
			// afterwards.
			if ((relAuths.Count == 1 && remAuthObjs.Contains("Organ")) || (relAuths.Count == 2 && remAuthObjs.Contains("Item")
				&& remAuthObjs.Contains("Organ")))
			{
				isSpecial = true;
				remAuthObjs.Clear();
				remAuthObjs = null;
			}

			try
			{
				// 连接数据库
				Transaction.Open();
				// One query per AuthData, filtered by user or group, relation, and cAuthCode1 when
				// key and code are both set.
				foreach (AuthData auth in auths)
				{

					ArrayList results = new ArrayList();
					SqlCommand command = this.Transaction.NewCommand();
					string sql = "";
					string sqlorder = "";
					// 设置SQL语句
					sql += "select distinct cAuths from BG_AuthData where cUserID=@cUserID and bGroup=@bGroup";
					sqlorder += " union select distinct cAuths from BG_AuthData where (cUserID in ";
					sqlorder += " (SELECT ufsystem.dbo.UA_Group.cGroup_Id FROM ufsystem.dbo.UA_Group INNER JOIN ";
					sqlorder += " ufsystem.dbo.UA_Role ON ufsystem.dbo.UA_Group.cGroup_Id = ufsystem.dbo.UA_Role.cGroup_Id INNER ";
					sqlorder += " JOIN ufsystem.dbo.UA_User ON ufsystem.dbo.UA_Role.cUser_Id = ufsystem.dbo.UA_User.cUser_Id ";
					sqlorder += " WHERE ufsystem.dbo.UA_User.cUser_Id = @cUserID) and bGroup=1)";

					// Only the first key and code are used here, because every AuthData on this
					// path comes from a single-key relation.
					if (auth.AuthKey1 != "" && auth.AuthCode1 != "")
					{
						sql += " and cAuthCode1=@cAuthCode1";
						sqlorder += " and cAuthCode1=@cAuthCode1";
					}
					sql += " and cRelAuthID=@cRelAuthID";
					sqlorder += " and cRelAuthID=@cRelAuthID";
					// 设置SQL字符串
					command.CommandText = sql + sqlorder;
					// 加入后面语句执行需要的用户ID查询参数
					command.Parameters.Add(cUserID_Parm, SqlDbType.NVarChar, 20);
					// 加入后面语句执行需要的是否组查询参数
					command.Parameters.Add(bGroup_Parm, SqlDbType.Bit, 1);
					// 加入后面语句执行需要的受控ID查询参数
					command.Parameters.Add(cRelAuthID_Parm, SqlDbType.UniqueIdentifier, 16);
					// 加入后面语句执行需要的受控编码1查询参数
					command.Parameters.Add(cAuthCode1_Parm, SqlDbType.NVarChar, 90);
					// 设置后面语句执行需要的用户ID查询参数
					command.Parameters[cUserID_Parm].Value = userID;
					// 设置后面语句执行需要的组查询参数
					command.Parameters[bGroup_Parm].Value = IsGroup;
					// 设置后面语句执行需要的受控对象ID查询参数
					command.Parameters[cRelAuthID_Parm].Value = new Guid(auth.RelAuthID);
					// 设置后面语句执行需要的受控对象编码1查询参数
					command.Parameters[cAuthCode1_Parm].Value = auth.AuthCode1.Replace("''", "'");
					// 执行数据库查找命令
					SqlDataReader dr = command.ExecuteReader();
					// 如果读到结果
					while (dr.Read())
					{
						// 存入数组列表
						results.Add(dr[cAuths_Field].ToString());
					}
					dr.Close();
					string auth1 = "";
					if (results.Count > 0)
					{
						auth1 = getMaxedAuth(results);
					}
					else
					{
						auth1 = GetAuthString(0);
					}

					// Each relation whose ID equals this AuthData's relation applies its own
					// special adjustment.
					foreach (AuthRelation relAuth in relAuths)
					{
						if (relAuth.RelAuthID == auth.RelAuthID)
						{
							auth1 = DealSpecialAuthString(relAuth, auth1);
						}
					}

					// A relation that grants nothing ends the whole call with all zeros, since the
					// final AND could only give zeros anyway. finally still closes the
					// transaction.
					if (auth1 == GetAuthString(0))
						return GetAuthString(0);
					//如果匹配受控对象有特殊之处并且权限控制时需要考虑对应关系
					if (isSpecial && auth.AuthKey1 == "Organ")
					{
						//制单权控制时，又设置制单权，输出权
						if (auth1.Substring(0, 1) == "1")
							auth1 = auth1.Substring(0, 14) + "1" + auth1.Substring(15);
						//当修改调整权时又设置制单权
						if ((auth1.Substring(1, 1) == "1" && iControlCorresponding == ControlCorrespondingEnum.Making) ||
							(auth1.Substring(7, 1) == "1" && iControlCorresponding == ControlCorrespondingEnum.Regulate))
							auth1 = auth1.Substring(0, 15) + "1" + auth1.Substring(16);
					}
					// Organ special case: flag 0 set forces flag 14. Flag 1 (with Making) or flag
					// 7 (with Regulate) forces flag 15. Each string needs at least 16 characters
					// for these Substring calls.
					retAuth.Add(auth1);
				}
			}
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				//连接关闭
				Transaction.Close();
			}
			// ANDs all per-relation strings. Example: "1100" and "1010" give "1000".
			return getMixedAuth(retAuth);
		}
		//返回最大值权限
		public string getMaxedAuth(ArrayList auths)
		{
			// OR across strings. Example: "1000" and "0010" give "1010". The length follows each
			// later string, so every string has to be no longer than the running result. An empty
			// list yields "".
			if (auths.Count > 0)
			{
				string auths0 = auths[0].ToString();
				for (int i = 1; i < auths.Count; i++)
				{
					string auth = auths[i].ToString();
					string tmpAuth = "";
					// A position is "0" only if both strings hold "0" there; any other character
					// counts as granted.
					for (int j = 0; j < auth.Length; j++)
					{
						if (auths0.Substring(j, 1) == "0" && auth.Substring(j, 1) == "0")
						{
							tmpAuth += "0";
						}
						else
							tmpAuth += "1";
					}
					auths0 = tmpAuth;
				}
				return auths0;
			}
			else
				return "";
		}
		//返回混合权限
		public string getMixedAuth(ArrayList auths)
		{
			// AND across strings, with the same length rules as getMaxedAuth. Example: "1010" and
			// "0011" give "0010".
			if (auths.Count > 0)
			{
				string auths0 = auths[0].ToString();
				for (int i = 1; i < auths.Count; i++)
				{
					string auth = auths[i].ToString();
					string tmpAuth = "";
					// A position is "1" only if both strings hold "1" there.
					for (int j = 0; j < auth.Length; j++)
					{
						if (auths0.Substring(j, 1) == "1" && auth.Substring(j, 1) == "1")
						{
							tmpAuth += "1";
						}
						else
							tmpAuth += "0";
					}
					auths0 = tmpAuth;
				}
				return auths0;
			}
			else
				return "";
		}
		//预算制单权查询档案
		public FormCollection GetFormsForMaking(string cUserId, bool bGroup)
		{
			// A non-group administrator gets every form through FormAccess. This admin lookup uses
			// GetUsers, not GetAllUsers.
			FormCollection retFormCollection = new FormCollection();
			if (!bGroup && new UserAccess(GetLoginData(), this.Transaction).GetUsers()[cUserId].IsAdmin)
				retFormCollection = new FormAccess(GetLoginData(), this.Transaction).GetForms();
			else
			{
				// If no relation is keyed Form alone or Form+Organ, forms are not restricted and
				// all of them are returned.
				AuthRelationAccess access = new AuthRelationAccess(GetLoginData(), this.Transaction);
				ArrayList retRelAuths = access.GetAuthRelations();
				//如果存在预算表的受控对象，就按权限查找档案，否则直接返回所有档案
				bool retb = false;
				foreach (AuthRelation relAuth1 in retRelAuths)
				{
					if ((relAuth1.Count == 1 && relAuth1.RelAuthKey1 == "Form") ||
						(relAuth1.Count == 2 && relAuth1.RelAuthKey1 == "Form" && relAuth1.RelAuthKey2 == "Organ"))
					{
						retb = true;
						break;
					}
				}
				// Only the forms' Code is filled in from cAuthCode1; names and other details are
				// not loaded.
				if (retb)
				{
					this.Transaction.Open();
					try
					{
						SqlCommand command = this.Transaction.NewCommand();
						//一些档案只设置了档案级权限，查询的时候也需要考虑进来
						command.CommandText = "select distinct cAuthCode1 from bg_AuthData where cUserID=@cUserID and bGroup=@bGroup and cRelAuthID in (select cRelAuthID from bg_AuthRelation where cRelAuthKey1 = 'Form')\n" +
							"union\n" +
							"select distinct cAuthCode1 from bg_AuthData where cUserID=@cUserID and bGroup=@bGroup and cRelAuthID in (select cRelAuthID from bg_AuthRelation " +
							" where cRelAuthKey1 = 'Form' and cRelAuthKey2 = 'Organ')\n" +
							"union\n" +
							" select distinct cAuthCode1 from bg_AuthData where cUserID in " +
							 " (SELECT ufsystem.dbo.UA_Group.cGroup_Id FROM ufsystem.dbo.UA_Group INNER JOIN " +
							 " ufsystem.dbo.UA_Role ON ufsystem.dbo.UA_Group.cGroup_Id = ufsystem.dbo.UA_Role.cGroup_Id INNER " +
							 " JOIN ufsystem.dbo.UA_User ON ufsystem.dbo.UA_Role.cUser_Id = ufsystem.dbo.UA_User.cUser_Id " +
							 " WHERE ufsystem.dbo.UA_User.cUser_Id = @cUserID) and bGroup=1 and cRelAuthID in (select cRelAuthID from " +
							"bg_AuthRelation where cRelAuthKey1 = 'Form')\n" +
							"union\n" +
							"select distinct cAuthCode1 from bg_AuthData where cUserID in " +
							 " (SELECT ufsystem.dbo.UA_Group.cGroup_Id FROM ufsystem.dbo.UA_Group INNER JOIN " +
							 " ufsystem.dbo.UA_Role ON ufsystem.dbo.UA_Group.cGroup_Id = ufsystem.dbo.UA_Role.cGroup_Id INNER " +
							 " JOIN ufsystem.dbo.UA_User ON ufsystem.dbo.UA_Role.cUser_Id = ufsystem.dbo.UA_User.cUser_Id " +
							 " WHERE ufsystem.dbo.UA_User.cUser_Id = @cUserID)and bGroup=1 and cRelAuthID in (select cRelAuthID from bg_AuthRelation " +
							" where cRelAuthKey1 = 'Form' and cRelAuthKey2 = 'Organ')";
						command.Parameters.Add(cUserID_Parm, SqlDbType.NVarChar, 36);
						// bGroup is bound as Int here, while the other queries use Bit.
						command.Parameters.Add(bGroup_Parm, SqlDbType.Int, 1);
						command.Parameters[cUserID_Parm].Value = cUserId;
						command.Parameters[bGroup_Parm].Value = bGroup;
						SqlDataReader dr = command.ExecuteReader();
						while (dr.Read())
						{
							Form objForm = new Form();
							objForm.Code = Convert.ToString(dr[0]);
							// Codes are deduplicated by Contain before being added.
							if (!retFormCollection.Contain(objForm.Code))
							{
								retFormCollection.Add(objForm);
							}
						}
						dr.Close();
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
				else
				{
					// Same unrestricted fallback as the no-relation case above.
					retFormCollection = new FormAccess(GetLoginData(),this.Transaction).GetForms();
				}
			}
			return retFormCollection;
		}
		//预算编码中档案查询
		public FormCollection GetFormsForSyn(string cUserId, bool bGroup)
		{
			//调用基础档案，查询基础档案数据
			FormCollection retFormCollection = new FormCollection();
			// Unlike GetFormsForMaking, there is no administrator shortcut; only the relation
			// check decides.
			AuthRelationAccess access = new AuthRelationAccess(GetLoginData(), this.Transaction);
			ArrayList retRelAuths = access.GetAuthRelations();
			//如果存在预算表的受控对象，就按权限查找档案，否则直接返回所有档案
			bool retb = false;
			foreach (AuthRelation relAuth1 in retRelAuths)
			{
				if ((relAuth1.Count == 1 && relAuth1.RelAuthKey1 == "Form") ||
					(relAuth1.Count == 2 && relAuth1.RelAuthKey1 == "Form" && relAuth1.RelAuthKey2 == "Organ"))
				{
					retb = true;
					break;
				}
			}
			// The restricted branch returns only form codes, with no synthetic entries added.
			if (retb)
			{
				this.Transaction.Open();
				try
				{
					SqlCommand command = this.Transaction.NewCommand();
					//一些档案只设置了档案级权限，查询的时候也需要考虑进来
					command.CommandText = "select distinct cAuthCode1 from bg_AuthData where cUserID=@cUserID and bGroup=@bGroup and cRelAuthID in (select cRelAuthID from bg_AuthRelation where cRelAuthKey1 = 'Form')\n" +
						"union\n" +
						"select distinct cAuthCode1 from bg_AuthData where cUserID=@cUserID and bGroup=@bGroup and cRelAuthID in (select cRelAuthID from bg_AuthRelation " +
						" where cRelAuthKey1 = 'Form' and cRelAuthKey2 = 'Organ')\n" +
						"union\n" +
						" select distinct cAuthCode1 from bg_AuthData where cUserID in " +
						 " (SELECT ufsystem.dbo.UA_Group.cGroup_Id FROM ufsystem.dbo.UA_Group INNER JOIN " +
						 " ufsystem.dbo.UA_Role ON ufsystem.dbo.UA_Group.cGroup_Id = ufsystem.dbo.UA_Role.cGroup_Id INNER " +
						 " JOIN ufsystem.dbo.UA_User ON ufsystem.dbo.UA_Role.cUser_Id = ufsystem.dbo.UA_User.cUser_Id " +
						 " WHERE ufsystem.dbo.UA_User.cUser_Id = @cUserID) and bGroup=1 and cRelAuthID in (select cRelAuthID from " +
						"bg_AuthRelation where cRelAuthKey1 = 'Form')\n" +
						"union\n" +
						"select distinct cAuthCode1 from bg_AuthData where cUserID in " +
						 " (SELECT ufsystem.dbo.UA_Group.cGroup_Id FROM ufsystem.dbo.UA_Group INNER JOIN " +
						 " ufsystem.dbo.UA_Role ON ufsystem.dbo.UA_Group.cGroup_Id = ufsystem.dbo.UA_Role.cGroup_Id INNER " +
						 " JOIN ufsystem.dbo.UA_User ON ufsystem.dbo.UA_Role.cUser_Id = ufsystem.dbo.UA_User.cUser_Id " +
						 " WHERE ufsystem.dbo.UA_User.cUser_Id = @cUserID)and bGroup=1 and cRelAuthID in (select cRelAuthID from bg_AuthRelation " +
						" where cRelAuthKey1 = 'Form' and cRelAuthKey2 = 'Organ')";
					command.Parameters.Add(cUserID_Parm, SqlDbType.NVarChar, 36);
					command.Parameters.Add(bGroup_Parm, SqlDbType.Int, 1);
					command.Parameters[cUserID_Parm].Value = cUserId;
					command.Parameters[bGroup_Parm].Value = bGroup;
					SqlDataReader dr = command.ExecuteReader();

					while (dr.Read())
					{
						Form objForm = new Form();
						objForm.Code = Convert.ToString(dr[0]);
						if (!retFormCollection.Contain(objForm.Code))
						{
							retFormCollection.Add(objForm);
						}
					}
					dr.Close();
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
			else
			{
				//调用多级树形结构，查询基础档案数据
				retFormCollection = new FormAccess(GetLoginData(), this.Transaction).GetForms();
				//调用预算编码规则表，查询预算编码数据
				SynAccess synAccess = new SynAccess(GetLoginData(), this.Transaction);
				// In the unrestricted branch, every SynStyle is appended as a pseudo-form with the
				// SynStyle form type and IsListForm false.
				SynStyleCollection retCol = synAccess.SelectAll();
				foreach (SynStyle syn in retCol)
				{
					Form form = new Form();
					form.Name = syn.SynName;
					form.Code = syn.SynCode;
					// GenreCode holds the enum's numeric value as text.
					form.GenreCode = Convert.ToInt32(BGEnum.FormType.SynStyle).ToString();
					form.Type = BGEnum.FormType.SynStyle;
					form.IsListForm = false;
					retFormCollection.Add(form);
				}
			}
			return retFormCollection;
		}

		//预算制单权查询组织机构
		public OrganCollection GetOrgansForMaking(string cUserId, bool bGroup)
		{
			// Same structure as GetFormsForMaking, but the result is organ codes.
			OrganCollection retOrganCollection = new OrganCollection();
			if (!bGroup && new UserAccess(GetLoginData(), this.Transaction).GetUsers()[cUserId].IsAdmin)
                retOrganCollection = new OrganAccess(GetLoginData(), this.Transaction).GetOrgans();
			else
			{
				AuthRelationAccess access = new AuthRelationAccess(GetLoginData(), this.Transaction);
				ArrayList retRelAuths = access.GetAuthRelations();
				//如果组织机构中有预算制单权，就按权限查找档案，否则直接返回所有档案
				bool retb = false;
				foreach (AuthRelation relAuth1 in retRelAuths)
				{
					// An Organ-only relation counts only when BudgetMaking is set; a Form+Organ
					// relation counts regardless of its flags.
					if ((relAuth1.Count == 1 && relAuth1.RelAuthKey1 == "Organ" && relAuth1.BudgetMaking) ||
						(relAuth1.Count == 2 && relAuth1.RelAuthKey1 == "Form" && relAuth1.RelAuthKey2 == "Organ"))
					{
						retb = true;
						break;
					}
				}
				if (retb)
				{
					this.Transaction.Open();
					try
					{
						// Organ codes come from cAuthCode1 of relations whose first key is Organ,
						// and from cAuthCode2 of Form+Organ relations. Both are read for the
						// user's own rows and for rows of the groups the user belongs to.
						SqlCommand command = this.Transaction.NewCommand();
						//一些档案只设置了档案级权限，查询的时候也需要考虑进来
						command.CommandText = "select distinct cAuthCode1 from bg_AuthData where cUserID=@cUserID and bGroup=@bGroup and " +
							" cRelAuthID in (select cRelAuthID from bg_AuthRelation where cRelAuthKey1 = 'Organ')\n" +
							"union\n" +
							"select distinct cAuthCode2 from bg_AuthData where cUserID=@cUserID and bGroup=@bGroup and cRelAuthID in (select cRelAuthID from bg_AuthRelation " +
							" where cRelAuthKey1 = 'Form' and cRelAuthKey2 = 'Organ')\n" +
							"union\n" +
							"select distinct cAuthCode1 from bg_AuthData where cUserID in \n" +
							" (SELECT ufsystem.dbo.UA_Group.cGroup_Id FROM ufsystem.dbo.UA_Group INNER JOIN \n" +
							" ufsystem.dbo.UA_Role ON ufsystem.dbo.UA_Group.cGroup_Id = ufsystem.dbo.UA_Role.cGroup_Id INNER " +
							" JOIN ufsystem.dbo.UA_User ON ufsystem.dbo.UA_Role.cUser_Id = ufsystem.dbo.UA_User.cUser_Id \n" +
							" WHERE ufsystem.dbo.UA_User.cUser_Id = @cUserID) and bGroup=1 and " +
							" cRelAuthID in (select cRelAuthID from bg_AuthRelation where cRelAuthKey1 = 'Organ')\n" +
							"union\n" +
							"select distinct cAuthCode2 from bg_AuthData where cUserID in \n" +
							" (SELECT ufsystem.dbo.UA_Group.cGroup_Id FROM ufsystem.dbo.UA_Group INNER JOIN \n" +
							" ufsystem.dbo.UA_Role ON ufsystem.dbo.UA_Group.cGroup_Id = ufsystem.dbo.UA_Role.cGroup_Id INNER " +
							" JOIN ufsystem.dbo.UA_User ON ufsystem.dbo.UA_Role.cUser_Id = ufsystem.dbo.UA_User.cUser_Id " +
							" WHERE ufsystem.dbo.UA_User.cUser_Id = @cUserID) and bGroup=1 and cRelAuthID in (select cRelAuthID from " +
							"bg_AuthRelation  where cRelAuthKey1 = 'Form' and cRelAuthKey2 = 'Organ')";
						command.Parameters.Add(cUserID_Parm, SqlDbType.NVarChar, 36);
						command.Parameters.Add(bGroup_Parm, SqlDbType.Int, 1);
						command.Parameters[cUserID_Parm].Value = cUserId;
						command.Parameters[bGroup_Parm].Value = bGroup;
						SqlDataReader dr = command.ExecuteReader();
						while (dr.Read())
						{
							Organ objOrgan = new Organ();
							objOrgan.OrganCode = Convert.ToString(dr[0]);
							// Only OrganCode is set; the list is deduplicated by code.
							if (!retOrganCollection.Contains(objOrgan.OrganCode))
							{
								retOrganCollection.Add(objOrgan);
							}
						}
						dr.Close();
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
				else
				{
					retOrganCollection = new OrganAccess(GetLoginData(),this.Transaction).GetOrgans();
				}
			}
			return retOrganCollection;
		}
		//预算编码or预算控制模块中机构的查询
		public OrganCollection GetOrgansForItem(string cUserId, bool bGroup, bool isControl)
		{
			// isControl chooses whether an Organ or Item+Organ relation must have BudgetControl or
			// BudgetMaking set before organs are restricted.
			OrganCollection retOrganCollection = new OrganCollection();
			if (!bGroup && new UserAccess(GetLoginData(), this.Transaction).GetUsers()[cUserId].IsAdmin)
				retOrganCollection = new OrganAccess(GetLoginData(), this.Transaction).GetOrgans();
			else
			{
				AuthRelationAccess access = new AuthRelationAccess(GetLoginData(), this.Transaction);
				ArrayList retRelAuths = access.GetAuthRelations();
				//如果组织机构受控，就按权限查找档案，否则直接返回所有档案
				bool retb = false;
				foreach (AuthRelation relAuth1 in retRelAuths)
				{
					// Both branches test the same relation shapes; only the flag differs.
					if (isControl)
					{
						if ((relAuth1.Count == 1 && relAuth1.RelAuthKey1 == "Organ" && relAuth1.BudgetControl) ||
							(relAuth1.Count == 2 && relAuth1.RelAuthKey1 == "Item" && relAuth1.RelAuthKey2 == "Organ" && relAuth1.BudgetControl))
						{
							retb = true;
							break;
						}
					}
					else
					{
						if ((relAuth1.Count == 1 && relAuth1.RelAuthKey1 == "Organ" && relAuth1.BudgetMaking) ||
							(relAuth1.Count == 2 && relAuth1.RelAuthKey1 == "Item" && relAuth1.RelAuthKey2 == "Organ" && relAuth1.BudgetMaking))
						{
							retb = true;
							break;
						}
					}
				}
				if (retb)
				{
					this.Transaction.Open();
					try
					{
						//一些档案只设置了档案级权限，查询的时候也需要考虑进来
						SqlCommand command = this.Transaction.NewCommand();
						// Organ codes come from cAuthCode1 of Organ-first relations and from
						// cAuthCode2 of Item+Organ relations, for the user and the user's groups.
						command.CommandText = "select distinct cAuthCode1 from bg_AuthData where cUserID=@cUserID and bGroup=@bGroup and " +
							" cRelAuthID in (select cRelAuthID from bg_AuthRelation where cRelAuthKey1 = 'Organ')\n" +
							"union\n" +
							"select distinct cAuthCode2 from bg_AuthData where cUserID=@cUserID and bGroup=@bGroup and cRelAuthID in (select cRelAuthID from bg_AuthRelation " +
							" where cRelAuthKey1 = 'Item' and cRelAuthKey2 = 'Organ')\n" +
							"union\n" +
							"select distinct cAuthCode1 from bg_AuthData where cUserID in \n" +
							" (SELECT ufsystem.dbo.UA_Group.cGroup_Id FROM ufsystem.dbo.UA_Group INNER JOIN \n" +
							" ufsystem.dbo.UA_Role ON ufsystem.dbo.UA_Group.cGroup_Id = ufsystem.dbo.UA_Role.cGroup_Id INNER " +
							" JOIN ufsystem.dbo.UA_User ON ufsystem.dbo.UA_Role.cUser_Id = ufsystem.dbo.UA_User.cUser_Id \n" +
							" WHERE ufsystem.dbo.UA_User.cUser_Id = @cUserID) and bGroup=1 and " +
							" cRelAuthID in (select cRelAuthID from bg_AuthRelation where cRelAuthKey1 = 'Organ')\n" +
							"union\n" +
							"select distinct cAuthCode2 from bg_AuthData where cUserID in \n" +
							" (SELECT ufsystem.dbo.UA_Group.cGroup_Id FROM ufsystem.dbo.UA_Group INNER JOIN \n" +
							" ufsystem.dbo.UA_Role ON ufsystem.dbo.UA_Group.cGroup_Id = ufsystem.dbo.UA_Role.cGroup_Id INNER " +
							" JOIN ufsystem.dbo.UA_User ON ufsystem.dbo.UA_Role.cUser_Id = ufsystem.dbo.UA_User.cUser_Id " +
							" WHERE ufsystem.dbo.UA_User.cUser_Id = @cUserID) and bGroup=1 and cRelAuthID in (select cRelAuthID from " +
							"bg_AuthRelation  where cRelAuthKey1 = 'Item' and cRelAuthKey2 = 'Organ')";
						command.Parameters.Add(cUserID_Parm, SqlDbType.NVarChar, 36);
						command.Parameters.Add(bGroup_Parm, SqlDbType.Int, 1);
						command.Parameters[cUserID_Parm].Value = cUserId;
						command.Parameters[bGroup_Parm].Value = bGroup;
						SqlDataReader dr = command.ExecuteReader();

						while (dr.Read())
						{
							Organ objOrgan = new Organ();
							objOrgan.OrganCode = Convert.ToString(dr[0]);
							if (!retOrganCollection.Contains(objOrgan.OrganCode))
							{
								retOrganCollection.Add(objOrgan);
							}
						}
						dr.Close();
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
                else
                {
                    retOrganCollection = new OrganAccess(GetLoginData(),this.Transaction).GetOrgans();
                }
            }
			return retOrganCollection;
		}
		//预算编码or预算控制模块中项目的查询
		public ItemCollection GetItemsForOrgan(string cUserId, bool bGroup, bool isControl)
		{
			// Mirrors GetOrgansForItem for items: the relation test uses the same isControl flag
			// choice, and codes come from cAuthCode1 of Item-first and Item+Organ relations.
			ItemCollection retItemCollection = new ItemCollection();
			if (!bGroup && new UserAccess(GetLoginData(), this.Transaction).GetUsers()[cUserId].IsAdmin)
				retItemCollection = new ItemAccess(GetLoginData(), this.Transaction).GetItems();
			else
			{
				AuthRelationAccess access = new AuthRelationAccess(GetLoginData(), this.Transaction);
				ArrayList retRelAuths = access.GetAuthRelations();
				//如果项目受控，就按权限查找档案，否则直接返回所有档案
				bool retb = false;
				foreach (AuthRelation relAuth1 in retRelAuths)
				{
					if (isControl)
					{
						if ((relAuth1.Count == 1 && relAuth1.RelAuthKey1 == "Item" && relAuth1.BudgetControl) ||
							(relAuth1.Count == 2 && relAuth1.RelAuthKey1 == "Item" && relAuth1.RelAuthKey2 == "Organ" && relAuth1.BudgetControl))
						{
							retb = true;
							break;
						}
					}
					else
					{
						if ((relAuth1.Count == 1 && relAuth1.RelAuthKey1 == "Item" && relAuth1.BudgetMaking) ||
							(relAuth1.Count == 2 && relAuth1.RelAuthKey1 == "Item" && relAuth1.RelAuthKey2 == "Organ" && relAuth1.BudgetMaking))
						{
							retb = true;
							break;
						}
					}
				}
				if (retb)
				{
					this.Transaction.Open();
					try
					{
						// The union over the user's own rows and the group rows already removes
						// duplicate codes, and Contains guards the collection as well.
						SqlCommand command = this.Transaction.NewCommand();
						//一些档案只设置了档案级权限，查询的时候也需要考虑进来
						command.CommandText = "select distinct cAuthCode1 from bg_AuthData where cUserID=@cUserID and bGroup=@bGroup and " +
							" cRelAuthID in (select cRelAuthID from bg_AuthRelation where cRelAuthKey1 = 'Item')\n" +
							"union\n" +
							"select distinct cAuthCode1 from bg_AuthData where cUserID=@cUserID and bGroup=@bGroup and cRelAuthID in (select cRelAuthID from bg_AuthRelation " +
							" where cRelAuthKey1 = 'Item' and cRelAuthKey2 = 'Organ')\n" +
							"union\n" +
							"select distinct cAuthCode1 from bg_AuthData where cUserID in \n" +
							" (SELECT ufsystem.dbo.UA_Group.cGroup_Id FROM ufsystem.dbo.UA_Group INNER JOIN \n" +
							" ufsystem.dbo.UA_Role ON ufsystem.dbo.UA_Group.cGroup_Id = ufsystem.dbo.UA_Role.cGroup_Id INNER " +
							" JOIN ufsystem.dbo.UA_User ON ufsystem.dbo.UA_Role.cUser_Id = ufsystem.dbo.UA_User.cUser_Id \n" +
							" WHERE ufsystem.dbo.UA_User.cUser_Id = @cUserID) and bGroup=1 and " +
							" cRelAuthID in (select cRelAuthID from bg_AuthRelation where cRelAuthKey1 = 'Item')\n" +
							"union\n" +
							"select distinct cAuthCode1 from bg_AuthData where cUserID in \n" +
							" (SELECT ufsystem.dbo.UA_Group.cGroup_Id FROM ufsystem.dbo.UA_Group INNER JOIN \n" +
							" ufsystem.dbo.UA_Role ON ufsystem.dbo.UA_Group.cGroup_Id = ufsystem.dbo.UA_Role.cGroup_Id INNER " +
							" JOIN ufsystem.dbo.UA_User ON ufsystem.dbo.UA_Role.cUser_Id = ufsystem.dbo.UA_User.cUser_Id " +
							" WHERE ufsystem.dbo.UA_User.cUser_Id = @cUserID) and bGroup=1 and cRelAuthID in (select cRelAuthID from " +
							"bg_AuthRelation  where cRelAuthKey1 = 'Item' and cRelAuthKey2 = 'Organ')";
						command.Parameters.Add(cUserID_Parm, SqlDbType.NVarChar, 36);
						command.Parameters.Add(bGroup_Parm, SqlDbType.Int, 1);
						command.Parameters[cUserID_Parm].Value = cUserId;
						command.Parameters[bGroup_Parm].Value = bGroup;
						SqlDataReader dr = command.ExecuteReader();

						while (dr.Read())
						{
							Item objItem = new Item();
							objItem.ItemCode = Convert.ToString(dr[0]);
							if (!retItemCollection.Contains(objItem.ItemCode))
							{
								retItemCollection.Add(objItem);
							}
						}
						dr.Close();
						// Each code-only Item is replaced by the full record from GetItem while
						// the transaction is still open. ItemAccess is disposed afterwards.
						using (ItemAccess itemAccess = new ItemAccess(GetLoginData(), this.Transaction))
						{
							//以下代码用来获取完整的项目信息，防止界面只显示编码
							for (int i = retItemCollection.Count - 1; i >= 0; i--)
							{
								retItemCollection[i] = itemAccess.GetItem(retItemCollection[i].ItemCode);
							}
						}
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
				else
				{
					retItemCollection = new ItemAccess(GetLoginData(), this.Transaction).GetItems();
				}
			}
			return retItemCollection;
		}
		#endregion

		#region	"Modify Datas"
		//更新
		public bool Update(string userID, string relAuthID, bool bGroup,
			AuthDataCollection objs)
		{
			// Replaces every row for one (userID, relAuthID, bGroup) inside a serializable
			// transaction. The delete and all inserts either commit together or are rolled back.
			this.Transaction.Open();
			this.Transaction.Begin(IsolationLevel.Serializable);
			try
			{
				//由于该表没有主键，不能判断是删除还是增加，因此统一先删除，再插入
				GetDeleteByParmsCmd().Parameters[cUserID_Parm].Value = userID;
				// The repeated GetDeleteByParmsCmd() calls rely on the cache returning the same
				// command each time, so the values set here reach the ExecuteNonQuery call.
				GetDeleteByParmsCmd().Parameters[cRelAuthID_Parm].Value = new Guid(relAuthID);
				GetDeleteByParmsCmd().Parameters[bGroup_Parm].Value = bGroup;
				//执行删除
				GetDeleteByParmsCmd().ExecuteNonQuery();
				//插入新数据
				foreach (AuthData auth in objs)
				{
					// Each inserted row takes its user, relation and group from the AuthData
					// itself, not from the delete keys. The caller has to keep them consistent, or
					// rows outside the deleted set are added.
					GetInsertCmd().Parameters[cUserID_Parm].Value = auth.UserID;
					GetInsertCmd().Parameters[cRelAuthID_Parm].Value = new Guid(auth.RelAuthID);
					GetInsertCmd().Parameters[bGroup_Parm].Value = auth.IsGroup;
					GetInsertCmd().Parameters[cAuthKey1_Parm].Value = auth.AuthKey1;
					GetInsertCmd().Parameters[cAuthCode1_Parm].Value = auth.AuthCode1;
					GetInsertCmd().Parameters[cAuthKey2_Parm].Value = auth.AuthKey2;
					GetInsertCmd().Parameters[cAuthCode2_Parm].Value = auth.AuthCode2;
					GetInsertCmd().Parameters[cAuthKey3_Parm].Value = auth.AuthKey3;
					GetInsertCmd().Parameters[cAuthCode3_Parm].Value = auth.AuthCode3;
					GetInsertCmd().Parameters[cAuthKey4_Parm].Value = auth.AuthKey4;
					GetInsertCmd().Parameters[cAuthCode4_Parm].Value = auth.AuthCode4;
					GetInsertCmd().Parameters[cAuths_Parm].Value = auth.Auths;
					GetInsertCmd().ExecuteNonQuery();
				}

				// Commit happens only after every insert succeeded.
				this.Transaction.Commit();
				return true;
			}
			catch (Exception e)
			{
				// Any failure in the delete or the inserts undoes both before rethrowing.
				this.Transaction.RollBack();
				throw e;
			}
			finally
			{
				this.Transaction.Close();
			}
		}
		#endregion

		#region 基础档案关联
		//参数：档案关键字和档案名称
		//返回：如果该档案正在使用返回true，否则返回false
		public bool IsArchiveUsed(string cKey,string cName)
		{
			// Returns true when any relation uses cKey in any of its four key slots, and lists
			// those relation names in ShareString.
			try
			{
				this.Transaction.Open();
				SqlCommand cmd = this.Transaction.NewCommand();
				// Any of the four slots counts, so a key used only as a second or later key is
				// still found.
				cmd.CommandText = " select cRelAuthName from BG_AuthRelation where cRelAuthKey1=@cKey  or cRelAuthKey2=@cKey" +
					" or cRelAuthKey3=@cKey or cRelAuthKey4=@cKey";
				cmd.Parameters.Add("@cKey", SqlDbType.NVarChar, 20).Value = (object)cKey ?? DBNull.Value;
				SqlDataReader dr = cmd.ExecuteReader();
				ArrayList lst = new ArrayList();
				while (dr.Read())
				{
					lst.Add(dr["cRelAuthName"].ToString());
				}
				dr.Close();
				// ShareString is set only on the true path; on false it keeps its earlier text.
				if (lst.Count > 0)
				{
					this.ShareString = "档案("+cName+")已经被受控对象(";
					foreach (string str in lst)
					{
						this.ShareString += str+",";
					}
					// Drops the comma after the last relation name before the closing text.
					this.ShareString = this.ShareString.Remove(this.ShareString.Length-1,1);
					this.ShareString += ")使用！";
					return true;
				}
				// With no using relation, the method returns false and GetErrorMessage still
				// returns the previous message.
				return false;
			}
			catch (Exception e)
			{
				throw e;
			}
			finally 
			{
				this.Transaction.Close();
			}
		}

		//返回最近一次检查的提示信息
		public string GetErrorMessage()
		{
			// Returns the message from the last check that found a use, or whatever ShareString
			// held before.
			return this.ShareString;
		}

        /// <summary>
        /// Reports whether any code in itemCodes is referenced by a BG_AuthData row under cKey,
        /// stopping at the first hit.
        /// </summary>
        public bool IsArchiveItemsUsed(string cKey, System.Collections.ArrayList itemCodes) {
            // An empty list is rejected with AppException before any query runs.
            if (itemCodes.Count == 0) {
                throw new AppException("IsArchiveItemsUsed Needs itemCodes.Count > 0", 0);
            }
            string itemCode;
            string para;
            string code;

            try {
                this.Transaction.Open();
                // One command is reused for every code; its parameters are cleared and re-added on
                // each pass.
                SqlCommand cmd = this.Transaction.NewCommand();
                foreach (string sCode in itemCodes)
                { 
                    itemCode = sCode;
                    // The bound value is the result of ArchiveItemParse.GetParaName, while the
                    // message text uses ArchiveItemParse.GetCode.
                    para = SELSARO.U8.Budget.BO.ArchiveItemParse.GetParaName(itemCode);
                    cmd.CommandText = " select count(*) from BG_AuthData where  (cAuthKey1=@cKey and cAuthCode1=@cCode" +
                        ") or (cAuthKey2=@cKey and cAuthCode2=@cCode" +
                        ") or (cAuthKey3=@cKey and cAuthCode3=@cCode" +
                        ") or (cAuthKey4=@cKey and cAuthCode4=@cCode)";
                    // Without Clear, the second Add of @cKey would duplicate the parameter name on
                    // the reused command.
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@cKey", SqlDbType.NVarChar, 20).Value = (object)cKey ?? DBNull.Value;
                    cmd.Parameters.Add("@cCode", SqlDbType.NVarChar, 90).Value = (object)para ?? DBNull.Value;
                    // Convert.ToInt16 throws OverflowException if the count exceeds 32767.
                    if (Convert.ToInt16(cmd.ExecuteScalar()) > 0) {
                        code = SELSARO.U8.Budget.BO.ArchiveItemParse.GetCode(itemCode);
                        this.ShareString = "关键字为"+cKey+"，档案编码为"+code+"的档案已经被权限引用！";
                        return true;
                    
                    }
                }
                return false;
            }
            catch (Exception e) {
                throw e;
            }
            finally {
                this.Transaction.Close();
            }
        }

        //参数:关键字，编码
        public bool IsItemsUsed(string cKey,string code)
		{
			// Same single-code check as IsArchiveItemsUsed, but the message begins with a label
			// chosen from cKey.
			try
			{
				this.Transaction.Open();
				SqlCommand cmd = this.Transaction.NewCommand();
				cmd.CommandText = " select count(*) from BG_AuthData where  (cAuthKey1=@cKey and cAuthCode1=@cCode" +
					") or (cAuthKey2=@cKey and cAuthCode2=@cCode" +
					") or (cAuthKey3=@cKey and cAuthCode3=@cCode" +
					") or (cAuthKey4=@cKey and cAuthCode4=@cCode)";
				cmd.Parameters.Add("@cKey", SqlDbType.NVarChar, 20).Value = (object)cKey ?? DBNull.Value;
				cmd.Parameters.Add("@cCode", SqlDbType.NVarChar, 90).Value = (object)code ?? DBNull.Value;
				// Any matching row in any of the four key/code slots makes the code count as used.
				if (Convert.ToInt16(cmd.ExecuteScalar()) > 0)
				{
					string str = "";
					// Only Form, Organ and Item have a label; any other key leaves the label
					// empty.
					switch (cKey)
					{
						case "Form":
							str = "预算表";
							break;
						case "Organ":
							str = "预算机构";
							break;
						case "Item":
							str = "预算项目";
							break;
						default:
                            break;
					}
					// The message is set only when a use is found.
					this.ShareString = str + "(" + code + ")已经被权限引用！";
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
				this.Transaction.Close();
			}
		}
        
		#endregion

        //删除预算表的相关权限,参数:预算表编码
        public bool delFormDatas(string formCode) {
            // Removes every permission row that refers to formCode under the Form key, in any of
            // the four slots, inside a serializable transaction.
            this.Transaction.Open();
            this.Transaction.Begin(IsolationLevel.Serializable);
            try
            {
                SqlCommand formcmd = this.Transaction.NewCommand();
                // Matches key 'Form' paired with the code in the same slot, so a code equal to
                // formCode under another key is not deleted.
                formcmd.CommandText = " delete  from BG_AuthData where  (cAuthKey1='Form' and cAuthCode1=@cFormCode" +
                   ") or (cAuthKey2='Form' and cAuthCode2=@cFormCode" +
                   ") or (cAuthKey3='Form' and cAuthCode3=@cFormCode" +
                   ") or (cAuthKey4='Form' and cAuthCode4=@cFormCode)";
                formcmd.Parameters.Add("@cFormCode", SqlDbType.NVarChar, 90).Value = (object)formCode ?? DBNull.Value;
                //执行删除
                formcmd.ExecuteNonQuery();
                

                // On success the delete is committed. Any exception rolls it back and is rethrown.
                this.Transaction.Commit();
                return true;
            }
            catch (Exception e)
            {
                this.Transaction.RollBack();
                throw e;
            }
            finally
            {
                this.Transaction.Close();
            }
        }
    }
}
