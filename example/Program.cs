// The back end's whole flow, played as its front end plays it, against the stand-in for Baidu's servers
// (stubs/, started first: mono stubs/bin/Release/net48/BaiduStandIn.exe http://127.0.0.1:18080/).
// It adds the stand-in's account, logs in, downloads and stores the material, then runs two auto-bid tasks
// to their end (one in this machine's region, ranked from the result page; one in another province, ranked
// through the rank API), saves their results and logs, and cancels a third task. Every step prints its result.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading;
using VALNOTRA.Ajax.Supplier;
using VALNOTRA.Ajax.Supplier.AjaxModel;
using VALNOTRA.Autobid.Common;
using VALNOTRA.Autobid.Common.Common;
using VALNOTRA.Autobid.Common.ConfigModel;
using VALNOTRA.Autobid.Common.Cookie;
using VALNOTRA.Autobid.Common.KeywordModel;
using VALNOTRA.Autobid.Common.TaskModel;
using VALNOTRA.AutoBid.Engine;
using VALNOTRA.Common;
using VALNOTRA.MaterialDataAccess;

namespace VALNOTRA.AutoBid.Example
{
    /// <summary>
    /// Main runs its numbered steps in order on one thread and hands each auto-bid task to
    /// AutoBidPool, whose events report progress back through the handlers subscribed in step 4.
    /// The two static dictionaries, both keyed by task Id, link the waiting side to those handlers:
    /// CreateTask must run before Start so that the task's event exists, and Start must store the
    /// word list before the pool begins so that OnPlanCompleted can read it. Run and the cancel
    /// step block on that event until OnPlanCompleted or the PlanCaneled handler sets it, or until
    /// their timeout passes. The process exits with 0 after the last step, or with 1 through Fail.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The account id used for login, the material store, the tasks and every log line; step 2
        /// saves an account under this id and then looks it up with Single.
        /// </summary>
        const long AccountId = 6300001;
        /// <summary>
        /// The plan whose stored keywords feed all three tasks and the final comparison of bids.
        /// </summary>
        const long PlanId = 1001;
        /// <summary>
        /// One event per task, created unset in CreateTask; OnPlanCompleted or the PlanCaneled
        /// handler sets it, and Run and step 6 wait on it.
        /// </summary>
        static readonly Dictionary<int, ManualResetEvent> ended = new Dictionary<int, ManualResetEvent>();
        /// <summary>
        /// Holds the very list each task was started with, so OnPlanCompleted saves and prints the
        /// results the pool wrote into those AutoBidKeyword objects.
        /// </summary>
        static readonly Dictionary<int, List<AutoBidKeyword>> running = new Dictionary<int, List<AutoBidKeyword>>();

        public static int Main()
        {
            // 1. settings
            Step("1. settings");
            // Prints every appSettings key with its value, so a run's log shows the configuration
            // it used.
            foreach (string key in ConfigurationManager.AppSettings.AllKeys)
            {
                Console.WriteLine("   {0} = {1}", key, ConfigurationManager.AppSettings[key]);
            }
            // InternalConfig is only printed here; the program changes nothing in it.
            InternalConfig internalConfig = CommonConfigManager.InternalConfig;
            Console.WriteLine("   InternalConfig: BidCrawlerTotalEquilibrium={0} BidCheckPlanStatusTime={1}s BidFast={2} BidFastMinPrecision={3} BidCheckTheReverse={4}",
                internalConfig.BidCrawlerTotalEquilibrium, internalConfig.BidCheckPlanStatusTime, internalConfig.BidFast, internalConfig.BidFastMinPrecision, internalConfig.BidCheckTheReverse);
            // the stand-in shows a new bid at once, so the front end's "price takes effect after" setting can be short
            CommonConfigManager.CommonConfig.PriceEffectTime = 2;
            Console.WriteLine("   CommonConfig: PriceEffectTime={0}s IsSkipAutoBidException={1}", CommonConfigManager.CommonConfig.PriceEffectTime, CommonConfigManager.CommonConfig.IsSkipAutoBidException);
            // this machine is in Beijing, as the front end finds out and tells the library
            VALNOTRARegion.CurrentRegion = CommonCenter.GetVALNOTRARegionById(1000, 0);
            Console.WriteLine("   CurrentRegion = {0} (api {1}, ajax {2})", VALNOTRARegion.CurrentRegion.Name, VALNOTRARegion.CurrentRegion.ApiId, VALNOTRARegion.CurrentRegion.AjaxId);

            // 2. account and login
            Step("2. account and login");
            var newAccount = new VALNOTRAAccountData
            {
                ID = AccountId, Name = "standin_user", Password = "standin-Pass1", Token = "", Mobile = "",
                AccountType = AccountType.Normal, AccountDomains = new[] { "www.own-flowers.example" }, RegionTarget = new int[0]
            };
            // The account must be saved before LocalAccounts is read, or the Single below finds no
            // match and throws.
            Console.WriteLine("   ISystemDataDal.SaveBaiduTuiguangUser: {0}", DataAccessFactory.GetISystemDataDal().SaveBaiduTuiguangUser(newAccount));
            List<VALNOTRAAccountData> accounts = AccountCacheManager.LocalAccounts;
            Console.WriteLine("   AccountCacheManager.LocalAccounts: {0}", string.Join(", ", accounts.Select(a => a.ID + " " + a.Name + " [" + string.Join(",", a.AccountDomains) + "]")));
            // Single throws when the id matches no account or more than one, so an account saved
            // twice under AccountId stops the run here.
            VALNOTRAAccountData account = accounts.Single(a => a.ID == AccountId);
            // Login runs apart from this thread: the loop below checks the cookie every 200 ms, at
            // most 100 times (20 s), and stops as soon as it is filled.
            CookieManager.AutoLoadCookie(accounts);
            BaiduAccountCookie cookie = CookieManager.GetCookie(AccountId);
            for (int i = 0; i < 100 && string.IsNullOrEmpty(cookie.Cookie); i++) Thread.Sleep(200);
            Console.WriteLine("   CookieManager cookie: {0}, valid: {1}", cookie.Cookie, cookie.CheckCookie());
            // An empty cookie after the wait means login failed, so Main stops with exit code 1
            // before any material request.
            if (string.IsNullOrEmpty(cookie.Cookie)) return Fail("no login; is the stand-in running on 127.0.0.1:18080?");

            // 3. material
            Step("3. material");
            IAjaxService ajax = AjaxServiceFactory.GetIAjaxService();
            ISyncMaterialDal sync = DataAccessFactory.GetISyncMaterialDal();
            // The plan list is fetched first, and the stored plans are deleted before the loop
            // saves each downloaded plan.
            List<PlanEntity> allPlans = ajax.GetAllPlans(AccountId, cookie.Cookie, PerformanceTimeRange.All);
            sync.DelAllPlan(AccountId);
            foreach (PlanEntity plan in allPlans)
            {
                // Fresh lists for each plan, because DownloadBaiduTuiguangMaterial fills them
                // through ref and the saves below take exactly one plan's rows.
                List<PlanEntity> plans = new List<PlanEntity>();
                List<UnitEntity> units = new List<UnitEntity>();
                List<KeywordEntity> keywords = new List<KeywordEntity>();
                ajax.DownloadBaiduTuiguangMaterial(AccountId, cookie.Cookie, plan.PlanId, PerformanceTimeRange.All, ref plans, ref units, ref keywords);
                sync.SavePlan(AccountId, plans);
                sync.SaveUnit(AccountId, plan.PlanId, units);
                sync.SaveKeywords(AccountId, keywords);
                Console.WriteLine("   downloaded plan {0} {1}: {2} units, {3} keywords", plan.PlanId, plan.PlanName, units.Count, keywords.Count);
            }
            List<MonitorFolderEntity> folders = ajax.GetMonitorFolder(AccountId, cookie.Cookie);
            // Monitor folders follow the same order as plans: the stored ones are deleted, then
            // the downloaded ones are saved.
            sync.DelMonitorFolder(AccountId);
            sync.SaveMonitorFolder(AccountId, folders);
            IMaterialDal material = DataAccessFactory.GetIMaterialDal();
            Console.WriteLine("   stored: {0} plans, {1} units, {2} keywords, {3} monitor folders", material.GetAllPlan(AccountId).Count,
                material.GetAllUnit(AccountId).Count, material.GetAllKeyword(AccountId).Count, material.GetMonitorFolders(AccountId).Count);
            // These stored keywords, read back from the local material, are the words that
            // CreateTask attaches to each of the three tasks.
            List<VALNOTRAWordData> planWords = material.GetKeywordByCondition(AccountId, new List<long> { PlanId }, null);
            foreach (var w in planWords)
            {
                Console.WriteLine("   plan {0} keyword {1} {2}: bid {3}, status {4}, match {5}", w.PlanID, w.ID, w.Name, w.Price, w.Status, w.MatchType);
            }

            // 4. + 5. two tasks run to their end
            AutoBidPool.PlanLog += (task, msg) => Console.WriteLine("   [{0}] {1}", task.Name, msg);
            AutoBidPool.WordChanged += (task, w) => Console.WriteLine("   [{0}] WordChanged {1}: bid {2}, position {3}", task.Name, w.Name, w.BidData.BidPric, Position(w.BidData.PositionType, w.BidData.CurrentPosition));
            AutoBidPool.WordCompleted += (task, w) => Console.WriteLine("   [{0}] WordCompleted {1}: {2} {3}", task.Name, w.Name, w.BidData.Status, w.BidData.DetailInfoCode);
            AutoBidPool.PlanCompleted += OnPlanCompleted;
            // A cancelled task sets its event here, because OnPlanCompleted is not called for it.
            AutoBidPool.PlanCaneled += task => { Console.WriteLine("   [{0}] PlanCaneled", task.Name); ended[task.Id].Set(); };

            // The region api id 1000 equals the one passed for CurrentRegion in step 1, so this
            // task counts as being in this machine's region; it aims for left position 2 with a
            // ceiling of 5.
            var local = CreateTask("北京任务", 1000, 2, 5f, planWords);   // Beijing, this machine's region: ranks from the result page
            // Run blocks for up to 240 s, so the second task starts only after the first completes
            // or times out.
            Run(local, account, 240);
            var other = CreateTask("上海任务", 2000, 1, 4f, planWords);   // Shanghai, another province: ranks from the rank API
            Run(other, account, 240);

            // 6. a third task, cancelled while it runs
            var third = CreateTask("取消任务", 1000, 3, 5f, planWords);
            Step("6. task " + third.Id + " " + third.Name + ": start, then AutoBidPool.QuitBid");
            List<AutoBidKeyword> thirdWords = Start(third, account);
            // Waits up to 30 s until any word reports BidData.Running, so QuitBid reaches a task
            // that is already bidding.
            if (!SpinWait.SpinUntil(() => thirdWords.Any(w => w.BidData.Running), 30000)) return Fail("the third task did not start");
            AutoBidPool.QuitBid(third);
            // WaitOne returns false after 30 s without PlanCaneled; the line below then prints NOT
            // raised and the program continues.
            bool cancelled = ended[third.Id].WaitOne(30000);
            Console.WriteLine("   PlanCaneled {0}; words: {1}", cancelled ? "raised" : "NOT raised", string.Join(", ", thirdWords.Select(w => w.Name + " " + w.BidData.Status)));

            // the stand-in holds the uploaded bids
            Step("bids on the stand-in");
            List<PlanEntity> p2 = new List<PlanEntity>();
            List<UnitEntity> u2 = new List<UnitEntity>();
            List<KeywordEntity> k2 = new List<KeywordEntity>();
            // The plan is downloaded again after the tasks, so the server's current bids can be
            // set beside the prices stored locally.
            ajax.DownloadBaiduTuiguangMaterial(AccountId, cookie.Cookie, PlanId, PerformanceTimeRange.All, ref p2, ref u2, ref k2);
            // Keyed by keyword id, so the lookup below throws KeyNotFoundException for any keyword
            // the server returns that is not stored locally.
            var stored = material.GetKeywordByCondition(AccountId, new List<long> { PlanId }, null).ToDictionary(w => w.ID, w => w.Price);
            foreach (KeywordEntity k in k2)
            {
                Console.WriteLine("   {0} {1}: stand-in bid {2}, local bid {3}", k.KeywordId, k.KeywordName, k.Bid, stored[k.KeywordId]);
            }
            Console.WriteLine("done");
            return 0;
        }

        static AutoBidTask CreateTask(string name, int regionApiId, int leftPosition, float leftMaxBid, List<VALNOTRAWordData> words)
        {
            ITaskDal taskDal = DataAccessFactory.GetITaskDal();
            // The task returned by SaveTask is used from here on, since its Id keys the task's
            // keywords, the ended event and the running list.
            var task = taskDal.SaveTask(new AutoBidTask
            {
                Name = name, AccountId = AccountId, CreateTime = DateTime.Now, BidSpeed = BidSpeed.Fast, BidDevice = BidDevice.PC,
                RegionParentApiId = regionApiId, LeftDesiredPosition = leftPosition, LeftMaxBid = leftMaxBid,
                StrategyOverlimitedPrice = StrategyOverlimitedPrice.CeilingPrice, StrategyReachedPosition = StrategyReachedPosition.NoSkip
            });
            taskDal.TaskAddKeyword(task.Id, AccountId, words.Select(w => new AutoBidKeyword { TaskId = task.Id, KeywordId = w.ID, Keyword = w }));
            // RegionChildAjaxId is not set in the task above, so the region shown is whatever that
            // property defaults to together with the parent api id.
            VALNOTRARegion region = CommonCenter.GetVALNOTRARegionById(task.RegionParentApiId, task.RegionChildAjaxId);
            Step(string.Format("4. task {0} {1}: region {2} ({3}), left position {4}, ceiling {5}, {6} keywords", task.Id, task.Name, region.Name,
                region.ApiId == VALNOTRARegion.CurrentRegion.ApiId ? "this machine's region" : "another region", leftPosition, leftMaxBid, taskDal.GetTaskKeyword(task.Id, AccountId).Count()));
            // The event exists before Start is called, so the handlers that look up ended[task.Id]
            // can always find it.
            ended[task.Id] = new ManualResetEvent(false);
            return task;
        }

        static List<AutoBidKeyword> Start(AutoBidTask task, VALNOTRAAccountData account)
        {
            // The words are read back from the task store, not taken from the list given to
            // CreateTask, so the task runs on what TaskAddKeyword saved.
            List<AutoBidKeyword> words = DataAccessFactory.GetITaskDal().GetTaskKeyword(task.Id, AccountId).ToList();
            // Stored before AutoBidPool.Start, so a PlanCompleted raised early still finds the
            // list.
            running[task.Id] = words;
            task.StartAutoBid(words);
            AutoBidPool.Start(task, words, account);
            return words;
        }

        static void Run(AutoBidTask task, VALNOTRAAccountData account, int seconds)
        {
            Step("5. task " + task.Id + " " + task.Name + ": StartAutoBid + AutoBidPool.Start");
            Start(task, account);
            // A timeout is only reported; the run goes on to the next step without cancelling the
            // task.
            if (!ended[task.Id].WaitOne(seconds * 1000))
            {
                Console.WriteLine("   task {0} did NOT complete in {1} s", task.Name, seconds);
            }
        }

        /// <summary>The task ends: its totals, keyword results and bid logs are saved, then shown.</summary>
        static void OnPlanCompleted(AutoBidTask task)
        {
            // This works only for tasks started through Start, because it reads running[task.Id].
            List<AutoBidKeyword> words = running[task.Id];
            // EndAutoBid is called before task.Summary is read and saved below.
            task.EndAutoBid();
            ITaskDal taskDal = DataAccessFactory.GetITaskDal();
            taskDal.SaveAutoBidSummary(AccountId, task.Id, new[] { task.Summary });
            taskDal.UpdateKeywords(AccountId, task.Id, words);
            DataAccessFactory.GetITaskLogDal().SaveAutoBidLog(AccountId, task.Id, words.SelectMany(w => w.BidData.logs));
            var s = task.Summary;
            Console.WriteLine("   [{0}] PlanCompleted; saved {1} summary, {2} keyword results, {3} bid logs", task.Name,
                taskDal.GetTaskAutoBidSummary(AccountId, task.Id).Count(), words.Count, words.Sum(w => w.BidData.logs.Count));
            Console.WriteLine("   {0} words: price up {1} / down {2} / same {3}, position up {4} / down {5} / same {6}, total bid {7} -> {8}",
                s.WordTotalCount, s.UpPriceCount, s.DownPriceCount, s.SamePriceCount, s.UpPositionCount, s.DownPositionCount, s.SamePositionCount, s.OriginalTotalPrice, s.CurrentTotalPrice);
            Console.WriteLine("   {0,-6} {1,8} {2,8} {3,8} {4,8}  {5}", "keyword", "old bid", "new bid", "before", "after", "status");
            foreach (AutoBidKeyword w in words)
            {
                Console.WriteLine("   {0,-6} {1,8} {2,8} {3,8} {4,8}  {5} {6} {7}", w.Name, w.BidData.OriginalBid, w.Keyword.Price,
                    Position(w.PcOriginalPositionType, w.PcOriginalPosition), Position(w.PcCurrentPositionType, w.PcCurrentPosition),
                    w.BidData.Status, w.BidData.DetailInfoCode, w.BidData.DetailInfoMsg);
            }
            // The event is set last, so Run returns only after the results are saved and printed.
            ended[task.Id].Set();
        }

        static string Position(int type, int position)
        {
            // A position of 0 or less, or of PositionValue.NoShow or more, counts as not shown.
            if (position <= 0 || position >= PositionValue.NoShow) return "无展现";
            // Positions above 10 are the right column, counted from 11: position 13 gives 右3.
            // Otherwise type 2 gives 顶 and any other type gives 左, so position 2 of type 2 gives
            // 顶2.
            return position > 10 ? "右" + (position - 10) : (type == 2 ? "顶" : "左") + position;
        }

        static void Step(string text)
        {
            // The blank line sets each step's output apart from the step before.
            Console.WriteLine();
            Console.WriteLine("== " + text);
        }

        static int Fail(string text)
        {
            Console.WriteLine("FAILED: " + text);
            // Main returns this value as the process exit code.
            return 1;
        }
    }
}
