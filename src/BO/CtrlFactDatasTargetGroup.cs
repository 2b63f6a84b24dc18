using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// One month of a control facts grid row: up to four targets of the target group, each with its
	/// code, name and amount.
	/// </summary>
	public class CtrlFactDatasTargetGroup
	{
		public string TargetCode1 { get; set; }
		public string TargetCode2 { get; set; }
		public string TargetCode3 { get; set; }
		public string TargetCode4 { get; set; }
		public string TargetCode1Name { get; set; }
		public string TargetCode2Name { get; set; }
		public string TargetCode3Name { get; set; }
		public string TargetCode4Name { get; set; }
		public decimal dValue1 { get; set; }
		public decimal dValue2 { get; set; }
		public decimal dValue3 { get; set; }
		public decimal dValue4 { get; set; }
	}
}
