using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Budget hypotheses in the order added, found by hypothesis code.</summary>
	public class HypothesisCollection : KeyedCollection<string, Hypothesis>
	{
		protected override string GetKeyForItem(Hypothesis item)
		{
			return item.HypCode;
		}
	}
}
