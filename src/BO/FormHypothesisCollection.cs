using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>The hypotheses placed on a form, in the order added.</summary>
	public class FormHypothesisCollection : Collection<FormHypothesis>
	{
	}
}
