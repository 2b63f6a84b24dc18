/*
 * Reads the dynamic constitutes of forms FX1 and FX3 for version V01 through
 * DynamicConstitueAccess and compares them by hash key. Each key joins three codes with #, the
 * last one an organization code. Keys are sorted ordinally, so the comparison does not depend on
 * the order the access returns.
 */
using System;
using System.Linq;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
using Xunit;

namespace Budget.Tests
{
	/// <summary>The constitutes that the budget figures of a form hold, on the forms of data_formx.sql.</summary>
	public class DynamicConstitueAccessTests : IClassFixture<StandIn>
	{
		private readonly DynamicConstitueAccess mAccess;

		public DynamicConstitueAccessTests(StandIn standIn)
		{
			LoginData login = standIn.Login();
			mAccess = new DynamicConstitueAccess(login, standIn.NewTransaction(login));
		}

		private static string[] Keys(FormConstituteCollection constitutes)
		{
			return constitutes.Select(c => c.HashKey).OrderBy(k => k, StringComparer.Ordinal).ToArray();
		}

		[Fact]
		public void DynamicConstitutesComeFromTheNumberAndTextFiguresOfAVersion()
		{
			// Two figures of 0201 make one constitute; the text figure of B1370001 comes too.
			FormConstituteCollection all = mAccess.GetAllDynamicFormConstitue("FX3", "V01", "");
			Assert.Equal(new[] { "FX0102#B1300001#01", "FX0102#B1300001#02", "FX0102#B1300001#0201", "FX0102#B1370001#0202" }, Keys(all));
			Assert.Equal("Organ|1", all[0].Calibers.Single().CaliberKey + "|" + (short)all[0].PeriodType);
			Assert.Equal("Form.Deleted", Assert.Throws<AppException>(() => mAccess.GetAllDynamicFormConstitue("FX9", "V01", "")).Message);
		}

		[Fact]
		public void TheOrganFiltersByPrefixOnlyWhereItIsTheMakingOrganAndTheGroupFormTakesItAsTheCode()
		{
			// With organization 02, the key under 01 drops out while 02, 0201 and 0202 stay, so
			// codes that start with 02 are kept.
			Assert.Equal(new[] { "FX0102#B1300001#02", "FX0102#B1300001#0201", "FX0102#B1370001#0202" }, Keys(mAccess.GetAllDynamicFormConstitue("FX3", "V01", "02")));
			Assert.Equal(new[] { "FX0101#B1300001#0202" }, Keys(mAccess.GetAllDynamicFormConstitue("FX1", "V01", "0201")));
			// The group variant puts the asked organization 02 in place of the figures'
			// organizations, so B1370001 appears under 02 rather than 0202.
			Assert.Equal(new[] { "FX0102#B1300001#02", "FX0102#B1370001#02" }, Keys(mAccess.GetAllDynamicGroupFormConstitue("FX3", "V01", "02")));
		}
	}
}
