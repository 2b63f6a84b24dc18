/*
 * Holds one code and name pair; CaliberItemCollection finds items by code and sorts them by it,
 * and CaliberData groups such collections under caliber keys.
 */
using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>An item of a caliber archive: its code and name.</summary>
	public class CaliberItem
	{
		private string mCaliberCode;
		private string mCaliberName;

		public CaliberItem()
		{
		}

		public CaliberItem(string caliberCode, string caliberName)
		{
			mCaliberCode = caliberCode;
			mCaliberName = caliberName;
		}

		/// <summary>
		/// CaliberItemCollection uses this as its lookup key, so change it only before the item is
		/// added.
		/// </summary>
		public string CaliberCode { get { return mCaliberCode; } set { mCaliberCode = value; } }
		public string CaliberName { get { return mCaliberName; } set { mCaliberName = value; } }
	}
}
