using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Fetch logs in the order read or added.</summary>
	public class FetchLogCollection : Collection<FetchLog>
	{
	}
}
