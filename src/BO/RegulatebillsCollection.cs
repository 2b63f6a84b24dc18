using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Lines of adjustment bills, in the order read.</summary>
	public class RegulatebillsCollection : Collection<Regulatebills>
	{
	}
}
