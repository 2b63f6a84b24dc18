using System;
using System.Collections.Generic;

namespace SELSARO.U8.Budget.SystemFramework
{
	/// <summary>
	/// Where the account's standard archives keep their data: for each archive key (cCaliberKey of
	/// BG_CaliberType) its table, code, name and end-grade fields, the field of a detail archive that
	/// holds its sort's code, and which sort archive and detail archive go together. A key it does
	/// not hold (a project class, say) gets null for the table and fields and "" for the links.
	/// </summary>
	public class ArchiveConfig
	{
		private sealed class Entry
		{
			public string Table;
			public string Code;
			public string Name;
			public string IsEnd;
			public string SortField;
			public string Linked;
		}

		private static readonly Dictionary<string, Entry> s_entries = new Dictionary<string, Entry>();

		static ArchiveConfig()
		{
			Add("Department", "Department", "cDepCode", "cDepName", "bDepEnd", null, "Person");
			Add("Person", "Person", "cPersonCode", "cPersonName", null, "cDepCode", "Department");
			Add("CustomerSort", "CustomerClass", "cCCCode", "cCCName", "bCCEnd", null, "Customer");
			Add("Customer", "Customer", "cCusCode", "cCusName", null, "cCCCode", "CustomerSort");
			Add("VendorSort", "VendorClass", "cVCCode", "cVCName", "bVCEnd", null, "Vendor");
			Add("Vendor", "Vendor", "cVenCode", "cVenName", null, "cVCCode", "VendorSort");
			Add("InventorySort", "InventoryClass", "cInvCCode", "cInvCName", "bInvCEnd", null, "Inventory");
			Add("Inventory", "Inventory", "cInvCode", "cInvName", null, "cInvCCode", "InventorySort");
			// Units are the departments that are no budget bodies themselves.
			Add("EntityUnit", "Department", "cDepCode", "cDepName", null, null, "");
			Add("ForeignCurrency", "ForeignCurrency", "cexch_code", "cexch_name", null, null, "");
		}

		private static void Add(string key, string table, string code, string name, string isEnd, string sortField, string linked)
		{
			Entry e = new Entry();
			e.Table = table;
			e.Code = code;
			e.Name = name;
			e.IsEnd = isEnd;
			e.SortField = sortField;
			e.Linked = linked;
			s_entries.Add(key, e);
		}

		private static Entry Find(string key)
		{
			Entry e;
			return key != null && s_entries.TryGetValue(key, out e) ? e : null;
		}

		/// <summary>The archive's table, or null.</summary>
		public string GetDataTable(string key)
		{
			Entry e = Find(key);
			return e == null ? null : e.Table;
		}

		/// <summary>The archive's code field, or null.</summary>
		public string GetCodeField(string key)
		{
			Entry e = Find(key);
			return e == null ? null : e.Code;
		}

		/// <summary>The archive's name field, or null.</summary>
		public string GetNameField(string key)
		{
			Entry e = Find(key);
			return e == null ? null : e.Name;
		}

		/// <summary>A sort archive's end-grade flag field, or null.</summary>
		public string GetIsEndField(string key)
		{
			Entry e = Find(key);
			return e == null ? null : e.IsEnd;
		}

		/// <summary>The field of a detail archive's table that holds the code of its sort, or null.</summary>
		public string GetSortField(string key)
		{
			Entry e = Find(key);
			return e == null ? null : e.SortField;
		}

		/// <summary>The detail archive that a sort archive sorts (CustomerSort: Customer), or "".</summary>
		public string GetOrgedArchive(string key)
		{
			Entry e = Find(key);
			return e == null || e.IsEnd == null ? "" : e.Linked;
		}

		/// <summary>The sort archive that sorts a detail archive (Customer: CustomerSort), or "".</summary>
		public string GetOrgingArchive(string key)
		{
			Entry e = Find(key);
			return e == null || e.IsEnd != null ? "" : e.Linked;
		}
	}
}
