using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Budget forms in the order added, found by form code (null for a code not among them).</summary>
	public class FormCollection : KeyedCollection<string, Form>
	{
		protected override string GetKeyForItem(Form item)
		{
			return item.Code;
		}

		public bool Contain(string formCode)
		{
			return Contains(formCode);
		}

		/// <summary>The form with the code, or null.</summary>
		public new Form this[string formCode]
		{
			get { return Contains(formCode) ? base[formCode] : null; }
		}
	}
}
