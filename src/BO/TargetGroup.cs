using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A target group (BG_TargetGroup with its name row BG_TargetGroup_Res) and its targets. Stamp is
	/// the row's stamp as text, "" for a group never saved.
	/// </summary>
	public class TargetGroup
	{
		private string mCode;
		private string mName;
		private bool mIsPeriodicity;
		private bool mIsDefaultformula;
		private bool mIsTotal;
		private int mTargetType;
		private BGEnum.SourceEnum mSource;
		private string mStamp = "";
		private readonly TargetCollection mTargets = new TargetCollection();

		public string Code { get { return mCode; } set { mCode = value; } }
		public string Name { get { return mName; } set { mName = value; } }
		public bool IsPeriodicity { get { return mIsPeriodicity; } set { mIsPeriodicity = value; } }
		public bool IsDefaultformula { get { return mIsDefaultformula; } set { mIsDefaultformula = value; } }
		public bool IsTotal { get { return mIsTotal; } set { mIsTotal = value; } }
		public int TargetType { get { return mTargetType; } set { mTargetType = value; } }
		public BGEnum.SourceEnum Source { get { return mSource; } set { mSource = value; } }
		public string Stamp { get { return mStamp; } set { mStamp = value; } }
		public TargetCollection Targets { get { return mTargets; } }
	}
}
