/*
 * Gives the column value for each archive item as the name of the organ found by that item's code
 * in the organ collection passed in.
 */
using SELSARO.U8.Budget.BO;

namespace SELSARO.U8.Budget.Access
{
    public class OrganNameColumnDataConverter : ColumnDataConverter
    {
        private OrganCollection organs;

        public OrganNameColumnDataConverter(OrganCollection organs, ArchiveItemCollection items)
            : base(items)
        {
            this.organs = organs;
        }

        protected override string GetColumnValue(ArchiveItem item)
        {
            return organs[item.OrganCode].OrganName;
        }
    }
}
