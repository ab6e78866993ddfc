/*
 * Collects keywords whose new bids are ready, uploads their prices for an AutoBid engine, and then
 * sends each keyword to completion, review or another bidding round. The constructor starts a
 * background thread that launches three worker threads 300 ms apart. Each worker loops while
 * upload is non-null, takes a batch from WatingWords through GetUploadWords and passes it to
 * UploadHandle. UploadHandle resends failed ids through UploadPrice and gives the outcome to
 * Priceedhandle, which completes the word through the engine or schedules its next run with
 * IntoPendingHandle or ReviewIntoPendingHandle. Quit stops the loops by clearing upload.
 */
using VALNOTRA.Autobid.Common;
using VALNOTRA.Autobid.Common.Common;
using VALNOTRA.Autobid.Common.Cookie;
using VALNOTRA.Autobid.Common.KeywordModel;
using VALNOTRA.Autobid.Common.TaskModel;
using VALNOTRA.Common;
using VALNOTRA.CrawlerEngine.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace VALNOTRA.AutoBid.Engine
{
    /// <summary>
    /// 出价
    /// </summary>
    internal class AutoBidUpload
    {
      
        private AutoBid autoBid;
        /// <summary>
        /// This is the starter thread, and its reference also acts as the run flag that every
        /// worker loop checks. Quit clears it.
        /// </summary>
        private Thread upload;
        #region 构造方法
        internal AutoBidUpload(AutoBid autoBid)
        {
            this.autoBid = autoBid;
            // The workers are launched from a separate thread, so the constructor does not block
            // through the 300 ms gaps between starts.
            this.upload = new Thread(() => {
                for (int i = 0; i < 3; i++)
                {
                    Thread th = new Thread(new ParameterizedThreadStart(ThreadMethod));
                    // The name joins the account name, the task name and the worker number, for
                    // example "A-T-上传价格2" for the second worker of account A and task T. It is
                    // also passed as the thread argument and used as the prefix of debug log
                    // lines.
                    th.Name = autoBid.AccountData.Name + "-" + autoBid.Task.Name + "-上传价格" + (i + 1);
                    th.IsBackground = true;
                    this.uploadThreads.Add(th);
                    th.Start(th.Name);
                    Thread.Sleep(300);
                }
            });
                
            this.upload.IsBackground = true;
            this.upload.Start();
        }

     
        #endregion
        /// <summary>
        /// Shared queue of words waiting for upload, filled from the engine and emptied by the
        /// workers. Every access in this class locks on this list.
        /// </summary>
        internal IList<AutoBidKeyword> WatingWords=new WaitingWordList();
        /// <summary>
        /// Upper limit on UploadPrice attempts for one batch in UploadHandle.
        /// </summary>
        public int AjaxUploadRetryTimes = 3;
        private List<Thread> uploadThreads=new List<Thread>();
        /// <summary>
        /// 上传线程执行方法
        /// </summary>
        private void ThreadMethod(object threadName)
        {
            // The loop ends only after Quit has set upload to null. The check runs between
            // batches, so a batch in progress is finished first. Exceptions are logged and the
            // loop goes on.
            while (this.upload != null)
            {
                try
                {
                    List<AutoBidKeyword> threadWaitingWordList = GetUploadWords();
                    if (threadWaitingWordList.Count == 0)
                    {
                        autoBid.PrintDebugLog(threadName.ToString() + "【--】" + "无上传词");
                        // With nothing to upload, the worker waits 2 seconds before polling again.
                        Thread.Sleep(2000);
                        continue;
                    }
                    foreach (var word in threadWaitingWordList)
                    {
                        autoBid.PrintDebugLog(threadName.ToString() + "【" + word.Keyword.Name + "】" + "有上传词"+word.Keyword.ID);
                    }
                  UploadHandle(threadWaitingWordList);
                  Thread.Sleep(300);
                }
                catch (Exception e) {
                    LogHandlerService.DefaultLogger.WriteLog("UploadHandle error");
                    LogHandlerService.DefaultLogger.WriteLog(e);
                }
            
            }
               
        }

        /// <summary>
        /// 获取上传词
        /// </summary>
        /// <returns></returns>
        private List<AutoBidKeyword> GetUploadWords()
        {
            lock (WatingWords)
            {
                List<AutoBidKeyword> result = new List<AutoBidKeyword>();
                // A batch is released when five or more words are waiting, or when any word is
                // waiting and either the engine's cancel counter is above zero or the task has 20
                // or fewer words left. For example, 3 waiting words with 50 left and no cancel
                // give an empty list, but the same 3 with 20 left are all taken. Because the list
                // is copied and cleared under the lock, a single worker receives the whole batch.
                if (WatingWords.Count >= 5
                    || (this.autoBid.cancel > 0 && WatingWords.Count > 0)||(WatingWords.Count>0&&this.autoBid.Task.Summary.GetLeftCount()<=20))
                {
                    result.AddRange(WatingWords);
                    WatingWords.Clear();
                }
                return result;
            }
        }



        /// <summary>
        /// 上传功能执行方法
        /// </summary>
        /// <param name="threadWaitingWordList">上传词列表</param>
        private void UploadHandle(List<AutoBidKeyword> threadWaitingWordList)
        {
            // When skipping exceptions is enabled, words already Failed or Succeeded may first be
            // set back to their original price.
            SkipExceptionWordHanle(threadWaitingWordList);
            IDictionary<long, int> uploadResult = null;
            List<long> errorIdList = new List<long>();
            // uploadRetryTimes starts at 1 and goes up before each call, so with
            // AjaxUploadRetryTimes at 3 there are at most three UploadPrice calls. After a partial
            // failure only the failed ids are resent. After an exception the same list is tried
            // again.
            int uploadRetryTimes = 1;
            IEnumerable<AutoBidKeyword> uploadList= threadWaitingWordList;
            Exception lastError=null;
            while (uploadRetryTimes <= AjaxUploadRetryTimes)
            {
                lastError = null;
                try
                {
                    foreach (var word in uploadList)
                    {
                        this.autoBid.PrintDebugLog("【"+ word.Keyword.Name + "】"+"准备上传");
                    }
                    uploadRetryTimes++;
                    uploadResult = UploadPrice(uploadList, out errorIdList);
                    foreach (var word in uploadList)
                    {
                        this.autoBid.PrintDebugLog("【" + word.Keyword.Name + "】" + "上传结束返回");
                        if (uploadResult.Keys.Contains(word.KeywordId))
                        {
                            // Words the server answered for are flagged as waiting for the CPC,
                            // and the returned code becomes their keyword status.
                            word.BidData.IsCPCWaiting = true;
                            word.Keyword.Status =(WordStatus) uploadResult[word.KeywordId];
                        }
                    }
                    if (errorIdList != null&&errorIdList.Any())
                    {
                        // ToList fixes the filtered set now. Without it, the lazy filter would
                        // read the errorIdList that the next UploadPrice call writes.
                        uploadList = uploadList.Where(c => errorIdList.Contains(c.KeywordId)).ToList();
                        continue;
                    }
                    else
                    { break; }
                   
                }
                catch (Exception e)
                {
                    LogHandlerService.DefaultLogger.WriteLog(e);
                    lastError = e;
                }
            }

            // If the last attempt threw, every word still in uploadList is reported as failed.
            // Otherwise errorIdList holds the ids still failing after the final attempt.
            if (lastError != null)
            {
                errorIdList = uploadList.Select(w => { return w.KeywordId; }).ToList();    
            }
           
            
            // The whole original batch is passed on, so words that succeeded in earlier attempts
            // are handled as well.
            Priceedhandle(threadWaitingWordList, errorIdList);
               
           
          
          
        }
        /// <summary>
        /// 跳过异常词处理
        /// </summary>
        private void SkipExceptionWordHanle(List<AutoBidKeyword> threadWaitingWordList)
        {
            // Nothing happens unless IsSkipAutoBidException is on, and then each Failed or
            // Succeeded word is checked by ExceptionWordHandle.
            if (!CommonConfigManager.CommonConfig.IsSkipAutoBidException) return;
            foreach (AutoBidKeyword word in threadWaitingWordList)
            {
                if (word.BidData.Status== AutoBidKeywordStatus.Failed || word.BidData.Status == AutoBidKeywordStatus.Succeeded)
                {
                    ExceptionWordHandle(word);
                }
            }
        }
        /// <summary>
        /// 跳过竞价异常词
        /// </summary>
        /// <param name="word">竞价词</param>
        internal bool ExceptionWordHandle(AutoBidKeyword word)
        {
            if (!CommonConfigManager.CommonConfig.IsSkipAutoBidException) return false;
            //跳过竞价异常词
            if (word.BidData.NewBid < word.BidData.OriginalBid * CommonConfigManager.CommonConfig.PriceFallPercentage * 0.01
                  && word.BidData.CurrentPosition <= word.BidData.OriginalPosition)
            {
                this.autoBid.PrintDebugLog("【" + word.Name + "】" + "跳过竞价异常词");
                this.autoBid.BackOrginalPrice(word);
                // The log whose price is within 0.001 of NewBid supplies the position, position
                // type, competitor domain and ad distribution recorded for that price. The PC or
                // mobile distribution is chosen by the task's device.
                var preLog = word.BidData.logs.Where(l => Math.Abs(l.Price - word.BidData.NewBid) < 0.001).FirstOrDefault();
                if (preLog != null)
                {
                    word.BidData.CurrentPosition = preLog.CurrentPosition;
                    word.BidData.PositionType = preLog.PositionType;
                    word.PcCurrentPosition = word.BidData.CurrentPosition;
                    word.PcCurrentPositionType = word.BidData.PositionType;
                    word.PcCompetitorDomain = preLog.BeforeNextDomain;
                    word.PcAdDistribution = this.autoBid.Task.BidDevice == BidDevice.PC ? preLog.PcAdDistribution : preLog.MobiAdDistribution;
                }
                // A PriceProtection log is added, and true tells the caller that the word was
                // handled.
                word.BidData.logs.Add(this.autoBid.BuiledLog(word, (int)LogStatus.PriceProtection));
                return true;
            }
            return false;
        }

        /// <summary>
        /// 上传词
        /// </summary>
        /// <param name="keywords">词列表</param>
        /// <param name="errorIdList">上传失败的词ID列表</param>
        /// <returns>返回上传结果：key 词编号 value 词状态</returns>
        private IDictionary<long, int> UploadPrice(IEnumerable<AutoBidKeyword> keywords, out List<long> errorIdList)
        {
            // Without a cookie for the task's account no upload is made, and the exception thrown
            // below counts as a failed attempt in UploadHandle.
            BaiduAccountCookie cookie = CookieManager.GetCookie(this.autoBid.Task.AccountId);
            if (cookie != null)
            {
                try
                {
                    // Builds a map from keyword id to price. For mobile tasks the bid is first
                    // turned into a PC price with the word's MPriceFactor, and the result is
                    // rounded to two decimals away from zero, so 1.235 becomes 1.24. A repeated
                    // KeywordId makes ToDictionary throw, which ends in the catch below.
                    var words = keywords.ToDictionary(p => p.KeywordId, p =>
                          Convert.ToSingle(Math.Round(Convert.ToDecimal(this.autoBid.Task.BidDevice == BidDevice.Mobile ? PriceConversion.MobileToPC(p.BidData.NewBid, p.Keyword.MPriceFactor) : p.BidData.NewBid), 2, MidpointRounding.AwayFromZero)));
                    return this.autoBid.taskBll.UploadPrice(this.autoBid.AccountData, cookie.Cookie, words, out errorIdList);
                }
                catch (Exception e)
                {
                    foreach (var word in keywords)
                    {
                        this.autoBid.PrintDebugLog("【" + word.Keyword.Name + "】" + "上传失败" +e.Message);
                    }
                    // Any failure is logged for each word and thrown again as one exception, so
                    // UploadHandle treats it as a failed attempt.
                    throw new AccessViolationException("上传失败");
                }
            }
            else
            {
                throw new AccessViolationException("Invlid upload cookies!");
            }
        }

      

        /// <summary>
        /// 上传价格后处理词
        /// </summary>
        /// <param name="list">处理词列表</param>
        /// <param name="errorIdList">上传失败的词ID列表</param>
        internal void Priceedhandle(IEnumerable<AutoBidKeyword> list, List<long> errorIdList)
        {
            // A null or empty batch is only logged.
            if (list == null || !list.Any())
            {
                this.autoBid.PrintDebugLog("【null】");
                return;
            }
            foreach (AutoBidKeyword word in list)
            {
                try
                {
                 
                        //上传失败走完成驱动
                        if (errorIdList != null && errorIdList.Any() && errorIdList.Contains(word.KeywordId))
                        {
                            // A failed upload ends the word with Failed status, an UploadFailed
                            // detail code, an UploadFailed log and the engine's completion
                            // handling, and the word is not rescheduled.
                            word.BidData.Status = AutoBidKeywordStatus.Failed;
                            word.BidData.DetailInfoCode = DetailInfo.UploadFailed;
                            word.BidData.Running = false;
                            word.BidData.logs.Add(this.autoBid.BuiledLog(word, (int)LogStatus.UploadFailed));
                            this.autoBid.WordCompletedHandle(word);
                        }
                        else
                        {
                            this.autoBid.PrintDebugLog("【" + word.Keyword.Name + "】" + "上传结束");
                            // A word the engine has already settled as Failed or Succeeded gets
                            // its price applied through UpdatePrice and is completed, and
                            // ReviewIntoPendingHandle may then send a Succeeded word back for
                            // review. Any other word is scheduled for another round.
                            if (word.BidData.Status == AutoBidKeywordStatus.Failed || word.BidData.Status == AutoBidKeywordStatus.Succeeded)
                            {
                            this.autoBid.UpdatePrice(word);
                            if (word.BidData.ReviewStatus != ReviewStatus.Nomal)
                            {
                                this.autoBid.PrintDebugLog("【" + word.Keyword.Name + "】" + "[复查]完成：结束竞价");
                            }
                            else
                            {
                                this.autoBid.PrintDebugLog("【" + word.Keyword.Name + "】" + "完成：结束竞价");
                            }
                      
                            this.autoBid.WordCompletedHandle(word);
                            ReviewIntoPendingHandle(word);
                        }
                        else
                        {
                                IntoPendingHandle(word);
                        }
                            // BidPric records the uploaded price for uploaded words in both
                            // branches, and Running is cleared so the word can be picked up again.
                            word.BidData.BidPric = word.BidData.NewBid;
                            word.BidData.Running = false;
                    }
                }
                catch (Exception e)
                {
                    LogHandlerService.DefaultLogger.WriteLog(e);
                    // After an exception an unfinished word is still rescheduled, so it does not
                    // drop out of the queue.
                    if (word.BidData.Status != AutoBidKeywordStatus.Failed && word.BidData.Status != AutoBidKeywordStatus.Succeeded)
                    {
                        IntoPendingHandle(word);
                    }
                    word.BidData.Running = false;
                    this.autoBid.PrintDebugLog("【" + word.Name + "】" + "异常" + (e.Message + "&" + e.StackTrace));
                }
            }
        }
        /// <summary>
        /// 复查词进入等待队列
        /// </summary>
        /// <param name="word">竞价词</param>
        internal void ReviewIntoPendingHandle(AutoBidKeyword word)
        {
            //如果任务复查
            if (this.autoBid.Task.IsReview && word.BidData.Status == AutoBidKeywordStatus.Succeeded && word.BidData.ReviewStatus == ReviewStatus.Nomal)//首轮竞价第一次完成时，需复查
            {
                // Only a first-round success on a reviewing task enters review, because
                // ReviewStatus leaves Nomal here and the check fails the next time. The word
                // returns to Waiting with its old logs kept, a fresh log list, IsFirst set and its
                // best-price record removed, and it runs again BidReviewTime seconds from now.
                word.BidData.ReviewStatus = ReviewStatus.WaitingReview;
                word.BidData.Status = AutoBidKeywordStatus.Waiting;
                word.BidData.DetailInfoCode = DetailInfo.WaitingReview;//标题：【复查】
                //复查开始，备份首轮竞价数据，重置竞价log
                word.BidData.lastLogs = word.BidData.logs;
                word.BidData.logs = new List<AutoBidLog>();
                word.BidData.IsFirst = true;
                this.autoBid.priceBest.Remove(word.KeywordId);
                word.BidData.RunTime = DateTime.Now.AddSeconds(CommonConfigManager.InternalConfig.BidReviewTime);
                this.autoBid.ReAutoBidIntoQueue(word);
            }
        }
        /// <summary>
        /// 生成下轮时间
        /// </summary>
        /// <param name="word">竞价词</param>
        internal void IntoPendingHandle(AutoBidKeyword word)
        {
            try
            {
                // If a Bidding log already holds the current NewBid, that price has been tried and
                // the word runs again at once. Otherwise it waits PriceEffectTime seconds for the
                // new price to take effect, and the same delay is used when the check throws.
                if (ExistEffectiveOfferPricehHandle(this.autoBid, word))
                {
                    word.BidData.RunTime = DateTime.Now;
                }
                else
                {
                    word.BidData.RunTime = DateTime.Now.AddSeconds(CommonConfigManager.CommonConfig.PriceEffectTime);
                }

            }
            catch (Exception e)
            {
                LogHandlerService.DefaultLogger.WriteLog(e);
                word.BidData.RunTime = DateTime.Now.AddSeconds(CommonConfigManager.CommonConfig.PriceEffectTime);
            }
            // Queuing happens after the try block, so the word is queued even if the check failed.
            this.autoBid.ReAutoBidIntoQueue(word);
        }
        /// <summary>
        /// 是否存在上传成功的出价
        /// </summary>
        /// <param name="word">竞价词</param>
        /// <returns>是否存在</returns>
        private static bool ExistEffectiveOfferPricehHandle(AutoBid autoBid, AutoBidKeyword word)
        {
            // Prices match within 0.02, so a log at 1.50 matches a NewBid of 1.51. Only logs with
            // Bidding status count.
            var existOfferPrice = word.BidData.logs.Where(l => Math.Abs(l.Price - word.BidData.NewBid) < 0.02 && l.Status == (int)LogStatus.Bidding).LastOrDefault();
            if (existOfferPrice != null)//价格已存在，不需要再次生成出价时间
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 停止线程
        /// </summary>
        internal void Quit()
        {
            // Clearing the field is the only stop signal. Workers see it only at the top of their
            // loop, possibly after a 2-second idle sleep, so they can keep running briefly after
            // Quit returns.
            if (this.upload != null)
            {
                try
                {
                    //上传线程做完手上的上传后自行退出，中途终止会丢掉上传并卡住连接
                    this.upload = null;
                }
                catch (Exception e)
                {
                    LogHandlerService.DefaultLogger.WriteLog(e);
                }
            }
        }
    }
}
