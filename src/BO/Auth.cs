using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A right (BG_Auth): its id and name, the right above it, its place in the list, its digit in
	/// a right string, whether it is of the last grade, and the flow object it belongs to.
	/// </summary>
	public class Auth
	{
		private string mAuthID;
		private string mAuthName;
		private string mSupAuthID;
		private int mOrder;
		private int mDigit;
		private bool mIsEndGrade;
		private int mFlowObj;

		public string AuthID { get { return mAuthID; } set { mAuthID = value; } }
		public string AuthName { get { return mAuthName; } set { mAuthName = value; } }
		public string SupAuthID { get { return mSupAuthID; } set { mSupAuthID = value; } }
		public int Order { get { return mOrder; } set { mOrder = value; } }
		public int Digit { get { return mDigit; } set { mDigit = value; } }
		public bool IsEndGrade { get { return mIsEndGrade; } set { mIsEndGrade = value; } }
		public int FlowObj { get { return mFlowObj; } set { mFlowObj = value; } }
	}
}
