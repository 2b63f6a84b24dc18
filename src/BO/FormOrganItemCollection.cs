using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Form/organization/item rows in the order read.</summary>
	public class FormOrganItemCollection : Collection<FormOrganItem>
	{
	}
}
