/*
 * Tests ExchangeRateAccess on the seeded fixed rates of two currencies. The Rates helper reads the
 * Rate table of GetRateData into currency/period/rate strings, sorted ordinally, so a test
 * compares the whole stored set. UpdateRateList takes XML made of Rate elements and replaces every
 * fixed rate with them. If a value has more decimals than its currency allows, it stores nothing
 * and leaves the message in ShareString, but an unknown currency throws.
 */
using System;
using System.Data;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
    /// <summary>The monthly fixed rates (exch, itype 4) of data_archive.sql; writes are rolled back.</summary>
    public class ExchangeRateAccessTests : IClassFixture<StandIn>
    {
        private readonly TransactionWrapper mTrans;
        private readonly ExchangeRateAccess mAccess;

        public ExchangeRateAccessTests(StandIn standIn)
        {
            LoginData login = standIn.Login();
            mTrans = standIn.NewTransaction(login);
            mAccess = new ExchangeRateAccess(login, mTrans);
        }

        private string[] Rates()
        {
            // nflat is read as a double and rounded to six places before formatting, which gives
            // text such as 7.8123.
            return mAccess.GetRateData().Tables["Rate"].Rows.Cast<DataRow>()
                .Select(r => r["cexch_name"] + "/" + r["iperiod"] + "/" + Math.Round((double)r["nflat"], 6)).OrderBy(s => s, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void RatesAreReadByCurrencyAndRoundedToEachCurrencysDecimals()
        {
            // GetRateList returns stored values such as 7.126. GetRateData, used by Rates, rounds
            // them to the currency's two decimals, so period 1 shows 7.13 there.
            Assert.Equal(new[] { 7.126, 7.1 }, mAccess.GetRateList("美元").Rows.Cast<DataRow>().Select(r => (double)r["nflat"]));
            Assert.Empty(mAccess.GetRateList("港币").Rows);
            Assert.Equal(new[] { "欧元/1/7.8123", "美元/1/7.13", "美元/2/7.1" }, Rates());
            string xml = mAccess.GetRateList();
            // The XML form begins with a GB2312 declaration and leaves out currencies that have no
            // rate.
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"GB2312\" ?><RateData>", xml);
            Assert.Contains("<cexch_name>欧元</cexch_name>", xml);
            Assert.DoesNotContain("港币", xml);
            Assert.Equal("外币名不能为空", Assert.Throws<AppException>(() => mAccess.GetRateList(null)).Message);
        }

        [Fact]
        public void UpdateRateListReplacesEveryFixedRateUnlessOneHasTooManyDecimals()
        {
            mAccess.UpdateRateList("<RateData><Rate><cexch_name>美元</cexch_name><iperiod>1</iperiod><nflat>7.123</nflat></Rate></RateData>");
            // 7.123 has three decimals against the allowed two, so the whole list is refused
            // without an exception and the three stored rates stay.
            Assert.Equal("保存失败,美元汇率值7.123的小数位数超过规定的2位", mAccess.ShareString);
            Assert.Equal(3, Rates().Length);

            StandIn.InRolledBackTransaction(mTrans, () =>
            {
                mAccess.UpdateRateList("<RateData><Rate><cexch_name>美元</cexch_name><iperiod>3</iperiod><nflat>7.25</nflat></Rate>"
                    + "<Rate><cexch_name>欧元</cexch_name><iperiod>1</iperiod><nflat>8</nflat></Rate></RateData>");
                // ShareString is empty after a save that succeeds.
                Assert.Equal("", mAccess.ShareString);
                // 欧元's 8 and 美元's period-3 rate replace all three earlier rates.
                Assert.Equal(new[] { "欧元/1/8", "美元/3/7.25" }, Rates());
                // An unknown currency throws rather than setting ShareString.
                Assert.Equal("外币日元不存在", Assert.Throws<AppException>(() => mAccess.UpdateRateList(
                    "<RateData><Rate><cexch_name>日元</cexch_name><iperiod>1</iperiod><nflat>0.05</nflat></Rate></RateData>")).Message);
            });
            Assert.Equal(3, Rates().Length);
        }

        [Fact]
        public void CurrencyPrecisionIsTheCurrencysDecimalPlaces()
        {
            Assert.Equal(2, mAccess.GetCurrencyPrecision("美元"));
            Assert.Equal(4, mAccess.GetCurrencyPrecision("欧元"));
            Assert.Equal("外币日元不存在", Assert.Throws<AppException>(() => mAccess.GetCurrencyPrecision("日元")).Message);
        }
    }
}
