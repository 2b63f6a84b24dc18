using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Control versions in the order added, found by version code; Values lists them by position.</summary>
	public class CtrlVersionCollection : KeyedCollection<string, CtrlVersion>
	{
		public IList<CtrlVersion> Values
		{
			get { return Items; }
		}

		protected override string GetKeyForItem(CtrlVersion item)
		{
			return item.VersionCode;
		}
	}
}
