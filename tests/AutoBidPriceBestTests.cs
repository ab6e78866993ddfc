/*
 * Drives AutoBidPriceBest's price search as a feedback loop. Each GetBestPrice call gets a BidUnit
 * holding the price just tried and the position a market function gives that price. It answers
 * with the next price and a Suggest verdict, and the loop stops once the verdict is no longer
 * Continue. Because the same `best` instance takes every report, the search keeps its state from
 * one call to the next. The tests check that the search settles on the cheapest price holding rank
 * 2 and that it fails at the ceiling or on contradictory ranks. They also check that it stops at
 * the minimum bid.
 */
using System;
using VALNOTRA.AutoBid.Engine;
using VALNOTRA.Autobid.Common.KeywordModel;
using Xunit;

namespace VALNOTRA.AutoBid.Tests
{
    public class AutoBidPriceBestTests
    {
        /// <summary>
        /// xUnit builds a new test class instance for each test, so the search state held here
        /// starts fresh in every test.
        /// </summary>
        readonly AutoBidPriceBest best = new AutoBidPriceBest();

        /// <summary>
        /// Every report is for the same word 7, aiming at position 2 with a 0.05 precision; only
        /// the price, the position seen and the two limits vary.
        /// </summary>
        static BidUnit Unit(decimal price, int position, decimal maxBid = 10M, decimal minBid = 0.1M)
        {
            return new BidUnit { WordId = 7, Price = price, Position = position, TargetPosition = 2, Precision = 0.05M, MaxBid = maxBid, MinBid = minBid };
        }

        /// <summary>Reports each suggested price back with the position the market gives it, until the search ends.</summary>
        PriceBestResult Run(decimal start, Func<decimal, int> market, decimal maxBid = 10M, decimal minBid = 0.1M)
        {
            var result = best.GetBestPrice(Unit(start, market(start), maxBid, minBid));
            // The 100-round cap ends a search that never leaves Continue; the test then fails on
            // its verdict assertion instead of hanging.
            for (int i = 0; i < 100 && result.SuggestResult == Suggest.Continue; i++)
            {
                result = best.GetBestPrice(Unit(result.Price, market(result.Price), maxBid, minBid));
            }
            return result;
        }

        static int Market(decimal price)
        {
            // Step market: from 2.4 the rank is 1, from 1.6 up to 2.4 it is 2, and below 1.6 it is
            // 5. The cheapest price on rank 2 is therefore 1.6, and the range checked below allows
            // one 0.05 step above it.
            return price >= 2.4M ? 1 : price >= 1.6M ? 2 : 5;
        }

        [Theory]
        [InlineData(5)]
        [InlineData(0.5)]
        public void ConvergesOnCheapestPriceHoldingTarget(double start)
        {
            // Starting at 5 (rank 1), the search must come down; starting at 0.5 (rank 5), it must
            // climb.
            var result = Run((decimal)start, Market);

            Assert.Equal(Suggest.Succeed, result.SuggestResult);
            Assert.InRange(result.Price, 1.6M, 1.65M);
            Assert.Equal(2, result.Position);
        }

        [Fact]
        public void TargetOutOfReachUnderCeilingFails()
        {
            // The rank only improves at 12, above the 10 MaxBid, so rank 2 cannot be reached under
            // the ceiling.
            var result = Run(5M, p => p >= 12M ? 1 : 3);

            Assert.Equal(Suggest.Fail, result.SuggestResult);
            Assert.Equal(DetailInfo.OverTheLimited, result.Error);
            Assert.Equal(5M, result.Price);
            Assert.Equal(3, result.Position);
        }

        [Fact]
        public void FirstReportAtCeilingBelowTargetFailsAtOnce()
        {
            // One report already at MaxBid 10 and on rank 4 behind target 2 leaves no room to
            // raise the price.
            var result = best.GetBestPrice(Unit(10M, 4));

            Assert.Equal(Suggest.Fail, result.SuggestResult);
            Assert.Equal(DetailInfo.OverTheLimited, result.Error);
        }

        [Fact]
        public void ContradictoryRanksFailAsUnstable()
        {
            // Seeds the search with 3.00 on rank 1. The loop then alternates 4.00 on rank 3 with
            // 3.00 on rank 1, so a dearer price keeps giving a worse rank.
            best.GetBestPrice(Unit(3M, 1));
            PriceBestResult result = default(PriceBestResult);
            for (int i = 0; i < 4; i++)
            {
                // Checked before each call, so the Fail must come from the fourth alternating
                // report and not from an earlier one.
                Assert.NotEqual(Suggest.Fail, result.SuggestResult);
                result = best.GetBestPrice(i % 2 == 0 ? Unit(4M, 3) : Unit(3M, 1));
            }

            Assert.Equal(Suggest.Fail, result.SuggestResult);
            Assert.Equal(DetailInfo.KeywordPositionUnstable, result.Error);
            Assert.Equal(3M, result.Price);
        }

        [Fact]
        public void StopsAtMinimumBidWhenEvenThatHoldsTarget()
        {
            // Every price gives rank 1, so the search keeps lowering the bid until it reaches
            // MinBid 1. It ends as a success carrying the min-limit detail.
            var result = Run(3M, p => 1, minBid: 1M);

            Assert.Equal(Suggest.Succeed, result.SuggestResult);
            Assert.Equal(DetailInfo.OverTheMinLimited, result.Error);
            Assert.Equal(1M, result.Price);
        }
    }
}
