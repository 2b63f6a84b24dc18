/*
 * Reads group records (ID, name and authorization ID) from the BG_SelectGroup stored procedure and
 * turns each result row into a Group inside a GroupCollection. Both GetGroups overloads open the
 * transaction wrapper, run the command built by the matching GetLoadCmd overload, bind every row
 * through BindGroup, and close the wrapper in finally. The overloads differ only in where the
 * account ID comes from: the login data or the caller. Both share the one cached command in
 * mLoadCmd, so each call overwrites the parameter values the previous call set.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.SystemFramework;
using  SELSARO.U8.Budget.BO;

namespace SELSARO.U8.Budget.Access
{
	public class GroupAccess:AccessBase
	{
		/// <summary>
		/// Column names that BindGroup reads from each row the stored procedure returns.
		/// </summary>
		private const string cGroupID_Field = "cGroup_ID";
		private const string cGroupName_Field = "cGroup_Name";
		private const string cAuthID_Field = "cAuth_ID";

        /// <summary>
        /// One cached command per instance, built and refilled by both GetLoadCmd overloads.
        /// </summary>
        private SqlCommand mLoadCmd;
        private SqlCommand GetLoadCmd()
        {
			// Rebuilds when nothing is cached, or when the cached command has no transaction while
			// the wrapper now holds one, so a command made before a transaction began is replaced
			// by a new one from NewCommand.
			if (this.mLoadCmd == null || (this.mLoadCmd.Transaction == null && base.Transaction.IsSqlTransactionExist))
			{  
				this.mLoadCmd = base.Transaction.NewCommand();
				this.mLoadCmd.CommandType = System.Data.CommandType.StoredProcedure;
                
                string cmdText = "[BG_SelectGroup]";
                this.mLoadCmd.Parameters.Add("@AccID",SqlDbType.VarChar,3);
                this.mLoadCmd.Parameters.Add("@iYear",SqlDbType.Int);
                    
                this.mLoadCmd.CommandText =cmdText;

			}

            // Values are set on every call, even when the command is reused; a YearID outside the
            // Int16 range makes Convert.ToInt16 throw OverflowException.
            this.mLoadCmd.Parameters["@AccID"].Value = GetLoginData().AccountID;
            this.mLoadCmd.Parameters["@iYear"].Value = Convert.ToInt16(GetLoginData().YearID);
			
			return this.mLoadCmd;

		}

        private SqlCommand GetLoadCmd(String AccID)
        {
            if (this.mLoadCmd == null || (this.mLoadCmd.Transaction == null && base.Transaction.IsSqlTransactionExist))
            {
                this.mLoadCmd = base.Transaction.NewCommand();
                this.mLoadCmd.CommandType = System.Data.CommandType.StoredProcedure;

                string cmdText = "[BG_SelectGroup]";
                this.mLoadCmd.Parameters.Add("@AccID", SqlDbType.VarChar, 3);
                this.mLoadCmd.Parameters.Add("@iYear", SqlDbType.Int);

                this.mLoadCmd.CommandText = cmdText;

            }

            // Same as the parameterless overload, except the caller's AccID replaces the logged-in
            // account, while the year still comes from the login data.
            this.mLoadCmd.Parameters["@AccID"].Value = AccID;
            this.mLoadCmd.Parameters["@iYear"].Value = Convert.ToInt16(GetLoginData().YearID);

            return this.mLoadCmd;

        }
		
        //构造函数;
        public GroupAccess(LoginData objLogin, TransactionWrapper objTrans)
            : base(objLogin, objTrans)
        { }	
		
		/**
		 * 功能说明：	根据SqlDataReader绑定Group
		 **/
		private Group BindGroup(SqlDataReader dr)
		{
			// Convert.ToString turns a DBNull column into an empty string instead of throwing.
			Group objGroup=new Group();

			objGroup.GroupID=Convert.ToString(dr[cGroupID_Field]);
			objGroup.GroupName=Convert.ToString(dr[cGroupName_Field]);
			objGroup.AuthID=Convert.ToString(dr[cAuthID_Field]);

			return objGroup;
		}
		/**
		 * 功能说明：	获取全部Group
		 **/
		//refer:GetLoadCmd,BindGroup;
		public GroupCollection GetGroups()
		{

            base.Transaction.Open();
            try
            {
                GroupCollection objs = new GroupCollection();
                SqlDataReader dr = GetLoadCmd().ExecuteReader();
                while (dr.Read())
                {
                    objs.Add(BindGroup(dr));
                }
                dr.Close();
                return objs;
            }
            catch (System.Exception ex)
            {
                throw (ex);
            }
            finally
            {

                base.Transaction.Close();
            }


        }

        /// <summary>
        ///     取出指定公司的符合权限设置的集合。主要用于职员管理对相关集合的获取操作。
        /// </summary>
        public GroupCollection GetGroups(String AccID)
        {
            base.Transaction.Open();
            try
            {
                GroupCollection objs = new GroupCollection();
                SqlDataReader dr = GetLoadCmd(AccID).ExecuteReader();
                while (dr.Read())
                {
                    objs.Add(BindGroup(dr));
                }
                dr.Close();
                return objs;
            }
            catch (System.Exception ex)
            {
                throw (ex);
            }
            finally
            {

                base.Transaction.Close();
            }
        }
    }
}
