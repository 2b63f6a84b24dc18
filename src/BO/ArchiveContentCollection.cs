using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>A form's calibers in caliber key order.</summary>
	public class ArchiveContentCollection : Collection<ArchiveContent>
	{
	}
}
