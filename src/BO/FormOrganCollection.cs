using System;
using System.Collections;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Form/organization pairs in the order added, found by their key (PKID).</summary>
	public class FormOrganCollection : KeyedCollection<string, FormOrgan>
	{
		protected override string GetKeyForItem(FormOrgan item)
		{
			return item.PKID;
		}

		/// <summary>The pairs, in order, as a list.</summary>
		public ArrayList Values
		{
			get { return new ArrayList(this); }
		}
	}
}
