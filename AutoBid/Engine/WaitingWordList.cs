/*
 * Keeps the list of keywords waiting to be uploaded; every insert takes a lock on the list itself
 * and appends at the end.
 */
using VALNOTRA.Autobid.Common.KeywordModel;
using System.Collections.ObjectModel;

namespace VALNOTRA.AutoBid.Engine
{
    /// <summary>
    /// 上传等待队列：爬虫回调从多个线程加词，加词时锁住队列本身，与取上传词时的 lock (WatingWords) 互斥
    /// </summary>
    internal class WaitingWordList : Collection<AutoBidKeyword>
    {
        /// <summary>
        /// The index argument is ignored, so even Insert(0, word) appends to the tail.
        /// </summary>
        protected override void InsertItem(int index, AutoBidKeyword item)
        {
            lock (this)
            {
                // Add 在锁外取 index（当时的 Count），其间别的线程可能已加词，所以总是加到队尾
                base.InsertItem(Items.Count, item);
            }
        }
    }
}
