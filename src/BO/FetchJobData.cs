using System;
using System.Collections;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A fetch plan (BG_FetchJobs, its items in BG_FetchJobsItem) and the SQL Server Agent job that runs it:
	/// the periods fetched, how often and when the job runs, who planned it, whether the job is enabled or
	/// gone, and the row's edit stamp as text ("" for a plan not yet stored). The job is named after the
	/// account, the year and the plan ID; its step and schedule after the plan's name.
	/// </summary>
	public class FetchJobData
	{
		private readonly string mAccountID;
		private readonly string mYearID;
		private string mJobID;
		private string mPlanID;
		private string mPlanName;
		private int mBeginPeriod;
		private int mEndPeriod;
		private BGEnum.JobFrequencyEnum mFrequency;
		private int mSpace;
		private int mLocation;
		private string mUserName;
		private string mPlanDate;
		private string mStartup;
		private string mStamp = "";
		private string mScript;
		private bool mIsStart;
		private bool mIsDelete;
		private readonly ArrayList mItemCodes = new ArrayList();

		public FetchJobData()
		{
		}

		public FetchJobData(string accountID, string yearID)
		{
			mAccountID = accountID;
			mYearID = yearID;
		}

		public string JobID { get { return mJobID; } set { mJobID = value; } }
		public string PlanID { get { return mPlanID; } set { mPlanID = value; } }
		public string PlanName { get { return mPlanName; } set { mPlanName = value; } }
		public int BeginPeriod { get { return mBeginPeriod; } set { mBeginPeriod = value; } }
		public int EndPeriod { get { return mEndPeriod; } set { mEndPeriod = value; } }
		public BGEnum.JobFrequencyEnum Frequency { get { return mFrequency; } set { mFrequency = value; } }
		/// <summary>Every how many days (daily), weeks (weekly) or months (monthly, yearly) the job runs.</summary>
		public int Space { get { return mSpace; } set { mSpace = value; } }
		/// <summary>Which days: the weekdays' bits (weekly), the day of the month (monthly), the kind of day whose last one is taken (yearly).</summary>
		public int Location { get { return mLocation; } set { mLocation = value; } }
		public string UserName { get { return mUserName; } set { mUserName = value; } }
		public string PlanDate { get { return mPlanDate; } set { mPlanDate = value; } }
		/// <summary>When the schedule starts (a date and time).</summary>
		public string Startup { get { return mStartup; } set { mStartup = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
		/// <summary>The script the job's one step runs.</summary>
		public string Script { get { return mScript; } set { mScript = value; } }
		/// <summary>Whether the job is enabled.</summary>
		public bool IsStart { get { return mIsStart; } set { mIsStart = value; } }
		/// <summary>Whether the plan's job is gone from the server.</summary>
		public bool IsDelete { get { return mIsDelete; } set { mIsDelete = value; } }
		/// <summary>The codes of the items the plan fetches.</summary>
		public ArrayList ItemCodes { get { return mItemCodes; } }

		public string JobName
		{
			get { return "BGFetch_" + mAccountID + "_" + mYearID + "_" + mPlanID; }
		}

		public string StepName
		{
			get { return mPlanName; }
		}

		public string ScheName
		{
			get { return mPlanName; }
		}

		/// <summary>The schedule's freq_type: 4 daily, 8 weekly, 16 monthly, 32 monthly relative (yearly: the last such day of every Space months).</summary>
		public int FreqTypeValue
		{
			get
			{
				switch (mFrequency)
				{
					case BGEnum.JobFrequencyEnum.Weekly: return 8;
					case BGEnum.JobFrequencyEnum.Monthly: return 16;
					case BGEnum.JobFrequencyEnum.Yearly: return 32;
					default: return 4;
				}
			}
		}
	}
}
