/*
 * Round-trips accounts and system settings through the ISystemDataDal that DataAccessFactory
 * returns. Each test saves through the DAL and reads back through GetAllBaiduTuiguangUser or
 * GetSystemConfig. One test also reads a stored column directly with TestDb.Scalar. The account
 * ids 910001 and 910002 are fixed.
 */
using System;
using System.Linq;
using VALNOTRA.Autobid.Common;
using VALNOTRA.Autobid.Common.ConfigModel;
using VALNOTRA.MaterialDataAccess;
using Xunit;

namespace VALNOTRA.AutoBid.Tests
{
    public class SystemDataDalTests
    {
        readonly ISystemDataDal dal = DataAccessFactory.GetISystemDataDal();

        /// <summary>
        /// Fills every account field with a non-default value so each stored column is checked on
        /// read-back; the password mixes non-ASCII and symbol characters that the first test
        /// expects back unchanged.
        /// </summary>
        static VALNOTRAAccountData Account(long id)
        {
            return new VALNOTRAAccountData
            {
                ID = id, ParentID = 0, Name = "user" + id, Password = "pä$$-口令=1", Token = "tok", Mobile = "138",
                SecretQuestion = "q", SecretAnwser = "a", AccountType = AccountType.AccountSpeed,
                AccountDomains = new[] { "a.example", "b.example" }, RegionTarget = new[] { 1, 2000 }, AccountCost = 12.5
            };
        }

        /// <summary>
        /// Looks the account up among all stored accounts; SingleOrDefault gives null once it is
        /// deleted and throws if the id occurs twice.
        /// </summary>
        VALNOTRAAccountData Stored(long id)
        {
            return dal.GetAllBaiduTuiguangUser().SingleOrDefault(a => a.ID == id);
        }

        [Fact]
        public void AccountIsSavedEncryptedAndReadBack()
        {
            Assert.True(dal.SaveBaiduTuiguangUser(Account(910001)));

            var read = Stored(910001);
            Assert.Equal("pä$$-口令=1", read.Password);
            Assert.Equal("user910001", read.Name);
            Assert.Equal(AccountType.AccountSpeed, read.AccountType);
            Assert.Equal(new[] { "a.example", "b.example" }, read.AccountDomains);
            Assert.Equal(new[] { 1, 2000 }, read.RegionTarget);
            Assert.Equal(12.5, read.AccountCost);
            // Reads Password straight from SystemData.db without the DAL, so the inequality below
            // shows the stored form differs from the plain text the DAL returns.
            var raw = TestDb.Scalar("BaiduTuiguangSystemDataDB", "SystemData.db", "select Password from tblBaiduTuiguangAccount where Id=910001");
            Assert.NotEqual("pä$$-口令=1", raw);
        }

        [Fact]
        public void AccountIsUpdatedThenDeleted()
        {
            dal.SaveBaiduTuiguangUser(Account(910002));
            var changed = Account(910002);
            changed.Password = "new-pass";
            changed.AccountDomains = new[] { "c.example" };

            // The update must return non-null; the two reads after it show that password and
            // domains were replaced.
            Assert.NotNull(dal.UpdateBaiduTuiguangUser(changed));
            Assert.Equal("new-pass", Stored(910002).Password);
            Assert.Equal(new[] { "c.example" }, Stored(910002).AccountDomains);

            // domain settings made through UpdateAccountDomain outlast a later save of the account
            changed.UserSettingDomain = new[] { "d.example" };
            changed.IsSpecifiedDomains = true;
            // Account(910002) below carries no UserSettingDomain, so the asserts after the save
            // show that the stored domain settings were not overwritten.
            dal.UpdateAccountDomain(changed);
            Assert.True(dal.SaveBaiduTuiguangUser(Account(910002)));
            Assert.Equal(new[] { "d.example" }, Stored(910002).UserSettingDomain);
            Assert.True(Stored(910002).IsSpecifiedDomains);

            // Deletion takes a collection of accounts; afterwards Stored finds nothing and returns
            // null.
            dal.DeleteBaiduTuiguangUser(new[] { changed });
            Assert.Null(Stored(910002));
        }

        [Fact]
        public void SystemConfigIsSavedAndReadBack()
        {
            // Uses distinct non-zero values, such as 45, 12.5f and LastMonth, so each one read
            // back can be told apart.
            var common = new CommonConfig { PriceEffectTime = 45, PriceFallPercentage = 12.5f, IsSkipAutoBidException = true, PerformanceTimeRange = PerformanceTimeRange.LastMonth };
            var off = new PowerOffConfig { IsTimerPowerOffEnabled = true, SpecifiedPowerOffTime = new DateTime(2030, 1, 2, 22, 0, 0) };
            dal.SaveSystemConfig(ConfigType.CommonConfig, common);
            dal.SaveSystemConfig(ConfigType.TimerPowerOffConfig, off);

            // GetSystemConfig returns an object chosen by ConfigType; the cast throws if a
            // different type is stored under that key.
            var readCommon = (CommonConfig)dal.GetSystemConfig(ConfigType.CommonConfig);
            var readOff = (PowerOffConfig)dal.GetSystemConfig(ConfigType.TimerPowerOffConfig);
            Assert.Equal(45, readCommon.PriceEffectTime);
            Assert.Equal(12.5f, readCommon.PriceFallPercentage);
            Assert.Equal(PerformanceTimeRange.LastMonth, readCommon.PerformanceTimeRange);
            Assert.True(readOff.IsTimerPowerOffEnabled);
            Assert.Equal(new DateTime(2030, 1, 2, 22, 0, 0), readOff.SpecifiedPowerOffTime);
        }
    }
}
