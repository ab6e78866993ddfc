/*
 * Keeps one BaiduAccountCookie per account ID in a static dictionary, with lookups, changes and
 * the account-cache read taken under one shared lock. AutoLoadCookie seeds the dictionary from the
 * given accounts and starts an endless background thread that walks the cached local accounts,
 * creates missing cookies, auto-refreshes each and raises AfterRefreshCookie. EnsureCookie falls
 * back to ManualLogin, a modal login dialog, when a cookie fails its check, and stores the cookie
 * only once that login succeeds. AddAccount and RefreshAccountCookie start one-off background
 * refreshes for a single account; AutoLoadCookie clears the dictionary, so entries added before it
 * are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using VALNOTRA.Common;
using VALNOTRA.Autobid.Common.ConfigModel;
using VALNOTRA.Autobid.Common.Common;
using VALNOTRA.BaiduLogin;
using System.Windows.Forms;

namespace VALNOTRA.Autobid.Common.Cookie
{
    public static class CookieManager
    {
        /// <summary>
        /// 刷新cookie后回调函数
        /// </summary>
        public static event Action<BaiduAccountCookie> AfterRefreshCookie;

        /// <summary>
        /// Keyed by account ID; the accessors below take locker around each lookup or change.
        /// </summary>
        private static readonly IDictionary<long, BaiduAccountCookie> _dicCookies = new Dictionary<long, BaiduAccountCookie>();

        /// <summary>
        /// 自动登录定时刷新cookie线程
        /// </summary>
        private static Thread autoRefreshThread = null;

        private static object locker = new object();

        public static void AutoLoadCookie(List<VALNOTRAAccountData> accounts)
        {
            _dicCookies.Clear();
            accounts.ForEach((acc)=>
            {
                BaiduAccountCookie cookie = new BaiduAccountCookie(acc);
                SetCookie(acc.ID, cookie);

            });
            // The loop runs for the process lifetime: one pass over all accounts, then a sleep of
            // the configured interval.
            autoRefreshThread = new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        // Reads AccountCacheManager.LocalAccounts on every pass rather than the
                        // list passed in, so accounts added to the cache later get a cookie on the
                        // next pass.
                        var lstAcc = GetAccounts();
                        foreach (var item in lstAcc)
                        {
                            BaiduAccountCookie cookie = GetCookie(item.ID);
                            // Accounts not yet in the dictionary, for example ones removed by
                            // RemoveAccount but still cached, get a fresh cookie that is stored
                            // before refreshing.
                            if (cookie == null)
                            {
                                cookie = new BaiduAccountCookie(item);
                                SetCookie(item.ID, cookie);
                            }
                            if (cookie != null)
                            {
                                cookie.AutoRefresh();
                                if (AfterRefreshCookie != null)
                                {
                                    AfterRefreshCookie(cookie);
                                }
                            }
                            // Spaces refreshes 500 ms apart; with 10 accounts a pass takes at
                            // least 5 seconds plus each account's refresh time.
                            Thread.Sleep(500);
                        }

                    }
                    catch (Exception ex)
                    {
                        LogHandlerService.DefaultLogger.WriteLog(ex);
                    }
                    // The interval is configured in seconds; 300 becomes 300000 ms of sleep
                    // between passes.
                    Thread.Sleep(CommonConfigManager.InternalConfig.AutoLoginIntervalSeconds * 1000);
                }
            });
            autoRefreshThread.Name = "refresh cookies";
            // Background thread, so it does not keep the process alive once the foreground threads
            // end.
            autoRefreshThread.IsBackground = true;
            autoRefreshThread.Start();
        }

        private static List<VALNOTRAAccountData> GetAccounts()
        {
            List<VALNOTRAAccountData> accounts;
            // Takes the same lock as the dictionary around reading the account cache.
            lock (locker)
            {
                accounts = AccountCacheManager.LocalAccounts;
            }
            return accounts;
        }

        public static BaiduAccountCookie GetCookie(long accountId)
        {
            // The existence check and the read happen under one lock, so a concurrent
            // RemoveAccount cannot remove the entry between them.
            lock (locker)
            {
                if (_dicCookies.ContainsKey(accountId))
                {
                    return _dicCookies[accountId];
                }
            }
            return null;
        }
        /// <summary>
        /// Overwrites an existing entry or adds a new one, so the latest cookie object stored for
        /// an ID replaces any earlier one.
        /// </summary>
        private static void SetCookie(long accountId, BaiduAccountCookie accountCookie)
        {
            lock (locker)
            {
                if (_dicCookies.ContainsKey(accountId))
                {
                    _dicCookies[accountId] = accountCookie;
                }
                else
                {
                    _dicCookies.Add(accountId, accountCookie);
                }
            }
        }

        /// <summary>
        /// Shows a modal login form prefilled from the cookie and owned by
        /// CommonCenter.AppMainForm. When mainControl is given and the call comes from another
        /// thread, Invoke runs ShowDialog on that control's thread and blocks until the dialog
        /// closes. Returns true only when the form yields a non-empty cookie, after copying the
        /// cookie, mobile and password back and raising AfterRefreshCookie.
        /// </summary>
        public static bool ManualLogin(BaiduAccountCookie cookie, Control mainControl = null)
        {
            using (BaiduTuiguangLogin loginForm = new BaiduTuiguangLogin(cookie.Name, cookie.Password, cookie.Account.Mobile, true))
            {
                if (mainControl != null && mainControl.InvokeRequired)
                {
                    mainControl.Invoke(new Action(
                        () =>
                        {
                            loginForm.ShowDialog(CommonCenter.AppMainForm);
                        })
                        );
                }
                else
                {
                    loginForm.ShowDialog(CommonCenter.AppMainForm);
                }
                // A null or empty cookie means the login did not complete; the cookie object is
                // left unchanged and false is returned.
                if (!string.IsNullOrEmpty(loginForm.Cookie))
                {
                    cookie.Cookie = loginForm.Cookie;
                    cookie.Account.Mobile = loginForm.Mobile;
                    cookie.Account.Password = loginForm.BaiduAccount.AccountPsd;
                    if (AfterRefreshCookie != null)
                    {
                        AfterRefreshCookie(cookie);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the cached cookie or builds a new one. A cookie that passes CheckCookie returns
        /// true without being stored; only one obtained through a successful ManualLogin is added
        /// with SetCookie. The dialog is opened on the calling thread.
        /// </summary>
        public static bool EnsureCookie(VALNOTRAAccountData account)
        {
            BaiduAccountCookie cookie = GetCookie(account.ID);
            if (cookie == null)
            {
                cookie = new BaiduAccountCookie(account);
            }
            if (!cookie.CheckCookie())
            {
                if (ManualLogin(cookie))
                {
                    SetCookie(account.ID, cookie);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same flow as the overload above, but passes mainControl so the login dialog can be shown
        /// on that control's thread when called from a worker thread.
        /// </summary>
        public static bool EnsureCookie(VALNOTRAAccountData account, Control mainControl)
        {
            BaiduAccountCookie cookie = GetCookie(account.ID);
            if (cookie == null)
            {
                cookie = new BaiduAccountCookie(account);
            }
            if (!cookie.CheckCookie())
            {
                if (ManualLogin(cookie, mainControl))
                {
                    SetCookie(account.ID, cookie);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 总有一个可用的Cookie，否则返回false，需要暂停任务
        /// </summary>
        /// <param name="currentId"></param>
        /// <returns></returns>
        public static bool CheckAnyCookieValid(long currentId)
        {
            // Keys are copied under the lock so CheckCookie runs outside it; an entry removed
            // meanwhile comes back null from GetCookie and is skipped. Returns false when the
            // dictionary is empty.
            IEnumerable<long> accountIds;
            lock (locker)
            {
                accountIds = _dicCookies.Keys.ToList();
            }
            foreach (var item in accountIds)
            {
                BaiduAccountCookie cookie = GetCookie(item);
                if (cookie != null && cookie.CheckCookie())
                {
                    return true;
                }
            }
            return false;
        }

        public static void ChangeAccountSpeedStatus(VALNOTRAAccountData account)
        {
            // Only accounts already in the dictionary are refreshed in the crawler service; others
            // are ignored.
            lock (locker)
            {
                if (_dicCookies.ContainsKey(account.ID))
                {
                    _dicCookies[account.ID].RefreshCookieInCrawlerService();
                }
            }
        }

        public static void RemoveAccount(VALNOTRAAccountData account)
        {
            lock (locker)
            {
                if (_dicCookies.ContainsKey(account.ID))
                {
                    // The cookie is released before its entry is removed; unknown accounts are
                    // ignored.
                    _dicCookies[account.ID].ReleaseCookie();
                    _dicCookies.Remove(account.ID);
                }
            }
        }

        public static void AddAccount(VALNOTRAAccountData account)
        {
            lock (locker)
            {
                // An existing cookie is kept, but a refresh thread starts either way, so calling
                // AddAccount twice refreshes the same cookie twice.
                if (!_dicCookies.ContainsKey(account.ID))
                {
                    _dicCookies.Add(account.ID, new BaiduAccountCookie(account));
                }
                BaiduAccountCookie cookieObj = _dicCookies[account.ID];
                // The thread is started while holding locker, but AutoRefresh runs on it outside
                // the lock; failures are only logged.
                Thread refreshThread = new Thread(() =>
                {
                    try
                    {
                        cookieObj.AutoRefresh();
                        if (AfterRefreshCookie != null)
                        {
                            AfterRefreshCookie(cookieObj);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHandlerService.DefaultLogger.WriteLog(ex);
                    }
                });
                refreshThread.Name = "refresh new account's cookies";
                refreshThread.IsBackground = true;
                refreshThread.Start();
            }
        }
        public static void RefreshAccountCookie(VALNOTRAAccountData account)
        {
            lock (locker)
            {
                // Unlike AddAccount, nothing happens for unknown accounts, and the thread
                // refreshes only when CheckCookie fails.
                if (!_dicCookies.ContainsKey(account.ID))
                    return;
                BaiduAccountCookie cookieObj = _dicCookies[account.ID];
                Thread refreshThread = new Thread(() =>
                {
                    try
                    {
                        if (!cookieObj.CheckCookie())
                        {
                            cookieObj.AutoRefresh();
                            if (AfterRefreshCookie != null)
                            {
                                AfterRefreshCookie(cookieObj);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHandlerService.DefaultLogger.WriteLog(ex);
                    }
                });
                refreshThread.Name = "refresh new account's cookies";
                refreshThread.IsBackground = true;
                refreshThread.Start();
            }
        }

        public static BaiduAccountCookie FindCookie(string cookie)
        {
            lock (locker)
            {
                // SingleOrDefault returns null when no cookie string matches and throws
                // InvalidOperationException when two cached entries hold the same string.
                return _dicCookies.Values.SingleOrDefault(v => v.Cookie.Equals(cookie));

            }
        }

        public static BaiduAccountCookie FindCookie(long accountId)
        {
            lock (locker)
            {
                // Same result as GetCookie, with the null return also made inside the lock.
                if (_dicCookies.ContainsKey(accountId))
                {
                    return _dicCookies[accountId];
                }
                return null;
            }
        }

        /// <summary>
        /// Marks the account as AccountSpeed and pushes its cookie to the crawler service; returns
        /// false when the account has no cached cookie.
        /// </summary>
        public static bool ForceSetCookieEnable(long accountId)
        {
            lock (locker)
            {
                if (_dicCookies.ContainsKey(accountId))
                {
                    _dicCookies[accountId].Account.AccountType = AccountType.AccountSpeed;
                    _dicCookies[accountId].RefreshCookieInCrawlerService();
                    return true;
                }
            }
            return false;
        }
    }
}
