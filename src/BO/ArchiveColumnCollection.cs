using System;
using System.Collections;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>An archive's columns in their order, found by column code.</summary>
	public class ArchiveColumnCollection : KeyedCollection<string, ArchiveColumn>
	{
		protected override string GetKeyForItem(ArchiveColumn item)
		{
			return item.ColumnCode;
		}

		/// <summary>The column with the name, or null.</summary>
		public ArchiveColumn GetColumnByName(string columnName)
		{
			foreach (ArchiveColumn column in this)
			{
				if (column.ColumnName == columnName)
				{
					return column;
				}
			}
			return null;
		}

		/// <summary>The first column of the type, or null.</summary>
		public ArchiveColumn GetColumnByType(BGEnum.ColumnType columnType)
		{
			foreach (ArchiveColumn column in this)
			{
				if (column.Type == columnType)
				{
					return column;
				}
			}
			return null;
		}

		/// <summary>The columns' names, in order.</summary>
		public ArrayList GetColumnNames()
		{
			ArrayList names = new ArrayList();
			foreach (ArchiveColumn column in this)
			{
				names.Add(column.ColumnName);
			}
			return names;
		}

		/// <summary>Whether a column holds values of its own (General), kept apart from the codes.</summary>
		public bool ContainGeneralColumn()
		{
			foreach (ArchiveColumn column in this)
			{
				if (column.Type == BGEnum.ColumnType.General)
				{
					return true;
				}
			}
			return false;
		}
	}
}
