using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.SystemFramework;
using SqlServerStandIn;
using Xunit;

namespace Budget.Tests
{
    /// <summary>
    /// The SQL Server stand-in, started in-process on a free loopback port with the schema of sql/
    /// and the tests' data (data*.sql) in a data folder of its own.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        private readonly string mDataDirectory;
        private readonly Engine mEngine;
        private readonly TdsServer mServer;

        public StandIn()
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            mDataDirectory = Path.Combine(Path.GetTempPath(), "budget-tests-" + Guid.NewGuid().ToString("N"));
            mEngine = new Engine(mDataDirectory);
            foreach (string script in Directory.GetFiles(Path.Combine(baseDirectory, "sql"), "*.sql").OrderBy(p => p))
                mEngine.RunScript(File.ReadAllText(script));
            foreach (string script in Directory.GetFiles(baseDirectory, "data*.sql").OrderBy(p => p))
                mEngine.RunScript(File.ReadAllText(script));
            mServer = new TdsServer(mEngine, 0);
            mServer.Start();
            Server = "127.0.0.1," + mServer.Port;
        }

        public string Server { get; }

        /// <summary>Logs in as demo to account 001, year 2024, as a caller does.</summary>
        public LoginData Login()
        {
            LoginAccess access = new LoginAccess();
            Assert.True(access.Login("BG", "001", "2024", "demo", "secret", "2024-03-01", Server, ""));
            return access.GetLoginData();
        }

        public TransactionWrapper NewTransaction(LoginData login)
        {
            return new TransactionWrapper(login.AccountDatabaseConnectionString, null);
        }

        /// <summary>Runs a job inside a transaction that is rolled back, so the data stays as data*.sql has it.</summary>
        public static void InRolledBackTransaction(TransactionWrapper trans, Action job)
        {
            trans.Open();
            trans.Begin();
            try
            {
                job();
            }
            finally
            {
                trans.RollBack();
                trans.Close();
            }
        }

        /// <summary>Runs SQL on the wrapper (in its transaction when one is open) and gives the first value, or null.</summary>
        public static object Run(TransactionWrapper trans, string sql)
        {
            trans.Open();
            try
            {
                SqlCommand cmd = trans.NewCommand();
                cmd.CommandText = sql;
                return cmd.ExecuteScalar();
            }
            finally
            {
                trans.Close();
            }
        }

        /// <summary>The rows that a query reads on the wrapper, their values joined by ':', each followed by ','.</summary>
        public static string Rows(TransactionWrapper trans, string sql)
        {
            trans.Open();
            try
            {
                SqlCommand cmd = trans.NewCommand();
                cmd.CommandText = sql;
                string rows = "";
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                        rows += string.Join(":", Enumerable.Range(0, dr.FieldCount).Select(i => Convert.ToString(dr[i]))) + ",";
                }
                return rows;
            }
            finally
            {
                trans.Close();
            }
        }

        public void Dispose()
        {
            SqlConnection.ClearAllPools();
            mServer.Dispose();
            mEngine.Dispose();
            Directory.Delete(mDataDirectory, true);
        }
    }
}
