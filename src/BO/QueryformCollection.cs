using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Custom query forms with their query conditions, in the order added.</summary>
	public class QueryformCollection : Collection<CustomQueryFormContent>
	{
	}
}
