/*
 * Runs the automatic bidding of one task. Execute queues ExecuteThread once on the thread pool.
 * That thread starts a side thread that checks plan status periodically, then loops: it gathers up
 * to five keywords at a time from the retry queue and from BidKeyword and hands them to the API3
 * or web crawler. Running, cancel and OneTaskAutoBidThreadsCount are shared between these threads,
 * and the objects that receive this instance use the internal helpers to requeue words, log, raise
 * events and set prices. When no keyword is left waiting, bidding or running, the loop raises
 * PlanCompleted, removes the task from the pool and releases its crawler task slot.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using VALNOTRA.AutoBid.Business;
using VALNOTRA.Autobid.Common;
using System.Threading;
using VALNOTRA.Autobid.Common.Cookie;
using VALNOTRA.Common;
using System.Collections.Concurrent;
using VALNOTRA.BaiduApiRank.Service;
using VALNOTRA.Autobid.Common.Common;
using VALNOTRA.Autobid.Common.TaskModel;
using VALNOTRA.Autobid.Common.KeywordModel;
using VALNOTRA.CrawlerEngine.Entity;

#endregion

namespace VALNOTRA.AutoBid.Engine
{
    /// <summary>
    /// One instance per bidding task. Its fields are read and written by the batch loop, the
    /// plan-status thread and the objects given this instance, so Running and cancel act as the
    /// shared stop signals.
    /// </summary>
    internal class AutoBid
    {
        /// <summary>
        /// 账户数据
        /// </summary>
        public VALNOTRAAccountData AccountData { get; set; }

        /// <summary>
        /// Keywords sent back for another round by ReAutoBidIntoQueue. Every access locks on the
        /// list itself, and the batch loop takes an entry only once its RunTime is not later than
        /// now.
        /// </summary>
        private List<AutoBidKeyword> pendingWord = new List<AutoBidKeyword>();

        /// <summary>
        /// 竞价项目，根据竞价项目的关键词获取信息，调用百度搜索，将竞价结果保存
        /// </summary>
        public List<AutoBidKeyword> BidKeyword = new List<AutoBidKeyword>();

        /// <summary>
        /// 自动竞价优化策略
        /// </summary>
        public AutoBidStrategy autoBidStrategy;

        /// <summary>
        /// 出价
        /// </summary>
        public AutoBidUpload autoBidUpload;

        /// <summary>
        /// bll
        /// </summary>
        public TaskBll taskBll;

        /// <summary>
        /// 计划状态检查
        /// </summary>
        private CustomThread checkPlanStatusThread;

        /// <summary>
        /// Supplies the name, account, region, device and desired-position settings, and is passed
        /// to every event handler.
        /// </summary>
        public AutoBidTask Task { get; set; }

        /// <summary>
        /// 出价价管理
        /// </summary>
        public AutoBidPriceBest priceBest { get; set; }

        /// <summary>
        /// 线程数等待锁
        /// </summary>
        private object threadCountLock = new object();

        /// <summary>
        /// 控制出价程序是否运行－true 运行； false 停止
        /// </summary>
        private bool Running;

        /// <summary>
        /// 取消密钥-0不取消 1取消
        /// </summary>
        public int cancel;

        /// <summary>
        /// API3是否抓取
        /// </summary>
        public bool IntoAPI3 = true;

        /// <summary>
        /// 当前任务进入的线程的个数
        /// </summary>
        public int OneTaskAutoBidThreadsCount;

        /// <summary>
        /// Each event is raised only when it has a subscriber, and every handler receives Task, so
        /// one handler can serve many tasks. PlanCompleted fires when the loop finds nothing left
        /// to bid, PlanCaneled from Cancel, and PlanLog from the two print helpers.
        /// </summary>
        public event AutoBidPool.PlanCompletedEvent PlanCompleted;
        public event AutoBidPool.PlanCaneledEvent PlanCaneled;
        public event AutoBidPool.PlanLogEvent PlanLog;
        public event AutoBidPool.WordChangedEvent WordChanged;
        /// <summary>
        /// WordCompleted is also raised by IntoCrawler when a word enters the crawler in the Biding
        /// state, so handlers receive it as a status-change signal as well as at the end of a word.
        /// </summary>
        public event AutoBidPool.WordCompletedEvent WordCompleted;

        /// <summary>
        /// Starts the task at most once while it runs. The check and set of Running happen under
        /// lock(this), so two concurrent calls queue only one ExecuteThread. A call made after the
        /// loop has set Running back to false starts it again.
        /// </summary>
        internal void Execute()
        {
            lock (this)
            {
                if (!Running)
                {
                    Running = true;
                    System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(ExecuteThread));
                }
            }
        }

        /// <summary>
        /// When true, the batch loop pauses before its next batch and polls Internet.CheckLocal
        /// every two seconds until it succeeds, which clears the flag.
        /// </summary>
        internal bool NeedCheckNetwork = false;

        /// <summary>
        /// Main loop of the task, run on a thread-pool thread. Each outer pass rebuilds the set of
        /// active keywords. While any remain, it forms batches and sends them to the crawler;
        /// otherwise it completes the task. Any exception ends the run after logging it and
        /// releasing the task slot.
        /// </summary>
        internal void ExecuteThread(object state)
        {
            try
            {
                // The plan-status thread and the loop below both exit once this becomes false.
                Running = true;
                //自动竞价优化策略
                autoBidStrategy = new AutoBidStrategy(this);
                //出价
                autoBidUpload = new AutoBidUpload(this);

                taskBll = new TaskBll();

                //检查计划状态的线程
                string checkPlanStatusThreadName = String.Format("{0} check plan status", Task.Name);

                // Side thread that calls CheckPlanStatus on all keywords, sleeping
                // BidCheckPlanStatusTime seconds between checks. It returns when it sees Running
                // false, at most one sleep period after the task stops, and is also cancelled on
                // completion.
                checkPlanStatusThread = CustomThread.Start(checkPlanStatusThreadName, () =>
                {
                    while (true)
                    {
                        if (!Running) return;
                        CheckPlanStatus(BidKeyword);
                        System.Threading.Thread.Sleep(CommonConfigManager.InternalConfig.BidCheckPlanStatusTime * 1000);
                    }

                }, (args) => { });


                while (true)
                {
                    if (!Running) break;

                    var isRunning = false;
                    // The enumerator is lazy over BidKeyword and is kept for the whole pass. The
                    // loop just below only moves it onto the first active keyword, and batch
                    // building later continues from that position, so each active word is offered
                    // once per pass.
                    var enumerator = BidKeyword.Where(c => c.BidData.Status == AutoBidKeywordStatus.Waiting || c.BidData.Status == AutoBidKeywordStatus.Biding || c.BidData.Running).GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        if (enumerator.Current.BidData.Status == AutoBidKeywordStatus.Waiting
                            || enumerator.Current.BidData.Status == AutoBidKeywordStatus.Biding
                            || enumerator.Current.BidData.Running)
                        {
                            // From here on, isRunning means the enumerator still has a current
                            // word. It turns false when MoveNext reaches the end.
                            isRunning = true;
                            break;
                        }
                    }


                    // Active words and no cancel: keep batching. Otherwise the completion branch
                    // runs, which simply exits for a cancelled task because Cancel already raised
                    // PlanCaneled.
                    if (isRunning && cancel <= 0)
                    {
                        while (isRunning)
                        {
                            //检查网络
                            while (NeedCheckNetwork)
                            {
                                PrintLog(" 网络不稳，检查网络...");
                                if (Internet.CheckLocal())
                                {
                                    NeedCheckNetwork = false;
                                    PrintLog(" 网络不稳，检查网络正常");
                                    break;
                                }
                                System.Threading.Thread.Sleep(2000);
                            }

                            // Checked after the network wait, so a stop or cancel during that wait
                            // ends the pass before more words enter the crawler.
                            if (!Running) break;
                            if (cancel > 0) break;


                            // Waits while this task already has CrawlerEquilibrium.MaxThread or
                            // more words counted, polling every two seconds. IntoCrawler adds one
                            // per word and Cancel resets the count to zero.
                            lock (threadCountLock)
                            {
                                while (CrawlerEquilibrium.MaxThread <= OneTaskAutoBidThreadsCount)
                                {
                                    Thread.Sleep(2000);
                                }
                            }


                            //出价项目出价
                            //1获取需要出价的词语
                            var intoCrawlerWords = new List<AutoBidKeyword>();

                            // Builds a batch of at most five words. Each pass takes one due word
                            // from the retry queue if there is one; otherwise it walks the
                            // enumerator to the next fresh word. The loop ends when the batch is
                            // full, or when the queue is empty and the enumerator is exhausted.
                            // Example: 12 fresh words and an empty queue give batches of 5, 5 and
                            // 2.
                            while (this.pendingWord.Count > 0 || isRunning)
                            {
                                //1-1寻找hold位
                                AutoBidKeyword keyword = null;
                                lock (pendingWord)
                                {
                                    // Stops at the first word it takes or removes, so at most one
                                    // entry leaves the queue per pass. Finished words are dropped.
                                    // A word with no RunTime is stamped with now, which makes it
                                    // due on the next pass, since a null RunTime never compares as
                                    // not later than now.
                                    for (int i = 0; i < pendingWord.Count; i++)
                                    {
                                        var w = pendingWord[i];
                                        if (w.BidData.Status != AutoBidKeywordStatus.Succeeded
                                            && w.BidData.Status != AutoBidKeywordStatus.Failed
                                            && !w.BidData.Running)
                                        {
                                            if (w.BidData.RunTime <= DateTime.Now)
                                            {
                                                keyword = w;
                                                // A cleared RunTime marks the word as fresh again,
                                                // which is also what the enumerator walk looks for.
                                                keyword.BidData.RunTime = null;
                                                pendingWord.RemoveAt(i);
                                                intoCrawlerWords.Add(keyword);
                                                break;
                                            }
                                        }
                                        if (w.BidData.Status == AutoBidKeywordStatus.Succeeded || w.BidData.Status == AutoBidKeywordStatus.Failed)
                                        {
                                            pendingWord.RemoveAt(i);
                                            break;
                                        }
                                        if (w.BidData.RunTime == null)
                                        {
                                            w.BidData.RunTime = DateTime.Now;
                                        }
                                    }
                                }
                                if (keyword == null)
                                {
                                    // Continues the enumerator from where it stopped. A word
                                    // qualifies only when it is neither finished nor in the
                                    // crawler and has no RunTime, so words that got a RunTime when
                                    // queued are left to the queue scan.
                                    while (isRunning && keyword == null)
                                    {
                                        var w = enumerator.Current;
                                        if (w.BidData.Status != AutoBidKeywordStatus.Failed
                                            && w.BidData.Status != AutoBidKeywordStatus.Succeeded
                                            && !w.BidData.Running)
                                        {
                                            if (w.BidData.RunTime == null)
                                            {
                                                keyword = w;
                                                // Keeps the same keyword ID from entering the batch
                                                // twice, for example when it was already taken from
                                                // the retry queue for this batch.
                                                var intoCrawlerKeywordIDs = intoCrawlerWords.Select(r => r.Keyword.ID).ToList();
                                                if (intoCrawlerKeywordIDs.Contains(keyword.Keyword.ID) == false)
                                                {
                                                    intoCrawlerWords.Add(keyword);
                                                }
                                            }
                                        }
                                        isRunning = enumerator.MoveNext();
                                    }
                                }

                                //1-3终止条件
                                if (intoCrawlerWords.Count >= 5)
                                {
                                    // Five words per crawler call. The next pass starts a new
                                    // batch from the enumerator's current position.
                                    break;
                                }
                            }


                            // An empty batch means every active word is in the crawler or waiting
                            // for its RunTime, so the loop sleeps one second and tries again.
                            if (intoCrawlerWords.Count > 0)
                            {
                                // A cancel during batch building leaves the batch unsent, with its
                                // words in their current states.
                                if (cancel > 0) break;
                                //2进爬虫
                                IntoCrawler(Task, intoCrawlerWords);
                            }
                            else
                            {
                                //一直等待到进入下一次关键词出价检查出价
                                System.Threading.Thread.Sleep(1000);
                            }
                        }
                    }
                    else
                    {
                        #region 任务完成
                        // Completion path, reached when no word is waiting, bidding or running.
                        if (cancel > 0) break;
                        // Stops the periodic plan check, since no word is left for it to fail.
                        if (checkPlanStatusThread != null && checkPlanStatusThread.Status == CustomThreadStatus.Running)
                        {
                            checkPlanStatusThread.Cancel();
                        }

                        //关闭上传
                        autoBidUpload.Quit();

                        //任务完成引发事件
                        if (this.PlanCompleted != null)
                        {
                            // The completion log and the removal from the pool happen only when a
                            // PlanCompleted handler is attached.
                            this.PlanCompleted(Task);

                            PrintLog(" 竞价完成");
                            AutoBidPool.RemoveTaskFormTaskPool(Task);
                        }
                        // Running false ends the outer loop on its next pass. TaskCountDecrement
                        // frees the task's slot in CrawlerEquilibrium, as the exception path below
                        // also does.
                        Running = false;
                        CrawlerEquilibrium.TaskCountDecrement();
                        #endregion
                    }

                }

            }
            catch (Exception ex)
            {
                LogHandlerService.DefaultLogger.WriteLog(ex);
                // This debug line is written only when debug logging is on and the task was not
                // cancelled.
                PrintDebugLog(string.Format("异常:{0}", ex.Message + "&" + ex.StackTrace));
                //出价线程已退出：停止检查计划状态的线程，任务不再占用爬虫线程
                Running = false;
                CrawlerEquilibrium.TaskCountDecrement();
            }
        }

        /// <summary>
        /// 检查计划是否预算不足等状态
        /// </summary>
        /// <param name="words"></param>
        private void CheckPlanStatus(List<AutoBidKeyword> words)
        {
            // Fetches the status of each distinct plan of the words using the account's cookie. It
            // fails every idle, unfinished word whose plan has one of four blocking statuses.
            // Errors are only logged, so the periodic caller keeps running.
            try
            {
                if (words == null || words.Count == 0) return;
                if (!words.Any()) return;
                // Without a cookie for the account, nothing is checked this round and the next
                // check tries again.
                var cookie = CookieManager.GetCookie(Task.AccountId);
                if (cookie == null) return;

                // Distinct plan IDs, so a plan shared by many words is queried once.
                var planIds = words.Select(c => c.Keyword.PlanID).Distinct().ToList();
                var planListStatus = TaskBll.Instance.GetPlanStatus(cookie.Cookie, planIds);
                if (planListStatus == null) return;
                if (!planListStatus.Any()) return;
                #region 账户预算不足
                // The inner query filters on c, so it yields plan entries only for a word that is
                // idle and unfinished. Such a word is selected when its PlanID is among the plans
                // whose account balance is insufficient. The Where is lazy and is evaluated as Any
                // and the foreach below run.
                var lessOfAccountBalance = words.Where(c => (from x in planListStatus
                                                             where c.BidData.Running == false
                                                                 && c.BidData.Status != AutoBidKeywordStatus.Succeeded
                                                                 && c.BidData.Status != AutoBidKeywordStatus.Failed
                                                                 && x.Value == VALNOTRA.Common.PlanStatus.AccountBalanceIsInsufficient
                                                             select x).ToDictionary(property => property.Key,
                                                property => property.Value).Keys.Contains(c.Keyword.PlanID));
                if (lessOfAccountBalance != null && lessOfAccountBalance.Any())
                {
                    foreach (var word in lessOfAccountBalance)
                    {
                        // Another thread may mark the word running after the filter saw it idle,
                        // so this waits for that crawler round to end before overwriting its
                        // state.
                        while (word.BidData.Running)
                        {
                            Thread.Sleep(0);
                        }
                        word.BidData.Running = false;
                        word.BidData.Status = AutoBidKeywordStatus.Failed;
                        word.BidData.DetailInfoCode = DetailInfo.AccountBudgetOut;
                        // A price still waiting on the CPC limit is written to the keyword before
                        // the word is reported, so handlers see the final price.
                        if (word.BidData.IsCPCWaiting)
                        {
                            UpdatePrice(word);
                        }
                        WordCompletedHandle(word);
                        PrintDebugLog(string.Format("【{0}】账户预算不足", word.Name));
                    }
                    PrintLog(" 账户预算不足");
                    // Account balance affects every plan, so the whole task is stopped through the
                    // pool. The plan-level cases below only fail the affected words.
                    AutoBidPool.QuitBid(Task);
                }
                #endregion

                #region 计划暂停
                // Words failed in the block above are now finished and are skipped here, so each
                // word gets at most one failure reason per check.
                var planPauses = words.Where(c => (from x in planListStatus
                                                   where c.BidData.Running == false
                                                       && c.BidData.Status != AutoBidKeywordStatus.Succeeded
                                                       && c.BidData.Status != AutoBidKeywordStatus.Failed
                                                       && x.Value == VALNOTRA.Common.PlanStatus.Paused
                                                   select x).ToDictionary(property => property.Key,
                                      property => property.Value).Keys.Contains(c.Keyword.PlanID));
                if (planPauses != null && planPauses.Any())
                {
                    foreach (var word in planPauses)
                    {
                        while (word.BidData.Running)
                        {
                            Thread.Sleep(0);
                        }
                        word.BidData.Running = false;
                        word.BidData.Status = AutoBidKeywordStatus.Failed;
                        word.BidData.DetailInfoCode = DetailInfo.PlanPaused;
                        if (word.BidData.IsCPCWaiting)
                        {
                            UpdatePrice(word);
                        }
                        WordCompletedHandle(word);
                        PrintDebugLog(string.Format("【{0}】计划暂停", word.Name));
                    }
                    PrintLog(" 计划暂停");
                }
                #endregion

                #region 计划暂停时段
                // Plans paused by their schedule get the same PlanPaused detail code as fully
                // paused plans; only the debug text tells them apart.
                var planTimePauses = words.Where(c => (from x in planListStatus
                                                       where c.BidData.Running == false
                                                           && c.BidData.Status != AutoBidKeywordStatus.Succeeded
                                                           && c.BidData.Status != AutoBidKeywordStatus.Failed
                                                           && x.Value == VALNOTRA.Common.PlanStatus.PlanTimePaused
                                                       select x).ToDictionary(property => property.Key,
                                         property => property.Value).Keys.Contains(c.Keyword.PlanID));
                if (planTimePauses != null && planTimePauses.Any())
                {
                    foreach (var word in planTimePauses)
                    {
                        while (word.BidData.Running)
                        {
                            Thread.Sleep(0);
                        }
                        word.BidData.Running = false;
                        word.BidData.Status = AutoBidKeywordStatus.Failed;
                        word.BidData.DetailInfoCode = DetailInfo.PlanPaused;
                        if (word.BidData.IsCPCWaiting)
                        {
                            UpdatePrice(word);
                        }
                        WordCompletedHandle(word);
                        PrintDebugLog(string.Format("【{0}】计划暂停时段", word.Name));
                    }
                    PrintLog(" 计划暂停时段");
                }
                #endregion

                #region 计划预算不足
                // A plan out of budget fails only that plan's words and leaves the task running.
                var planNotHaveEnoughBudgets = words.Where(c => (from x in planListStatus
                                                                 where c.BidData.Running == false
                                                                     && c.BidData.Status != AutoBidKeywordStatus.Succeeded
                                                                     && c.BidData.Status != AutoBidKeywordStatus.Failed
                                                                     && x.Value == VALNOTRA.Common.PlanStatus.PlanIsNotHaveEnoughBudgets
                                                                 select x).ToDictionary(property => property.Key,
                                                   property => property.Value).Keys.Contains(c.Keyword.PlanID));
                if (planNotHaveEnoughBudgets != null && planNotHaveEnoughBudgets.Any())
                {
                    foreach (var word in planNotHaveEnoughBudgets)
                    {
                        while (word.BidData.Running)
                        {
                            Thread.Sleep(0);
                        }
                        word.BidData.Running = false;
                        word.BidData.Status = AutoBidKeywordStatus.Failed;
                        word.BidData.DetailInfoCode = DetailInfo.PlanBudgetOut;
                        if (word.BidData.IsCPCWaiting)
                        {
                            UpdatePrice(word);
                        }
                        WordCompletedHandle(word);
                        PrintDebugLog(string.Format("【{0}】计划预算不足", word.Name));
                    }
                    PrintLog(" 计划预算不足");
                } 
                #endregion
            }
            catch (Exception ex)
            {
                LogHandlerService.DefaultLogger.WriteLog(ex);
            }
        }

        /// <summary>
        /// 进入爬虫
        /// </summary>
        /// <param name="autoBidTask">任务标示</param>
        /// <param name="words">需要进爬虫的关键词</param>
        private void IntoCrawler(AutoBidTask autoBidTask, List<AutoBidKeyword> words)
        {
            //1修改进入爬虫的状态
            foreach (var word in words)
            {
                // Each word is marked Running and Biding before hand-off, so the batch loop and
                // CheckPlanStatus skip it while Running stays set.
                PrintDebugLog(string.Format("【{0}】进爬虫{1}", "Good", word.Keyword.Name));
                PrintDebugLog(string.Format("【{0}】进爬虫{1}", word.Keyword.Name, word.Keyword.ID));
                word.BidData.Running = true;
                word.BidData.Status = AutoBidKeywordStatus.Biding;
                if (this.WordCompleted != null)
                {
                    this.WordCompleted(Task, word);
                }

                // One count per word, not per batch. The batch loop compares this count against
                // CrawlerEquilibrium.MaxThread.
                Interlocked.Increment(ref OneTaskAutoBidThreadsCount);
            }

            //判断使用API3还是Web抓取
            var region = CommonCenter.GetVALNOTRARegionById(Task.RegionParentApiId, Task.RegionChildAjaxId);
            // The API3 path is used only when the task's region differs from the current region,
            // the API rank crawler has no pending keywords, and IntoAPI3 is on. Otherwise the web
            // crawler gets the batch.
            if (region.ApiId != VALNOTRARegion.CurrentRegion.ApiId
                && ApiRankCrawlerService.GetPendingKeywordCount() < 1
                && IntoAPI3)
            {
                AutoBidCrawlerAPIV3.IntoCrawler(this, words);
            }
            else
            {
                AutoBidCrawler.IntoCrawler(this, words);
            }
        }

        /// <summary>
        /// 获取设置的非title竞价的最高限价
        /// </summary>
        /// <param name="desiredPositon">基准排名位置</param>
        /// <returns>非title的竞价最高限价</returns>
        public float CeilingPriceOfNotDesiredPosition(out int desiredPositon)
        {
            // The first configured desired position wins, checked in the order left, top, right,
            // and its max bid is returned with that position. Example: Left 0, Top 3 with
            // TopMaxBid 5.5 returns 5.5 and desiredPositon 3. With no position set, all three
            // values stay 0, so both results are 0.
            float left = 0, top = 0, right = 0;

            if (Task.LeftDesiredPosition != 0)
            {
                left = Task.LeftMaxBid;
                desiredPositon = Task.LeftDesiredPosition;
                return left;
            }

            if (Task.TopDesiredPosition != 0)
            {
                top = Task.TopMaxBid;
                desiredPositon = Task.TopDesiredPosition;
                return top;
            }

            if (Task.RightDesiredPosition != 0)
            {
                right = Task.RightMaxBid;
                desiredPositon = Task.RightDesiredPosition;
                return right;
            }

            desiredPositon = 0;
            return Math.Max(Math.Max(left, top), right);
        }

        /// <summary>
        /// Queues a word for another round. A RunTime set by the caller delays it until that time;
        /// a null RunTime is set to now, so the next queue scan takes it.
        /// </summary>
        internal void ReAutoBidIntoQueue(AutoBidKeyword word)
        {
            lock (pendingWord)
            {
                if (word.BidData.RunTime == null)
                {
                    word.BidData.RunTime = DateTime.Now;
                }
                pendingWord.Add(word);
            }
        }

        /// <summary>
        /// 取消竞价
        /// </summary>
        /// <param name="autoBidTask"></param>
        internal void Cancel(AutoBidTask autoBidTask)
        {
            // Stops the task. Setting cancel and clearing Running stop the batch loop, the
            // plan-status thread and all logging from this instance. It then waits for the
            // uploader's queue to drain, marks every unfinished word, reports each and cancels the
            // task's crawler jobs. PlanCaneled is raised in finally, so handlers learn of the
            // cancel even if a step throws.
            try
            {
                cancel = 1;
                Running = false;
                // A zero count lets a batch loop that is blocked in the thread-count wait leave
                // it.
                OneTaskAutoBidThreadsCount = 0;
                if (autoBidUpload != null)
                {
                    // Spins until every word queued for upload has been handled before the
                    // uploader is closed.
                    while (autoBidUpload.WatingWords.Count > 0)
                    {
                        Thread.Sleep(0);
                    }
                    autoBidUpload.Quit();
                }

                var words = BidKeyword.Where(w => w.BidData.Status != AutoBidKeywordStatus.Succeeded
                        && w.BidData.Status != AutoBidKeywordStatus.Failed).ToList();

                words.ForEach(word =>
                {
                    // Cancelled words are recorded as Succeeded, not Failed, with any waiting CPC
                    // price written first.
                    word.BidData.Status = AutoBidKeywordStatus.Succeeded;
                    if (word.BidData.IsCPCWaiting)
                    {
                        UpdatePrice(word);
                    }
                    WordCompletedHandle(word);
                });

                // Crawler jobs are cancelled by task ID, which covers every word of the task still
                // in the crawler.
                VALNOTRA.CrawlerEngine.Service.CrawlerService.GetInstance().CrawlerCancel(new[] { autoBidTask.Id });
            }
            finally
            {
                if (this.PlanCaneled != null)
                {
                    this.PlanCaneled(Task);
                }
            }
        }

        internal void PrintLog(string logMsg)
        {
            // After a cancel nothing is logged, whichever thread still calls this instance.
            if (cancel > 0) return;
            if (this.PlanLog != null)
            {
                // Each line is prefixed with a local timestamp. Messages passed in start with a
                // space, which separates them from it.
                this.PlanLog(Task, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + logMsg);
            }
        }

        internal void PrintDebugLog(string logMsg)
        {
            if (cancel > 0) return;
            // Debug lines also need the BidPrintDebugLog setting to equal 1.
            if (CommonConfigManager.InternalConfig.BidPrintDebugLog == 1
                && this.PlanLog != null)
            {
                this.PlanLog(Task, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + logMsg);
            }
        }

        internal void WordChangedHandle(AutoBidKeyword word)
        {
            if (this.WordChanged != null)
            {
                // Lets other objects that hold this instance report an intermediate change of a
                // word to the task's handlers.
                this.WordChanged(Task, word);
            }
        }

        internal void WordCompletedHandle(AutoBidKeyword word)
        {
            if (this.WordCompleted != null)
            {
                // Used when a word reaches a final state, after its status and detail code have
                // been set.
                this.WordCompleted(Task, word);
            }
        }

        internal AutoBidLog BuiledLog(AutoBidKeyword word, int? status = null)
        {
            // Copies the word's bid state into a new AutoBidLog. A given status overrides the
            // word's own: BuiledLog(word, (int)AutoBidKeywordStatus.Failed) records Failed and
            // leaves the word unchanged.
            AutoBidLog log = new AutoBidLog();
            log.TaskId = word.TaskId;
            log.KeywordId = word.KeywordId;
            log.Status = status == null ? (int)(word.BidData.Status) : (int)(status);
            log.Price = word.BidData.BidPric;
            log.NewBid = word.BidData.NewBid;
            log.PositionType = word.BidData.PositionType;
            log.CurrentPosition = word.BidData.CurrentPosition;
            log.TargetPosition = word.BidData.MemoryDesiredPosition;
            log.CreateDateTime = DateTime.Now;
            log.GroupPosition = word.BidData.GroupPosition;
            log.BeforeNextDomain = word.PcCompetitorDomain;
            // Each ad-distribution array is empty unless the task's device matches that field.
            log.PcAdDistribution = Task.BidDevice == BidDevice.PC ? word.PcAdDistribution : new int[0];
            log.MobiAdDistribution = Task.BidDevice == BidDevice.Mobile ? word.PcAdDistribution : new int[0];

            return log;
        }

        /// <summary>
        /// 当前竞价关键词CPC价格达到最高限价，赋值最高限价
        /// </summary>
        /// <param name="word">竞价关键词</param>
        internal void UpdatePrice(AutoBidKeyword word)
        {
            // A positive NewBid becomes the keyword's stored price, first converted to the PC
            // scale with the keyword's MPriceFactor for mobile tasks. A NewBid of 0 or less leaves
            // Price unchanged.
            word.Keyword.Price = word.BidData.NewBid > 0 ? (Task.BidDevice == BidDevice.Mobile ? (PriceConversion.MobileToPC(word.BidData.NewBid, word.Keyword.MPriceFactor)) : word.BidData.NewBid) : word.Keyword.Price;
            // Clearing the flag stops callers that check IsCPCWaiting from writing the price
            // again.
            word.BidData.IsCPCWaiting = false;
        }

        /// <summary>
        /// Restores a word to its state before bidding. NewBid goes back to OriginalBid kept within
        /// the stored limits, then the position fields are reset to their originals.
        /// </summary>
        internal void BackOrginalPrice(AutoBidKeyword word)
        {
            //1判断最高限价
            if (word.BidData.OriginalBid < word.BidData.MemoryOriginalMinBid)
            {
                // Example: OriginalBid 0.8 with MemoryOriginalMinBid 1.0 gives NewBid 1.0.
                word.BidData.NewBid = word.BidData.MemoryOriginalMinBid;
            }
            else
            {
                // Otherwise the cap is MemoryOriginalMaxBid when it is set, and MemoryMaxBid when
                // it is 0. Example: OriginalBid 3.0, minimum 1.0 and MemoryOriginalMaxBid 2.5 give
                // NewBid 2.5.
                if (word.BidData.MemoryOriginalMaxBid != 0)
                {
                    word.BidData.NewBid = word.BidData.OriginalBid > word.BidData.MemoryOriginalMaxBid ? word.BidData.MemoryOriginalMaxBid : word.BidData.OriginalBid;
                    PrintDebugLog(string.Format("【{0}】正确:最高限价取值{1}:{2}", word.Name, word.BidData.OriginalBid, word.BidData.MemoryOriginalMaxBid));
                }
                else
                {
                    word.BidData.NewBid = word.BidData.OriginalBid > word.BidData.MemoryMaxBid ? word.BidData.MemoryMaxBid : word.BidData.OriginalBid;
                    PrintDebugLog(string.Format("【{0}】错误:最高限价取值{1}:{2}", word.Name, word.BidData.OriginalBid, word.BidData.MemoryMaxBid));
                }
            }
            //2重新赋值排名、位置
            word.BidData.PositionType = word.BidData.OriginalPositionType;
            word.BidData.CurrentPosition = word.BidData.OriginalPosition;
            // Only the current-position fields of the task's device are restored; the other
            // device's fields keep their values.
            if (Task.BidDevice == BidDevice.Mobile)
            {
                word.MoblieCurrentPosition = word.MoblieOriginalPosition;
                word.MoblieCurrentPositionType = word.MoblieOriginalPositionType;
            }
            else
            { 
                word.PcCurrentPositionType = word.PcOriginalPositionType;
                word.PcCurrentPosition = word.PcOriginalPosition;
            }
        }
    }
}
