using System;
using System.Collections;
using System.Data.SqlClient;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    /// <summary>
    /// Control rules (ControlRuleAccess, ControlRuleAddAccess) and their masters (CtrlRulesMasterAccess),
    /// on rules C2A/K2G and C2B/K2G of data_ctrl2.sql. Writes run in a transaction that the test rolls
    /// back, so the data stays as the data files have it.
    /// </summary>
    public class ControlRuleTests : IClassFixture<StandIn>
    {
        private readonly StandIn mStandIn;
        private readonly LoginData mLogin;
        private readonly TransactionWrapper mTrans;

        public ControlRuleTests(StandIn standIn)
        {
            mStandIn = standIn;
            mLogin = standIn.Login();
            mTrans = standIn.NewTransaction(mLogin);
        }

        private ControlRuleAddAccess Add() { return new ControlRuleAddAccess(mLogin, mTrans); }
        private CtrlRulesMasterAccess Masters() { return new CtrlRulesMasterAccess(mLogin, mTrans); }
        private CtrlFactDatasAccess Facts() { return new CtrlFactDatasAccess(mLogin, mTrans); }

        private static CtrlRulePara Rule(string item, string key1, params int[] periods)
        {
            CtrlRulePara para = new CtrlRulePara { ItemCode = item, TargetGroup = "K2G", AverageFunction = 1, CaliberKey1 = key1 };
            for (int i = 0; i < periods.Length; i++)
                para.CtrlRulesDetail.Add(new CtrlRulesDetail { SequenceNum = i + 1, Period = periods[i], TargetCode = "12300K2G", CtrlSign = ">", CtrlPoint = 1, CtrlMode = 1, CtrlCaliberGroupCode = "" });
            return para;
        }

        private static SubjectContradistinguishPacketCollection Packets(params SubjectContradistinguish[] lines)
        {
            SubjectContradistinguishPacketCollection packets = new SubjectContradistinguishPacketCollection();
            if (lines.Length == 0)
                return packets;
            SubjectContradistinguishPacket packet = new SubjectContradistinguishPacket { AccountID = "C2AC", ItemCode = lines[0].ItemCode, TargetGroup = "K2G" };
            foreach (SubjectContradistinguish line in lines)
                packet.SubjectContradistinguishCollection.Add(line);
            packets.Add(packet);
            return packets;
        }

        /// <summary>Points control account C2AC at its database on the stand-in, inside the test's transaction.</summary>
        private void ConnectControlAccount()
        {
            SqlCommand cmd = mTrans.NewCommand();
            cmd.CommandText = "update BG_CtrlAccount set cConnString=@c where cAccountID=N'C2AC'";
            cmd.Parameters.AddWithValue("@c", new SqlConnectionStringBuilder(mLogin.AccountDatabaseConnectionString) { InitialCatalog = "UFDATA_902_2024" }.ConnectionString);
            cmd.ExecuteNonQuery();
        }

        private static string Describe(CtrlFactDatas f)
        {
            return f.TargetCode + "|" + f.CaliberKey1 + ":" + f.CaliberCode1 + "|" + f.Period + "|" + f.Period1.ToString("0.##") + "," + f.Period4.ToString("0.##");
        }

        [Fact]
        public void UpdateSavesANewRuleWithItsLinesFactsAndSubjectMappings()
        {
            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                ConnectControlAccount();
                SubjectContradistinguish line = new SubjectContradistinguish { ID = "1", AccountID = "C2AC", ItemCode = "C2C", SubjectCode = "660102", CaliberType1 = "C2Dept", CaliberCode1 = "D1", CtrlDirection = "1", Explain = "meals" };
                Assert.Equal("true", Add().Update(Rule("C2C", "C2Dept", 3, 1), Packets(line), false));

                CtrlRulesMaster master = Masters().GetCtrlRulesMaster("C2C", "K2G");
                Assert.Equal("C2Dept|False", master.CaliberKey1 + "|" + master.StartCtrl);
                Assert.Equal("True", Add().Contains("C2C", "K2G"));
                Assert.Equal(new[] { 1, 3 }, new CtrlRulesDetailAccess(mLogin, mTrans).GetCtrlRulesDetails(master.ID).Select(d => d.Period).OrderBy(p => p));
                Assert.Equal(new[] { "12100K2G|C2Dept:D1|1|0,0", "12100K2G|C2Dept:D2|1|0,0", "12200K2G|C2Dept:D1|1|0,0", "12200K2G|C2Dept:D2|1|0,0",
                    "12300K2G|C2Dept:D1|1|0,0", "12300K2G|C2Dept:D2|1|0,0", "12400K2G|C2Dept:D1|1|0,0", "12400K2G|C2Dept:D2|1|0,0" },
                    Facts().GetCtrlFactDatass("C2C", "K2G").Select(Describe).OrderBy(s => s));
                SubjectContradistinguish_Master mapping = new SubjectContradistinguish_MasterAccess(mLogin, mTrans).GetSubjectContradistinguish_Master("C2AC", "C2C", "K2G", "660102");
                Assert.Equal("C2Dept|D1|1|meals", mapping.CaliberType1 + "|" + mapping.CaliberCode1 + "|" + mapping.CtrlDirection + "|" + mapping.Explain);

                Assert.Equal("预算项目不存在，无法保存该条控制规则！", Add().Update(Rule("C2X", "", 0), Packets(), false));
            });
            Assert.Equal("False", Add().Contains("C2C", "K2G"));
        }
    }
}
