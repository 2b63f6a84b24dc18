using System;
using System.Collections;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// Archive codes in the order added, keyed by their unique code ("ItemCode'OrganCode"), so that
	/// one code may stand under several organizations. A lookup by text takes a unique code, or a
	/// plain code (the first item with that code).
	/// </summary>
	public class ArchiveItemCollection : KeyedCollection<string, ArchiveItem>
	{
		protected override string GetKeyForItem(ArchiveItem item)
		{
			return item.UniqueCode;
		}

		/// <summary>The item with the unique code, else the first with the code, else null.</summary>
		private ArchiveItem Find(string code)
		{
			if (code == null)
			{
				return null;
			}
			if (base.Contains(code))
			{
				return base[code];
			}
			foreach (ArchiveItem item in this)
			{
				if (item.ItemCode == code)
				{
					return item;
				}
			}
			return null;
		}

		/// <summary>The item with the unique code or the code; throws when there is none.</summary>
		public new ArchiveItem this[string code]
		{
			get
			{
				ArchiveItem item = Find(code);
				if (item == null)
				{
					throw new System.Collections.Generic.KeyNotFoundException(code);
				}
				return item;
			}
		}

		public new bool Contains(string code)
		{
			return Find(code) != null;
		}

		public new bool Remove(string code)
		{
			ArchiveItem item = Find(code);
			return item != null && base.Remove(item);
		}

		/// <summary>The items' codes, in order (a copy: the collection may change while it is read).</summary>
		public ArrayList ItemCodes
		{
			get
			{
				ArrayList codes = new ArrayList();
				foreach (ArchiveItem item in this)
				{
					codes.Add(item.ItemCode);
				}
				return codes;
			}
		}

		/// <summary>The sort codes the items stand under, each once, in order; empty ones left out.</summary>
		public ArrayList UsedSortCodes
		{
			get
			{
				ArrayList codes = new ArrayList();
				foreach (ArchiveItem item in this)
				{
					if (!string.IsNullOrEmpty(item.SortCode) && !codes.Contains(item.SortCode))
					{
						codes.Add(item.SortCode);
					}
				}
				return codes;
			}
		}
	}
}
