/*
 * Checks that ReplaceSqlWildcard brackets '[' before '%' and '_', so brackets it adds aren't
 * escaped again, and doubles single quotes.
 */
using SELSARO.U8.Budget.Access;
using Xunit;

namespace Budget.Tests
{
    public class AccessBaseTests
    {
        [Fact]
        public void ReplaceSqlWildcardEscapesBracketsFirstThenWildcardsAndQuotes()
        {
            AccessBase access = new AccessBase(null, null);
            Assert.Equal("[[]a][%][_]x", access.ReplaceSqlWildcard("[a]%_x"));
            Assert.Equal("O''[_]x", access.ReplaceSqlWildcard("O'_x"));
        }
    }
}
