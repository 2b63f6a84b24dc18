using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Summary-template formulas in the order added, found by id.</summary>
	public class SynExprCollection : KeyedCollection<string, SynExpr>
	{
		protected override string GetKeyForItem(SynExpr item)
		{
			return item.ID;
		}

		/// <summary>Whether a formula with the id is held; a formula never saved has no id and is never held.</summary>
		public new bool Contains(string id)
		{
			return id != null && base.Contains(id);
		}
	}
}
