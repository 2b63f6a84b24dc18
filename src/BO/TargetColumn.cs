using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>A target column of an analysis form (BG_FormTargetColumn.cTargetColumn): its code ("1" to "5") and name.</summary>
	public class TargetColumn
	{
		private string mCode;
		private string mName;

		public string Code { get { return mCode; } set { mCode = value; } }
		public string Name { get { return mName; } set { mName = value; } }
	}
}
