using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A controlled-object definition (BG_AuthRelation): its id ("" for one not stored yet) and
	/// name, the up to four keys it is made of, whether it counts for budget making and for budget
	/// control, its place in the list, and its count. BudgetItem (counts for item making) and
	/// isReturnValue (whether a rights lookup hands back the codes found, true unless the caller
	/// turns it off) are set by the callers, not stored.
	/// </summary>
	public class AuthRelation
	{
		private string mRelAuthID = "";
		private string mRelAuthName;
		private string mRelAuthKey1;
		private string mRelAuthKey2;
		private string mRelAuthKey3;
		private string mRelAuthKey4;
		private bool mBudgetMaking;
		private bool mBudgetControl;
		private int mOrder;
		private int mCount;
		private bool mBudgetItem;
		private bool mIsReturnValue = true;

		public string RelAuthID { get { return mRelAuthID; } set { mRelAuthID = value; } }
		public string RelAuthName { get { return mRelAuthName; } set { mRelAuthName = value; } }
		public string RelAuthKey1 { get { return mRelAuthKey1; } set { mRelAuthKey1 = value; } }
		public string RelAuthKey2 { get { return mRelAuthKey2; } set { mRelAuthKey2 = value; } }
		public string RelAuthKey3 { get { return mRelAuthKey3; } set { mRelAuthKey3 = value; } }
		public string RelAuthKey4 { get { return mRelAuthKey4; } set { mRelAuthKey4 = value; } }
		public bool BudgetMaking { get { return mBudgetMaking; } set { mBudgetMaking = value; } }
		public bool BudgetControl { get { return mBudgetControl; } set { mBudgetControl = value; } }
		public int Order { get { return mOrder; } set { mOrder = value; } }
		public int Count { get { return mCount; } set { mCount = value; } }
		public bool BudgetItem { get { return mBudgetItem; } set { mBudgetItem = value; } }
		public bool isReturnValue { get { return mIsReturnValue; } set { mIsReturnValue = value; } }
	}
}
