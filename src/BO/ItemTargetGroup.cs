using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A budget item with one target group on a form (BG_FormItemTargetGroup): its period type and
	/// whether it is an input point. HashKey is "item#group".
	/// </summary>
	public class ItemTargetGroup
	{
		private string mItemCode;
		private string mTargetGroup;
		private BGEnum.PeriodType mPeriodType;
		private bool mIsInput;

		public string ItemCode { get { return mItemCode; } set { mItemCode = value; } }
		public string TargetGroup { get { return mTargetGroup; } set { mTargetGroup = value; } }
		public BGEnum.PeriodType PeriodType { get { return mPeriodType; } set { mPeriodType = value; } }
		public bool IsInput { get { return mIsInput; } set { mIsInput = value; } }

		public string HashKey
		{
			get { return GetHashKey(mItemCode, mTargetGroup); }
		}

		internal static string GetHashKey(string itemCode, string targetGroup)
		{
			return itemCode + "#" + targetGroup;
		}
	}
}
