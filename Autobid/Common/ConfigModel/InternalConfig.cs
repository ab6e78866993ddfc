/*
 * Holds the tunable values the auto-bidding engine reads at run time: bid intervals for fast,
 * normal and slow ranking, their float ranges, retry counts, concurrency and word limits, default
 * bid bounds, log timing and an update URL. CommonConfigManager builds one instance with built-in
 * defaults, then overrides any property whose key appears in internal.ini beside the executable.
 * Each static Key property returns the exact text that must stand left of '=' in that file, which
 * is always the property name followed by "Key". No range checks are made in this class.
 */
using System;

namespace VALNOTRA.Autobid.Common.ConfigModel
{
    /// <summary>
    /// 内部配置需向外暴露
    /// </summary>
    [Serializable]
    public class InternalConfig
    {
        /// <summary>
        /// 检查排名出价，工具出的价格不够时，强制出价到最大值。
        /// </summary>
        public int BidCheckTheReverse { get; set; }

        /// <summary>
        /// 采集价格出价日志，是二进制的，可以读取分析，定位问题。
        /// </summary>
        public int BidPrintDebugLog { get; set; }

        /// <summary>
        /// 保证cpc生效时间的最大值
        /// </summary>
        public int BidCPCEffectOfTime { get; set; }

        /// <summary>
        /// 检查计划重度操作后是否关掉了标记
        /// </summary>
        public int BidCheckPlanStatusTime { get; set; }

        /// <summary>
        /// 有复投需求的关键字复投速度。
        /// </summary>
        public int BidReviewTime { get; set; }

        /// <summary>
        /// 针对一些接口，限量取值，取不到就算了。
        /// </summary>
        public int AutoBidApiNoShowTryTimes { get; set; }

        /// <summary>
        /// 总体数量均衡，0：采集器优先、1：均衡，2：出价优先。
        /// </summary>
        public int BidCrawlerTotalEquilibrium { get; set; }

        /// <summary>
        /// 搜索推广。快速排名的出价间隔。单位秒。
        /// </summary>
        public int BidFast { get; set; }

        /// <summary>
        /// 搜索推广。普通排名的出价间隔。单位秒。
        /// </summary>
        public int BidNormal { get; set; }

        /// <summary>
        /// 搜索推广。稳定排名的出价间隔。单位秒。
        /// </summary>
        public int BidSlow { get; set; }

        /// <summary>
        /// 复投的出价速度。检测有复投任务列表。单位秒。
        /// </summary>
        public int BidReviewSpeed { get; set; }

        /// <summary>
        /// 真实环境压测
        /// </summary>
        public int BidIsLive { get; set; }

        /// <summary>
        /// 快速排名浮动范围
        /// </summary>
        public double BidFastMinPrecision { get; set; }

        /// <summary>
        /// 正常排名浮动范围
        /// </summary>
        public double BidNormalMinPrecision { get; set; }

        /// <summary>
        /// 稳定排名浮动范围
        /// </summary>
        public double BidSlowMinPrecision { get; set; }

        /// <summary>
        /// 数据列表显示现在出价与上次出价的不同
        /// </summary>
        public bool IsShowPriceChangeOnGrid { get; set; }

        /// <summary>
        /// 允许多少个任务并发执行
        /// </summary>
        public int MaxRunningTaskCount { get; set; }

        /// <summary>
        /// 允许单个任务设置的关键词数量
        /// </summary>
        public int MaxTaskWordsCount { get; set; }

        /// <summary>
        /// 调用接口获取排名一次性允许查询的最大词量
        /// </summary>
        public int MaxGetPositionWordsCount { get; set; }

        /// <summary>
        /// 获取排名时的重新尝试次数
        /// </summary>
        public int GetPositionTryTimes { get; set; }

        /// <summary>
        /// 软件自动登陆账户重新尝试次数
        /// </summary>
        public int AutoLoginTryTimes { get; set; }

        /// <summary>
        /// 软件自动登陆账户重新尝试间隔（秒）
        /// </summary>
        public int AutoLoginIntervalSeconds { get; set; }

        /// <summary>
        /// 默认最低出价限制
        /// </summary>
        public float DefaultMinBidLimit { get; set; }

        /// <summary>
        /// 默认最高出价限制
        /// </summary>
        public float DefaultMaxBidLimit { get; set; }

        /// <summary>
        /// 间隔多长时间刷新日志（秒）
        /// </summary>
        public int RefreshLogIntervalTime { get; set; }

        /// <summary>
        /// 间隔多长时间缓存日志（秒）
        /// </summary>
        public int SaveLogIntervalTime { get; set; }

        /// <summary>
        /// 允许日志中记录多少行
        /// </summary>
        public int LogControlCapacity { get; set; }

        /// <summary>
        /// 日志文件在存储多少天后被自动清理
        /// </summary>
        public int LogFileStayDays { get; set; }

        /// <summary>
        /// 软件更新程序自定义URL
        /// </summary>
        public string RedirectUpdateUrl { get; set; }

        /// <summary>
        /// Read as an integer; with no entry BidCheckTheReverse stays 1. A line such as
        /// BidCheckTheReverseKey = 0 sets it to 0, since both sides are trimmed.
        /// </summary>
        public static string BidCheckTheReverseKey
        {
            get { return "BidCheckTheReverseKey"; }
        }

        public static string BidPrintDebugLogKey
        {
            get { return "BidPrintDebugLogKey"; }
        }

        /// <summary>
        /// Read as an integer; absent, BidCPCEffectOfTime stays 20, the same number
        /// CommonConfig.PriceEffectTime starts with.
        /// </summary>
        public static string BidCPCEffectOfTimeKey
        {
            get { return "BidCPCEffectOfTimeKey"; }
        }

        public static string BidCheckPlanStatusTimeKey
        {
            get { return "BidCheckPlanStatusTimeKey"; }
        }

        /// <summary>
        /// Read as an integer; absent, BidReviewTime stays 60.
        /// </summary>
        public static string BidReviewTimeKey
        {
            get { return "BidReviewTimeKey"; }
        }

        public static string AutoBidApiNoShowTryTimesKey
        {
            get { return "AutoBidApiNoShowTryTimesKey"; }
        }

        /// <summary>
        /// Read as an integer; absent, BidCrawlerTotalEquilibrium stays 50.
        /// </summary>
        public static string BidCrawlerTotalEquilibriumKey
        {
            get { return "BidCrawlerTotalEquilibriumKey"; }
        }

        /// <summary>
        /// Read as whole seconds with Convert.ToInt32; default 3, against 4 for BidNormal and 5 for
        /// BidSlow. A value with a fractional part such as 2.5 throws, and every key checked after
        /// it keeps its default.
        /// </summary>
        public static string BidFastKey
        {
            get { return "BidFastKey"; }
        }

        public static string BidNormalKey
        {
            get { return "BidNormalKey"; }
        }

        public static string BidSlowKey
        {
            get { return "BidSlowKey"; }
        }

        public static string BidReviewSpeedKey
        {
            get { return "BidReviewSpeedKey"; }
        }

        public static string BidIsLiveKey
        {
            get { return "BidIsLiveKey"; }
        }

        public static string BidFastMinPrecisionKey
        {
            get { return "BidFastMinPrecisionKey"; }
        }

        public static string BidNormalMinPrecisionKey
        {
            get { return "BidNormalMinPrecisionKey"; }
        }

        public static string BidSlowMinPrecisionKey
        {
            get { return "BidSlowMinPrecisionKey"; }
        }

        /// <summary>
        /// Read with Convert.ToBoolean, which accepts only true or false in any letter case; a
        /// value such as 1 throws. The default is false. This is the last key checked, so any
        /// earlier failed conversion leaves it at false.
        /// </summary>
        public static string IsShowPriceChangeOnGridKey
        {
            get { return "IsShowPriceChangeOnGridKey"; }
        }

        /// <summary>
        /// Read as an integer; absent, the limit is 10 tasks at once.
        /// </summary>
        public static string MaxRunningTaskCountKey
        {
            get { return "MaxRunningTaskCountKey"; }
        }

        /// <summary>
        /// Read as an integer; the default is 50000 words per task, while one position query takes
        /// at most MaxGetPositionWordsCount words, default 500.
        /// </summary>
        public static string MaxTaskWordsCountKey
        {
            get { return "MaxTaskWordsCountKey"; }
        }

        public static string MaxGetPositionWordsCountKey
        {
            get { return "MaxGetPositionWordsCountKey"; }
        }

        /// <summary>
        /// Read as an integer; absent, position lookups allow 5 tries, the same default as
        /// AutoLoginTryTimes.
        /// </summary>
        public static string GetPositionTryTimesKey
        {
            get { return "GetPositionTryTimesKey"; }
        }

        public static string AutoLoginTryTimesKey
        {
            get { return "AutoLoginTryTimesKey"; }
        }

        /// <summary>
        /// Read as whole seconds; the default is 600, written as 10 * 60 in the loader.
        /// </summary>
        public static string AutoLoginIntervalSecondsKey
        {
            get { return "AutoLoginIntervalSecondsKey"; }
        }

        /// <summary>
        /// Read with Convert.ToSingle into a float; the default is 1, with the maximum limit
        /// defaulting to 999.
        /// </summary>
        public static string DefaultMinBidLimitKey
        {
            get { return "DefaultMinBidLimitKey"; }
        }

        public static string DefaultMaxBidLimitKey
        {
            get { return "DefaultMaxBidLimitKey"; }
        }

        /// <summary>
        /// Read as an integer number of seconds; defaults are 1 for refresh and 5 for
        /// SaveLogIntervalTime.
        /// </summary>
        public static string RefreshLogIntervalTimeKey
        {
            get { return "RefreshLogIntervalTimeKey"; }
        }

        public static string SaveLogIntervalTimeKey
        {
            get { return "SaveLogIntervalTimeKey"; }
        }

        /// <summary>
        /// Read as an integer; the default is 100 lines.
        /// </summary>
        public static string LogControlCapacityKey
        {
            get { return "LogControlCapacityKey"; }
        }

        public static string LogFileStayDaysKey
        {
            get { return "LogFileStayDaysKey"; }
        }

        /// <summary>
        /// Kept as the raw trimmed text with no conversion; the default is an empty string. A URL
        /// that contains '=' splits into more than two parts, and the file reader then ignores the
        /// whole line.
        /// </summary>
        public static string RedirectUpdateUrlKey
        {
            get { return "RedirectUpdateUrlKey"; }
        }
    }
}
