using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using VALNOTRA.Autobid.Common;
using VALNOTRA.Autobid.Common.KeywordModel;
using VALNOTRA.Autobid.Common.TaskModel;
using VALNOTRA.AutoBid.Engine;
using Xunit;
using Bidder = VALNOTRA.AutoBid.Engine.AutoBid;

namespace VALNOTRA.AutoBid.Tests
{
    /// <summary>
    /// Rules of AutoBidStrategy.ComputingBid that a run against the stand-in does not reach. Each test gives the strategy
    /// one crawled word as the crawler hands it over (price it stood at, rank seen) and checks what the rule decides.
    /// The task aims at left rank 2 under 3.00 (right rank 3 under 2.00); the word started at 1.50 on left rank 4.
    /// </summary>
    public class AutoBidStrategyTests
    {
        readonly AutoBidTask task = new AutoBidTask { Id = 1, Name = "rules", BidDevice = BidDevice.PC, BidSpeed = BidSpeed.Normal, LeftDesiredPosition = 2, LeftMaxBid = 3f, RightDesiredPosition = 3, RightMaxBid = 2f, StrategyReachedPosition = StrategyReachedPosition.NoSkip };
        readonly Bidder autoBid;
        readonly AutoBidStrategy strategy;
        readonly List<AutoBidKeyword> completed = new List<AutoBidKeyword>();

        public AutoBidStrategyTests()
        {
            autoBid = new Bidder { Task = task, priceBest = new AutoBidPriceBest() };
            strategy = new AutoBidStrategy(autoBid);
            autoBid.autoBidStrategy = strategy;
            // The upload queue without its upload threads: the tests look at what the strategy puts in it.
            var upload = (AutoBidUpload)FormatterServices.GetUninitializedObject(typeof(AutoBidUpload));
            upload.WatingWords = new List<AutoBidKeyword>();
            typeof(AutoBidUpload).GetField("autoBid", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(upload, autoBid);
            autoBid.autoBidUpload = upload;
            autoBid.WordCompleted += (t, w) => completed.Add(w);
        }

        /// <summary>A word in bidding that the crawler saw at <paramref name="price"/> on rank <paramref name="position"/>.</summary>
        AutoBidKeyword Word(float price, int position, bool first = false, int originalPosition = 4)
        {
            var word = new AutoBidKeyword { TaskId = 1, KeywordId = 7, PcOriginalPrice = 1.5f, PcOriginalPosition = originalPosition, PcOriginalPositionType = 1, PcCurrentPosition = position, PcCurrentPositionType = 1 };
            word.Keyword = new VALNOTRAWordData { ID = 7, Name = "鲜花", Price = price };
            BidData d = word.BidData;
            d.Status = AutoBidKeywordStatus.Biding;
            d.Running = true;
            d.IsFirst = first;
            d.OriginalBid = 1.5f;
            d.OriginalPosition = originalPosition;
            d.OriginalPositionType = 1;
            d.BidPric = price;
            d.CurrentPosition = position;
            d.PositionType = position > 10 && position < 91 ? 3 : 1;
            d.MemoryMinBid = d.MemoryOriginalMinBid = 0.1f;
            d.Precesion = 0.1M;
            if (!first)
            {
                DesiredPosition.DesiredPositionHandle(autoBid, word);  // as the first round did
            }
            return word;
        }

        bool Queued(AutoBidKeyword word)
        {
            return autoBid.autoBidUpload.WatingWords.Contains(word);
        }

        [Theory]
        [InlineData(StrategyReachedPosition.NoSkip, 2, false)]
        [InlineData(StrategyReachedPosition.EqualSkip, 2, true)]
        [InlineData(StrategyReachedPosition.EqualSkip, 1, false)]
        [InlineData(StrategyReachedPosition.GreaterSkip, 1, true)]
        [InlineData(StrategyReachedPosition.GreaterSkip, 2, false)]
        [InlineData(StrategyReachedPosition.EqualGreaterSkip, 1, true)]
        [InlineData(StrategyReachedPosition.EqualGreaterSkip, 2, true)]
        [InlineData(StrategyReachedPosition.EqualGreaterSkip, 3, false)]
        public void ReachedPositionStrategyDecidesWhetherWordIsLeftAlone(StrategyReachedPosition rule, int position, bool skipped)
        {
            task.StrategyReachedPosition = rule;
            var word = Word(2f, position, true);

            strategy.ComputingBid(word);

            Assert.Equal(skipped, word.BidData.Status == AutoBidKeywordStatus.Succeeded);
            Assert.Equal(skipped, word.BidData.logs.Any(l => l.Status == (int)LogStatus.Ignore));
            Assert.Equal(skipped, completed.Contains(word));
            Assert.Equal(!skipped, Queued(word));
            Assert.Equal(skipped, word.BidData.NewBid == 2f);
        }

        [Theory]
        [InlineData(2.0, 3, 2.5, 5, true)]     // dearer, lower
        [InlineData(2.5, 5, 2.0, 3, true)]     // cheaper, higher
        [InlineData(2.0, 3, 2.5, 99, true)]    // dearer, gone
        [InlineData(2.5, 99, 2.0, 3, true)]    // cheaper, shown
        [InlineData(2.0, 5, 2.5, 3, false)]    // dearer, higher
        [InlineData(2.0, 99, 2.5, 99, false)]  // never shown
        [InlineData(2.0, 3, 2.1, 5, false)]    // step under four precisions
        public void WordWhoseRankMovesAgainstItsPriceIsReverse(double lastPrice, int lastPosition, double price, int position, bool reverse)
        {
            var word = Word((float)price, position);
            word.BidData.logs.Add(new AutoBidLog { Price = (float)lastPrice, CurrentPosition = lastPosition, Status = 2 });

            strategy.ComputingBid(word);

            Assert.Equal(reverse, word.BidData.DetailInfoCode == DetailInfo.TheReverse);
            Assert.Equal(reverse, word.BidData.logs.Any(l => l.Status == (int)LogStatus.TheRevers));
            if (reverse)
            {
                Assert.Equal(AutoBidKeywordStatus.Failed, word.BidData.Status);
                Assert.Equal(1.5f, word.BidData.NewBid);
                Assert.Equal(4, word.BidData.CurrentPosition);
                Assert.True(Queued(word));
                Assert.Contains(word, completed);
            }
            else
            {
                Assert.NotEqual(AutoBidKeywordStatus.Failed, word.BidData.Status);
            }
        }

        [Fact]
        public void SecondSearchLosingRankBelowItsStartIsReverse()
        {
            // The first search step left 2.00 on rank 4; the second, at 2.05, drops the word to rank 6.
            var word = Word(2.05f, 6);
            BidData d = word.BidData;
            d.NendSecondCompute = true;
            d.NendSecondComputeLastPric = 2f;
            d.NendSecondComputePosition = 4;
            d.logs.Add(new AutoBidLog { Price = 2f, CurrentPosition = 4, Status = 2 });

            strategy.ComputingBid(word);

            Assert.Equal(AutoBidKeywordStatus.Failed, d.Status);
            Assert.Equal(DetailInfo.TheReverse, d.DetailInfoCode);
            Assert.Equal(1.5f, d.NewBid);
            Assert.True(Queued(word));
            Assert.Contains(word, completed);
        }

        /// <summary>First round, the word already at the 3.00 ceiling and still on rank 5.</summary>
        [Theory]
        [InlineData(StrategyOverlimitedPrice.Rollback, 1.5)]
        [InlineData(StrategyOverlimitedPrice.CeilingPrice, 3.0)]
        [InlineData(StrategyOverlimitedPrice.Ignore, 1.5)]
        [InlineData(StrategyOverlimitedPrice.OptimalRank, 1.5)]
        [InlineData(StrategyOverlimitedPrice.DoubleOptimal, 1.5)]
        public void FirstRoundAtCeilingEndsOverLimitAtStrategyBid(StrategyOverlimitedPrice rule, double newBid)
        {
            task.StrategyOverlimitedPrice = rule;
            var word = Word(3f, 5, true);

            strategy.ComputingBid(word);

            Assert.Equal(AutoBidKeywordStatus.Failed, word.BidData.Status);
            Assert.Equal(DetailInfo.OverTheLimited, word.BidData.DetailInfoCode);
            Assert.Equal((float)newBid, word.BidData.NewBid);
            Assert.True(Queued(word));
        }

        /// <summary>A later round: the price search reaches the ceiling and the word is still short of its target.</summary>
        [Theory]
        [InlineData(StrategyOverlimitedPrice.Rollback, 4, 1.5, DetailInfo.OverTheLimited)]
        [InlineData(StrategyOverlimitedPrice.CeilingPrice, 4, 3.0, DetailInfo.OverTheLimited)]
        [InlineData(StrategyOverlimitedPrice.Ignore, 4, 1.5, DetailInfo.OverTheLimited)]
        [InlineData(StrategyOverlimitedPrice.DoubleOptimal, 99, 1.5, DetailInfo.NoImpression)]
        public void SearchOverCeilingFailsAtStrategyBid(StrategyOverlimitedPrice rule, int originalPosition, double newBid, DetailInfo detail)
        {
            task.StrategyOverlimitedPrice = rule;
            var word = Word(3f, 5, false, originalPosition);

            strategy.ComputingBid(word);

            Assert.Equal(AutoBidKeywordStatus.Failed, word.BidData.Status);
            Assert.Equal(detail, word.BidData.DetailInfoCode);
            Assert.Equal((float)newBid, word.BidData.NewBid);
            Assert.Contains(word, completed);
        }

        /// <summary>OptimalRank: the rank the word holds at its ceiling becomes its target, and the search starts again.</summary>
        [Theory]
        [InlineData(0, 2.0, 15, 15, 2.0)]  // right-side task: keep right rank 5 under the right ceiling
        [InlineData(2, 3.0, 12, 13, 2.0)]  // left task, word fell to the right: aim at the right target under its ceiling
        [InlineData(2, 3.0, 5, 5, 3.0)]    // left task: keep left rank 5 under the left ceiling
        public void OptimalRankRetargetsToRankHeldAtCeiling(int left, double price, int position, int target, double maxBid)
        {
            task.StrategyOverlimitedPrice = StrategyOverlimitedPrice.OptimalRank;
            task.LeftDesiredPosition = left;
            var word = Word((float)price, position);

            strategy.ComputingBid(word);

            BidData d = word.BidData;
            Assert.Equal(AutoBidKeywordStatus.Biding, d.Status);
            Assert.Equal(DetailInfo.SuggestRank, d.DetailInfoCode);
            Assert.Equal(target, d.MemoryDesiredPosition);
            Assert.Equal((float)maxBid, d.MemoryMaxBid);
            Assert.Equal((float)maxBid, d.NewBid);
            Assert.True(d.IsFirst);
            Assert.DoesNotContain(word, completed);
        }

        /// <summary>OptimalRank, no impression at the ceiling: the best rank logged under it is taken (a log without rank is none), else the word fails.</summary>
        [Theory]
        [InlineData(true, AutoBidKeywordStatus.Succeeded, DetailInfo.SuggestRank, 2.9, 3)]
        [InlineData(false, AutoBidKeywordStatus.Failed, DetailInfo.NoImpression, 1.5, 99)]
        public void OptimalRankWithoutImpressionFallsBackToBestLoggedRank(bool logged, AutoBidKeywordStatus status, DetailInfo detail, double newBid, int position)
        {
            task.StrategyOverlimitedPrice = StrategyOverlimitedPrice.OptimalRank;
            var word = Word(3f, 99);
            if (logged)
            {
                word.BidData.logs.Add(new AutoBidLog { Price = 2.5f, CurrentPosition = 0, PositionType = -1, Status = 2 });   // no ad seen: no rank
                word.BidData.logs.Add(new AutoBidLog { Price = 2.9f, CurrentPosition = 3, PositionType = 1, Status = 2 });
            }

            strategy.ComputingBid(word);

            Assert.Equal(status, word.BidData.Status);
            Assert.Equal(detail, word.BidData.DetailInfoCode);
            Assert.Equal((float)newBid, word.BidData.NewBid);
            Assert.Equal(position, word.BidData.CurrentPosition);
            Assert.True(Queued(word));
        }
    }
}
