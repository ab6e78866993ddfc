/*
 * Records one bidding run of a task and its before-and-after statistics. StartAutoBid copies the
 * keyword set, gives each keyword a fresh BidData and marks it Waiting. GetLeftCount reports how
 * many keywords are neither Succeeded nor Failed. EndAutoBid compares each keyword's current price
 * and position with the values saved at the start. Prices are always taken on the task's bid
 * device through GetDevicePrice. That makes the task constructor a precondition for StartAutoBid
 * and EndAutoBid, since the parameterless one leaves _task null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNOTRA.Autobid.Common.KeywordModel;
using VALNOTRA.Common;

namespace VALNOTRA.Autobid.Common.TaskModel
{
    /// <summary>
    /// 一次竞价的汇总信息
    /// </summary>
    public class AutoBidSummary
    {
        /// <summary>
        /// 所属任务
        /// </summary>
        private AutoBidTask _task;

        /// <summary>
        /// 本次竞价的关键词
        /// </summary>
        private List<AutoBidKeyword> _words = new List<AutoBidKeyword>();

        /// <summary>
        /// 构造空的汇总，从数据库读取时使用
        /// </summary>
        public AutoBidSummary()
        {
        }

        /// <summary>
        /// 构造任务的汇总
        /// </summary>
        /// <param name="task">竞价任务</param>
        public AutoBidSummary(AutoBidTask task)
        {
            // Start, end and price methods all dereference this task.
            this._task = task;
            this.TaskId = task.Id;
        }

        /// <summary>
        /// 任务ID
        /// </summary>
        public int TaskId { get; set; }

        /// <summary>
        /// 竞价开始时间
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// 竞价结束时间
        /// </summary>
        public DateTime EndTime { get; set; }

        /// <summary>
        /// 关键词总数
        /// </summary>
        public int WordTotalCount { get; set; }

        /// <summary>
        /// 提价总额
        /// </summary>
        public float UpTotalPrice { get; set; }

        /// <summary>
        /// 降价总额
        /// </summary>
        public float DownTotalPrice { get; set; }

        /// <summary>
        /// 价格变化总额（当前总价减原始总价）
        /// </summary>
        public float ChangedTotalPrice { get; set; }

        /// <summary>
        /// 原始出价总额
        /// </summary>
        public float OriginalTotalPrice { get; set; }

        /// <summary>
        /// 当前出价总额
        /// </summary>
        public float CurrentTotalPrice { get; set; }

        /// <summary>
        /// 排名上升的关键词数
        /// </summary>
        public int UpPositionCount { get; set; }

        /// <summary>
        /// 排名下降的关键词数
        /// </summary>
        public int DownPositionCount { get; set; }

        /// <summary>
        /// 排名不变的关键词数
        /// </summary>
        public int SamePositionCount { get; set; }

        /// <summary>
        /// 提价的关键词数
        /// </summary>
        public int UpPriceCount { get; set; }

        /// <summary>
        /// 降价的关键词数
        /// </summary>
        public int DownPriceCount { get; set; }

        /// <summary>
        /// 价格不变的关键词数
        /// </summary>
        public int SamePriceCount { get; set; }

        /// <summary>
        /// 开始竞价：准备每个关键词的出价数据，并置为等待状态
        /// </summary>
        /// <param name="words">参与竞价的关键词</param>
        public void StartAutoBid(IEnumerable<AutoBidKeyword> words)
        {
            this.StartTime = DateTime.Now;
            // The sequence is materialized once, so later changes to the caller's collection do
            // not change which keywords are counted.
            this._words = words.ToList();
            this.WordTotalCount = this._words.Count;
            // When the task's minimum price is disabled, the floor is 0.1.
            float minBid = _task.IsMinPriceEnable ? _task.MinPrice : 0.1f;
            foreach (var word in this._words)
            {
                // PcOriginalPrice always keeps the PC price, even on a mobile task.
                word.PcOriginalPrice = word.Keyword.Price;
                // A new BidData drops logs, limits and flags left from any earlier run.
                word.BidData = new BidData();
                // OriginalBid is stored in device price so EndAutoBid can compare it with
                // GetDevicePrice directly.
                word.BidData.OriginalBid = GetDevicePrice(word);
                word.BidData.BidPric = word.BidData.OriginalBid;
                word.BidData.MemoryOriginalMinBid = minBid;
                word.BidData.MemoryMinBid = minBid;
                word.BidData.Status = AutoBidKeywordStatus.Waiting;
            }
        }

        /// <summary>
        /// 未完成竞价的关键词数（成功或失败即为完成）
        /// </summary>
        /// <returns>剩余关键词数</returns>
        public int GetLeftCount()
        {
            // An empty run gives 0; any status other than the two final ones, including Waiting,
            // counts as left.
            return this._words.Count(w => w.BidData.Status != AutoBidKeywordStatus.Succeeded
                                          && w.BidData.Status != AutoBidKeywordStatus.Failed);
        }

        /// <summary>
        /// 结束竞价：统计价格和排名的变化
        /// </summary>
        public void EndAutoBid()
        {
            this.EndTime = DateTime.Now;
            this.WordTotalCount = this._words.Count;
            // Totals and counters are reset, so calling EndAutoBid again recomputes them instead
            // of adding to them.
            this.UpTotalPrice = 0;
            this.DownTotalPrice = 0;
            this.OriginalTotalPrice = 0;
            this.CurrentTotalPrice = 0;
            this.UpPriceCount = 0;
            this.DownPriceCount = 0;
            this.SamePriceCount = 0;
            this.UpPositionCount = 0;
            this.DownPositionCount = 0;
            this.SamePositionCount = 0;
            foreach (var word in this._words)
            {
                float original = word.BidData.OriginalBid;
                // The end price is re-read from Keyword.Price, so it reflects whatever price the
                // keyword data holds now.
                float current = GetDevicePrice(word);
                this.OriginalTotalPrice += original;
                this.CurrentTotalPrice += current;
                // E.g. original 1.00 and current 1.30 add 1 to UpPriceCount and 0.30 to
                // UpTotalPrice; only exactly equal floats count as unchanged.
                if (current > original)
                {
                    this.UpPriceCount++;
                    this.UpTotalPrice += current - original;
                }
                else if (current < original)
                {
                    this.DownPriceCount++;
                    this.DownTotalPrice += original - current;
                }
                else
                {
                    this.SamePriceCount++;
                }

                // 排名越小越靠前，未取得排名按无展现计
                int originalPosition = word.BidData.OriginalPosition > 0 ? word.BidData.OriginalPosition : PositionValue.NoShow;
                // Zero or negative positions map to NoShow on both sides, so a keyword with no
                // position at start and end counts as unchanged.
                int currentPosition = word.BidData.CurrentPosition > 0 ? word.BidData.CurrentPosition : PositionValue.NoShow;
                // A smaller number is a better rank: going from 5 to 2 counts as a rise.
                if (currentPosition < originalPosition)
                {
                    this.UpPositionCount++;
                }
                else if (currentPosition > originalPosition)
                {
                    this.DownPositionCount++;
                }
                else
                {
                    this.SamePositionCount++;
                }
            }
            // Mathematically this equals UpTotalPrice minus DownTotalPrice, apart from float
            // rounding.
            this.ChangedTotalPrice = this.CurrentTotalPrice - this.OriginalTotalPrice;
        }

        /// <summary>
        /// 关键词在任务出价设备上的当前价格
        /// </summary>
        private float GetDevicePrice(AutoBidKeyword word)
        {
            // For a mobile task, the PC price is converted with the keyword's MPriceFactor; other
            // devices use the PC price as is.
            return _task.BidDevice == BidDevice.Mobile
                ? word.Keyword.Price.PCToMobile(word.Keyword.MPriceFactor)
                : word.Keyword.Price;
        }
    }
}
