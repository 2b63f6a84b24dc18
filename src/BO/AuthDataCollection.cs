using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Right rows in the order read.</summary>
	public class AuthDataCollection : Collection<AuthData>
	{
	}
}
