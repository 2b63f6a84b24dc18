using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>The rows of a control facts grid, in the order added.</summary>
	public class CtrlFactDatasCellDetailCollection : Collection<CtrlFactDatasCellDetail>
	{
	}
}
