using System;

namespace SELSARO.U8.Budget.BO.Alert
{
	/// <summary>A budget item and target that an alert rule watches (BG_AlertItem).</summary>
	public class AlertItem
	{
		private string mItemCode;
		private string mTargetCode;

		public string ItemCode { get { return mItemCode; } set { mItemCode = value; } }
		public string TargetCode { get { return mTargetCode; } set { mTargetCode = value; } }
	}
}
