/*
 * Exercises GroupBGAccess on exchange log rows in BG_MutualLog. Logs are built with the
 * CreateMutalLogData overloads, stored with InsertMutualLog, listed per organisation, pruned with
 * DelMutalLogData and given new tokens with AddTokenForAim. All tests share the login and
 * transaction made in the constructor. Writes run inside StandIn.InRolledBackTransaction, and an
 * assertion after the block checks that the seed rows are back. The last test reads the system
 * status and a token through GroupSystemAccess.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
	/// <summary>Exchange logs and their tokens (data_groupbg.sql); writes are rolled back.</summary>
	public class GroupBGAccessTests : IClassFixture<StandIn>
	{
		private readonly LoginData mLogin;
		private readonly TransactionWrapper mTrans;
		private readonly GroupBGAccess mAccess;

		public GroupBGAccessTests(StandIn standIn)
		{
			mLogin = standIn.Login();
			mTrans = standIn.NewTransaction(mLogin);
			mAccess = new GroupBGAccess(mLogin, mTrans);
		}

		/// <summary>
		/// Takes a comma-separated list of organisation codes and returns rows as organ|op
		/// type|month-day|token in the order the DataSet holds them, so callers sort when order
		/// matters.
		/// </summary>
		private string[] Logs(string organCodes)
		{
			return mAccess.GetMutualLogList(organCodes).Tables["BG_MutualLog"].Rows.Cast<DataRow>()
				.Select(r => r["cOrganCode"] + "|" + r["cOpType"] + "|" + ((DateTime)r["dOperateDate"]).ToString("MM-dd") + "|" + r["cNowToken"]).ToArray();
		}

		[Fact]
		public void LogsAreCreatedInsertedAndListedByOrganisation()
		{
			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				// Three overloads are used: the op type as an int, as a string followed by an
				// audit flag, and with a token before the version. The expected rows show the flag
				// in iAuditAuth and the token in cNowToken.
				Assert.True(mAccess.InsertMutualLog(mAccess.CreateMutalLogData("GB3", "2024-04-01", 7, "a@x", "f1.xml", "V01", "first")));
				Assert.True(mAccess.InsertMutualLog(mAccess.CreateMutalLogData("GB4", "2024-04-02", "8", "b@x", 1, "f2.xml", "V01,V02", "second")));
				Assert.True(mAccess.InsertMutualLog(mAccess.CreateMutalLogData("GB4", "2024-04-03", 9, "b@x", "f3.xml", "0123456789abcdef0123456789abcdef", "V02", "")));

				// The rows are sorted by cLoginDate, the date text passed to each create call, so
				// they line up with the insert order.
				DataRow[] rows = mAccess.GetMutualLogList("GB3,GB4").Tables["BG_MutualLog"].Rows.Cast<DataRow>().OrderBy(r => (string)r["cLoginDate"]).ToArray();
				Assert.Equal(new[] { "GB3|7|a@x|f1.xml|V01|first||", "GB4|8|b@x|f2.xml|V01,V02|second|1|", "GB4|9|b@x|f3.xml|V02|||" },
					rows.Select(r => r["cOrganCode"] + "|" + r["cOpType"] + "|" + r["cEmail"] + "|" + r["FilesName"] + "|" + r["cVersion"] + "|" + r["cNote"] + "|" + r["iAuditAuth"] + "|"));
				// The operator comes from the login and dOperateDate from the current time rather
				// than from the date argument.
				Assert.All(rows, r => Assert.Equal(mLogin.UserName, r["cOperater"]));
				Assert.All(rows, r => Assert.True((DateTime)r["dOperateDate"] > DateTime.Now.AddHours(-1)));
				Assert.Equal(new object[] { DBNull.Value, DBNull.Value, "0123456789abcdef0123456789abcdef" }, rows.Select(r => r["cNowToken"]));
				// Each inserted row gets its own cGLId Guid.
				Assert.Equal(3, rows.Select(r => (Guid)r["cGLId"]).Distinct().Count());
			});
			Assert.Empty(Logs("GB3,GB4"));
		}

		[Fact]
		public void ARowThatFailsUndoesTheWholeInsert()
		{
			MutualLogData logs = mAccess.CreateMutalLogData("GB3", "2024-04-01", 7, "a@x", "f1.xml", "V01", "");
			DataTable table = logs.Tables["BG_MutualLog"];
			// A row with only cOpType set makes the batch fail on the server. Because no GB3 row
			// survives, the valid first row is not kept either, and ShareString is left non-empty.
			DataRow bad = table.NewRow();
			bad["cOpType"] = "7";
			table.Rows.Add(bad);
			Assert.Throws<SqlException>(() => mAccess.InsertMutualLog(logs));
			Assert.NotEmpty(mAccess.ShareString);
			Assert.Empty(Logs("GB3"));
		}

		[Fact]
		public void TheLastLogIsTheNewestOfItsPairAndDeleteKeepsIt()
		{
			// GetLastMutualLogData returns the single newest row for an organisation and op type,
			// or no rows when that pair has no logs.
			DataTable last = mAccess.GetLastMutualLogData("GB1", "1").Tables["BG_MutualLog"];
			Assert.Equal("2024-03-01|N3|bob", ((DateTime)last.Rows.Cast<DataRow>().Single()["dOperateDate"]).ToString("yyyy-MM-dd") + "|" + last.Rows[0]["cNowToken"] + "|" + last.Rows[0]["cOperater"]);
			Assert.Equal("M1", mAccess.GetLastMutualLogData("GB1", "2").Tables["BG_MutualLog"].Rows[0]["cNowToken"]);
			Assert.Empty(mAccess.GetLastMutualLogData("GB2", "2").Tables["BG_MutualLog"].Rows);

			// Rows to delete are matched by organisation, op type and operate date. Both GB1/1
			// rows and the GB1/2 row are listed, yet only the older GB1/1 row goes: the newest row
			// of each pair (tokens N3 and M1) survives.
			MutualLogData gone = new MutualLogData();
			DataTable table = gone.Tables["BG_MutualLog"];
			foreach (string date in new[] { "2024-01-01 10:00", "2024-03-01 10:00" })
			{
				DataRow row = table.NewRow();
				row["cOrganCode"] = "GB1";
				row["cOpType"] = "1";
				row["dOperateDate"] = DateTime.Parse(date);
				table.Rows.Add(row);
			}
			DataRow other = table.NewRow();
			other["cOrganCode"] = "GB1";
			other["cOpType"] = "2";
			other["dOperateDate"] = DateTime.Parse("2024-01-15 10:00");
			table.Rows.Add(other);

			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				Assert.True(mAccess.DelMutalLogData(gone));
				Assert.Equal(new[] { "GB1|1|02-01|N2", "GB1|1|03-01|N3", "GB1|2|01-15|M1", "GB2|1|01-20|K1" }, Logs("GB1,GB2").OrderBy(l => l).ToArray());
			});
			Assert.Equal(5, Logs("GB1,GB2").Length);
		}

		[Fact]
		public void ATokenGivenToTheLastLogReplacesTheTokenItStartedWith()
		{
			StandIn.InRolledBackTransaction(mTrans, () =>
			{
				// AddTokenForAim writes a new Guid token onto the pair's newest log, so each call
				// changes what GetToken returns, while the other op type keeps M1. For an
				// organisation with no logs it still returns true, and GetToken gives an empty
				// string.
				Assert.Equal("N3", mAccess.GetToken("GB1", "1"));
				Assert.True(mAccess.AddTokenForAim("GB1", "1"));
				string token = mAccess.GetToken("GB1", "1");
				Assert.True(Guid.TryParse(token, out _));
				Assert.True(mAccess.AddTokenForAim("GB1", "1"));
				Assert.NotEqual(token, mAccess.GetToken("GB1", "1"));
				Assert.Equal("M1", mAccess.GetToken("GB1", "2"));

				Assert.True(mAccess.AddTokenForAim("GB9", "1"));
				Assert.Equal("", mAccess.GetToken("GB9", "1"));
			});
			Assert.Equal("N3", mAccess.GetToken("GB1", "1"));
		}

		[Fact]
		public void TheSystemIsReportedUp()
		{
			// This access object is built from the login alone, without the test transaction.
			GroupSystemAccess access = new GroupSystemAccess(mLogin);
			Assert.True(access.SystemDownCheck());
			Assert.Equal("K1", access.GetToken("GB2", "1"));
		}
	}
}
