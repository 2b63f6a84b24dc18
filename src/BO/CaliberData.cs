using System;
using System.Collections.Generic;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Caliber items gathered per caliber key: one collection of items under each key added.</summary>
	public class CaliberData
	{
		private readonly Dictionary<string, CaliberItemCollection> mItems = new Dictionary<string, CaliberItemCollection>();

		/// <summary>Adds the key with no items yet.</summary>
		public void Add(string caliberKey)
		{
			mItems.Add(caliberKey, new CaliberItemCollection());
		}

		public bool Contain(string caliberKey)
		{
			return mItems.ContainsKey(caliberKey);
		}

		public CaliberItemCollection this[string caliberKey]
		{
			get { return mItems[caliberKey]; }
		}
	}
}
