using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A relation between two budget items (BG_ItemRelation), in its order: the left and the right
	/// item, each with its target group and organization, and the row's edit stamp as text.
	/// </summary>
	public class ItemRelation
	{
		private int mOrder;
		private string mLeftItemCode;
		private string mLeftGroupCode;
		private string mLeftOrganCode;
		private string mRightItemCode;
		private string mRightGroupCode;
		private string mRightOrganCode;
		private string mStamp = "";

		public int Order { get { return mOrder; } set { mOrder = value; } }
		public string LeftItemCode { get { return mLeftItemCode; } set { mLeftItemCode = value; } }
		public string LeftGroupCode { get { return mLeftGroupCode; } set { mLeftGroupCode = value; } }
		public string LeftOrganCode { get { return mLeftOrganCode; } set { mLeftOrganCode = value; } }
		public string RightItemCode { get { return mRightItemCode; } set { mRightItemCode = value; } }
		public string RightGroupCode { get { return mRightGroupCode; } set { mRightGroupCode = value; } }
		public string RightOrganCode { get { return mRightOrganCode; } set { mRightOrganCode = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
