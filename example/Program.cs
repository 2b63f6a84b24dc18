/*
 * Logs in first, since GetLoginData and every reader after it depend on a successful Login; a
 * refused login ends the run with exit code 1. The login's account connection string then backs
 * one TransactionWrapper that the group, user and version readers share, and the program returns 0
 * after printing everything.
 */
using System;
using System.Data;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;

namespace Example
{
    /// <summary>
    /// Logs in to account 001, year 2024, on the server given (e.g. 127.0.0.1,14330), then prints
    /// the account's years, groups, users and budget versions.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // The first argument, when given, replaces the default server, which is in host,port
            // form.
            string server = args.Length > 0 ? args[0] : "127.0.0.1,14330";
            LoginAccess loginAccess = new LoginAccess();
            // The login date is today's date as yyyy-MM-dd text.
            if (!loginAccess.Login("BG", "001", "2024", "demo", "secret", DateTime.Today.ToString("yyyy-MM-dd"), server, ""))
            {
                Console.WriteLine("login refused");
                return 1;
            }
            LoginData login = loginAccess.GetLoginData();
            Console.WriteLine("logged in as " + login.UserName + " to " + login.UfDbName);

            Console.Write("years:");
            // Years come from the first table of the returned DataSet, one iYear per row.
            foreach (DataRow row in loginAccess.GetYearListByAccountID().Tables[0].Rows)
                Console.Write(" " + row["iYear"]);
            Console.WriteLine();

            TransactionWrapper trans = new TransactionWrapper(login.AccountDatabaseConnectionString, null);
            Console.WriteLine("groups:");
            foreach (Group group in new GroupAccess(login, trans).GetGroups())
                Console.WriteLine("  " + group.GroupID + " " + group.GroupName + " " + group.AuthID);
            Console.WriteLine("users:");
            foreach (User user in new UserAccess(login, trans).GetUsers())
                Console.WriteLine("  " + user.UserID + " " + user.UserName + " " + user.AuthID);
            Console.WriteLine("versions:");
            VersionAccess versions = new VersionAccess(login, trans);
            // Each listed version costs one more GetVersionSource call, keyed by the row's
            // cVersionCode.
            foreach (DataRow row in versions.GetVersionList().Rows)
                Console.WriteLine("  " + row["cVersionCode"] + " " + row["cVersionName"] + " "
                    + versions.GetVersionSource((string)row["cVersionCode"]));
            return 0;
        }
    }
}
