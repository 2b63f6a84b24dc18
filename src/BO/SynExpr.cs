using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A formula in one cell of a summary template (BG_SynExpr): its id, template code, column, row
	/// and expression. Stamp is the row's stamp as text, "" for a formula never saved.
	/// </summary>
	public class SynExpr
	{
		private string mID;
		private string mSynCode;
		private int mCol;
		private int mRow;
		private string mExpr;
		private string mStamp = "";

		public string ID { get { return mID; } set { mID = value; } }
		public string SynCode { get { return mSynCode; } set { mSynCode = value; } }
		public int Col { get { return mCol; } set { mCol = value; } }
		public int Row { get { return mRow; } set { mRow = value; } }
		public string Expr { get { return mExpr; } set { mExpr = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
