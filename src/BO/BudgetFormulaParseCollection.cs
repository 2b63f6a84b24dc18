using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>The parsed parts of one budget formula, whose key (cPKID) they all share.</summary>
	public class BudgetFormulaParseCollection : Collection<BudgetFormulaParse>
	{
		private readonly string mPKID;

		public BudgetFormulaParseCollection(string pkid)
		{
			mPKID = pkid;
		}

		public string PKID { get { return mPKID; } }
	}
}
