using System;
using System.Collections;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// One period of a control report row: TargetCodeList holds four CtrlReport, 0 the opening
	/// balance, 1 the period's amount, 2 the amount so far this year and 3 the closing balance; the
	/// indexer reads them.
	/// </summary>
	public class CtrlReportTargetGroup
	{
		private ArrayList mTargetCodeList = new ArrayList();

		public CtrlReportTargetGroup()
		{
			for (int i = 0; i < 4; i++)
				mTargetCodeList.Add(new CtrlReport());
		}

		public ArrayList TargetCodeList { get { return mTargetCodeList; } }

		public CtrlReport this[int index]
		{
			get { return (CtrlReport)mTargetCodeList[index]; }
		}
	}
}
