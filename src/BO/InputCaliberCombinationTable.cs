using System;
using System.Data;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A form's input caliber combinations (BG_FormInputCaliber): the form, three caliber codes (''
	/// for a caliber the form lacks) and whether the combination takes input (bInput: 1 or 0, the
	/// number the saves write into their SQL).
	/// </summary>
	public class InputCaliberCombinationTable : DataTable
	{
		public InputCaliberCombinationTable() : base("BG_FormInputCaliber")
		{
			Columns.Add("cFormCode", typeof(string));
			Columns.Add("cCaliberCode1", typeof(string));
			Columns.Add("cCaliberCode2", typeof(string));
			Columns.Add("cCaliberCode3", typeof(string));
			Columns.Add("bInput", typeof(int));
		}
	}
}
