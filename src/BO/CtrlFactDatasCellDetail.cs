using System;
using System.Collections;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A row of the control facts grid: one caliber combination of an item (keys, codes and the
	/// codes' names), the number of periods it is kept in, and PeriodList, twelve
	/// CtrlFactDatasTargetGroup (index 0 is month 1) holding the targets' amounts.
	/// </summary>
	public class CtrlFactDatasCellDetail
	{
		private ArrayList mPeriodList = new ArrayList();

		public CtrlFactDatasCellDetail()
		{
			for (int i = 0; i < 12; i++)
				mPeriodList.Add(new CtrlFactDatasTargetGroup());
		}

		public string RowID { get; set; }
		public string ItemCode { get; set; }
		public int Period { get; set; }
		public string CaliberKey1 { get; set; }
		public string CaliberCode1 { get; set; }
		public string CaliberCode1Name { get; set; }
		public string CaliberKey2 { get; set; }
		public string CaliberCode2 { get; set; }
		public string CaliberCode2Name { get; set; }
		public string CaliberKey3 { get; set; }
		public string CaliberCode3 { get; set; }
		public string CaliberCode3Name { get; set; }
		public ArrayList PeriodList { get { return mPeriodList; } }
	}
}
