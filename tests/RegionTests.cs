/*
 * Checks how CommonCenter.GetVALNOTRARegionById chooses a region from a parent id and a child id:
 * a known child wins, a zero child falls back to the parent, and ids it does not know return the
 * current region.
 */
using VALNOTRA.Common;
using Xunit;

namespace VALNOTRA.AutoBid.Tests
{
    public class RegionTests
    {
        [Fact]
        public void ChildRegionWinsOverParent()
        {
            var region = CommonCenter.GetVALNOTRARegionById(2000, 40);
            Assert.Equal("长春", region.Name);
            Assert.Equal(18040, region.ApiId);
            Assert.Equal(40, region.AjaxId);
        }

        [Fact]
        public void ParentRegionIsUsedWithoutChild()
        {
            var region = CommonCenter.GetVALNOTRARegionById(2000, 0);
            Assert.Equal("上海", region.Name);
            Assert.Equal(2, region.AjaxId);
        }

        [Fact]
        public void UnknownRegionFallsBackToCurrentRegion()
        {
            // Assert.Same checks reference identity, so the fallback must be the shared
            // CurrentRegion instance itself.
            Assert.Same(VALNOTRARegion.CurrentRegion, CommonCenter.GetVALNOTRARegionById(-5, -5));
        }
    }
}
