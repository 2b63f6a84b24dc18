using System;
using System.Data;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>The values of an archive's columns as a table: a row per item, a column per archive column.</summary>
	public class ArchiveColumnData : DataTable
	{
	}
}
