using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A workflow right (BG_WF_Auth), graded by the WF_Auth coding rule: its code and name, the
	/// right above it (SupAuthID), its place in the list (Order), its digits and whether it is of
	/// the last grade. Stamp is the row's timestamp as text, "" for a right not stored yet.
	/// </summary>
	public class WF_Auth
	{
		private string mAuthID;
		private string mAuthName;
		private string mSupAuthID;
		private int mOrder;
		private int mDigit;
		private bool mEndGrade;
		private string mStamp = "";

		public string AuthID { get { return mAuthID; } set { mAuthID = value; } }
		public string AuthName { get { return mAuthName; } set { mAuthName = value; } }
		public string SupAuthID { get { return mSupAuthID; } set { mSupAuthID = value; } }
		public int Order { get { return mOrder; } set { mOrder = value; } }
		public int Digit { get { return mDigit; } set { mDigit = value; } }
		public bool EndGrade { get { return mEndGrade; } set { mEndGrade = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
