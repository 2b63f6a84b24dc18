using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Authorizations of users and groups, in the order read.</summary>
	public class UserAuthCollection : Collection<UserAuth>
	{
	}
}
