/*
 * Gives the rest of the program one shared, lazily built instance each of the general settings,
 * the shutdown settings and the internal settings, each guarded by a lock on its own type object.
 * General and shutdown settings start from fixed defaults and can be replaced through their
 * setters. Internal settings have no setter and are built once, from defaults overlaid with
 * key=value lines read from internal.ini beside the executable. RunAutoPowerOff starts a
 * background thread that polls the shutdown settings every minute. Inside a one-minute window
 * after the chosen time, it raises BeforePowerOffAction and then powers the machine off.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using VALNOTRA.Autobid.Common.ConfigModel;
using System.IO;
using VALNOTRA.Common;
using System.Windows.Forms;

namespace VALNOTRA.Autobid.Common.Common
{
    /// <summary>
    /// 配置管理器
    /// </summary>
    public static class CommonConfigManager
    {
        /// <summary>
        /// 常规配置
        /// </summary>
        private static CommonConfig _commonConfig = null;

        /// <summary>
        /// 常规配置
        /// </summary>
        public static CommonConfig CommonConfig
        {
            // Built on first read, not at type load; the lock keeps two threads from each creating
            // their own instance. Assigning null makes the next read rebuild the defaults.
            get
            {
                lock (typeof(CommonConfig))
                {
                    if (_commonConfig == null)
                    {
                        LoadCommonConfig();
                    }

                    return _commonConfig;
                }
            }
            set
            {
                lock (typeof(CommonConfig))
                {
                    _commonConfig = value;
                }
            }
        }

        /// <summary>
        /// 加载常规配置
        /// </summary>
        private static void LoadCommonConfig()
        {
            // Defaults only; unlike the internal settings, no file is consulted here.
            _commonConfig = new CommonConfig();
            _commonConfig.IsSkipAutoBidException = true;
            _commonConfig.PerformanceTimeRange = PerformanceTimeRange.Last7Day;
            _commonConfig.PriceEffectTime = 20;
            _commonConfig.PriceFallPercentage = 30;
        }

        /// <summary>
        /// 关机配置
        /// </summary>
        private static PowerOffConfig _powerOffConfig = null;

        /// <summary>
        /// 关机配置
        /// </summary>
        public static PowerOffConfig PowerOffConfig
        {
            // Read again on every pass of the power-off loop, so a config assigned through the
            // setter is used at the next one-minute check.
            get
            {
                lock (typeof(PowerOffConfig))
                {
                    if (_powerOffConfig == null)
                    {
                        LoadPowerOffConfig();
                    }

                    return _powerOffConfig;
                }
            }
            set
            {
                lock (typeof(PowerOffConfig))
                {
                    _powerOffConfig = value;
                }
            }
        }

        /// <summary>
        /// 加载关机配置
        /// </summary>
        private static void LoadPowerOffConfig()
        {
            _powerOffConfig = new PowerOffConfig();
            _powerOffConfig.IsTimerPowerOffEnabled = false;
            _powerOffConfig.IsSpecifiedPowerOffTime = false;
            // Computed once, when the defaults are built, so it lies one day after the first read
            // of PowerOffConfig, not one day after the timer is enabled.
            _powerOffConfig.SpecifiedPowerOffTime = DateTime.Now.AddDays(1);
        }

        /// <summary>
        /// 定时关机线程
        /// </summary>
        private static CustomThread powerOffThread = null;

        /// <summary>
        /// 执行定时关机
        /// </summary>
        public static void RunAutoPowerOff()
        {
            // Only one polling thread runs at a time: a call made while it is Running returns
            // without starting another. For any other status, a new thread replaces the reference.
            if (powerOffThread != null && powerOffThread.Status == CustomThreadStatus.Running)
            {
                return;
            }

            powerOffThread = CustomThread.Start("auto power off",
            () =>
            {
                // Each pass sleeps first, so nothing is checked in the first minute after the
                // call. The loop ends only through the break, when every condition below holds;
                // with the default settings the timer is disabled, so it just keeps polling.
                while (true)
                {
                    Thread.Sleep(60 * 1000);
                    PowerOffConfig config = PowerOffConfig;

                    if (config == null)
                    {
                        continue;
                    }

                    if (!config.IsTimerPowerOffEnabled)
                    {
                        continue;
                    }

                    if (!config.IsSpecifiedPowerOffTime)
                    {
                        continue;
                    }

                    DateTime now = DateTime.Now;

                    // The window is strictly after the chosen time and strictly less than one
                    // minute after it. With the time at 22:00:00, a check at 22:00:30 breaks out,
                    // while a check at exactly 22:00:00 or at 22:01:00 keeps waiting.
                    if (now <= config.SpecifiedPowerOffTime)
                    {
                        continue;
                    }

                    // A check that falls a minute or more past the chosen time keeps looping
                    // rather than shutting down.
                    if (now >= config.SpecifiedPowerOffTime.AddMinutes(1))
                    {
                        continue;
                    }

                    break;
                }
            },
            (arg) =>
            {
                // Receives the outcome of the polling work. The shutdown follows only a normal
                // exit from the loop, never cancellation or an exception.
                if (!arg.IsCancelled && arg.Exception == null)
                {
                    // Subscribers run first and synchronously, so their work is done before
                    // PowerOff is called. An exception thrown by a handler stops this callback
                    // before PowerOff.
                    if (BeforePowerOffAction != null)
                    {
                        BeforePowerOffAction.Invoke();
                    }
                    ShutDownManager.PowerOff();
                }
            });
        }

        /// <summary>
        /// 关机前的工作
        /// </summary>
        public static event Action BeforePowerOffAction;

        /// <summary>
        /// 内部配置文件名
        /// </summary>
        private static readonly string internalConfigFile = "internal.ini";

        /// <summary>
        /// 内部配置
        /// </summary>
        private static InternalConfig _internalConfig = null;

        /// <summary>
        /// 内部配置
        /// </summary>
        public static InternalConfig InternalConfig
        {
            // There is no setter: the instance is built once per process on first read, and later
            // edits to the file are not picked up.
            get
            {
                lock (typeof(InternalConfig))
                {
                    if (_internalConfig == null)
                    {
                        LoadInternalConfig();
                    }

                    return _internalConfig;
                }
            }
        }

        /// <summary>
        /// 加载内部配置
        /// </summary>
        private static void LoadInternalConfig()
        {
            // Every property gets a default first, so a missing file, a missing key or a failed
            // conversion still leaves a usable value.
            _internalConfig = new InternalConfig();
            _internalConfig.BidCheckTheReverse = 1;
            _internalConfig.BidPrintDebugLog = 0;
            _internalConfig.BidCPCEffectOfTime = 20;
            _internalConfig.BidCheckPlanStatusTime = 30;
            _internalConfig.BidReviewTime = 60;
            _internalConfig.AutoBidApiNoShowTryTimes = 1;
            _internalConfig.BidCrawlerTotalEquilibrium = 50;
            _internalConfig.BidFast = 3;
            _internalConfig.BidNormal = 4;
            _internalConfig.BidSlow = 5;
            _internalConfig.BidReviewSpeed = 1;
            _internalConfig.BidIsLive = 0;
            _internalConfig.BidFastMinPrecision = 1;
            _internalConfig.BidNormalMinPrecision = 0.5;
            _internalConfig.BidSlowMinPrecision = 0.25;
            _internalConfig.MaxRunningTaskCount = 10;
            _internalConfig.MaxTaskWordsCount = 50000;
            _internalConfig.MaxGetPositionWordsCount = 500;
            _internalConfig.GetPositionTryTimes = 5;
            _internalConfig.AutoLoginTryTimes = 5;
            // 10 * 60 = 600 seconds between automatic login attempts.
            _internalConfig.AutoLoginIntervalSeconds = 10 * 60;
            _internalConfig.DefaultMaxBidLimit = 999f;
            _internalConfig.DefaultMinBidLimit = 1f;
            _internalConfig.RefreshLogIntervalTime = 1;
            _internalConfig.SaveLogIntervalTime = 5;
            _internalConfig.LogControlCapacity = 100;
            _internalConfig.LogFileStayDays = 2;
            _internalConfig.RedirectUpdateUrl = string.Empty;
            _internalConfig.IsShowPriceChangeOnGrid = false;

            // Resolved against the application base directory, not the current working directory,
            // so the file must sit beside the executable.
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, internalConfigFile);
            Dictionary<string, string> keyValues = LoadInternalConfigFromFile(file);

            // All overrides share one try block. The first value that fails to convert throws and
            // the exception is logged; keys before it keep their file values, and keys checked
            // after it keep their defaults. For example, a bad BidFastKey leaves BidFast,
            // BidNormal, BidSlow and every later key at their defaults.
            try
            {
                // ContainsKey guards each lookup, so an absent key is skipped instead of throwing
                // KeyNotFoundException.
                if (keyValues.ContainsKey(InternalConfig.BidCheckTheReverseKey))
                {
                    _internalConfig.BidCheckTheReverse = Convert.ToInt32(keyValues[InternalConfig.BidCheckTheReverseKey]);
                }

                if (keyValues.ContainsKey(InternalConfig.BidPrintDebugLogKey))
                {
                    _internalConfig.BidPrintDebugLog = Convert.ToInt32(keyValues[InternalConfig.BidPrintDebugLogKey]);
                }

                if (keyValues.ContainsKey(InternalConfig.BidCPCEffectOfTimeKey))
                {
                    _internalConfig.BidCPCEffectOfTime = Convert.ToInt32(keyValues[InternalConfig.BidCPCEffectOfTimeKey]);
                }

                if (keyValues.ContainsKey(InternalConfig.BidCheckPlanStatusTimeKey))
                {
                    _internalConfig.BidCheckPlanStatusTime = Convert.ToInt32(keyValues[InternalConfig.BidCheckPlanStatusTimeKey]);
                }

                if (keyValues.ContainsKey(InternalConfig.BidReviewTimeKey))
                {
                    _internalConfig.BidReviewTime = Convert.ToInt32(keyValues[InternalConfig.BidReviewTimeKey]);
                }

                if (keyValues.ContainsKey(InternalConfig.AutoBidApiNoShowTryTimesKey))
                {
                    _internalConfig.AutoBidApiNoShowTryTimes = Convert.ToInt32(keyValues[InternalConfig.AutoBidApiNoShowTryTimesKey]);
                }

                if (keyValues.ContainsKey(InternalConfig.BidCrawlerTotalEquilibriumKey))
                {
                    _internalConfig.BidCrawlerTotalEquilibrium = Convert.ToInt32(keyValues[InternalConfig.BidCrawlerTotalEquilibriumKey]);
                }

                if (keyValues.ContainsKey(InternalConfig.BidFastKey))
                {
                    _internalConfig.BidFast = Convert.ToInt32(keyValues[InternalConfig.BidFastKey]);
                }

                if (keyValues.ContainsKey(InternalConfig.BidNormalKey))
                {
                    _internalConfig.BidNormal = Convert.ToInt32(keyValues[InternalConfig.BidNormalKey]);
                }

                if (keyValues.ContainsKey(InternalConfig.BidSlowKey))
                {
                    _internalConfig.BidSlow = Convert.ToInt32(keyValues[InternalConfig.BidSlowKey]);
                }

                if (keyValues.ContainsKey(InternalConfig.BidReviewSpeedKey))
                {
                    _internalConfig.BidReviewSpeed = Convert.ToInt32(keyValues[InternalConfig.BidReviewSpeedKey]);
                }

                if (keyValues.ContainsKey(InternalConfig.BidIsLiveKey))
                {
                    _internalConfig.BidIsLive = Convert.ToInt32(keyValues[InternalConfig.BidIsLiveKey]);
                }

                if (keyValues.ContainsKey(InternalConfig.BidFastMinPrecisionKey))
                {
                    // Doubles and the float limits below are parsed with the current culture, so
                    // their decimal separator must match the machine's setting.
                    _internalConfig.BidFastMinPrecision = Convert.ToDouble(keyValues[InternalConfig.BidFastMinPrecisionKey]);
                }

                if (keyValues.ContainsKey(InternalConfig.BidNormalMinPrecisionKey))
                {
                    _internalConfig.BidNormalMinPrecision = Convert.ToDouble(keyValues[InternalConfig.BidNormalMinPrecisionKey]);
                }

                if (keyValues.ContainsKey(InternalConfig.BidSlowMinPrecisionKey))
                {
                    _internalConfig.BidSlowMinPrecision = Convert.ToDouble(keyValues[InternalConfig.BidSlowMinPrecisionKey]);
                }

                if (keyValues.ContainsKey(InternalConfig.MaxRunningTaskCountKey))
                {
                    _internalConfig.MaxRunningTaskCount = Convert.ToInt32(keyValues[InternalConfig.MaxRunningTaskCountKey]);
                }

                if (keyValues.ContainsKey(InternalConfig.MaxTaskWordsCountKey))
                {
                    _internalConfig.MaxTaskWordsCount = Convert.ToInt32(keyValues[InternalConfig.MaxTaskWordsCountKey]);
                }

                if (keyValues.ContainsKey(InternalConfig.MaxGetPositionWordsCountKey))
                {
                    _internalConfig.MaxGetPositionWordsCount = Convert.ToInt32(keyValues[InternalConfig.MaxGetPositionWordsCountKey]);
                }

                if (keyValues.ContainsKey(InternalConfig.GetPositionTryTimesKey))
                {
                    _internalConfig.GetPositionTryTimes = Convert.ToInt32(keyValues[InternalConfig.GetPositionTryTimesKey]);
                }

                if (keyValues.ContainsKey(InternalConfig.AutoLoginTryTimesKey))
                {
                    _internalConfig.AutoLoginTryTimes = Convert.ToInt32(keyValues[InternalConfig.AutoLoginTryTimesKey]);
                }

                if (keyValues.ContainsKey(InternalConfig.AutoLoginIntervalSecondsKey))
                {
                    _internalConfig.AutoLoginIntervalSeconds = Convert.ToInt32(keyValues[InternalConfig.AutoLoginIntervalSecondsKey]);
                }

                if (keyValues.ContainsKey(InternalConfig.DefaultMinBidLimitKey))
                {
                    _internalConfig.DefaultMinBidLimit = Convert.ToSingle(keyValues[InternalConfig.DefaultMinBidLimitKey]);
                }

                if (keyValues.ContainsKey(InternalConfig.DefaultMaxBidLimitKey))
                {
                    _internalConfig.DefaultMaxBidLimit = Convert.ToSingle(keyValues[InternalConfig.DefaultMaxBidLimitKey]);
                }

                if (keyValues.ContainsKey(InternalConfig.RefreshLogIntervalTimeKey))
                {
                    _internalConfig.RefreshLogIntervalTime = Convert.ToInt32(keyValues[InternalConfig.RefreshLogIntervalTimeKey]);
                }

                if (keyValues.ContainsKey(InternalConfig.SaveLogIntervalTimeKey))
                {
                    _internalConfig.SaveLogIntervalTime = Convert.ToInt32(keyValues[InternalConfig.SaveLogIntervalTimeKey]);
                }

                if (keyValues.ContainsKey(InternalConfig.LogControlCapacityKey))
                {
                    _internalConfig.LogControlCapacity = Convert.ToInt32(keyValues[InternalConfig.LogControlCapacityKey]);
                }

                if (keyValues.ContainsKey(InternalConfig.LogFileStayDaysKey))
                {
                    _internalConfig.LogFileStayDays = Convert.ToInt32(keyValues[InternalConfig.LogFileStayDaysKey]);
                }

                if (keyValues.ContainsKey(InternalConfig.RedirectUpdateUrlKey))
                {
                    // The only value taken as text without conversion, so this key can never
                    // throw.
                    _internalConfig.RedirectUpdateUrl = keyValues[InternalConfig.RedirectUpdateUrlKey];
                }

                if (keyValues.ContainsKey(InternalConfig.IsShowPriceChangeOnGridKey))
                {
                    _internalConfig.IsShowPriceChangeOnGrid = Convert.ToBoolean(keyValues[InternalConfig.IsShowPriceChangeOnGridKey]);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown, so the InternalConfig getter always returns an
                // instance.
                LogHandlerService.DefaultLogger.WriteLog(ex);
            }
        }

        /// <summary>
        /// 从文件中加载内部配置
        /// </summary>
        /// <param name="file">文件路径和文件名</param>
        /// <returns>内部配置</returns>
        private static Dictionary<string, string> LoadInternalConfigFromFile(string file)
        {
            // Returned even when the file is absent or unreadable, so the caller never gets null
            // and only has to check keys.
            Dictionary<string, string> keyValues = new Dictionary<string, string>();

            try
            {
                if (File.Exists(file))
                {
                    using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
                    {
                        // Decoded as GB2312, so a file saved in another encoding with non-ASCII
                        // text in a value may decode wrongly.
                        using (StreamReader reader = new StreamReader(fs, Encoding.GetEncoding("GB2312")))
                        {
                            while (!reader.EndOfStream)
                            {
                                string line = reader.ReadLine();

                                if (!string.IsNullOrEmpty(line))
                                {
                                    // Splits on every '='. For example, 'BidFastKey = 6' becomes
                                    // 'BidFastKey ' and ' 6', which are trimmed below to
                                    // BidFastKey and 6.
                                    string[] parts = line.Split(new char[] { '=' });

                                    // Any line without exactly one '=' is ignored whole, including
                                    // values that themselves contain '='.
                                    if (parts.Length == 2)
                                    {
                                        string key = parts[0].Trim();
                                        string value = parts[1].Trim();

                                        // Empty keys or values are dropped. For a repeated key the
                                        // first line wins, and later ones are skipped rather than
                                        // making Add throw.
                                        if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value) && !keyValues.ContainsKey(key))
                                        {
                                            keyValues.Add(key, value);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A read error is logged, and the entries parsed before it are still returned.
                LogHandlerService.DefaultLogger.WriteLog(ex);
            }

            return keyValues;
        }
    }
}
