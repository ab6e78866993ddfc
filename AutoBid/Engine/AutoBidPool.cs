/*
 * Keeps one running AutoBid engine per task id in a static pool and forwards each engine's plan
 * and word events to static subscribers. Start queues work onto the thread pool after matching the
 * crawler thread limit to configuration. The worker registers the engine under the TaskPool lock,
 * wires the events, marks the plan as bidding and calls Execute while still holding that lock.
 * DicTaskStatus lets a caller refuse a start: a task id mapped to false has its words reset to
 * Original and gets no engine. QuitBid cancels and removes the engine and lowers the crawler task
 * count, while RemoveTaskFormTaskPool only drops the entry.
 */
using System;
using System.Collections.Generic;
using VALNOTRA.Common;
using VALNOTRA.Autobid.Common.TaskModel;
using VALNOTRA.Autobid.Common;
using VALNOTRA.Autobid.Common.KeywordModel;
using VALNOTRA.CrawlerEngine.Service;
using VALNOTRA.Autobid.Common.Common;

namespace VALNOTRA.AutoBid.Engine
{
    /// <summary>
    /// 竞价任务池
    /// </summary>
    public class AutoBidPool
    {
        /// <summary>
        /// 任务删除前是否开启状态
        /// </summary>
        public static Dictionary<int, bool> DicTaskStatus = new Dictionary<int, bool>();
        /// <summary>
        /// Keyed by task id, and each id holds at most one engine because StartThread removes any
        /// earlier entry before adding. Every read and write of this dictionary happens under a
        /// lock on it.
        /// </summary>
        internal static Dictionary<int, AutoBid> TaskPool = new Dictionary<int, AutoBid>();
        #region 委托
        public delegate void PlanCaneledEvent(AutoBidTask plan);
        public delegate void PlanCompletedEvent(AutoBidTask plan);
        public delegate void PlanLogEvent(AutoBidTask plan, string logMsg);
        public delegate void WordChangedEvent(AutoBidTask plan, AutoBidKeyword word);
        public delegate void WordCompletedEvent(AutoBidTask plan, AutoBidKeyword word);
        #endregion
        #region 事件
        /// <summary>
        /// Every engine made by StartThread copies these invocation lists when it starts, so
        /// handlers added here later do not reach engines that are already running.
        /// </summary>
        public static event PlanCompletedEvent PlanCompleted;
        public static event PlanCaneledEvent PlanCaneled;
        public static event PlanLogEvent PlanLog;
        public static event WordChangedEvent WordChanged;
        public static event WordCompletedEvent WordCompleted;
        #endregion
        #region 竞价任务
        /// <summary>
        /// 启动竞价
        /// </summary>
        /// <param name="plan">竞价计划</param>
        /// <param name="words">计算用词</param>
        public static void Start(AutoBidTask plan, List<AutoBidKeyword> words,VALNOTRAAccountData accountData)
        {
          
            // The shared crawler limit is reset only when it differs from configuration, so each
            // start picks up a changed BidCrawlerTotalEquilibrium.
            if (CrawlerEquilibrium.MaxThread != CommonConfigManager.InternalConfig.BidCrawlerTotalEquilibrium)
            {
                CrawlerEquilibrium.SetEquilibriumCount(CommonConfigManager.InternalConfig.BidCrawlerTotalEquilibrium);
            }
           
            // The caller returns at once, and the engine is built and executed on a thread-pool
            // thread.
            System.Threading.ThreadPool.QueueUserWorkItem(obj => {
         
                StartThread(plan, words, accountData);
            });
           
        }
        /// <summary>
        /// 启动竞价
        /// </summary>
        /// <param name="plan">竞价计划</param>
        /// <param name="words">计算用词</param>
        public static void Start(AutoBidTask plan, List<AutoBidKeyword> words, VALNOTRAAccountData accountData,Action BeforeExecuteAction)
        {

            if (CrawlerEquilibrium.MaxThread != CommonConfigManager.InternalConfig.BidCrawlerTotalEquilibrium)
            {
                CrawlerEquilibrium.SetEquilibriumCount(CommonConfigManager.InternalConfig.BidCrawlerTotalEquilibrium);
            }
            
            System.Threading.ThreadPool.QueueUserWorkItem(obj => {
                // The hook runs on the worker thread before the start time is stamped. A failure
                // while setting StartTime, such as a null Summary, is ignored so the bid still
                // starts.
                if(BeforeExecuteAction!=null)BeforeExecuteAction();

                try
                {
                    plan.Summary.StartTime = DateTime.Now;
                }
                catch
                { }

                StartThread(plan, words, accountData);
            });
            
        }
        private static void StartThread(AutoBidTask plan, List<AutoBidKeyword> words, VALNOTRAAccountData accountData)
        {
 
            lock (TaskPool)
            {
                // The task count is raised before the status check below, whichever way that check
                // goes.
                CrawlerEquilibrium.TaskCountIncrement();
                // A restart with the same task id replaces the entry instead of failing on a
                // duplicate key in Add.
                if (TaskPool.TryGetValue(plan.Id, out _))
                {
                    TaskPool.Remove(plan.Id);
                }
                AutoBid autoBid = new AutoBid();
                lock (DicTaskStatus)
                {
                    bool enabled = false;
                    // An id missing from DicTaskStatus counts as enabled, and only an explicit
                    // false blocks the start. For example, DicTaskStatus[7] = false sets every
                    // word of task 7 back to Original and adds nothing to the pool.
                    if (DicTaskStatus.TryGetValue(plan.Id, out enabled))
                    {
                        if (!enabled)
                        {
                            foreach (var item in words)
                            {
                                item.BidData.Status = AutoBidKeywordStatus.Original;
                            }
                            return;
                        }
                        else
                        {
                            TaskPool.Add(plan.Id, autoBid);
                        }
                    }
                    else {
                        TaskPool.Add(plan.Id, autoBid);
                    }
                }
          
                // The events are wired before Execute, so events raised during execution reach the
                // subscribers.
                autoBid.PlanCompleted += PlanCompleted;
                autoBid.PlanCaneled += PlanCaneled;
                autoBid.PlanLog += PlanLog;
                autoBid.WordChanged += WordChanged;
                autoBid.WordCompleted += WordCompleted;
                autoBid.Task = plan;
                autoBid.BidKeyword = words;
                autoBid.AccountData = accountData;
                autoBid.priceBest = new AutoBidPriceBest();
                plan.TaskStatus = TaskStatus.Bidding;
                // Execute runs inside the TaskPool lock, so QuitBid, RemoveTaskFormTaskPool and
                // other starts wait until it returns.
                autoBid.Execute();
            }
        }

     
        /// <summary>
        /// The engine is looked up under the lock, but Cancel is called outside it. The finally
        /// block then removes the entry and lowers the crawler task count even if Cancel throws,
        /// and the decrement runs whether or not the task was in the pool.
        /// </summary>
        public static void QuitBid(AutoBidTask autoBidTask)
        {
          
            bool inPool = false; 
            AutoBid autoBid = null;
            try
            {
                lock (TaskPool)
                {
                    if (TaskPool.TryGetValue(autoBidTask.Id, out autoBid))
                    {
                        inPool = true;
                    }
                }
                if (inPool)
                {
                    autoBid.Cancel(autoBidTask);
                }
            }
            finally
            {
                lock (TaskPool)
                {
                    if (inPool)
                    {
                        TaskPool.Remove(autoBidTask.Id);
                    }
                }
                CrawlerEquilibrium.TaskCountDecrement();

            }
        }
        /// <summary>
        /// 直接从任务池中移除任务
        /// </summary>
        /// <param name="autoBidTask"></param>
        public static void RemoveTaskFormTaskPool(AutoBidTask autoBidTask)
        {
            // Drops the entry without cancelling the engine or changing the crawler task count,
            // and any exception is swallowed.
            try
            {
                AutoBid autoBid;
                lock (TaskPool)
                {
                    autoBid = null;
                    if (TaskPool.TryGetValue(autoBidTask.Id, out autoBid))
                    {
                        TaskPool.Remove(autoBidTask.Id);
                    }
                }
              
            }
            catch
            {
            }
        }
        /// <summary>
        /// 暂停竞价
        /// </summary>
        /// <param name="autoBidTask"></param>
        public static void Pause(AutoBidTask autoBidTask)
        {
        }
        /// <summary>
        /// 重新开始竞价
        /// </summary>
        /// <param name="autoBidTask"></param>
        public static void Continue(AutoBidTask autoBidTask)
        {
        }
        public static void StopKeyword(AutoBidTask autoBidTask, AutoBidKeyword keyword)
        {
        }
        #endregion
    }
}
