using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>A budget archive (a caliber's code list), found by its key, with its columns.</summary>
	public class Archive
	{
		private string mKey;
		private readonly ArchiveColumnCollection mColumns = new ArchiveColumnCollection();

		public string Key { get { return mKey; } set { mKey = value; } }
		public ArchiveColumnCollection Columns { get { return mColumns; } }
	}
}
