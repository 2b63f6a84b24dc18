/*
 * Turns a collection of archive items into an array of strings, one per item in enumeration order.
 * Subclasses choose each value by overriding GetColumnValue: either the item's own sort code, or
 * the name of the entry its sort code points to in a second collection.
 */
namespace SELSARO.U8.Budget.Access {
    using System.Data.SqlClient;
    using SELSARO.U8.Budget.BO;
    using SELSARO.U8.Budget.SystemFramework;

    public class ColumnDataConverter {
        protected ArchiveItemCollection items;

        public ColumnDataConverter( ArchiveItemCollection items ) {
            this.items = items;
        }

        public string[] GetColumnValues() {
            string[] strValues = new string[items.Count];

            int iLoopCounter = 0;

            foreach (ArchiveItem item in items) {
                strValues[iLoopCounter++] = GetColumnValue(item);
            }

            return strValues;
        }

        /// <summary>
        /// The base version returns null, so a plain ColumnDataConverter yields an array of nulls.
        /// </summary>
        protected virtual string GetColumnValue(ArchiveItem item) {
            return null;
        }
    }

    public class SortNameColumnDataConverter : ColumnDataConverter {
        private ArchiveItemCollection ownerSortItems;

        public SortNameColumnDataConverter( ArchiveItemCollection ownerSortItems ,ArchiveItemCollection items ) : base(items) {
            this.ownerSortItems = ownerSortItems;
        }

        protected override string GetColumnValue(ArchiveItem item) {
            // Looks up the item's SortCode as a key in ownerSortItems and returns that entry's
            // ItemName.
            return ownerSortItems[item.SortCode].ItemName;
        }
    }

    public class SortCodeColumnDataConverter : ColumnDataConverter {
        public SortCodeColumnDataConverter( ArchiveItemCollection items) : base( items) {

        }

        protected override string GetColumnValue(ArchiveItem item) {
            return item.SortCode;
        }
    }
}
