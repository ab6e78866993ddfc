/*
 * Steers a keyword's bid toward its desired position by narrowing a price window between
 * MemoryMinBid and MemoryMaxBid, binary-search style. BinaryPrecisionHandle compares the latest
 * bid with that window. At the ceiling or floor it may end the keyword as failed through EqualMax
 * or LessEqualMin; in between, BetweenMaxMin moves one edge of the window to the bid. Every call
 * then recomputes the step size Precesion from the new window width, and SecondBinaryPrecision
 * handles the follow-up round flagged by BetweenMaxMin.
 */
using System;
using VALNOTRA.Autobid.Common.Common;
using VALNOTRA.Autobid.Common.KeywordModel;
using VALNOTRA.Autobid.Common.TaskModel;
using VALNOTRA.Common;

namespace VALNOTRA.AutoBid.Engine
{
    /// <summary>
    /// 处理出价精度
    /// </summary>
    internal class AutoBidPrecision
    {
        /// <summary>
        /// Returns true only when the keyword was ended at the ceiling or floor; the middle band
        /// always yields false. ComputingPrecision runs even after the keyword ended, so Precesion
        /// always reflects the window as last changed.
        /// </summary>
        internal static bool BinaryPrecisionHandle(AutoBidKeyword word, AutoBid autoBid)
        {
            var result = false;

            if (word.BidData.BidPric == word.BidData.MemoryMaxBid)
            {
                result = EqualMax(word, autoBid);

            }
            else if (word.BidData.BidPric < word.BidData.MemoryMaxBid && word.BidData.BidPric > word.BidData.MemoryMinBid)
            {
                BetweenMaxMin(word, autoBid);

            }
            else if (word.BidData.BidPric <= word.BidData.MemoryMinBid)
            {
                result = LessEqualMin(word, autoBid);
            }

            ComputingPrecision(word, autoBid);
            return result;
        }

        /// <summary>
        /// Ends the keyword when the bid already sits at the ceiling yet the position number is
        /// still above the desired one, unless the over-limit strategy is Ignore; returns true only
        /// in that case.
        /// </summary>
        private static bool EqualMax(AutoBidKeyword word, AutoBid autoBid)
        {
            if (word.BidData.CurrentPosition > word.BidData.MemoryDesiredPosition
                && autoBid.Task.StrategyOverlimitedPrice != StrategyOverlimitedPrice.Ignore)
            {
                word.BidData.Status = AutoBidKeywordStatus.Failed;
                word.BidData.DetailInfoCode = DetailInfo.OverTheLimited;
                word.BidData.DetailInfoMsg = "超最高限价";
                word.BidData.logs.Add(autoBid.BuiledLog(word, (int)LogStatus.OverTheLimited));

                // Compares the keyword's current price with its original price, both converted
                // with MPriceFactor for mobile bidding; a changed price needs a new bid sent
                // through the upload queue, otherwise the word is just stopped and completed.
                if ((autoBid.Task.BidDevice == BidDevice.Mobile
                    ? word.Keyword.Price.PCToMobile(word.Keyword.MPriceFactor)
                    : word.Keyword.Price) != (autoBid.Task.BidDevice == BidDevice.Mobile
                    ? word.PcOriginalPrice.PCToMobile(word.Keyword.MPriceFactor)
                    : word.PcOriginalPrice))
                {
                    if (autoBid.Task.StrategyOverlimitedPrice == StrategyOverlimitedPrice.CeilingPrice)
                    {
                        word.BidData.NewBid = autoBid.Task.BidDevice == BidDevice.Mobile
                            ? word.BidData.MemoryMaxBid.PCToMobile(word.Keyword.MPriceFactor)
                            : word.BidData.MemoryMaxBid;
                    }
                    else
                    {
                        // Falls back to the original price, or to Keyword.Price when no positive
                        // original exists, and restores the device-specific position fields to the
                        // position held before bidding.
                        word.BidData.NewBid = word.PcOriginalPrice > 0
                            ? (autoBid.Task.BidDevice == BidDevice.Mobile
                                ? word.PcOriginalPrice.PCToMobile(word.Keyword.MPriceFactor)
                                : word.PcOriginalPrice)
                            : word.Keyword.Price;

                        if (autoBid.Task.BidDevice == BidDevice.Mobile)
                        {
                            word.MoblieCurrentPosition = word.BidData.OriginalPosition;
                            word.MoblieCurrentPositionType = word.BidData.OriginalPositionType;
                        }
                        else
                        {
                            word.PcCurrentPositionType = word.BidData.OriginalPositionType;
                            word.PcCurrentPosition = word.BidData.OriginalPosition;
                        }
                    }

                    autoBid.autoBidUpload.WatingWords.Add(word);
                    autoBid.PrintDebugLog(string.Format("【{0}】完成：超高限价:结束竞价", word.Keyword.Name));
                }
                else
                {
                    word.BidData.Running = false;
                    autoBid.PrintDebugLog(string.Format("【{0}】完成：超高限价:结束竞价", word.Keyword.Name));
                    autoBid.WordCompletedHandle(word);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Moves one edge of the window to the current bid: a reached position lowers the ceiling
        /// so the next bid can try cheaper, a missed one raises the floor. Example: window 1.0–5.0,
        /// bid 3.0 landing at position 4 while wanting 2 makes the window 3.0–5.0.
        /// </summary>
        private static void BetweenMaxMin(AutoBidKeyword word, AutoBid autoBid)
        {
            if (word.BidData.CurrentPosition <= word.BidData.MemoryDesiredPosition)
            {
                word.BidData.MemoryMaxBid = word.BidData.BidPric;
                return;
            }
            
            if (word.BidData.CurrentPosition > word.BidData.MemoryDesiredPosition)
            {
                // Records the position and bid at the moment the floor was raised;
                // SecondBinaryPrecision compares the next result against this position.
                word.BidData.NendSecondCompute = true;
                word.BidData.MemoryMinBid = word.BidData.BidPric;
                word.BidData.NendSecondComputePosition = word.BidData.CurrentPosition;
                word.BidData.NendSecondComputeLastPric = word.BidData.BidPric;

            }
        }

        /// <summary>
        /// Reaching the desired position at or below the floor ends the keyword as failed with the
        /// current bid kept as NewBid; it is queued for upload, completed, and true is returned. If
        /// the position was not reached, nothing changes.
        /// </summary>
        private static bool LessEqualMin(AutoBidKeyword word, AutoBid autoBid)
        {
            if (word.BidData.CurrentPosition <= word.BidData.MemoryDesiredPosition)
            {
                word.BidData.Status = AutoBidKeywordStatus.Failed;
                word.BidData.Running = false;
                word.BidData.DetailInfoCode = DetailInfo.OverTheMinLimited;
                word.BidData.DetailInfoMsg = "超最低限价";
                word.BidData.NewBid = word.BidData.BidPric;
                word.BidData.logs.Add(autoBid.BuiledLog(word, (int)LogStatus.OverTheMinLimited));
                autoBid.PrintDebugLog(string.Format("【{0}】完成：超低限价:结束竞价", word.Keyword.Name));
                autoBid.autoBidUpload.WatingWords.Add(word);
                autoBid.WordCompletedHandle(word);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A task-assigned step wins; otherwise the window width is divided by 2 raised to a
        /// configured power.
        /// </summary>
        private static void ComputingPrecision(AutoBidKeyword word, AutoBid autoBid)
        {
            if (autoBid.Task.IsAssignPrecisionEnable)
            {
                word.BidData.Precesion = Convert.ToDecimal(autoBid.Task.AssignedPrecision);
            }
            else
            {
                if (word.BidData.ReviewStatus != ReviewStatus.Nomal)
                {
                     var p = word.BidData.MemoryMaxBid - word.BidData.MemoryMinBid;
                    // Words under review use the review speed power, with no lower bound applied
                    // afterwards.
                    var maxpow = CommonConfigManager.InternalConfig.BidReviewSpeed;
                    var q = Math.Pow(2, maxpow);
                    word.BidData.Precesion = Convert.ToDecimal(p) / Convert.ToDecimal(q);
                }
                else
                {
                    var p = word.BidData.MemoryMaxBid - word.BidData.MemoryMinBid;
                    // 3 is kept when BidSpeed is none of the three listed speeds. Example: window
                    // 1.0–5.0 with power 3 gives 4.0 / 8 = 0.5.
                    var maxpow = 3;
                    switch (autoBid.Task.BidSpeed)
                    {
                        case BidSpeed.Fast:
                            maxpow = CommonConfigManager.InternalConfig.BidFast;
                            break;
                        case BidSpeed.Normal:
                            maxpow = CommonConfigManager.InternalConfig.BidNormal;
                            break;
                        case BidSpeed.Slow:
                            maxpow = CommonConfigManager.InternalConfig.BidSlow;
                            break;
                    }

                    var q = Math.Pow(2, maxpow);
                    word.BidData.Precesion = Convert.ToDecimal(p) / Convert.ToDecimal(q);


                    // Each speed raises the step to its configured minimum so a narrow window
                    // cannot shrink it further; an unlisted speed keeps the raw result.
                    switch (autoBid.Task.BidSpeed)
                    {
                        case BidSpeed.Fast:
                            word.BidData.Precesion = Math.Max(word.BidData.Precesion,
                                Convert.ToDecimal(CommonConfigManager.InternalConfig.BidFastMinPrecision));
                            break;
                        case BidSpeed.Normal:
                            word.BidData.Precesion = Math.Max(word.BidData.Precesion,
                                Convert.ToDecimal(CommonConfigManager.InternalConfig.BidNormalMinPrecision));
                            break;
                        case BidSpeed.Slow:
                            word.BidData.Precesion = Math.Max(word.BidData.Precesion,
                                Convert.ToDecimal(CommonConfigManager.InternalConfig.BidSlowMinPrecision));
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the position number has grown past the one recorded when the floor was
        /// raised. When it equals that one, the floor is reset to the task's MinPrice, or 0.1 if
        /// that is disabled, and the step is recomputed from the wider window.
        /// </summary>
        internal static bool SecondBinaryPrecision(AutoBidKeyword word, AutoBid autoBid)
        {
            if (word.BidData.CurrentPosition > word.BidData.MemoryDesiredPosition)
            {
                if (word.BidData.CurrentPosition < word.BidData.NendSecondComputePosition)
                {

                }
                else if (word.BidData.CurrentPosition > word.BidData.NendSecondComputePosition)
                {
                    return true;
                }
                else
                {
                    word.BidData.MemoryMinBid = autoBid.Task.IsMinPriceEnable ? autoBid.Task.MinPrice : 0.1f;
                    ComputingPrecision(word, autoBid);

                }
            }
            return false;
        }
    }
}
