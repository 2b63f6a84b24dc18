using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Controlled objects in the order added, found by their id (RelAuthID).</summary>
	public class AuthRelationCollection : KeyedCollection<string, AuthRelation>
	{
		protected override string GetKeyForItem(AuthRelation item)
		{
			return item.RelAuthID;
		}
	}
}
