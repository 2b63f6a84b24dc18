/*
 * Checks that each column-data converter turns an ArchiveItemCollection into one string per item,
 * in the order the items were added rather than sorted by code. The sort-name and organ-name
 * converters take a second collection and look up each item's code in it to get the name.
 */
using System;
using SELSARO.U8.Budget.Access;
using SELSARO.U8.Budget.BO;
using Xunit;

namespace Budget.Tests
{
    public class ColumnDataConverterTests
    {
        /// <summary>
        /// Builds an archive item with only the four fields the converters read.
        /// </summary>
        private static ArchiveItem Item(string code, string name, string sortCode, string organCode)
        {
            return new ArchiveItem { ItemCode = code, ItemName = name, SortCode = sortCode, OrganCode = organCode };
        }

        [Fact]
        public void EachConverterGivesOneValuePerItemInTheItemsOrder()
        {
            ArchiveItemCollection items = new ArchiveItemCollection();
            items.Add(Item("E02", "Engine", "S1", "0102"));
            items.Add(Item("E01", "Wheel", "S2", "0101"));
            items.Add(Item("E03", "Seat", "S1", "0101"));
            ArchiveItemCollection sorts = new ArchiveItemCollection();
            sorts.Add(Item("S1", "Parts", "", ""));
            sorts.Add(Item("S2", "Tyres", "", ""));
            OrganCollection organs = new OrganCollection();
            organs.Add(new Organ { OrganCode = "0101", OrganName = "一分厂" });
            organs.Add(new Organ { OrganCode = "0102", OrganName = "二分厂" });

            // E02 comes before E01 because the added order is kept.
            Assert.Equal(new[] { "E02", "E01", "E03" }, new CodeColumnDataConverter(items).GetColumnValues());
            Assert.Equal(new[] { "Engine", "Wheel", "Seat" }, new NameColumnDataConverter(items).GetColumnValues());
            Assert.Equal(new[] { "S1", "S2", "S1" }, new SortCodeColumnDataConverter(items).GetColumnValues());
            // S1 appears twice among the items and resolves to Parts both times, so the lookup is
            // made per item and repeated codes are not merged.
            Assert.Equal(new[] { "Parts", "Tyres", "Parts" }, new SortNameColumnDataConverter(sorts, items).GetColumnValues());
            Assert.Equal(new[] { "0102", "0101", "0101" }, new OrganCodeColumnDataConverter(items).GetColumnValues());
            Assert.Equal(new[] { "二分厂", "一分厂", "一分厂" }, new OrganNameColumnDataConverter(organs, items).GetColumnValues());
            // An empty collection gives an empty result, not an exception.
            Assert.Empty(new CodeColumnDataConverter(new ArchiveItemCollection()).GetColumnValues());
        }
    }
}
