using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Relations between budget items, in the order read or added.</summary>
	public class ItemRelationCollection : Collection<ItemRelation>
	{
	}
}
