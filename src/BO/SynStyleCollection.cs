using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Summary styles in the order added, found by style code.</summary>
	public class SynStyleCollection : KeyedCollection<string, SynStyle>
	{
		protected override string GetKeyForItem(SynStyle item)
		{
			return item.SynCode;
		}
	}
}
