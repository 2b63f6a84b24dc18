using System;
using System.Data.SqlClient;

namespace SELSARO.U8.Budget.SystemFramework
{
	/// <summary>
	/// What every access class stands on: the login it works for, the transaction wrapper it
	/// shares with the other classes of the same job, and a string that carries messages out of
	/// calls that return without throwing.
	/// </summary>
	public class TransactionBase
	{
		/// <summary>
		/// Command timeouts, in seconds, for the long jobs (TransactionWrapper.NewCommand).
		/// Callers name NeedOneHour and cast 3600; BudgetExecute is given the same hour.
		/// </summary>
		public enum SqlCommandTimeOut
		{
			NeedOneHour = 3600,
			BudgetExecute = 3600
		}

		private readonly LoginData mLogin;
		private readonly TransactionWrapper mTransaction;
		private readonly string mConnectionString;
		private SqlConnection mConnection;
		private string mShareString = "";

		/// <summary>With no wrapper (callers pass null to work outside the current job), one of its own on the login's account database.</summary>
		public TransactionBase(LoginData objLogin, TransactionWrapper objTrans)
		{
			mLogin = objLogin;
			mTransaction = objTrans != null || objLogin == null ? objTrans : new TransactionWrapper(objLogin.AccountDatabaseConnectionString, null);
		}

		/// <summary>For the classes that work on a connection string alone, with no login and no wrapper.</summary>
		public TransactionBase(string accountSqlConnectionString)
		{
			mConnectionString = accountSqlConnectionString;
		}

		public TransactionWrapper Transaction
		{
			get { return mTransaction; }
		}

		public LoginData GetLoginData()
		{
			return mLogin;
		}

		public string ShareString
		{
			get { return mShareString; }
			set { mShareString = value; }
		}

		public string AccountSqlConnectionString
		{
			get { return mLogin == null ? mConnectionString : mLogin.AccountDatabaseConnectionString; }
		}

		/// <summary>
		/// The connection to the account database that this instance's commands share: made on the
		/// first call, not opened here; callers open and close it.
		/// </summary>
		public SqlConnection GetSqlConnection()
		{
			if (mConnection == null)
				mConnection = new SqlConnection(AccountSqlConnectionString);
			return mConnection;
		}
	}
}
