/*
 * Reads and rewrites the BG_GroupFormOrgan table, which pairs a form code with an organ code under
 * a string key. Reads open and close the shared TransactionWrapper around each call. Writes also
 * begin a serializable transaction, commit it on success, and on any exception roll it back and
 * rethrow. Update replaces the whole table, UpdatePart replaces only the given forms' rows whose
 * organ codes are prefix-related to the new ones, and delete empties it; both insert paths reuse
 * one cached parameterized command.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using System.Collections;


namespace SELSARO.U8.Budget.Access
{
	public class GroupFormOrganAccess : AccessBase
	{
		private const string cPKID_Parm ="@cPKID";
		private const string cFormCode_Parm ="@cFormCode";
		private const string cOrganCode_Parm ="@cOrganCode";
        /// <summary>
        /// Cached insert command built by GetInsertCmd and reused for every row, within and across
        /// write calls; only its parameter values change per row.
        /// </summary>
        private SqlCommand mInsertCmd = null;
        #region 数据库字段常量
        private const string cPKID_Field = "cPKID";
        private const string cFormCode_Field = "cFormCode";
        private const string cOrganCode_Field = "cOrganCode";
        #endregion 数据库字段常量

		public GroupFormOrganAccess(LoginData objLogin, TransactionWrapper objTrans):base(objLogin, objTrans)
		{
		}

		/// <summary>
		/// Maps the current reader row to a FormOrgan; Convert.ToString turns a DBNull column into
		/// an empty string rather than throwing.
		/// </summary>
		private FormOrgan BindFormOrgan(SqlDataReader dr)
		{
			FormOrgan entity=new FormOrgan();
			entity.PKID=Convert.ToString(dr[cPKID_Field]);
			entity.FormCode=Convert.ToString(dr[cFormCode_Field]);
			entity.OrganCode=Convert.ToString(dr[cOrganCode_Field]);
			return entity;
		}

		/// <summary>
		/// Loads every row of the table with no filter or ordering; an empty table gives an empty
		/// collection.
		/// </summary>
		public FormOrganCollection GetFormOrgans()
		{
			Transaction.Open();
			try
			{
				FormOrganCollection objs=new FormOrganCollection();
				SqlCommand cmd=Transaction.NewCommand();
				cmd.CommandText="select * from BG_GroupFormOrgan";
				SqlDataReader dr=cmd.ExecuteReader();
				while(dr.Read())
				{
					objs.Add(BindFormOrgan(dr));
				}
				dr.Close();
				return objs;
			}
			catch(Exception e)
			{
				throw e;
			}
			finally
			{
				Transaction.Close();
			}
		}
		/// <summary>
		/// Returns the organ codes for one form as raw column values. An empty formCode returns an
		/// empty list without touching the database, while a null one passes the check and is bound
		/// as an empty string.
		/// </summary>
		public ArrayList GetOrgans(string formCode)
		{
			if(formCode!="")
			{
				Transaction.Open();
				try
				{
					ArrayList objs=new ArrayList();
					SqlCommand cmd=Transaction.NewCommand();
					cmd.CommandText="select cOrganCode from BG_GroupFormOrgan where cFormCode = "+cFormCode_Parm;
					cmd.Parameters.Add(cFormCode_Parm, SqlDbType.NVarChar).Value=formCode ?? "";
					SqlDataReader dr=cmd.ExecuteReader();
					while(dr.Read())
					{
						objs.Add(dr[cOrganCode_Field]);
					}
					dr.Close();
					return objs;
				}
				catch(Exception e)
				{
					throw e;
				}
				finally
				{
					Transaction.Close();
				}
			}
			else
				return new ArrayList();
		}
		private SqlCommand GetInsertCmd()
		{
			if(mInsertCmd==null || mInsertCmd.Transaction==null && Transaction.IsSqlTransactionExist)
			{
				mInsertCmd=Transaction.NewCommand();
				mInsertCmd.CommandType=CommandType.Text;
				string sCmd="insert into BG_GroupFormOrgan(";
				sCmd+="cPKID,";
				sCmd+="cFormCode,";
				sCmd+="cOrganCode,";
				sCmd=sCmd.Remove(sCmd.Length-1,1)+") values(";
				sCmd+="@cPKID,";
				sCmd+="@cFormCode,";
				sCmd+="@cOrganCode,";
				sCmd=sCmd.Remove(sCmd.Length-1,1)+")";
				mInsertCmd.CommandText=sCmd;
				mInsertCmd.Parameters.Add(cPKID_Parm, SqlDbType.NVarChar,36);
				mInsertCmd.Parameters.Add(cFormCode_Parm, SqlDbType.NVarChar,10);
				mInsertCmd.Parameters.Add(cOrganCode_Parm, SqlDbType.NVarChar,18);
			}
			return mInsertCmd;
		}
		/// <summary>
		/// Deletes all rows and then inserts the collection, so the table ends up holding exactly
		/// objs; an empty collection leaves it empty. Both steps share one transaction, so a failed
		/// insert restores the old rows.
		/// </summary>
		public void Update(FormOrganCollection objs)
		{
			Transaction.Open();
			Transaction.Begin(IsolationLevel.Serializable);
			try
			{
				SqlCommand objCmd=Transaction.NewCommand();
				objCmd.CommandText="delete from BG_GroupFormOrgan";
				objCmd.ExecuteNonQuery();
				foreach(FormOrgan obj in objs)
				{
					GetInsertCmd().Parameters[cPKID_Parm].Value=obj.PKID;
					GetInsertCmd().Parameters[cFormCode_Parm].Value=obj.FormCode;
					GetInsertCmd().Parameters[cOrganCode_Parm].Value=obj.OrganCode;
					GetInsertCmd().ExecuteNonQuery();
				}
				Transaction.Commit();
			}
			catch(Exception e)
			{
				Transaction.RollBack();
				throw e;
			}
			finally
			{
				Transaction.Close();
			}
		}
		public void UpdatePart(FormOrganCollection objs)
		{
			Transaction.Open();
			Transaction.Begin(IsolationLevel.Serializable);
			try
			{
				SqlCommand objCmd=Transaction.NewCommand();
				// A row is removed when its form matches and either organ code is a prefix of the
				// other. For a new organ "0102", stored "010203" (below it) and "01" (above it)
				// are both deleted, while "0103" stays.
				objCmd.CommandText="delete from BG_GroupFormOrgan where cFormCode = "+cFormCode_Parm+
					" and (cOrganCode like "+cOrganCode_Parm+
					"+'%' or "+cOrganCode_Parm+" like cOrganCode+'%'  )";
				objCmd.Parameters.Add(cFormCode_Parm, SqlDbType.NVarChar);
				objCmd.Parameters.Add(cOrganCode_Parm, SqlDbType.NVarChar);
				// All deletes run before any insert, so a later item's prefix delete cannot remove
				// a row just inserted for an earlier item.
				foreach(FormOrgan obj in objs)//删除启用的部门及其下级部门
				{
					objCmd.Parameters[cFormCode_Parm].Value=obj.FormCode ?? "";
					objCmd.Parameters[cOrganCode_Parm].Value=obj.OrganCode ?? "";
					objCmd.ExecuteNonQuery();
				}
				foreach(FormOrgan obj in objs)//插入表单组合
				{
					GetInsertCmd().Parameters[cPKID_Parm].Value=obj.PKID;
					GetInsertCmd().Parameters[cFormCode_Parm].Value=obj.FormCode;
					GetInsertCmd().Parameters[cOrganCode_Parm].Value=obj.OrganCode;
					GetInsertCmd().ExecuteNonQuery();
				}
				Transaction.Commit();
			}
			catch(Exception e)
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
		/// Empties the table in its own serializable transaction.
		/// </summary>
		public void delete()
		{
			Transaction.Open();
			Transaction.Begin(IsolationLevel.Serializable);
			try
			{
				SqlCommand objCmd=Transaction.NewCommand();
				objCmd.CommandText="delete from BG_GroupFormOrgan";
				objCmd.ExecuteNonQuery();
				Transaction.Commit();
			}
			catch(Exception e)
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
