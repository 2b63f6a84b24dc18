/*
 * Holds one adjustment bill line as plain settable fields with no logic, where text starts as ""
 * and numbers as zero, so an unset line reads as empty text and zero amounts.
 */
using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A line of an adjustment bill (BG_RegulateBills): the form cell (item, target, up to three
	/// caliber keys and codes, period type and period, column and row), its old and new amount
	/// (DOldValue, DNewValue) or text (SOldValue, SNewValue), and the reason. ItemName and TargetAlias
	/// are the item's and target's names.
	/// </summary>
	public class Regulatebills
	{
		private string mRBId = "";
		private string mBillCode = "";
		private string mItemCode = "";
		private string mItemName = "";
		private string mTargetCode = "";
		private string mTargetAlias = "";
		/// <summary>
		/// The three caliber slots are separate key/code field pairs, not a list, so a line can
		/// carry no more than three calibers, and each slot starts empty.
		/// </summary>
		private string mCaliberKey1 = "";
		private string mCaliberCode1 = "";
		private string mCaliberKey2 = "";
		private string mCaliberCode2 = "";
		private string mCaliberKey3 = "";
		private string mCaliberCode3 = "";
		private int mPeriodType;
		private int mPeriod;
		/// <summary>
		/// The amounts are decimal, so an old value of 0.1 plus a change of 0.2 gives exactly 0.3,
		/// with no binary rounding.
		/// </summary>
		private decimal mDOldValue;
		private decimal mDNewValue;
		private string mSOldValue = "";
		private string mSNewValue = "";
		private string mReason = "";
		/// <summary>
		/// Col and Row take any int with no range check, so zero or a negative value is stored as
		/// given.
		/// </summary>
		private int mCol;
		private int mRow;
		private string mFormCode = "";
		private string mStamp = "";

		/// <summary>
		/// Each property reads and writes its field directly with no check or conversion; setting a
		/// text property to null stores null, replacing the "" default.
		/// </summary>
		public string RBId { get { return mRBId; } set { mRBId = value; } }
		public string BillCode { get { return mBillCode; } set { mBillCode = value; } }
		public string ItemCode { get { return mItemCode; } set { mItemCode = value; } }
		public string ItemName { get { return mItemName; } set { mItemName = value; } }
		public string TargetCode { get { return mTargetCode; } set { mTargetCode = value; } }
		public string TargetAlias { get { return mTargetAlias; } set { mTargetAlias = value; } }
		public string CaliberKey1 { get { return mCaliberKey1; } set { mCaliberKey1 = value; } }
		public string CaliberCode1 { get { return mCaliberCode1; } set { mCaliberCode1 = value; } }
		public string CaliberKey2 { get { return mCaliberKey2; } set { mCaliberKey2 = value; } }
		public string CaliberCode2 { get { return mCaliberCode2; } set { mCaliberCode2 = value; } }
		public string CaliberKey3 { get { return mCaliberKey3; } set { mCaliberKey3 = value; } }
		public string CaliberCode3 { get { return mCaliberCode3; } set { mCaliberCode3 = value; } }
		public int PeriodType { get { return mPeriodType; } set { mPeriodType = value; } }
		public int Period { get { return mPeriod; } set { mPeriod = value; } }
		/// <summary>
		/// The decimal pair and the text pair below are kept side by side, and setting one never
		/// clears or changes the other.
		/// </summary>
		public decimal DOldValue { get { return mDOldValue; } set { mDOldValue = value; } }
		public decimal DNewValue { get { return mDNewValue; } set { mDNewValue = value; } }
		public string SOldValue { get { return mSOldValue; } set { mSOldValue = value; } }
		public string SNewValue { get { return mSNewValue; } set { mSNewValue = value; } }
		public string Reason { get { return mReason; } set { mReason = value; } }
		public int Col { get { return mCol; } set { mCol = value; } }
		public int Row { get { return mRow; } set { mRow = value; } }
		public string FormCode { get { return mFormCode; } set { mFormCode = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
