using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO.MakingData
{
	/// <summary>The hypothesis values of one submitted form, in the order added.</summary>
	public class FormHypothesisValueCollection : Collection<FormHypothesisValue>
	{
	}
}
