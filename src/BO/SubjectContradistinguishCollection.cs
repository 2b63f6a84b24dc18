using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Subject mapping lines in the order added.</summary>
	public class SubjectContradistinguishCollection : Collection<SubjectContradistinguish>
	{
	}
}
