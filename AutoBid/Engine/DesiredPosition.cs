/*
 * Picks a keyword's target ranking position and maximum bid for one bidding pass, and stores both
 * in the keyword's BidData memory fields. When group bidding is enabled, DesiredPositionHandle
 * first lets GroupBidHandle choose a position from the positions the group already holds. If no
 * position was chosen, it falls back to the task's left, top or right settings. A nonzero
 * MemoryDesiredPosition marks the position as decided, so neither step overwrites it. Right-side
 * positions are offset by 10, and stepping upward skips 9 and 10.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using VALNOTRA.Autobid.Common;
using VALNOTRA.Autobid.Common.KeywordModel;
using VALNOTRA.Autobid.Common.TaskModel;
using VALNOTRA.AutoBid.Business;

namespace VALNOTRA.AutoBid.Engine
{
    class DesiredPosition
    {
        /// <summary>
        /// 出价取值
        /// </summary>
        /// <param name="autoBid"></param>
        /// <param name="word"></param>
        internal static void DesiredPositionHandle(AutoBid autoBid, AutoBidKeyword word)
        {
            // A nonzero value from an earlier call is kept, so the group logic runs only while no
            // position has been chosen.
            if (word.BidData.MemoryDesiredPosition == 0)
            {
                //如果开启了集团自动出价则优先集团排名和出价
                if (autoBid.Task.IsGroupAutoBidEnabled && word.BidData.GroupPosition.Count > 0)
                {
                    // This can leave MemoryDesiredPosition at 0, for example under Follow when no
                    // group position is positive; the block below then fills it in.
                    GroupBidHandle(word,autoBid);
                }
            }
            
            // Checked again because GroupBidHandle may already have set the position along with
            // the max bid.
            if (word.BidData.MemoryDesiredPosition == 0)
            {
                if (autoBid.Task.LeftDesiredPosition != 0 && word.BidData.PositionType == (int)CrawlerComm.PositionType.Left)
                {
                    word.BidData.MemoryDesiredPosition = autoBid.Task.LeftDesiredPosition;
                    word.BidData.MemoryMaxBid = autoBid.Task.LeftMaxBid;
                    word.BidData.MemoryOriginalMaxBid = word.BidData.MemoryMaxBid;

                }
                else if (autoBid.Task.TopDesiredPosition != 0 && word.BidData.PositionType == (int)CrawlerComm.PositionType.Head)
                {
                    word.BidData.MemoryDesiredPosition = autoBid.Task.TopDesiredPosition;
                    word.BidData.MemoryMaxBid = autoBid.Task.TopMaxBid;
                    word.BidData.MemoryOriginalMaxBid = word.BidData.MemoryMaxBid;
                }
                else if (autoBid.Task.LeftDesiredPosition == 0 && autoBid.Task.TopDesiredPosition == 0)
                {
                    // With neither left nor top set, the right position is used shifted by 10; for
                    // example, right 3 becomes 13.
                    word.BidData.MemoryDesiredPosition = autoBid.Task.RightDesiredPosition + 10;
                    word.BidData.MemoryMaxBid = autoBid.Task.RightMaxBid;
                    word.BidData.MemoryOriginalMaxBid = word.BidData.MemoryMaxBid;
                }
                else
                {
                    // Reached when left or top is set but doesn't match the word's position type,
                    // so at least one of them is nonzero. For example, Left 0 and Top 2 for a
                    // Left-type word picks position 2 with TopMaxBid.
                    word.BidData.MemoryDesiredPosition =
                        autoBid.Task.LeftDesiredPosition == 0
                            ? autoBid.Task.TopDesiredPosition == 0
                                ? autoBid.Task.RightDesiredPosition + 10
                                : autoBid.Task.TopDesiredPosition
                            : autoBid.Task.LeftDesiredPosition;
                    word.BidData.MemoryMaxBid = autoBid.Task.LeftDesiredPosition == 0
                        ? autoBid.Task.TopDesiredPosition == 0
                            ? autoBid.Task.RightMaxBid
                            : autoBid.Task.TopMaxBid
                        : autoBid.Task.LeftMaxBid;
                    word.BidData.MemoryOriginalMaxBid = word.BidData.MemoryMaxBid;
                }
            }
        }

        /// <summary>
        /// Sets the desired position from the group's occupied positions according to GroupBidType,
        /// then sets the max bid from the task; a position of 0 is left for the caller to fill.
        /// </summary>
        private static void GroupBidHandle(AutoBidKeyword word,AutoBid autoBid)
        {
            if (autoBid.Task.GroupBidType == GroupBidType.Avoid)
            {
                int pos;
                if (autoBid.Task.LeftDesiredPosition != 0 || autoBid.Task.TopDesiredPosition != 0)
                {
                    // A Head-type word takes the top setting when one is present; otherwise left
                    // is preferred, falling back to top.
                    pos = word.BidData.PositionType == (int)CrawlerComm.PositionType.Head && autoBid.Task.TopDesiredPosition != 0
                        ? autoBid.Task.TopDesiredPosition
                        : autoBid.Task.LeftDesiredPosition == 0
                            ? autoBid.Task.TopDesiredPosition
                            : autoBid.Task.LeftDesiredPosition;

                }
                else
                {
                    // Yields 0 when no side is configured, which leaves the position unset unless
                    // the group holds 0.
                    pos = autoBid.Task.RightDesiredPosition != 0 ? autoBid.Task.RightDesiredPosition + 10 : 0;
                }
                // Steps past every position the group already holds; for example, a start of 7
                // with group {7, 8} goes to 8, then 9, jumps to 11 and stops.
                while (word.BidData.GroupPosition.Contains(pos))
                {
                    pos++;
                    if (pos == 9)
                        pos = 11;
                }
                word.BidData.MemoryDesiredPosition = pos;
            }
            else if (autoBid.Task.GroupBidType == GroupBidType.Follow)
            {
                //始终首位：出价时从集团中找出最大位置
                var pos = word.BidData.GroupPosition.Max();
                // A maximum of 0 or less leaves the position unset. Max would throw on an empty
                // list, but the caller only calls here when Count is above 0.
                if (pos > 0)
                {
                    // Takes the position one past the group's largest, so 8 steps to 11 rather
                    // than 9.
                    pos = pos + 1 == 9 ? 11 : pos + 1;
                    word.BidData.MemoryDesiredPosition = pos;
                }
            }

            // The max bid follows the same rules as the caller's fallback, because the caller
            // skips its own selection once a position is set here.
            if (autoBid.Task.LeftDesiredPosition != 0 && word.BidData.PositionType == (int)CrawlerComm.PositionType.Left)
            {
                word.BidData.MemoryMaxBid = autoBid.Task.LeftMaxBid;
                word.BidData.MemoryOriginalMaxBid = word.BidData.MemoryMaxBid;

                // Logs the word name, its OriginalBid and the chosen max bid.
                autoBid.PrintDebugLog(string.Format("【{0}】集团取值{1}:{2}", word.Name, word.BidData.OriginalBid, word.BidData.MemoryOriginalMaxBid));
            }
            else if (autoBid.Task.TopDesiredPosition != 0 && word.BidData.PositionType == (int)CrawlerComm.PositionType.Head)
            {
                word.BidData.MemoryMaxBid = autoBid.Task.TopMaxBid;
                word.BidData.MemoryOriginalMaxBid = word.BidData.MemoryMaxBid;
                autoBid.PrintDebugLog(string.Format("【{0}】集团取值{1}:{2}", word.Name, word.BidData.OriginalBid, word.BidData.MemoryOriginalMaxBid));
            }
            else if (autoBid.Task.LeftDesiredPosition == 0 && autoBid.Task.TopDesiredPosition == 0)
            {
                word.BidData.MemoryMaxBid = autoBid.Task.RightMaxBid;
                word.BidData.MemoryOriginalMaxBid = word.BidData.MemoryMaxBid;
                autoBid.PrintDebugLog(string.Format("【{0}】集团取值{1}:{2}", word.Name, word.BidData.OriginalBid, word.BidData.MemoryOriginalMaxBid));
            }
            else
            {
                // As in the caller, at least one of left or top is nonzero in this branch.
                word.BidData.MemoryMaxBid = autoBid.Task.LeftDesiredPosition == 0
                       ? autoBid.Task.TopDesiredPosition == 0
                           ? autoBid.Task.RightMaxBid
                           : autoBid.Task.TopMaxBid
                       : autoBid.Task.LeftMaxBid;
                word.BidData.MemoryOriginalMaxBid = word.BidData.MemoryMaxBid;
                autoBid.PrintDebugLog(string.Format("【{0}】集团取值{1}:{2}", word.Name, word.BidData.OriginalBid, word.BidData.MemoryOriginalMaxBid));
            }
        }
    }
}
