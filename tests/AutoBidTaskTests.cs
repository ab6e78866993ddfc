/*
 * Checks AutoBidTask.CheckIsBannedWord with one plain term and one bracketed term. A plain term
 * bans only a name equal to it, and a bracketed term bans a name holding it as a contiguous part
 * (so "二鲜花手" passes). A disabled filter bans nothing.
 */
using VALNOTRA.Autobid.Common.TaskModel;
using Xunit;

namespace VALNOTRA.AutoBid.Tests
{
    public class AutoBidTaskTests
    {
        static AutoBidTask Task(bool enabled)
        {
            return new AutoBidTask { IsForbidKeywordFilterEnabled = enabled, ForbidKeywords = new[] { "免费", "[二手]" } };
        }

        [Theory]
        [InlineData("免费", true)]
        [InlineData("免费鲜花", false)]
        [InlineData("二手鲜花", true)]
        [InlineData("二鲜花手", false)]
        public void PlainTermsMatchWholeNamesAndBracketTermsParts(string name, bool banned)
        {
            Assert.Equal(banned, Task(true).CheckIsBannedWord(name));
        }

        [Fact]
        public void DisabledFilterBansNothing()
        {
            Assert.False(Task(false).CheckIsBannedWord("免费"));
        }
    }
}
