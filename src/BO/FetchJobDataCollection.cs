using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Fetch plans in the order read.</summary>
	public class FetchJobDataCollection : Collection<FetchJobData>
	{
	}
}
