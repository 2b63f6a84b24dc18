/*
 * Tests the SQL commands of the form command manager by running them on the wrapper's open
 * transaction. They run in the order FormAccess uses when it saves a form: the form row, its item
 * target groups, its item targets, the caliber columns, the caliber codes and the removed
 * calibers. Each part is then read back through the matching select command and compared as rows
 * flattened to strings. Everything runs inside a transaction that is rolled back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    /// <summary>The form command manager's commands, run as FormAccess saves a form and reads it back, in a transaction rolled back.</summary>
    public class FormCommandManagerTests : IClassFixture<StandIn>
    {
        private readonly TransactionWrapper mTrans;
        private readonly FormCommandManager mManager;

        public FormCommandManagerTests(StandIn standIn)
        {
            LoginData login = standIn.Login();
            mTrans = standIn.NewTransaction(login);
            mManager = new FormCommandManager(mTrans, new FormAccess(login, mTrans));
        }

        /// <summary>Each row read, its columns joined by '|'.</summary>
        private static List<string> Read(SqlCommand cmd)
        {
            List<string> rows = new List<string>();
            using (SqlDataReader dr = cmd.ExecuteReader())
            {
                while (dr.Read())
                {
                    object[] values = new object[dr.FieldCount];
                    dr.GetValues(values);
                    rows.Add(string.Join("|", values));
                }
            }
            return rows;
        }

        private static ItemTarget Target(string item, string target, short periodType, bool input)
        {
            // Every target gets group IG and a show name equal to its code plus "n"; the period
            // type is cast from the short given.
            return new ItemTarget { ItemCode = item, ItemGroup = "IG", TargetCode = target, TargetShowName = target + "n", PeriodType = (BGEnum.PeriodType)periodType, IsInputPoint = input };
        }

        [Fact]
        public void SavesAFormWithItsItemsTargetsAndCalibersAndReadsThemBack()
        {
            Form form = new Form { Code = "FM2", Name = "Form two", GenreCode = "G2", Type = (BGEnum.FormType)4, Source = BGEnum.SourceEnum.自定, MoneyUnit = (BGEnum.MoneyUnitEnum)1, Designer = "demo", RelativeYear = 1, IsListForm = true };
            form.CaliberKeys.Add("Dept");
            // FM01 has two input targets with period type 1, and FM02 has one target that is not
            // input, with period type 0.
            ItemTargetCollection itemTargets = new ItemTargetCollection { Target("FM01", "B1001", 1, true), Target("FM01", "B2001", 1, true), Target("FM02", "B1002", 0, false) };
            Archive dept = new Archive { Key = "Dept" };
            dept.Columns.Add(new ArchiveColumn { ColumnName = "cCode" });
            dept.Columns.Add(new ArchiveColumn { ColumnName = "cName" });
            // Only the cCode column is given, so the caliber codes are D1 and D2.
            DataTable codes = new DataTable();
            codes.Columns.Add("cCode");
            codes.Rows.Add("D1");
            codes.Rows.Add("D2");
            ArchiveContentCollection calibers = new ArchiveContentCollection { new ArchiveContent { Archive = dept, ColumnData = codes } };
            // A single removed caliber: D2 under the Dept key.
            DataTable taken = new DataTable();
            taken.Columns.Add("Dept");
            taken.Rows.Add("D2");

            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                // As FormAccess.InsertFormContent and InsertChildContent run them.
                mManager.GetInsertFormCommand(form).ExecuteNonQuery();
                mManager.GetInsertItemTargetGroupCommand("FM2", itemTargets).ExecuteNonQuery();
                mManager.GetInsertItemTargetCommand("FM2", itemTargets).ExecuteNonQuery();
                mManager.GetInsertCaliberColumnCommand("FM2", calibers).ExecuteNonQuery();
                mManager.GetInsertCaliberCommand("FM2", calibers).ExecuteNonQuery();
                mManager.GetInsertDelCaliberCommand("FM2", taken).ExecuteNonQuery();

                string row = Assert.Single(Read(mManager.GetSelectFormCommand("FM2")));
                Assert.StartsWith("FM2|Form two|G2|4|1|1|demo||1|False|False|True|False|Dept|||", row);
                Assert.NotEqual("", row.Substring(row.LastIndexOf('|') + 1));
                // The type range 0 to 4 takes in both the new FM2 and the seeded FM1.
                Assert.Equal(new[] { "FM1", "FM2" }, Read(mManager.GetSelectFormCommand((BGEnum.FormType)0, (BGEnum.FormType)4)).ConvertAll(r => r.Split('|')[0]).FindAll(c => c.StartsWith("FM")));
                // The group is the last three characters of the target code: B1001 and B2001 fold
                // into one 001 row for FM01, and B1002 gives 002 for FM02. Each row also carries
                // the input flag and period type.
                Assert.Equal(new[] { "FM01|001|True|1", "FM02|002|False|0" }, Read(mManager.GetSelectItemTargetGroupCommand("FM2")));
                Assert.Equal(new[] { "FM01|IG|B1001|B1001n", "FM01|IG|B2001|B2001n", "FM02|IG|B1002|B1002n" }, Read(mManager.GetSelectItemTargetCommand("FM2")));
                // Both columns of the Dept archive are stored, although only cCode had values.
                Assert.Equal(new[] { "cCode", "cName" }, Read(mManager.GetSelectCaliberColumnCommand("FM2", "Dept")));
                Assert.Equal(new[] { "D1", "D2" }, Read(mManager.GetSelectCaliberCommand("FM2", "Dept")));
                // The removed caliber reads back with its two other columns null, which join as
                // empty.
                Assert.Equal(new[] { "D2||" }, Read(mManager.GetSelectDelCaliberCommand("FM2")));
                // An empty group collection is refused with an AppException rather than turned
                // into a command.
                Assert.Throws<AppException>(() => mManager.GetSelectedInputFormCodesCmd(new ItemTargetGroupCollection()));
            });
        }
    }
}
