using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Pairs of control/budget archive mappings, in the order read.</summary>
	public class CtrlContradistinguish_DetailCollection : Collection<CtrlContradistinguish_Detail>
	{
	}
}
