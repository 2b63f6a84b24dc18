using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace SELSARO.U8.Budget.SystemFramework
{
	/// <summary>
	/// One connection and at most one SQL transaction, shared by the access classes of one job.
	/// Open/Close and Begin/Commit nest: only the outermost Open opens the connection, only the
	/// outermost Close closes it, only the outermost Begin starts the transaction and only the
	/// matching Commit commits it. RollBack undoes the whole transaction at once; Commit and
	/// RollBack calls of the outer levels after it do nothing. Commands made while a transaction
	/// is open carry it; commands made before Begin on the open connection are given the
	/// transaction Begin starts, as callers make their command first and begin after.
	/// </summary>
	public class TransactionWrapper
	{
		private readonly string mConnectionString;
		private SqlConnection mConnection;
		private SqlTransaction mTransaction;
		private int mOpenCount;
		private int mBeginCount;
		private readonly List<SqlCommand> mCommandsBeforeBegin = new List<SqlCommand>();

		/// <param name="connectionString">the account database's connection string</param>
		/// <param name="connection">a connection to work on instead of one made from the string, or null</param>
		public TransactionWrapper(string connectionString, SqlConnection connection)
		{
			mConnectionString = connectionString;
			mConnection = connection;
		}

		public bool IsSqlTransactionExist
		{
			get { return mTransaction != null; }
		}

		public void Open()
		{
			if (mOpenCount++ > 0)
				return;
			if (mConnection == null)
				mConnection = new SqlConnection(mConnectionString);
			if (mConnection.State != ConnectionState.Open)
				mConnection.Open();
		}

		public void Close()
		{
			if (mOpenCount == 0 || --mOpenCount > 0)
				return;
			// Closing with a transaction still pending ends it on the server without committing.
			mTransaction = null;
			mBeginCount = 0;
			mCommandsBeforeBegin.Clear();
			mConnection.Close();
		}

		public void Begin()
		{
			Begin(IsolationLevel.Serializable);
		}

		public void Begin(IsolationLevel level)
		{
			if (mBeginCount++ == 0)
			{
				mTransaction = mConnection.BeginTransaction(level);
				foreach (SqlCommand cmd in mCommandsBeforeBegin)
					cmd.Transaction = mTransaction;
			}
		}

		public void Commit()
		{
			if (mBeginCount == 0 || --mBeginCount > 0)
				return;
			SqlTransaction transaction = mTransaction;
			mTransaction = null;
			transaction.Commit();
		}

		public void RollBack()
		{
			mBeginCount = 0;
			if (mTransaction == null)
				return;
			SqlTransaction transaction = mTransaction;
			mTransaction = null;
			transaction.Rollback();
		}

		public SqlCommand NewCommand()
		{
			SqlCommand cmd = new SqlCommand();
			cmd.Connection = mConnection;
			cmd.Transaction = mTransaction;
			if (mTransaction == null)
				mCommandsBeforeBegin.Add(cmd);
			return cmd;
		}

		public SqlCommand NewCommand(TransactionBase.SqlCommandTimeOut timeOut)
		{
			SqlCommand cmd = NewCommand();
			cmd.CommandTimeout = (int)timeOut;
			return cmd;
		}
	}
}
