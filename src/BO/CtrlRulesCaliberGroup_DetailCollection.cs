using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Caliber combinations of control rules' caliber groups, in the order read.</summary>
	public class CtrlRulesCaliberGroup_DetailCollection : Collection<CtrlRulesCaliberGroup_Detail>
	{
	}
}
