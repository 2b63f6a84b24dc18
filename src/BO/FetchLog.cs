using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// One fetch's log (BG_FetchLog): its id, when it ran, the periods fetched and the period checked out,
	/// what came of it, and the row's edit stamp as text.
	/// </summary>
	public class FetchLog
	{
		private string mFLId;
		private string mFetchDate;
		private short mBeginPeriod;
		private short mEndPeriod;
		private short mCheckOutPeriod;
		private string mResult;
		private string mStamp;

		public string FLId { get { return mFLId; } set { mFLId = value; } }
		public string FetchDate { get { return mFetchDate; } set { mFetchDate = value; } }
		public short BeginPeriod { get { return mBeginPeriod; } set { mBeginPeriod = value; } }
		public short EndPeriod { get { return mEndPeriod; } set { mEndPeriod = value; } }
		public short CheckOutPeriod { get { return mCheckOutPeriod; } set { mCheckOutPeriod = value; } }
		public string Result { get { return mResult; } set { mResult = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
	}
}
