/*
 * Column converter that overrides GetColumnValue so its ColumnDataConverter base receives each
 * archive item's ItemName.
 */
using SELSARO.U8.Budget.BO;
namespace SELSARO.U8.Budget.Access
{
	public class NameColumnDataConverter:ColumnDataConverter
	{
		public NameColumnDataConverter(ArchiveItemCollection items):base(items)
		{
        
		}

        protected override string GetColumnValue(ArchiveItem item)
        {
            return item.ItemName;
        }

	}
}
