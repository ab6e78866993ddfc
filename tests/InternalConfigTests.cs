using VALNOTRA.Autobid.Common.Common;
using Xunit;

namespace VALNOTRA.AutoBid.Tests
{
    /// <summary>Reads internal.ini, which the test project copies beside the test assembly.
    /// Its keys are ones the engine does not read, so other tests keep the defaults.</summary>
    public class InternalConfigTests
    {
        [Fact]
        public void FileOverridesDefaultsUntilABadValue()
        {
            var config = CommonConfigManager.InternalConfig;

            Assert.Equal(10, config.MaxRunningTaskCount);
            Assert.Equal(900, config.MaxTaskWordsCount);
            Assert.Equal(500, config.MaxGetPositionWordsCount);
            Assert.Equal(5, config.GetPositionTryTimes);
            Assert.Equal(100, config.LogControlCapacity);
        }
    }
}
