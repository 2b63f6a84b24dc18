// Stand-in for the budget-control component (not the component itself), written from its caller
// (src/CtrlOptionAccess.cs): InitBudget names the account database, CancelStartCtrlObject clears the
// control data that a started control object (a subsystem) has left for one controlled account there,
// and ShareString says why when it cannot. The component is given no address: the server comes from
// the setting LoginServerSlot of the process (an AppDomain data slot that the host program sets).
using System;
using System.Data.SqlClient;

namespace U8BGControl
{
	/// <summary>
	/// The budget-control component: on the server the process's setting names, in the account database
	/// named by InitBudget, keeps the control data of each controlled account and control object
	/// (BG_CtrlObjectDatas).
	/// </summary>
	public class clsControlClass
	{
		/// <summary>The AppDomain data slot that names the server ("host,port"), set by the host program.</summary>
		public const string LoginServerSlot = "Budget.Login.Server";

		private string mDatabase;
		private string mShareString = "";

		/// <summary>Why the last call could not do its work ("" when it could).</summary>
		public string ShareString
		{
			get { return mShareString; }
			set { mShareString = value; }
		}

		/// <summary>Names the account database that the calls after it work on.</summary>
		public void InitBudget(string dbName)
		{
			mDatabase = dbName;
			mShareString = "";
		}

		/// <summary>
		/// Stops control object sysId for controlled account accountId ("{ID}", the id upper-cased in
		/// braces): removes the control data that the object left for the account. False, with the
		/// reason in ShareString, when the account database cannot be reached or the data cannot be
		/// removed.
		/// </summary>
		public bool CancelStartCtrlObject(string accountId, string sysId)
		{
			mShareString = "";
			string server = AppDomain.CurrentDomain.GetData(LoginServerSlot) as string;
			if (string.IsNullOrEmpty(mDatabase) || string.IsNullOrEmpty(server))
			{
				mShareString = string.IsNullOrEmpty(mDatabase) ? "没有指定预算账套" : "没有登录服务器";
				return false;
			}
			SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
			builder.DataSource = server;
			builder.InitialCatalog = mDatabase;
			builder.UserID = "sa";
			builder.Password = "";
			// A database that cannot be opened is reported at once, not after the client's wait to connect again.
			builder.ConnectRetryCount = 0;
			try
			{
				using (SqlConnection conn = new SqlConnection(builder.ConnectionString))
				{
					conn.Open();
					SqlCommand cmd = conn.CreateCommand();
					cmd.CommandText = "delete from BG_CtrlObjectDatas where upper(cAccountID) = @cAccountID and cSysId = @cSysId";
					cmd.Parameters.AddWithValue("@cAccountID", (accountId ?? "").Trim('{', '}').ToUpperInvariant());
					cmd.Parameters.AddWithValue("@cSysId", sysId ?? "");
					cmd.ExecuteNonQuery();
				}
				return true;
			}
			catch (SqlException e)
			{
				mShareString = e.Message;
				return false;
			}
		}
	}
}
