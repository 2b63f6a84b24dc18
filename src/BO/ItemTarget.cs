using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A budget item and target on a form (BG_FormItemTarget), with the item group and the name the
	/// target shows; its period type and input flag are those of its item target group.
	/// </summary>
	public class ItemTarget
	{
		private string mItemCode;
		private string mItemGroup;
		private string mTargetCode;
		private string mTargetShowName;
		private BGEnum.PeriodType mPeriodType;
		private bool mIsInputPoint;

		public string ItemCode { get { return mItemCode; } set { mItemCode = value; } }
		public string ItemGroup { get { return mItemGroup; } set { mItemGroup = value; } }
		public string TargetCode { get { return mTargetCode; } set { mTargetCode = value; } }
		public string TargetShowName { get { return mTargetShowName; } set { mTargetShowName = value; } }
		public BGEnum.PeriodType PeriodType { get { return mPeriodType; } set { mPeriodType = value; } }
		public bool IsInputPoint { get { return mIsInputPoint; } set { mIsInputPoint = value; } }
	}
}
