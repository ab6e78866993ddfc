/*
 * Checks the material data access layer against seeded plans, units and keywords. Each test seeds
 * its own account id, so tests sharing the database do not see each other's rows. Reads go through
 * IMaterialDal, and price and property writes go through IUpdateMaterialDal. Deletes go either
 * through IMaterialDal.DeletePlans or through ISyncMaterialDal.DelPlan. The seed holds plans 11
 * and 12, units 111 and 121, and keywords 1001 to 1004, with 1003 and 1004 under plan 12.
 */
using System.Collections.Generic;
using System.Linq;
using VALNOTRA.Common;
using VALNOTRA.MaterialDataAccess;
using Xunit;

namespace VALNOTRA.AutoBid.Tests
{
    public class MaterialDalTests
    {
        readonly IMaterialDal dal = DataAccessFactory.GetIMaterialDal();

        [Fact]
        public void SavedMaterialIsReadBack()
        {
            TestDb.SeedMaterial(920001);

            // Names are sorted before comparing, so the order the layer returns plans in does not
            // matter.
            Assert.Equal(new[] { "礼品计划", "鲜花计划" }, dal.GetAllPlan(920001).Select(p => p.Name).OrderBy(n => n));
            Assert.Equal(PlanStatus.Paused, dal.GetAllPlan(920001).Single(p => p.ID == 12).Status);
            Assert.Equal(11, dal.GetAllUnit(920001).Single(u => u.ID == 111).ParentID);
            var word = dal.GetKeywordByCondition(920001, new List<long> { 1001 }).Single();
            Assert.Equal("鲜花速递", word.Name);
            Assert.Equal(2.5f, word.Price);
            Assert.Equal(1.5f, word.MPriceFactor);
            Assert.Equal(WordMatchType.ExactMatch, word.MatchType);
            Assert.Equal(4, word.PcQScore);
            // With the extra null argument the id list is read as plan ids: 12 yields keywords
            // 1003 and 1004, the ones left after plan 11 is deleted below.
            Assert.Equal(new long[] { 1003, 1004 }, dal.GetKeywordByCondition(920001, new List<long> { 12 }, null).Select(w => w.ID).OrderBy(i => i));
        }

        [Fact]
        public void SearchMatchesExactTermsWholeAndBracketTermsInside()
        {
            TestDb.SeedMaterial(920002);

            var found = dal.GetKeywordsForSearch(920002, new long[0], new[] { "gift box", "[玫瑰]", "鲜花" });
            // 1001, named 鲜花速递, is not found, so the plain term 鲜花 does not match a longer name by
            // containment.
            Assert.Equal(new long[] { 1002, 1003, 1004 }, found.Select(w => w.ID).OrderBy(i => i));
            // Limited to plan 11, the full-width bracket form also works as a bracketed term and
            // finds only 1002.
            var inPlan = dal.GetKeywordsForSearch(920002, new long[] { 11 }, new[] { "【玫瑰】" });
            Assert.Equal(1002, inPlan.Single().ID);
            Assert.Equal(1.5f, inPlan.Single().MPriceFactor);
        }

        [Fact]
        public void PriceAndPropertyUpdatesAreStored()
        {
            TestDb.SeedMaterial(920003);
            var update = DataAccessFactory.GetIUpdateMaterialDal();

            Assert.True(update.UpdateKeywordPrice(920003, new Dictionary<long, float> { { 1001, 3.75f } }));
            // One value is written to every listed id, and 1004 is left as it was.
            Assert.True(update.UpdateKeywordBaseProperty(920003, "Keyword", new long[] { 1002, 1003 }, "改名"));
            Assert.True(update.UpdatePlanBaseProperty(920003, "Name", new long[] { 12 }, "新计划"));

            var words = dal.GetAllKeyword(920003).ToDictionary(w => w.ID);
            Assert.Equal(3.75f, words[1001].Price);
            Assert.Equal("改名", words[1002].Name);
            Assert.Equal("改名", words[1003].Name);
            Assert.Equal("Gift Box", words[1004].Name);
            Assert.Equal("新计划", dal.GetAllPlan(920003).Single(p => p.ID == 12).Name);

            // Status is NOT NULL: the whole batch is rolled back and the caller is told.
            Assert.Throws<System.Data.SQLite.SQLiteException>(() => update.UpdatePlanBaseProperty(920003, "Status",
                new Dictionary<long, object> { { 11, (int)PlanStatus.Paused }, { 12, null } }));
            // Plan 11 held a valid value in the failed batch and still is not Paused, showing the
            // rollback undid it too.
            Assert.NotEqual(PlanStatus.Paused, dal.GetAllPlan(920003).Single(p => p.ID == 11).Status);
        }

        [Fact]
        public void UnsafeColumnNameIsRefused()
        {
            TestDb.SeedMaterial(920004);
            var update = DataAccessFactory.GetIUpdateMaterialDal();

            // Column names carrying SQL are refused with false, and the name check below confirms
            // nothing was written.
            Assert.False(update.UpdateKeywordBaseProperty(920004, "Keyword='x';--", new long[] { 1001 }, "y"));
            Assert.False(update.UpdatePlanBaseProperty(920004, "Name=Name", new long[] { 11 }, "y"));
            Assert.Equal("鲜花速递", dal.GetAllKeyword(920004).Single(w => w.ID == 1001).Name);
        }

        [Theory]
        [InlineData(920005, false)]
        [InlineData(920006, true)]
        public void DeletedPlanTakesItsUnitsAndKeywords(long accountId, bool throughSync)
        {
            TestDb.SeedMaterial(accountId);

            // Both paths take plan 11's unit 111 and its keywords with it, and leave plan 12's
            // rows.
            if (throughSync) DataAccessFactory.GetISyncMaterialDal().DelPlan(accountId, 11);
            else dal.DeletePlans(accountId, new long[] { 11 });

            Assert.Equal(12, dal.GetAllPlan(accountId).Single().ID);
            Assert.Equal(121, dal.GetAllUnit(accountId).Single().ID);
            Assert.Equal(new long[] { 1003, 1004 }, dal.GetAllKeyword(accountId).Select(w => w.ID).OrderBy(i => i));
        }
    }
}
