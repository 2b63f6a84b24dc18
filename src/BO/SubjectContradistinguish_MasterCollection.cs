using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// Subject mappings in the order added, found by "AccountID#ItemCode#TargetGroup#SubjectCode";
	/// Values gives them by position.
	/// </summary>
	public class SubjectContradistinguish_MasterCollection : KeyedCollection<string, SubjectContradistinguish_Master>
	{
		public IList<SubjectContradistinguish_Master> Values
		{
			get { return Items; }
		}

		protected override string GetKeyForItem(SubjectContradistinguish_Master item)
		{
			return item.AccountID + "#" + item.ItemCode + "#" + item.TargetGroup + "#" + item.SubjectCode;
		}
	}
}
