/*
 * Reads and writes the BG_Organ table of budget organs, where a parent's code is a prefix of each
 * descendant's code. Query methods open base.Transaction, run a SqlCommand, map rows to Organ
 * objects through BindOrgan, and close the transaction in a finally block. Update validates a
 * whole collection with ValidityData, then inserts rows with an empty Stamp and updates the others
 * in one transaction, rolling back on any failure. Delete first runs CheckOrganUsed and
 * IsHasChild, so an organ that is referenced elsewhere or has descendants is not removed.
 * Reference lookups and caliber-archive queries reuse GetOrgans and GetOrgan.
 */
using System;
using System.Collections ;
using System.Data;
using System.Data.SqlClient ;
using System.Text ;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework.Resources;

namespace SELSARO.U8.Budget.Access
{
	/// <summary>
	/// OrganAccess 机构数据访问部件。
	/// </summary>
	///
	public class OrganAccess :AccessBase, SELSARO.U8.Budget.SystemFramework.IReference,ICaliberArchiveAccess
	{
		//数据访问字段定义
		private const string cEMail_Parm="@cEMail";
		/// <summary>
		/// Parameter names for the insert, update, delete and lookup commands. Each must match a
		/// placeholder in the SQL text built below, because values are assigned by looking the
		/// parameter up by this name.
		/// </summary>
		private const string cServer_Parm="@cServer";
		private const string cOrganName_Parm="@cOrganName";
		private const string cMark_Parm="@cMark";
		private const string cTel_Parm="@cTel";
		private const string bOwner_Parm="@bOwner";
		private const string bParent_Parm="@bParent";
		private const string bUpOrgan_Parm="@bUpOrgan";
		private const string bAuditAuth_Parm="@bAuditAuth";
		private const string cYear_Parm="@cYear";
		private const string iSource_Parm="@iSource";
		private const string cOrganClass_Parm="@cOrganClass";
		private const string cDataSource_Parm="@cDataSource";
		private const string cOrganCode_Parm="@cOrganCode";
		
		/// <summary>
		/// Column names read by BindOrgan. tStamp has no matching parameter: the insert and update
		/// never write it, and it is only compared in ValidityData.
		/// </summary>
		private const string cEMail_Field="cEMail";
		private const string cServer_Field="cServer";
		private const string cOrganName_Field="cOrganName";
		private const string tStamp_Field="tStamp";
		private const string cMark_Field="cMark";
		private const string cTel_Field="cTel";
		private const string bOwner_Field="bOwner";
		private const string bParent_Field="bParent";
		private const string bUpOrgan_Field="bUpOrgan";
		private const string bAuditAuth_Field="bAuditAuth";
		private const string cYear_Field="cYear";
		private const string iSource_Field="iSource";
		private const string cOrganClass_Field="cOrganClass";
		private const string cDataSource_Field="cDataSource";
		/// <summary>
		/// Key column name, which BindOrgan and GetCodeName use to read the code. Unlike the other
		/// constants it is public.
		/// </summary>
		public const string cOrganCode_Field="cOrganCode";

		/// <summary>
		/// mLoadCmd and mLoadByOrganCodeCmd are rebuilt on every GetLoadCmd call. The insert,
		/// delete and update commands are kept and reused across rows until their getters decide to
		/// rebuild them.
		/// </summary>
		private SqlCommand mLoadCmd;//装载数据
		private SqlCommand mLoadByOrganCodeCmd;//装载某一行数据
		private SqlCommand mInsertCmd;//插入新数据
		private SqlCommand mDeleteCmd;//删除数据
		private SqlCommand mUpdateCmd;//更新数据

		#region 私有变量、属性及构造函数
		/// <summary>
		/// 获取拥有装载数据的命令对象
		/// </summary>
		/// <returns>SqlCommand</returns>
		private SqlCommand GetLoadCmd()
		{
			//组装获取BO集合命令
			mLoadCmd=base.Transaction.NewCommand();
			// A fresh command is built on each call and selects every organ ordered by code.
			mLoadCmd.CommandType = CommandType.Text;
			string cCmd="select ";
			cCmd+="cEMail,";
			cCmd+="cServer,";
			cCmd+="cOrganName,";
			// The timestamp is converted to money and then to text with style 2. BindOrgan can
			// then store it as a string, and ValidityData can compare a client's Stamp with the
			// stored one by string equality.
			cCmd+="CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
			cCmd+="cMark,";
			cCmd+="cTel,";
			cCmd+="bOwner,bParent,";
			cCmd+="bUpOrgan,bAuditAuth,";
			cCmd+="cYear,";
			cCmd+="iSource,";
			cCmd+="cOrganClass,";
			cCmd+="cDataSource,";
			// Sorting by code puts each parent before its descendants, because a parent's code is
			// a prefix of theirs.
			cCmd+="cOrganCode from BG_Organ order by cOrganCode" ;
			this.mLoadCmd.CommandText = cCmd;
			return this.mLoadCmd;
		}
	
		/// <summary>
		/// Uses the same column list filtered to one exact code. GetOrgan and Contains build on it,
		/// so the returned Stamp has the same text form as in GetOrgans.
		/// </summary>
		private SqlCommand GetLoadCmd(string organcode)
		{
			//组装获取BO集合命令
			string cCmd="select ";
			cCmd+="cEMail,";
			cCmd+="cServer,";
			cCmd+="cOrganName,";
			cCmd+="CONVERT(nvarchar, CONVERT(money, tStamp), 2) AS tStamp,";
			cCmd+="cMark,";
			cCmd+="cTel,";
			cCmd+="bOwner,bParent,";
			cCmd+="bUpOrgan,bAuditAuth,";
			cCmd+="cYear,";
			cCmd+="iSource,";
			cCmd+="cOrganClass,";
			cCmd+="cDataSource,";
			cCmd+="cOrganCode from BG_Organ where cOrganCode=@cOrganCode order by cOrganCode";
			this.mLoadByOrganCodeCmd = base.Transaction.NewCommand();
			this.mLoadByOrganCodeCmd.CommandType = CommandType.Text;
			mLoadByOrganCodeCmd.CommandText = cCmd;
			mLoadByOrganCodeCmd.Parameters.Add(cOrganCode_Parm,SqlDbType.NVarChar,20);
			mLoadByOrganCodeCmd.Parameters[cOrganCode_Parm].Value = organcode;
			return this.mLoadByOrganCodeCmd;
		}

		/// <summary>
		/// 获取拥有插入特定行命令的命令对象
		/// </summary>
		/// <returns>SqlCommand</returns>
		private SqlCommand GetInsertCmd()
		{
			// The command is rebuilt when it has never been built, or when it has no SQL
			// transaction but the wrapper now has one (&& binds tighter than ||). A cached command
			// created outside a transaction is therefore replaced once one exists.
			if(this.mInsertCmd==null || mInsertCmd.Transaction==null && base.Transaction.IsSqlTransactionExist)
			{
				//组装插入特定行命令
				mInsertCmd = base.Transaction.NewCommand();
				mInsertCmd.CommandType=CommandType.Text;
				
				string cCmd="insert into BG_Organ(";
				cCmd+="cEMail,";
				cCmd+="cServer,";
				cCmd+="cOrganName,";
				cCmd+="cMark,";
				cCmd+="cTel,";
				cCmd+="bOwner,bParent,";
				cCmd+="bUpOrgan,bAuditAuth,";
				cCmd+="cYear,";
				cCmd+="iSource,";
				cCmd+="cOrganClass,";
				cCmd+="cDataSource,";
				cCmd+="cOrganCode,";

				// Strips the trailing comma before closing the column list:
				// '...cDataSource,cOrganCode,' becomes '...cDataSource,cOrganCode) values('. The
				// same step at the end closes the value list.
				cCmd=cCmd.Remove(cCmd.Length-1,1) + ") values(";
				
				cCmd+="@cEMail,";
				cCmd+="@cServer,";
				cCmd+="@cOrganName,";
				cCmd+="@cMark,";
				cCmd+="@cTel,";
				cCmd+="@bOwner,@bParent,";
				cCmd+="@bUpOrgan,";
				cCmd+="@bAuditAuth,";
				cCmd+="@cYear,";
				cCmd+="@iSource,";
				cCmd+="@cOrganClass,";
				cCmd+="@cDataSource,";
				cCmd+="@cOrganCode,";
				
				cCmd=cCmd.Remove(cCmd.Length-1,1) + ")";

				this.mInsertCmd.CommandText = cCmd;
				// Types and sizes here decide how each Organ property is sent. The names must stay
				// paired one to one with the placeholders above, or execution fails for the
				// unmatched one.
				mInsertCmd.Parameters.Add(cEMail_Parm,SqlDbType.NVarChar,30);
				mInsertCmd.Parameters.Add(cServer_Parm,SqlDbType.NVarChar,50);
				mInsertCmd.Parameters.Add(cOrganName_Parm,SqlDbType.NVarChar,100);
				mInsertCmd.Parameters.Add(cMark_Parm,SqlDbType.NVarChar,200);
				mInsertCmd.Parameters.Add(cTel_Parm,SqlDbType.NVarChar,50);
				mInsertCmd.Parameters.Add(bOwner_Parm,SqlDbType.Bit);
				mInsertCmd.Parameters.Add(bParent_Parm,SqlDbType.Bit);
				mInsertCmd.Parameters.Add(bUpOrgan_Parm,SqlDbType.Bit);
				mInsertCmd.Parameters.Add(bAuditAuth_Parm,SqlDbType.Bit);
				mInsertCmd.Parameters.Add(cYear_Parm,SqlDbType.NChar,8);
				mInsertCmd.Parameters.Add(iSource_Parm,SqlDbType.SmallInt);
				mInsertCmd.Parameters.Add(cOrganClass_Parm,SqlDbType.NVarChar,20);
				mInsertCmd.Parameters.Add(cDataSource_Parm,SqlDbType.NVarChar,400);
				mInsertCmd.Parameters.Add(cOrganCode_Parm,SqlDbType.NVarChar,20);
			}
			return this.mInsertCmd;
		}

		/// <summary>
		/// 获取拥有删除特定行命令的命令对象
		/// </summary>
		/// <returns>SqlCommand</returns>
		private SqlCommand GetDeleteCmd()
		{
			// Uses the same rebuild rule as GetInsertCmd. Delete sets the code value just before
			// each execution.
			if(this.mDeleteCmd==null || mDeleteCmd.Transaction==null && base.Transaction.IsSqlTransactionExist)
			{
				this.mDeleteCmd = base.Transaction.NewCommand();
				this.mDeleteCmd.CommandType=CommandType.Text;

				//组装删除特定行命令
				this.mDeleteCmd.CommandText ="Delete from BG_Organ where cOrganCode=@cOrganCode";

				this.mDeleteCmd.Parameters.Add(cOrganCode_Parm,SqlDbType.NVarChar,20);
			}
			return this.mDeleteCmd;
		}


		/// <summary>
		/// 获取拥有更新特定行命令的命令对象
		/// </summary>
		/// <returns>SqlCommand</returns>
		private SqlCommand GetUpdateCmd()
		{
			// Uses the same rebuild rule as GetInsertCmd. Only the row identified by cOrganCode is
			// changed, and the code itself is never rewritten.
			if(this.mUpdateCmd==null || mUpdateCmd.Transaction==null && base.Transaction.IsSqlTransactionExist)
			{
				mUpdateCmd = base.Transaction.NewCommand();
				mUpdateCmd.CommandType=CommandType.Text;
				
				//组装更新特定行命令
				string cCmd="UPdate BG_Organ set ";
				cCmd+="cOrganName=@cOrganName,";
				cCmd+="bOwner=@bOwner,";
				cCmd+="bParent=@bParent,";
				cCmd+="bUpOrgan=@bUpOrgan,";
				cCmd+="bAuditAuth=@bAuditAuth,";
				cCmd+="cOrganClass=@cOrganClass,";
				cCmd+="cServer=@cServer,";
				cCmd+="cDataSource=@cDataSource,";
				cCmd+="cYear=@cYear,";
				cCmd+="iSource=@iSource,";
				cCmd+="cEMail=@cEMail,";
				cCmd+="cTel=@cTel,";
				cCmd+="cMark=@cMark,";
				// Removes the comma after cMark=@cMark and appends the key filter, giving
				// '...cMark=@cMark where cOrganCode=@cOrganCode'.
				cCmd= cCmd.Remove(cCmd.Length-1,1) + " where cOrganCode=@cOrganCode";	
				
				mUpdateCmd.CommandText=cCmd;

				// Parameter order differs from the SET list, which is harmless because SqlClient
				// binds parameters of text commands by name.
				mUpdateCmd.Parameters.Add(cOrganCode_Parm,SqlDbType.NVarChar,20);
				mUpdateCmd.Parameters.Add(cOrganName_Parm,SqlDbType.NVarChar,100);
				mUpdateCmd.Parameters.Add(bOwner_Parm,SqlDbType.Bit);
				mUpdateCmd.Parameters.Add(bParent_Parm,SqlDbType.Bit);
				mUpdateCmd.Parameters.Add(bUpOrgan_Parm,SqlDbType.Bit);
				mUpdateCmd.Parameters.Add(bAuditAuth_Parm,SqlDbType.Bit);
				mUpdateCmd.Parameters.Add(cOrganClass_Parm,SqlDbType.NVarChar,20);
				mUpdateCmd.Parameters.Add(cServer_Parm,SqlDbType.NVarChar,50);
				mUpdateCmd.Parameters.Add(cDataSource_Parm,SqlDbType.NVarChar,400);
				mUpdateCmd.Parameters.Add(cYear_Parm,SqlDbType.NChar,8);
				mUpdateCmd.Parameters.Add(iSource_Parm,SqlDbType.SmallInt);
				mUpdateCmd.Parameters.Add(cEMail_Parm,SqlDbType.NVarChar,30);
				mUpdateCmd.Parameters.Add(cTel_Parm,SqlDbType.NVarChar,50);
				mUpdateCmd.Parameters.Add(cMark_Parm,SqlDbType.NVarChar,200);

			}
			return this.mUpdateCmd;
		}

		
		/// <summary>
		/// Hands the login data and transaction wrapper to AccessBase. Every method here reaches
		/// the database through base.Transaction and the login through base.GetLoginData().
		/// </summary>
		public OrganAccess(LoginData objLogin,TransactionWrapper objTrans)
			: base(objLogin,objTrans)
		{
		}

		#endregion
		#region ACCESS

		#region "私有函数"

		/// <summary>
		/// 根据Datareader创建Item
		/// </summary>
		/// <param name="dr">SqlDataReader</param>
		/// <returns>Organ</returns>
		private Organ BindOrgan(SqlDataReader dr)
		{
			// The reader must be on a row that has every column named below. Convert.ToString
			// turns a database NULL into an empty string. The bit and smallint columns go through
			// Convert.ToBoolean and Convert.ToInt16, which throw on NULL, so those columns need
			// values.
			Organ oItem=new Organ();
			
			oItem.EMail = Convert.ToString(dr[cEMail_Field]);	
			oItem.Server = Convert.ToString(dr[cServer_Field]);	
			oItem.OrganName = Convert.ToString(dr[cOrganName_Field]);	
			// tStamp arrives as text only from GetLoadCmd's queries. The select * queries pass the
			// raw column value to Convert.ToString.
			oItem.Stamp = Convert.ToString(dr[tStamp_Field]);	
			oItem.Mark = Convert.ToString(dr[cMark_Field]);	
			oItem.Tel = Convert.ToString(dr[cTel_Field]);	
			oItem.Owner = Convert.ToBoolean(dr[bOwner_Field]);	
			oItem.Parent = Convert.ToBoolean(dr[bParent_Field]);	
			oItem.UpOrgan = Convert.ToBoolean(dr[bUpOrgan_Field]);	
			oItem.AuditAuth = Convert.ToBoolean(dr[bAuditAuth_Field]);	
			oItem.Year = Convert.ToString(dr[cYear_Field]);	
			oItem.Source = Convert.ToInt16(dr[iSource_Field]);	
			oItem.OrganClass = Convert.ToString(dr[cOrganClass_Field]);	
			oItem.DataSource = Convert.ToString(dr[cDataSource_Field]);	
			oItem.OrganCode = Convert.ToString(dr[cOrganCode_Field]);	
		
			return oItem;
		}

		#endregion
		/// <summary>
		/// 获得父结点
		/// </summary>
		/// <returns>Organ</returns>
		public Organ GetParentOrgan()
		{
			// Returns the first row flagged bParent=1, or null when there is none. With no ORDER
			// BY, the server decides which row comes first if several are flagged.
			base.Transaction.Open();
			try
			{
				SqlCommand cmd = base.Transaction.NewCommand();
				cmd.CommandText="select * from BG_Organ where bParent=1";
				// The reader is closed on both paths before the finally block closes the
				// transaction.
				SqlDataReader dr = cmd.ExecuteReader();
				if(dr.Read())
				{
					Organ oOrgan=BindOrgan(dr);
					dr.Close();
					return oOrgan;
				}
				dr.Close();
				return null;
			}
			catch(Exception exp)
			{
				throw exp ;
			}
			finally
			{
				base.Transaction.Close();
			}
		}
			
		/// <summary>
		/// 获得第一级结点
		/// </summary>
		/// <returns>Organ</returns>
		public Organ GetFirstOrgan()
		{
			base.Transaction.Open();
			try
			{
				SqlCommand cmd = base.Transaction.NewCommand();
				// First-level organs are those whose code length equals the first character of the
				// Organ code rule, read as an integer. For example, a rule starting with '1'
				// selects one-character codes such as the root '0' inserted by ImportDepartment.
				// Only the first match is returned.
				cmd.CommandText="select * from BG_Organ where len(cOrganCode)= (select cast(left(cRule,1) as int) from BG_CodeRule where cObjectKey='Organ')";
				SqlDataReader dr = cmd.ExecuteReader();
				if(dr.Read())
				{
					Organ oOrgan=BindOrgan(dr);
					dr.Close();
					return oOrgan;
				}
				dr.Close();
				return null;
			}
			catch(Exception exp)
			{
				throw exp ;
			}
			finally
			{
				base.Transaction.Close();
			}
		}

		/// <summary>
		/// 获取单个结点对象
		/// </summary>
		/// <param name="organcode">结点值</param>
		/// <returns>Organ</returns>
		public Organ GetOrgan(string organcode)
		{
			base.Transaction.Open();
			try
			{
				// Returns the organ with exactly this code, with Stamp in the text form
				// ValidityData compares, or null when none is stored.
				SqlDataReader dr=GetLoadCmd(organcode).ExecuteReader();
				if(dr.Read())
				{
					Organ oOrgan=BindOrgan(dr);
					dr.Close();
					return oOrgan;
				}
				dr.Close();
				return null;
			}
			catch(Exception exp)
			{
				throw exp ;
			}
			finally
			{
				base.Transaction.Close();
			}
		}

		/// <summary>
		/// 判断是否存在结点
		/// </summary>
		/// <param name="organcode">结点值</param>
		/// <returns>bool</returns>
		public bool Contains(string organcode)
		{
			base.Transaction.Open();
			try
			{
				// Runs the same lookup as GetOrgan but only tests whether a row came back.
				// ValidityData uses it to confirm that a parent code is already stored.
				SqlDataReader dr=GetLoadCmd(organcode).ExecuteReader();
				if(dr.Read())
				{
					dr.Close();
					return true;
				}
				dr.Close();
				return false;
			}
			catch(Exception exp)
			{
				throw exp ;
			}
			finally
			{
				base.Transaction.Close();
			}
		}

		/// <summary>
		/// 是否有子结点
		/// </summary>
		/// <param name="organcode">结点值</param>
		/// <returns>bool</returns>
		public bool IsHasChild(string organcode)
		{
			base.Transaction.Open();
			try
			{
				SqlCommand cmd = base.Transaction.NewCommand();
				// Counts rows whose code starts with the given code but differs from it. So '01'
				// has children if '0101' or '010203' exists: any longer code with that prefix
				// counts, not just the next grade. Delete refuses when this is positive.
				cmd.CommandText="select count(*) iCount from BG_Organ where cOrganCode like @cOrganCode+'%' and cOrganCode <> @cOrganCode";
				cmd.Parameters.Add(cOrganCode_Parm,SqlDbType.NVarChar,20);
				cmd.Parameters[cOrganCode_Parm].Value=organcode;
				if(Convert.ToInt16(cmd.ExecuteScalar())>0)
				{
					return true;
				}
				return false;
			}
			catch(Exception exp)
			{
				throw exp ;
			}
			finally
			{
				base.Transaction.Close();
			}
		}

		/// <summary>
		/// 获取本级预算单位
		/// </summary>
		/// <returns>Organ</returns>
		public Organ GetOwnerOrgan()
		{
			base.Transaction.Open();
			try
			{
				//组装获取BO集合命令
				SqlCommand cmd = base.Transaction.NewCommand();
				// Finds the organ flagged bOwner=1, which ImportDepartment sets on the root.
				// Unlike GetParentOrgan and GetOrgan, this throws an AppException instead of
				// returning null when none exists.
				cmd.CommandText="select * from BG_Organ where bOwner=1";
				SqlDataReader dr=cmd.ExecuteReader();
				if(dr.Read())
				{
					Organ obj=BindOrgan(dr);
					dr.Close();
					return obj;
				}
				dr.Close();
				throw new AppException("没有本级机构！",9999);
			}
			catch(Exception exp)
			{
				throw exp ;
			}
			finally
			{
				base.Transaction.Close();
			}
		}

		/// <summary>
		/// 获取下级结点集合
		/// </summary>
		/// <returns>OrganCollection</returns>
		public OrganCollection GetChildOrgans(string organcode)
		{
			base.Transaction.Open();
			try
			{
				//组装获取BO集合命令
				SqlCommand cmd = base.Transaction.NewCommand();
				// Uses the same prefix test as IsHasChild. Descendants at every depth are returned
				// in code order, without the organ itself.
				cmd.CommandText="select * from BG_Organ where cOrganCode like @cOrganCode+'%' and cOrganCode <> @cOrganCode order by cOrganCode";
				cmd.Parameters.Add(cOrganCode_Parm,SqlDbType.NVarChar,20);
				cmd.Parameters[cOrganCode_Parm].Value=organcode;
				OrganCollection objs = new OrganCollection();
				SqlDataReader dr=cmd.ExecuteReader();
				while(dr.Read())
				{
					objs.Add(BindOrgan(dr));
				}
				dr.Close();
				return objs;
			}
			catch(Exception exp)
			{
				throw exp ;
			}
			finally
			{
				base.Transaction.Close();
			}
		}

		/// <summary>
		/// 获取上级结点集合
		/// </summary>
		/// <returns>OrganCollection</returns>
		public OrganCollection GetAncestorOrgans(string organcode)
		{
			base.Transaction.Open();
			try
			{
				//组装获取BO集合命令
				SqlCommand cmd = base.Transaction.NewCommand();
				// charindex(cOrganCode,@cOrganCode)=1 keeps rows whose code is a prefix of the
				// argument, i.e. the organ and its ancestors, and the OR adds rows starting with
				// the argument. For '0102' this yields '0', '01', '0102' and any '0102…' codes, in
				// no set order.
				cmd.CommandText="select * from bg_organ where charindex(cOrganCode,@cOrganCode)=1 or cOrganCode like @cOrganCode+'%'";
				cmd.Parameters.Add(cOrganCode_Parm,SqlDbType.NVarChar,20);
				cmd.Parameters[cOrganCode_Parm].Value=organcode;
				OrganCollection objs = new OrganCollection();
				SqlDataReader dr=cmd.ExecuteReader();
				while(dr.Read())
				{
					objs.Add(BindOrgan(dr));
				}
				dr.Close();
				return objs;
			}
			catch(Exception exp)
			{
				throw exp ;
			}
			finally
			{
				base.Transaction.Close();
			}
		}

		/// <summary>
		/// 获取结点集合
		/// </summary>
		/// <returns>OrganCollection</returns>
		public OrganCollection GetOrgans()
		{
			base.Transaction.Open();
			try
			{
				//组装获取BO集合命令
				OrganCollection objs = new OrganCollection();
				// Rows arrive in code order with Stamp as text. ValidityData, ImportDepartment and
				// the caliber-archive methods all work from this list.
				SqlDataReader dr = GetLoadCmd().ExecuteReader();
				while(dr.Read())
				{
					objs.Add(BindOrgan(dr));
				}
				dr.Close();
				return objs;
			}
			catch(Exception exp)
			{
				throw exp ;
			}
			finally
			{
				base.Transaction.Close();
			}
		}

		/// <summary>
		/// 获取被授权的结点集合
		/// </summary>
		/// <returns>OrganCollection</returns>
		public OrganCollection GetOrgansByAuth()
		{
			// Administrators get every organ through GetOrgans, and other users only organs
			// reached through bg_userauth. The current user is looked up by UserID in the
			// collection returned by UserAccess.GetUsers.
			if(!new UserAccess(base.GetLoginData(),base.Transaction).GetUsers()[base.GetLoginData().UserID].IsAdmin)
			{
				//组装获取BO集合命令
				base.Transaction.Open();
				try
				{
					SqlCommand cmd = base.Transaction.NewCommand();
					// The inner query collects department codes granted to the user directly or to
					// any group the user belongs to in the ufsystem tables. The outer charindex
					// test keeps each organ whose code is a prefix of a granted code, so a grant
					// on '0102' also returns '0' and '01'. DISTINCT removes repeats when several
					// grants share ancestors.
					cmd.CommandText=" select distinct bg_organ.* from bg_organ , "
						+" (select * from bg_organ where cOrganCode in  "
						+" ( select cDeptCode from bg_userauth WHERE " 
						+" cUserId =@UserID OR "
						+" cUserId IN "
						+" (SELECT ufsystem.dbo.UA_Group.cGroup_Id   FROM  ufsystem.dbo.UA_Group INNER JOIN "
						+" ufsystem.dbo.UA_Role ON ufsystem.dbo.UA_Group.cGroup_Id = ufsystem.dbo.UA_Role.cGroup_Id INNER JOIN "
						+" ufsystem.dbo.UA_User ON ufsystem.dbo.UA_Role.cUser_Id = ufsystem.dbo.UA_User.cUser_Id "
						+" WHERE (ufsystem.dbo.UA_User.cUser_Id = @UserID)) ) ) bbb "
						+" where charindex(bg_organ.cOrganCode,bbb.cOrganCode)=1 " 
						+" order by bg_organ.cOrganCode";
					cmd.Parameters.Add("@UserID",SqlDbType.NVarChar,20);
					cmd.Parameters["@UserID"].Value=base.GetLoginData().UserID;
					OrganCollection objs = new OrganCollection();
					SqlDataReader dr=cmd.ExecuteReader();
					while(dr.Read())
					{
						objs.Add(BindOrgan(dr));
					}
					dr.Close();
					return objs;
				}
				catch(Exception exp)
				{
					throw exp ;
				}
				finally
				{
					base.Transaction.Close();
				}
			}
			else
			{
				return GetOrgans();
			}
		}

		/// <summary>
		/// 获取指定表的结点集合
		/// </summary>
		/// <returns>OrganCollection</returns>
		public OrganCollection GetOrgansByFormCode(string formCode)
		{
			//组装获取BO集合命令
			base.Transaction.Open();
			try
			{
				SqlCommand cmd = base.Transaction.NewCommand();
				// Applies the same prefix expansion as GetOrgansByAuth to organs linked to this
				// form in bg_formorgan. The result is the linked organs plus all their ancestors,
				// in code order.
				cmd.CommandText=" select distinct bg_organ.* from bg_organ , "
					+" (select * from bg_organ where cOrganCode in  "
					+" ( select distinct cOrganCode from bg_formorgan where cFormCode=@cFormCode ) ) bbb "
					+" where charindex(bg_organ.cOrganCode,bbb.cOrganCode)=1 " 
					+" order by bg_organ.cOrganCode ";
				cmd.Parameters.Add("@cFormCode",SqlDbType.NVarChar,100);
				cmd.Parameters["@cFormCode"].Value=formCode;
				OrganCollection objs = new OrganCollection();
				SqlDataReader dr=cmd.ExecuteReader();
				while(dr.Read())
				{
					objs.Add(BindOrgan(dr));
				}
				dr.Close();
				return objs;
			}
			catch(Exception exp)
			{
				throw exp ;
			}
			finally
			{
				base.Transaction.Close();
			}
		}	

		/// <summary>
		/// 获取有了编制机构的结点集合
		/// </summary>
		/// <returns>OrganCollection</returns>
		public OrganCollection GetOrgansByFormOrgan()
		{
			//组装获取BO集合命令
			base.Transaction.Open();
			try
			{
				SqlCommand cmd = base.Transaction.NewCommand();
				// Has no form filter: returns organs linked to any form in bg_formorgan, plus
				// their ancestors.
				cmd.CommandText=" select distinct bg_organ.* from bg_organ , "
					+" (select * from bg_organ where cOrganCode in  "
					+" ( select distinct cOrganCode from bg_formorgan ) ) bbb "
					+" where charindex(bg_organ.cOrganCode,bbb.cOrganCode)=1 " 
					+" order by bg_organ.cOrganCode ";
				OrganCollection objs = new OrganCollection();
				SqlDataReader dr=cmd.ExecuteReader();
				while(dr.Read())
				{
					objs.Add(BindOrgan(dr));
				}
				dr.Close();
				return objs;
			}
			catch(Exception exp)
			{
				throw exp ;
			}
			finally
			{
				base.Transaction.Close();
			}
		}	

		/// <summary>
		/// 获取所有上报机构
		/// </summary>
		/// <returns>OrganCollection</returns>
		public OrganCollection GetUpOrgans()
		{
			//组装获取BO集合命令
			base.Transaction.Open();
			try
			{
				SqlCommand cmd = base.Transaction.NewCommand();
				// Returns every organ flagged bUpOrgan=1, ordered by code.
				cmd.CommandText=" select * from bg_organ where bUpOrgan=1  order by bg_organ.cOrganCode ";
				OrganCollection objs = new OrganCollection();
				SqlDataReader dr=cmd.ExecuteReader();
				while(dr.Read())
				{
					objs.Add(BindOrgan(dr));
				}
				dr.Close();
				return objs;
			}
			catch(Exception exp)
			{
				throw exp ;
			}
			finally
			{
				base.Transaction.Close();
			}
		}

		/// <summary>
		/// 核查上报方式
		/// </summary>
		/// <param name="organCode">待核查结点的Code</param>
		private void CheckUpOrgan(string organCode)
		{
			//组装获取BO集合命令
			base.Transaction.Open();
			try
			{
				SqlCommand cmd = base.Transaction.NewCommand();
				// Counts other organs on the same chain that are flagged bUpOrgan=1 and are not
				// the owner. These are ancestors (the argument starts with their code) or
				// descendants (their code starts with the argument). For '0102', a flagged '01' or
				// '010203' makes the count positive, and the AppException stops validation.
				cmd.CommandText="select count(*) iCount from bg_organ where (@cOrganCode"
					+" like cOrganCode+'%'  or cOrganCode like @cOrganCode+'%')"
					+"   and cOrganCode <>@cOrganCode"
					+"  and bUpOrgan=1 and bOwner=0";
				cmd.Parameters.Add(cOrganCode_Parm,SqlDbType.NVarChar,20);
				cmd.Parameters[cOrganCode_Parm].Value=organCode;
				if(Convert.ToInt16(cmd.ExecuteScalar())>0)
				{
					throw new AppException("编码为:"+organCode+"的机构所在的机构链中已经定义了上报机构" ,9999);
				}
				return;
			}
			catch(Exception exp)
			{
				throw exp ;
			}
			finally
			{
				base.Transaction.Close();
			}
		}

		/// <summary>
		/// 核查数据的有效性
		/// </summary>
		/// <param name="objs">OrganCollection</param>
		private bool ValidityData(OrganCollection objs)
		{
			// A one-item batch loads only that organ's stored row, while a larger batch loads the
			// whole table. Either way cols holds the stored rows, looked up by code, with stamps
			// in text form.
			OrganCollection cols=new OrganCollection();
			if(objs.Count==1)
			{
				foreach(Organ temp in objs)
				{
					Organ obj=GetOrgan(temp.OrganCode);
					if(obj!=null)cols.Add(obj);
				}
			}
			else
			{
				cols=GetOrgans();
			}
			// The Organ code rule drives the format and parent checks at the end of the loop.
			CodeRule rule=new CodeRuleAccess(base.GetLoginData(),base.Transaction).GetCodeRule("Organ");
			foreach(Organ temp in objs)
			{
				// Only organs marked for upward reporting that are not the owner are checked, so
				// the owner organ never triggers CheckUpOrgan.
				if(temp.UpOrgan==true)
				{
					if(!temp.Owner)
					{
						this.CheckUpOrgan(temp.OrganCode);
					}
				}
				// An empty Stamp means a new row, which must not already be stored. A non-empty
				// Stamp must equal the stored one, so a row changed since the client read it fails
				// with System.Err.Update.
				if(temp.Stamp.ToString()=="")
				{
					if(cols.Contains(temp.OrganCode))
					{
						throw new AppException("System.Err.Insert") ;
					}
				}
				else
				{
					if(cols.Contains(temp.OrganCode))
					{
						if(temp.Stamp != cols[temp.OrganCode].Stamp)
						{
							throw new AppException("System.Err.Update") ;
						}
					}
					else
					{
						// A row that carries a stamp but is no longer stored has its Stamp
						// cleared, which makes Update insert it rather than update it.
						temp.Stamp = "";
					}
				}
				rule.CheckCodeRule(temp.OrganCode);
				// Every organ below the first grade needs its parent, as GetParentCode derives it,
				// either already stored or present in the same batch. This lets a parent and its
				// child be added together.
				if(rule.GetCodeGrade(temp.OrganCode)!=1)
				{
					if(!(this.Contains(rule.GetParentCode(temp.OrganCode)) || objs.Contains(rule.GetParentCode(temp.OrganCode))))
					{
						throw new AppException("System.Err.NotParentCode") ;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// 更新结点
		/// </summary>
		/// <param name="objs">被更新的结点集合</param>
		/// <returns>bool</returns>
		public bool Update(OrganCollection objs)
		{	
			base.Transaction.Open();
			// Validation runs before any write. An AppException from ValidityData reaches the
			// catch, which rolls back.
			base.Transaction.Begin();
			try
			{
				this.ValidityData(objs);
				foreach(Organ temp in objs)
				{
					// After ValidityData, a non-empty Stamp means an update by code and an empty
					// one means an insert. Each branch sets every parameter of its cached command,
					// so no value is left over from the previous row.
					if(temp.Stamp != "") //更新
					{
						this.GetUpdateCmd().Parameters[cEMail_Parm].Value = temp.EMail;
						this.GetUpdateCmd().Parameters[cServer_Parm].Value = temp.Server;
						this.GetUpdateCmd().Parameters[cOrganName_Parm].Value = temp.OrganName;
						this.GetUpdateCmd().Parameters[cMark_Parm].Value = temp.Mark;
						this.GetUpdateCmd().Parameters[cTel_Parm].Value = temp.Tel;
						this.GetUpdateCmd().Parameters[bOwner_Parm].Value = temp.Owner;
						this.GetUpdateCmd().Parameters[bParent_Parm].Value = temp.Parent;
						this.GetUpdateCmd().Parameters[bUpOrgan_Parm].Value = temp.UpOrgan;
						this.GetUpdateCmd().Parameters[bAuditAuth_Parm].Value = temp.AuditAuth;
						this.GetUpdateCmd().Parameters[cYear_Parm].Value = temp.Year;
						this.GetUpdateCmd().Parameters[iSource_Parm].Value = temp.Source;
						this.GetUpdateCmd().Parameters[cOrganClass_Parm].Value = temp.OrganClass;
						this.GetUpdateCmd().Parameters[cDataSource_Parm].Value = temp.DataSource;
						this.GetUpdateCmd().Parameters[cOrganCode_Parm].Value = temp.OrganCode;
						this.GetUpdateCmd().ExecuteNonQuery();
					}
					else
					{
						this.GetInsertCmd().Parameters[cEMail_Parm].Value = temp.EMail;
						this.GetInsertCmd().Parameters[cServer_Parm].Value = temp.Server;
						this.GetInsertCmd().Parameters[cOrganName_Parm].Value = temp.OrganName;
						this.GetInsertCmd().Parameters[cMark_Parm].Value = temp.Mark;
						this.GetInsertCmd().Parameters[cTel_Parm].Value = temp.Tel;
						this.GetInsertCmd().Parameters[bOwner_Parm].Value = temp.Owner;
						this.GetInsertCmd().Parameters[bParent_Parm].Value = temp.Parent;
						this.GetInsertCmd().Parameters[bUpOrgan_Parm].Value = temp.UpOrgan;
						this.GetInsertCmd().Parameters[bAuditAuth_Parm].Value = temp.AuditAuth;
						this.GetInsertCmd().Parameters[cYear_Parm].Value = temp.Year;
						this.GetInsertCmd().Parameters[iSource_Parm].Value = temp.Source;
						this.GetInsertCmd().Parameters[cOrganClass_Parm].Value = temp.OrganClass;
						this.GetInsertCmd().Parameters[cDataSource_Parm].Value = temp.DataSource;
						this.GetInsertCmd().Parameters[cOrganCode_Parm].Value = temp.OrganCode;
						this.GetInsertCmd().ExecuteNonQuery();
					}
				}
				// Commit is reached only after every row succeeded. The method returns true or
				// throws, never false.
				base.Transaction.Commit();
				return true;
			}
			catch(Exception exp)
			{
				base.Transaction.RollBack();
				throw exp;
			}
			finally
			{
				base.Transaction.Close();
			}
		}

		/// <summary>
		/// 核查结点是否已被使用
		/// </summary>
		/// <param name="organCode">待核查结点的Code</param>
		private void CheckOrganUsed(string organCode)
		{
			base.Transaction.Open();
			try
			{
				try
				{
					// Checks, in a fixed order, every table that can refer to the organ as a
					// caliber and throws on the first hit, so the message names the first use
					// found. The checks run in a serializable transaction that is committed when
					// nothing is found and rolled back before rethrowing otherwise.
					base.Transaction.Begin(IsolationLevel.Serializable);
					SqlCommand cmd = base.Transaction.NewCommand();
					// One command and one parameter serve all eight counts; only CommandText
					// changes between them.
					cmd.Parameters.Add(cOrganCode_Parm,SqlDbType.NVarChar,20);
					cmd.Parameters[cOrganCode_Parm].Value=organCode;
					StringBuilder sqlText;

					sqlText=new StringBuilder();
					sqlText.Append(" select count(*) iCount from bg_budgetformula");
					sqlText.Append(" where ");
					// A row refers to the organ when any of its three key/code pairs has key
					// 'Organ' and this code. The same three-way test is repeated for the data
					// tables below.
					sqlText.Append(" (cCaliberKey1='Organ' and cCaliberCode1=@cOrganCode)");
					sqlText.Append(" or");
					sqlText.Append(" (cCaliberKey2='Organ' and cCaliberCode2=@cOrganCode)");
					sqlText.Append(" or");
					sqlText.Append(" (cCaliberKey3='Organ' and cCaliberCode3=@cOrganCode)");
					cmd.CommandText=sqlText.ToString();
					if(Convert.ToInt16(cmd.ExecuteScalar())>0)
					{
						throw new AppException("预算机构已经被预算数公式使用" ,9999);
					}

					sqlText=new StringBuilder();
					sqlText.Append(" select count(*) iCount from bg_refformula");
					sqlText.Append(" where ");
					sqlText.Append(" (cCaliberKey1='Organ' and cCaliberCode1=@cOrganCode)");
					sqlText.Append(" or");
					sqlText.Append(" (cCaliberKey2='Organ' and cCaliberCode2=@cOrganCode)");
					sqlText.Append(" or");
					sqlText.Append(" (cCaliberKey3='Organ' and cCaliberCode3=@cOrganCode)");
					cmd.CommandText=sqlText.ToString();
					if(Convert.ToInt16(cmd.ExecuteScalar())>0)
					{
						throw new AppException("预算机构已经被参照公式使用" ,9999);
					}

					sqlText=new StringBuilder();
					sqlText.Append(" select count(*) iCount from bg_factformula");
					sqlText.Append(" where ");
					sqlText.Append(" (cCaliberKey1='Organ' and cCaliberCode1=@cOrganCode)");
					sqlText.Append(" or");
					sqlText.Append(" (cCaliberKey2='Organ' and cCaliberCode2=@cOrganCode)");
					sqlText.Append(" or");
					sqlText.Append(" (cCaliberKey3='Organ' and cCaliberCode3=@cOrganCode)");
					cmd.CommandText=sqlText.ToString();
					if(Convert.ToInt16(cmd.ExecuteScalar())>0)
					{
						throw new AppException("预算机构已经被执行数公式使用" ,9999);
					}

					sqlText=new StringBuilder();
					// Form calibers store a single key/code pair, hence one condition.
					sqlText.Append(" select count(*) iCount from dbo.BG_FormCaliber");
					sqlText.Append(" where ");
					sqlText.Append(" cCaliberKey='Organ' and cCaliberCode=@cOrganCode");
					cmd.CommandText=sqlText.ToString();
					if(Convert.ToInt16(cmd.ExecuteScalar())>0)
					{
						throw new AppException("预算机构已经被预算表或目标表使用" ,9999);
					}

					sqlText=new StringBuilder();
					sqlText.Append(" select count(*) iCount from dbo.BG_FormBGDatas");
					sqlText.Append(" where ");
					sqlText.Append(" (cCaliberKey1='Organ' and cCaliberCode1=@cOrganCode)");
					sqlText.Append(" or");
					sqlText.Append(" (cCaliberKey2='Organ' and cCaliberCode2=@cOrganCode)");
					sqlText.Append(" or");
					sqlText.Append(" (cCaliberKey3='Organ' and cCaliberCode3=@cOrganCode)");
					cmd.CommandText=sqlText.ToString();
					if(Convert.ToInt16(cmd.ExecuteScalar())>0)
					{
						throw new AppException("预算机构已经存在预算数据" ,9999);
					}

					sqlText=new StringBuilder();
					sqlText.Append(" select count(*) iCount from dbo.BG_FormBGTextDatas");
					sqlText.Append(" where ");
					sqlText.Append(" (cCaliberKey1='Organ' and cCaliberCode1=@cOrganCode)");
					sqlText.Append(" or");
					sqlText.Append(" (cCaliberKey2='Organ' and cCaliberCode2=@cOrganCode)");
					sqlText.Append(" or");
					sqlText.Append(" (cCaliberKey3='Organ' and cCaliberCode3=@cOrganCode)");
					cmd.CommandText=sqlText.ToString();
					if(Convert.ToInt16(cmd.ExecuteScalar())>0)
					{
						throw new AppException("预算机构已经存在预算数据" ,9999);
					}

					sqlText=new StringBuilder();
					sqlText.Append(" select count(*) iCount from dbo.BG_FormFactDatas");
					sqlText.Append(" where ");
					sqlText.Append(" (cCaliberKey1='Organ' and cCaliberCode1=@cOrganCode)");
					sqlText.Append(" or");
					sqlText.Append(" (cCaliberKey2='Organ' and cCaliberCode2=@cOrganCode)");
					sqlText.Append(" or");
					sqlText.Append(" (cCaliberKey3='Organ' and cCaliberCode3=@cOrganCode)");
					cmd.CommandText=sqlText.ToString();
					if(Convert.ToInt16(cmd.ExecuteScalar())>0)
					{
						throw new AppException("预算机构已经存在实际数据" ,9999);
					}

					sqlText=new StringBuilder();
					sqlText.Append(" select count(*) iCount from dbo.BG_CtrlFactDatas");
					sqlText.Append(" where ");
					sqlText.Append(" (cCaliberKey1='Organ' and cCaliberCode1=@cOrganCode)");
					sqlText.Append(" or");
					sqlText.Append(" (cCaliberKey2='Organ' and cCaliberCode2=@cOrganCode)");
					sqlText.Append(" or");
					sqlText.Append(" (cCaliberKey3='Organ' and cCaliberCode3=@cOrganCode)");
					cmd.CommandText=sqlText.ToString();
					if(Convert.ToInt16(cmd.ExecuteScalar())>0)
					{
						throw new AppException("预算机构已经存在控制实际数据" ,9999);
					}

					// Lastly asks AuthSetAccess whether the organ is used in authorisation
					// settings; its ShareString becomes the error message.
					AuthSetAccess auth=new AuthSetAccess(base.GetLoginData(),base.Transaction);
					if(auth.IsItemsUsed("Organ",organCode))
						throw new AppException(auth.ShareString ,9999);

					base.Transaction.Commit();
				}
				catch(Exception exp)
				{
					base.Transaction.RollBack();
					throw exp;
				}
			}
			finally
			{
				base.Transaction.Close();
			}
		}

		/// <summary>
		/// 删除结点
		/// </summary>
		/// <param name="organcode">待删除的结点值</param>
		/// <returns>bool</returns>
		public bool Delete(string organcode)
		{
			//事务打开
			base.Transaction.Open();			
			// Order matters: usage checks first, then the child test, then the delete, all before
			// Commit. Any failure rolls back, so the row stays.
			base.Transaction.Begin(IsolationLevel.Serializable);
			try 
			{
				this.CheckOrganUsed(organcode);
				if(this.IsHasChild(organcode))
				{
					throw new AppException("System.Err.HasChild"); 
				}
				GetDeleteCmd().Parameters[cOrganCode_Parm].Value=organcode;
				// Zero affected rows means the code was not stored, which is reported as
				// System.Err.Delete.
				if(GetDeleteCmd().ExecuteNonQuery()<=0)
				{
					throw new AppException("System.Err.Delete");
				}
				base.Transaction.Commit();
				return true;
			}
			catch(Exception exp)
			{
				// Every failure is rethrown as an AppException with code 9999 and the original
				// message. The exception is a database message naming BG_FormOrgan, which is
				// replaced with one telling the user to remove the organ from the form-organ
				// assignment first.
				string s=exp.Message ;
				if(exp.Message.IndexOf("BG_FormOrgan")>=0)
				{
					s="编码为:"+organcode+"的机构，已经定义为编制机构，不允许删除，请先在编制机构指定模块将其删除";
				}
				base.Transaction.RollBack();
				throw new AppException(s,9999);
			}	
			finally
			{
				base.Transaction.Close();
			}
		}

		/// <summary>
		/// 导入部门档案
		/// </summary>
		public void ImportDepartment()
		{
			//事务打开
			base.Transaction.Open();			
			try 
			{
				base.Transaction.Begin();
				// Import only runs into an empty BG_Organ. This check throws when GetOrgans finds
				// any row, and the SQL repeats the count test before writing anything.
				if(this.GetOrgans().Count>0)
				{
					throw new AppException("已经存在预算机构数据，无法导入部门档案！",9999); 
				}
				SqlCommand cmd = base.Transaction.NewCommand();
				// Reads the account's company-version flag to choose the Organ code rule. Flag '0'
				// gives '1' followed by the department coding rule from GradeDef, otherwise a
				// fixed rule is used; both start with '1', matching the one-character root. It
				// then inserts root '0', named after the account unit and flagged owner and
				// audit-authorised, and each department under it as '0' plus its code, so
				// department '01' becomes '001'.
				cmd.CommandText=" if (select count(*) iCount from BG_Organ)=0 "
					+" begin " 
					+" 	DECLARE @IsCompanyVer nchar(1)" 
					+" 	select @IsCompanyVer=cIsCompanyVer from UFSystem..UA_Account where cAcc_id=@AccountID " 
					+" 	if @IsCompanyVer='0' "
					+" 		begin "
					+" 		update BG_CodeRule set cRule='1'+(select Codingrule from GradeDef where Keyword='department') "
					+" 		where cObjectKey='Organ' "
					+" 		end "
					+" 	else "
					+" 		begin "
					+" 		update BG_CodeRule set cRule='142222' "
					+" 		where cObjectKey='Organ' "
					+" 		end "
					+" 	DECLARE @unitName nvarchar(40) " 
					+" 	select @unitName=cUnitName from UFSystem..UA_Account where cAcc_id=@AccountID " 
					+" 	insert into BG_Organ (cOrganCode,cOrganName,bOwner,bParent,bUpOrgan,bAuditAuth,"
					+" 	cOrganClass,cServer,cDataSource,cYear,iSource,cEMail,cTel,cMark)"
					+" 	values('0',@unitName"
					+" 	,1,0,0,1,'','','','',1,'','','')"
					+" 	insert into BG_Organ (cOrganCode,cOrganName,bOwner,bParent,bUpOrgan,bAuditAuth,"
					+" 	cOrganClass,cServer,cDataSource,cYear,iSource,cEMail,cTel,cMark)" 
					+" 	select '0'+cDepCode,cDepName,0,0,0,0,'','','','',1,'','','' from department " 
					+" end ";
				cmd.Parameters.Add("@AccountID",SqlDbType.NVarChar,20);
				// AccountID selects the UFSystem account row that supplies both the version flag
				// and the unit name.
				cmd.Parameters["@AccountID"].Value=base.GetLoginData().AccountID;
				cmd.ExecuteNonQuery();
				base.Transaction.Commit();
			}
			catch(Exception exp)
			{
				base.Transaction.RollBack();
				throw exp;
			}	
			finally
			{
				base.Transaction.Close();
			}
		}
		#endregion

		#region IReference 成员

		public SELSARO.U8.Budget.SystemFramework.CodeName GetCodeName(string cKey, string text)
		{
			base.Transaction.Open();
			try
			{
				SqlCommand cmd = base.Transaction.NewCommand();
				// Matches text against either the code or the name. When several rows match, the
				// last one read wins; when none match, the CodeName is returned as constructed.
				cmd.CommandText=" select * from bg_organ "
					+" where cOrganCode =@CodeName or cOrganName = @CodeName ";

				cmd.Parameters.Add("@CodeName",System.Data.SqlDbType.NVarChar );
				cmd.Parameters["@CodeName"].Value=text;

				CodeName cName=new CodeName();
				SqlDataReader dr=cmd.ExecuteReader();
				while(dr.Read())
				{
					cName.Code=dr[cOrganCode_Field].ToString();
					cName.Name=dr[cOrganName_Field].ToString();
				}
				dr.Close();
				return cName;
			}
			catch(Exception exp)
			{
				throw exp ;
			}
			finally
			{
				base.Transaction.Close();
			}
		
		}

		/// <summary>
		/// 获取匹配项集合
		/// </summary>
		/// <param name="cKey"></param>
		/// <returns>ArrayList</returns>
		public ArrayList GetMatchedItems(string cKey, SELSARO.U8.Budget.SystemFramework.QueryCondition condition)
		{
			// A null match string returns all organs. An empty string goes on to the query, where
			// '%' matches every code.
			if(condition.MatchCodeOrName == null)
			{
				return GetOrgans().Values;
			}
			//组装获取BO集合命令
			base.Transaction.Open();
			try
			{
				SqlCommand cmd = base.Transaction.NewCommand();
				//过滤预算单位，预算单位只能看到本单位和下级单位
				cmd.CommandText=" select distinct b.* from bg_organ a "
					+" inner join bg_organ b "
					+" on( a.cOrganCode like +@CodeName+'%' or  a.cOrganName like '%'+@CodeName+'%')"
					+"  and a.cOrganCode like b.cOrganCode+'%'"
					+" and ( not ((select cOrganCode from bg_organ where bOwner=1) like b.cOrganCode+'%' and b.bOwner=0) )";
				cmd.Parameters.Add("@CodeName",System.Data.SqlDbType.NVarChar ,100);
				cmd.Parameters["@CodeName"].Value =condition.MatchCodeOrName ;
				OrganCollection objs = new OrganCollection();
				SqlDataReader dr=cmd.ExecuteReader();
				while(dr.Read())
				{
					objs.Add(BindOrgan(dr));
				}
				dr.Close();
				return objs.Values;
			}
			catch(Exception exp)
			{
				throw exp ;
			}
			finally
			{
				base.Transaction.Close();
			}
		
		}

		#endregion

		/// <summary>
		/// 获取机构分类
		/// </summary>
		/// <returns>ArrayList</returns>
		public System.Collections.ArrayList GetOrganClasses()
		{
			// Collects each distinct cOrganClass, including an empty string when organs have no
			// class. There is no catch, so errors propagate unchanged after the transaction is
			// closed.
			System.Collections.ArrayList alUnitNatures=new System.Collections.ArrayList();
			try
			{
				base.Transaction.Open();
				SqlCommand cmd = base.Transaction.NewCommand();
				cmd.CommandText="select distinct cOrganClass from BG_Organ";
				SqlDataReader dr=cmd.ExecuteReader();
				while(dr.Read())
				{
					alUnitNatures.Add(dr[cOrganClass_Field].ToString());
				}
				dr.Close();
				return alUnitNatures;
			}
			finally
			{
				base.Transaction.Close();
			}
		}

		#region ICaliberArchive Members

		public Archive GetArchive(string cKey)
		{
			// Describes the organ archive for the caliber framework: a title from resources, the
			// coding rule for cKey from CodeRuleAccess, and the columns from GetArchiveColumns.
			Archive oArchive=new Archive();
			oArchive.Key=cKey;
			oArchive.Name=BudgetResMgr.GetResString("Organ.Title");
			oArchive.CodingRule=new CodeRuleAccess(base.GetLoginData(),base.Transaction).GetCodeRule(cKey).Rule;
			oArchive.Columns=GetArchiveColumns(cKey);
			return oArchive;
		}

		public ArchiveColumnCollection GetArchiveColumns(string cKey)
		{
			// Defines three fixed columns, code, name and class, with Order 0 to 2.
			// GetCaliberArchiveColumnData tests for these same Chinese ColumnName strings when
			// filling rows, so the two must change together.
			ArchiveColumnCollection colls=new ArchiveColumnCollection();
			ArchiveColumn col=new ArchiveColumn();
			col.ColumnCode="OrganCode";
			col.ColumnName="机构编码";
			col.DataType=SELSARO.U8.Budget.BO.BGEnum.ColumnDataType.字符;
			col.DataLength=18;
			col.Order=0;
			col.Type=SELSARO.U8.Budget.BO.BGEnum.ColumnType.编码;
			colls.Add(col);
			col=new ArchiveColumn();
			col.ColumnCode="OrganName";
			col.ColumnName="机构名称";
			col.DataType=SELSARO.U8.Budget.BO.BGEnum.ColumnDataType.字符;
			col.DataLength=100;
			col.Order=1;
			col.Type=SELSARO.U8.Budget.BO.BGEnum.ColumnType.名字;
			colls.Add(col);
			col=new ArchiveColumn();
			col.ColumnCode="OrganClass";
			col.ColumnName="机构分类";
			col.DataType=SELSARO.U8.Budget.BO.BGEnum.ColumnDataType.字符;
			col.DataLength=20;
			col.Order=2;
			col.Type=SELSARO.U8.Budget.BO.BGEnum.ColumnType.分类;
			colls.Add(col);
			return colls;
		}

		public bool ContainArchive(string cKey)
		{
			// Only the key 'Organ' is served, the same key used for the code rule and the caliber
			// checks.
			if(cKey == "Organ") return true;
			return false;
		}

		public bool ContainArchiveName(string cName)
		{
			// Compares against the same resource title GetArchive uses, so both follow the current
			// resource text.
			if(cName == BudgetResMgr.GetResString("Organ.Title")) return true;
			return false;
		}

		public bool ContainCaliberItems(string cKey, CaliberItemCollection items,out CaliberItemCollection delItems)
		{
			// Every item whose code is not a stored organ goes into delItems. If all are found,
			// delItems stays null and the result is true; with items '01' and '09' and only '01'
			// stored, the result is false and delItems holds '09'.
			delItems=null;
			OrganCollection cols=this.GetOrgans();
			foreach(CaliberItem item in items)
			{
				if(!cols.Contains(item.CaliberCode))
				{
					if(delItems==null)
					{
						delItems=new CaliberItemCollection();
					}
					delItems.Add(item);
				}
			}
			if(delItems==null)
			{
				return true;
			}
			return false;
		}

		public CaliberItemCollection GetCaliberItems(string cKey)
		{
			// Creates one CaliberItem per stored organ, in the code order of GetOrgans.
			CaliberItemCollection items=new CaliberItemCollection();
			foreach(Organ organ in  this.GetOrgans())
			{
				CaliberItem item=new CaliberItem(organ.OrganCode,organ.OrganName);
				items.Add(item);
			}
			return items;
		}

		public CaliberItemCollection GetCaliberItems(string cKey, CaliberItemCollection items)
		{
			// Keeps the stored organs that appear in items. Items missing from the table are
			// omitted, and the results follow code order, not the order of items.
			CaliberItemCollection citems=new CaliberItemCollection();
			foreach(Organ organ in this.GetOrgans())
			{
				if(items.Contain(organ.OrganCode))
				{
					CaliberItem item=new CaliberItem(organ.OrganCode,organ.OrganName);
					citems.Add(item);
				}
			}
			return citems;
		}

		public CaliberItem GetCaliberItem(string cKey, string caliberCode)
		{
			// Returns null when the code is not stored, as GetOrgan does.
			Organ organ=this.GetOrgan(caliberCode);
			if(organ!=null)
			{
				CaliberItem item=new CaliberItem(organ.OrganCode,organ.OrganName);
				return item;
			}
			return null;
		}

		public ArchiveColumnData GetCaliberArchiveColumnData(string cKey, CaliberItemCollection items,ArrayList columnNames)
		{
			ArchiveColumnData data=new ArchiveColumnData();
			// Column 0, cCode, always holds the organ code; the requested columns follow in the
			// given order.
			data.Columns.Add("cCode");
			foreach(string str in columnNames)
			{
				data.Columns.Add(str);
			}
			foreach(Organ organ in this.GetOrgans())
			{
				if(items.Contain(organ.OrganCode))
				{
					DataRow dr=data.NewRow();
					dr[0]=organ.OrganCode;
					// Only the three column names from GetArchiveColumns are filled. Any other
					// requested column is added but left without a value.
					if(columnNames.Contains("机构编码")) dr["机构编码"]=organ.OrganCode;
					if(columnNames.Contains("机构名称")) dr["机构名称"]=organ.OrganName;
					if(columnNames.Contains("机构分类")) dr["机构分类"]=organ.OrganClass;
					data.Rows.Add(dr);
				}
			}
			return data;
		}

		#endregion
	}
}
