using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>The items and targets of inter-table audit formulas, in the order read or added.</summary>
	public class ItemformulatargetCollection : Collection<Itemformulatarget>
	{
	}
}
