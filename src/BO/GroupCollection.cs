/*
 * Groups of an account, in the order added, with no lookup by key.
 */
using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	public class GroupCollection : Collection<Group>
	{
	}
}
