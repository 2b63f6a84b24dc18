using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Control rules with readable names, in the order added.</summary>
	public class CtrlRuleCollection : Collection<CtrlRule>
	{
	}
}
