/*
 * Column converter that overrides GetColumnValue so its ColumnDataConverter base receives each
 * archive item's ItemCode.
 */
using SELSARO.U8.Budget.BO;
namespace SELSARO.U8.Budget.Access
{
	public class CodeColumnDataConverter:ColumnDataConverter
	{
		public CodeColumnDataConverter(ArchiveItemCollection items):base(items)
		{
        
		}

        protected override string GetColumnValue(ArchiveItem item)
        {
            return item.ItemCode;
        }

	}
}
