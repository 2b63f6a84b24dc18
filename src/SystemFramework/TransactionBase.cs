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
		private string mShareString = "";

		public TransactionBase(LoginData objLogin, TransactionWrapper objTrans)
		{
			mLogin = objLogin;
			mTransaction = objTrans;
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
			get { return mLogin.AccountDatabaseConnectionString; }
		}

		/// <summary>A new connection to the account database, not yet opened.</summary>
		public SqlConnection GetSqlConnection()
		{
			return new SqlConnection(AccountSqlConnectionString);
		}
	}
}
