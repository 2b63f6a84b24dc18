using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>A cell's place on a form's sheet: its column and row.</summary>
	public class Coordinate
	{
		private readonly int mCol;
		private readonly int mRow;

		public Coordinate(int col, int row)
		{
			mCol = col;
			mRow = row;
		}

		public int Col { get { return mCol; } }
		public int Row { get { return mRow; } }
	}
}
