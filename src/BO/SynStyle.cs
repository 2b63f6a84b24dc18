using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A summary style (BG_SynStyle): its code and name, whether it sums by season and by month,
	/// whether it is audited, its unit column and row, its style file, and the formulas of its
	/// cells. Stamp is the row's stamp as text, "" for a style never saved.
	/// </summary>
	public class SynStyle
	{
		private string mSynCode;
		private string mSynName;
		private bool mSeason;
		private bool mMonth;
		private bool mAudit;
		private int mUnitCol;
		private int mUnitRow;
		private byte[] mFile;
		private string mStamp = "";
		private SynExprCollection mExprCollection = new SynExprCollection();

		public string SynCode { get { return mSynCode; } set { mSynCode = value; } }
		public string SynName { get { return mSynName; } set { mSynName = value; } }
		public bool Season { get { return mSeason; } set { mSeason = value; } }
		public bool Month { get { return mMonth; } set { mMonth = value; } }
		public bool Audit { get { return mAudit; } set { mAudit = value; } }
		public int UnitCol { get { return mUnitCol; } set { mUnitCol = value; } }
		public int UnitRow { get { return mUnitRow; } set { mUnitRow = value; } }
		public byte[] File { get { return mFile; } set { mFile = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
		public SynExprCollection ExprCollection { get { return mExprCollection; } set { mExprCollection = value; } }
	}
}
