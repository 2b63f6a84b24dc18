using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// Control fact rows in the order added, found by RowID; Values lists them by position. It also
	/// tells whether two rows stand for the same caliber combination and lays a new combination out
	/// in the caliber slots of a stored row.
	/// </summary>
	public class CtrlFactDatasCollection : KeyedCollection<string, CtrlFactDatas>
	{
		public IList<CtrlFactDatas> Values
		{
			get { return Items; }
		}

		protected override string GetKeyForItem(CtrlFactDatas item)
		{
			return item.RowID;
		}

		/// <summary>
		/// Whether two rows are of the same item and the same caliber combination: every key given in
		/// one stands, with the same code, in some slot of the other, whatever the slots' order. The
		/// target code is not compared.
		/// </summary>
		public bool CompareCtrlFactDatas(CtrlFactDatas objNew, CtrlFactDatas objOld)
		{
			return objNew.ItemCode == objOld.ItemCode && Covers(objNew, objOld) && Covers(objOld, objNew);
		}

		private static bool Covers(CtrlFactDatas a, CtrlFactDatas b)
		{
			return Holds(b, a.CaliberKey1, a.CaliberCode1) && Holds(b, a.CaliberKey2, a.CaliberCode2) && Holds(b, a.CaliberKey3, a.CaliberCode3);
		}

		private static bool Holds(CtrlFactDatas obj, string key, string code)
		{
			if (string.IsNullOrEmpty(key))
				return true;
			return (obj.CaliberKey1 == key && obj.CaliberCode1 == code)
				|| (obj.CaliberKey2 == key && obj.CaliberCode2 == code)
				|| (obj.CaliberKey3 == key && obj.CaliberCode3 == code);
		}

		/// <summary>
		/// Puts a caliber key and code into objTarget in the slot where objTemplate holds that key
		/// (an empty key, or one the template lacks, is left out).
		/// </summary>
		public void AddCtrlFactDatasForCompare(string caliberKey, string caliberCode, CtrlFactDatas objTemplate, CtrlFactDatas objTarget)
		{
			if (string.IsNullOrEmpty(caliberKey))
				return;
			if (objTemplate.CaliberKey1 == caliberKey)
			{
				objTarget.CaliberKey1 = caliberKey;
				objTarget.CaliberCode1 = caliberCode;
			}
			else if (objTemplate.CaliberKey2 == caliberKey)
			{
				objTarget.CaliberKey2 = caliberKey;
				objTarget.CaliberCode2 = caliberCode;
			}
			else if (objTemplate.CaliberKey3 == caliberKey)
			{
				objTarget.CaliberKey3 = caliberKey;
				objTarget.CaliberCode3 = caliberCode;
			}
		}
	}
}
