using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A budget hypothesis placed on a form (BG_FormHypothesis): its code and the column and row it
	/// stands in (-1 for none), and whether it applies by row, by column or to the cell.
	/// </summary>
	public class FormHypothesis
	{
		private int mCol;
		private int mRow;
		private string mHypCode;
		private BGEnum.HypothesisDimension mDimension;

		public int Col { get { return mCol; } set { mCol = value; } }
		public int Row { get { return mRow; } set { mRow = value; } }
		public string HypCode { get { return mHypCode; } set { mHypCode = value; } }
		public BGEnum.HypothesisDimension Dimension { get { return mDimension; } set { mDimension = value; } }
	}
}
