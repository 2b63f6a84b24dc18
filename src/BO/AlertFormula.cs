using System;

namespace SELSARO.U8.Budget.BO.Alert
{
	/// <summary>
	/// An alert rule (BG_Alert): its id, order, the message shown and the expression that raises it,
	/// whether it is checked in real time, the row's edit stamp as text ("" for a rule not yet
	/// stored), the items and targets it watches and the users it alerts. Key joins the message and
	/// the expression, which two rules may not share.
	/// </summary>
	public class AlertFormula
	{
		private string mAlertID;
		private int mOrder;
		private string mMessage = "";
		private string mExpression = "";
		private bool mIsRealTime;
		private string mStamp = "";
		private AlertItems mItems = new AlertItems("");
		private AlertUsers mUsers = new AlertUsers("");

		public string AlertID { get { return mAlertID; } set { mAlertID = value; } }
		public int Order { get { return mOrder; } set { mOrder = value; } }
		public string Message { get { return mMessage; } set { mMessage = value; } }
		public string Expression { get { return mExpression; } set { mExpression = value; } }
		public bool IsRealTime { get { return mIsRealTime; } set { mIsRealTime = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
		public AlertItems Items { get { return mItems; } set { mItems = value; } }
		public AlertUsers Users { get { return mUsers; } set { mUsers = value; } }

		/// <summary>The message and the expression, joined by '#'.</summary>
		public string Key
		{
			get { return mMessage + "#" + mExpression; }
		}
	}
}
