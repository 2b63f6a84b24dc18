using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>The calibers of a form constitute, in caliber key order.</summary>
	public class FormCaliberCollection : Collection<FormCaliber>
	{
		/// <summary>Adds every caliber of another collection, in its order.</summary>
		public void Add(FormCaliberCollection calibers)
		{
			foreach (FormCaliber caliber in calibers)
				Add(caliber);
		}

		public void ClearAll()
		{
			Clear();
		}
	}
}
