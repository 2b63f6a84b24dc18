using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>Reviewer rows of control rules, in the order read.</summary>
	public class CtrlInfoPassDataCollection : Collection<CtrlInfoPassData>
	{
	}
}
