using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>An archive's columns in their order.</summary>
	public class ArchiveColumnCollection : Collection<ArchiveColumn>
	{
	}
}
