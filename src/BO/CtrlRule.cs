using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A control rule as the rule list shows it: the rule's item, target group and caliber keys with
	/// their names, the caliber keys that the item's input forms share (DesignCaliberKey1-3) with
	/// their names joined by "+", whether control is started, and the rule's stamp.
	/// </summary>
	public class CtrlRule
	{
		public string ID { get; set; }
		public string ItemCode { get; set; }
		public string ItemName { get; set; }
		public string TargetGroup { get; set; }
		public string TargetGroupName { get; set; }
		public bool StartCtrl { get; set; }
		public string CaliberKey1 { get; set; }
		public string CaliberKey2 { get; set; }
		public string CaliberKey3 { get; set; }
		public string CaliberKeyName { get; set; }
		public string DesignCaliberKey1 { get; set; }
		public string DesignCaliberKey2 { get; set; }
		public string DesignCaliberKey3 { get; set; }
		public string DesignCaliberKeyName { get; set; }
		public string Stamp { get; set; }
	}
}
