using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Form constitutes in the order added, found by HashKey (as it was when added).</summary>
	public class FormConstituteCollection : KeyedCollection<string, FormConstitute>
	{
		protected override string GetKeyForItem(FormConstitute item)
		{
			return item.HashKey;
		}

		public bool Contain(string hashKey)
		{
			return Contains(hashKey);
		}
	}
}
