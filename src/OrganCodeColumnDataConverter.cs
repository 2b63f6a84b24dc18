/*
 * Gives each archive item's organ code as the column value for the base ColumnDataConverter, which
 * works over the given item collection.
 */
using SELSARO.U8.Budget.BO;

namespace SELSARO.U8.Budget.Access
{
    public class OrganCodeColumnDataConverter
        : ColumnDataConverter
    {
        public OrganCodeColumnDataConverter(ArchiveItemCollection items)
            : base(items)
        {
        }

        protected override string GetColumnValue(ArchiveItem item)
        {
            return item.OrganCode;
        }
    }
}
