using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Rights in the order read.</summary>
	public class AuthCollection : Collection<Auth>
	{
	}
}
