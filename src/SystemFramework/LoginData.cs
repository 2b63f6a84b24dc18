using System;
using System.Data;
using System.Data.SqlClient;

namespace SELSARO.U8.Budget.SystemFramework
{
	/// <summary>
	/// Who is logged in, to which account and year, and where the databases are. Login() checks
	/// the user against the system database (ufsystem) and sets the connection strings of the
	/// system database and of the account database (UFDATA_account_year) on the server given.
	/// </summary>
	public class LoginData
	{
		private const string c_SysDatabase = "ufsystem";

		private string mAccountID;
		private string mYearID;
		private string mUserID;
		private string mUserName;
		private string mPassword;
		private string mSubID;
		private string mOpDate;
		private string mServer;
		private string mSerial;
		private string mShareString = "";
		private bool mIsGroupVer;
		private string mSysDatabaseConnectionString;
		private string mAccountDatabaseConnectionString;

		public string AccountID { get { return mAccountID; } set { mAccountID = value; } }
		public string YearID { get { return mYearID; } set { mYearID = value; } }
		public string UserID { get { return mUserID; } set { mUserID = value; } }
		public string UserName { get { return mUserName; } set { mUserName = value; } }
		public string Password { get { return mPassword; } set { mPassword = value; } }
		public string SubID { get { return mSubID; } set { mSubID = value; } }
		public string OpDate { get { return mOpDate; } set { mOpDate = value; } }
		/// <summary>The SQL Server the databases are on, as a connection string names it ("host,port").</summary>
		public string Server { get { return mServer; } set { mServer = value; } }
		public string Serial { get { return mSerial; } set { mSerial = value; } }
		public string ShareString { get { return mShareString; } set { mShareString = value; } }
		public bool IsGroupVer { get { return mIsGroupVer; } set { mIsGroupVer = value; } }

		/// <summary>The account database's name: UFDATA_account_year.</summary>
		public string UfDbName
		{
			get { return "UFDATA_" + mAccountID + "_" + mYearID; }
		}

		/// <summary>The database this login works on, as the account records of other databases point back to it.</summary>
		public string DataSource
		{
			get { return UfDbName; }
		}

		public string SysDatabaseConnectionString
		{
			get { return mSysDatabaseConnectionString; }
			set { mSysDatabaseConnectionString = value; }
		}

		public string AccountDatabaseConnectionString
		{
			get { return mAccountDatabaseConnectionString; }
			set { mAccountDatabaseConnectionString = value; }
		}

		/// <summary>
		/// What the formula parser is made with: the account database that the formulas' functions
		/// (GETBG and the others) read, as its connection string.
		/// </summary>
		public string GetExpr()
		{
			return mAccountDatabaseConnectionString;
		}

		/// <summary>The server named by a connection string.</summary>
		public static string GetServerName(string connectionString)
		{
			return new SqlConnectionStringBuilder(connectionString).DataSource;
		}

		/// <summary>The database named by a connection string.</summary>
		public static string GetAccName(string connectionString)
		{
			return new SqlConnectionStringBuilder(connectionString).InitialCatalog;
		}

		/// <summary>
		/// Checks the user and password against ufsystem's UA_User and the account and year against
		/// UA_Period, then sets UserName and both connection strings. A wrong user or password gives
		/// false; an account or year that ufsystem does not hold gives an AppException.
		/// </summary>
		public bool Login()
		{
			string sysConnection = ConnectionString(c_SysDatabase);
			using (SqlConnection conn = new SqlConnection(sysConnection))
			{
				conn.Open();
				SqlCommand cmd = conn.CreateCommand();
				cmd.CommandText = "select cUser_Name, cPassword from UA_User where cUser_Id = @cUser_Id";
				cmd.Parameters.Add("@cUser_Id", SqlDbType.NVarChar, 20).Value = mUserID ?? "";
				string userName;
				using (SqlDataReader dr = cmd.ExecuteReader())
				{
					if (!dr.Read())
						return false;
					string password = Convert.ToString(dr["cPassword"]);
					if (password != (mPassword ?? ""))
						return false;
					userName = Convert.ToString(dr["cUser_Name"]);
				}

				cmd = conn.CreateCommand();
				cmd.CommandText = "select count(*) from UA_Period where cAcc_Id = @cAcc_Id and iYear = @iYear";
				cmd.Parameters.Add("@cAcc_Id", SqlDbType.NVarChar, 3).Value = mAccountID ?? "";
				int year;
				int.TryParse(mYearID, out year);
				cmd.Parameters.Add("@iYear", SqlDbType.Int).Value = year;
				if ((int)cmd.ExecuteScalar() == 0)
					throw new AppException("账套[" + mAccountID + "]没有[" + mYearID + "]年度！");
				mUserName = userName;
			}
			mSysDatabaseConnectionString = sysConnection;
			mAccountDatabaseConnectionString = ConnectionString(UfDbName);
			return true;
		}

		private string ConnectionString(string database)
		{
			SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
			builder.DataSource = mServer;
			builder.InitialCatalog = database;
			builder.UserID = "sa";
			builder.Password = "";
			return builder.ConnectionString;
		}
	}
}
