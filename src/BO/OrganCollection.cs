using System;
using System.Collections;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Organizations in the order added, found by organization code.</summary>
	public class OrganCollection : KeyedCollection<string, Organ>
	{
		protected override string GetKeyForItem(Organ item)
		{
			return item.OrganCode;
		}

		/// <summary>The organizations, in order, as a list.</summary>
		public ArrayList Values
		{
			get { return new ArrayList(this); }
		}
	}
}
