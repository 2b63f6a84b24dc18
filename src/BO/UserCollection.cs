using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Users in the order added, found by user id.</summary>
	public class UserCollection : KeyedCollection<string, User>
	{
		protected override string GetKeyForItem(User item)
		{
			return item.UserID;
		}
	}
}
