/*
 * Builds an empty table named "EntityUnit" whose constructor adds one column per unit field in a
 * fixed order, so column indexes follow that order.
 */
using System;
using System.Data;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>The units of the account (Company) as one table, "EntityUnit".</summary>
	public class EntityUnitData : DataTable
	{
		public EntityUnitData() : base("EntityUnit")
		{
			Columns.Add("cComCode", typeof(string));
			Columns.Add("cComName", typeof(string));
			Columns.Add("cComAbbName", typeof(string));
			Columns.Add("cAppSrvName", typeof(string));
			Columns.Add("cUID", typeof(string));
			Columns.Add("cPWD", typeof(string));
			Columns.Add("cAccId", typeof(string));
			// bSeal and bGetData are the only bool columns; every other column holds strings.
			Columns.Add("bSeal", typeof(bool));
			Columns.Add("bGetData", typeof(bool));
			Columns.Add("cComMemo", typeof(string));
			Columns.Add("cComEmail", typeof(string));
		}
	}
}
