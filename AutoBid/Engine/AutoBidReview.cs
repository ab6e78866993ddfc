/*
 * Reviews a batch of keywords on the thread pool, keeping at most five review work items
 * outstanding at a time.
 */
using VALNOTRA.Common;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using VALNOTRA.Autobid.Common.KeywordModel;


namespace VALNOTRA.AutoBid.Engine
{
    /// <summary>
    /// 关键词复查
    /// </summary>
    class AutoBidReview
    {
        /// <summary>
        /// 复查
        /// </summary>
        /// <param name="autoBid"></param>
        /// <param name="words"></param>
        public void Review(AutoBid autoBid, IEnumerable<AutoBidKeyword> words)
        {
            var threadlocker = new object();

            int threadCount = 0;
            if (!words.Any())
            {
                return;
            }
            WaitCallback wc = null;
            foreach (var word in words)
            {
                try
                {
                    // Each iteration waits, polling every two seconds, until fewer than five
                    // queued reviews are outstanding; each work item lowers the counter when its
                    // review returns.
                    lock (threadlocker)
                    {
                        while (threadCount >= 5)
                        {
                            Thread.Sleep(2000);
                        }
                    }

                    // The counter is raised before queueing so the next iteration already counts
                    // this item; the catch lowers it again if queueing fails. Review returns once
                    // the last item is queued, without waiting for the reviews to finish.
                    Interlocked.Increment(ref threadCount);
                    wc = new WaitCallback((obj) =>
                    {
                        ExecuteReview(word);
                        Interlocked.Decrement(ref threadCount);
                    });
                    ThreadPool.QueueUserWorkItem(wc);
                }
                catch (System.Exception ex)
                {
                    LogHandlerService.DefaultLogger.WriteLog(ex);
                    Interlocked.Decrement(ref threadCount);
                }
                
            }
        
        }

        private void ExecuteReview(AutoBidKeyword word)
        {
            
        }
    }
}
