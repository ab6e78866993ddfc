/*
 * Holds one promotion account's login cookie and keeps it usable by the crawler. CheckCookie tests
 * the cookie with a real plan-list request. AutoRefresh logs in again with the account's name and
 * password, then pushes the cookie to the crawler singleton. ReleaseCookie removes it from the
 * crawler. Login posts a form to the configured URL and builds a two-part cookie from the
 * Set-Cookie header of that first reply.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using VALNOTRA.Common;
using VALNOTRA.Ajax.Supplier;
using VALNOTRA.CrawlerEngine.Service;

namespace VALNOTRA.Autobid.Common.Cookie
{
    /// <summary>
    /// 百度推广账户的登录Cookie
    /// </summary>
    public class BaiduAccountCookie
    {

        public BaiduAccountCookie(VALNOTRAAccountData account)
        {
            this.Account = account;
            // Starting empty makes CheckCookie return false until a cookie is assigned or
            // refreshed.
            this.Cookie = string.Empty;
        }

        /// <summary>
        /// 账户
        /// </summary>
        public VALNOTRAAccountData Account { get; private set; }

        /// <summary>
        /// 账户名
        /// </summary>
        public string Name
        {
            get { return this.Account.Name; }
        }

        /// <summary>
        /// 密码
        /// </summary>
        public string Password
        {
            get { return this.Account.Password; }
        }

        /// <summary>
        /// 登录后的Cookie
        /// </summary>
        public string Cookie { get; set; }

        /// <summary>
        /// 检查Cookie是否有效：用它取一次计划列表，无异常即有效
        /// </summary>
        public bool CheckCookie()
        {
            if (string.IsNullOrEmpty(this.Cookie))
            {
                return false;
            }
            try
            {
                // The returned plans are discarded; only whether the call throws decides validity,
                // so network errors also count as an invalid cookie.
                AjaxServiceFactory.GetIAjaxService().GetAllPlans(this.Account.ID, this.Cookie, PerformanceTimeRange.All);
                return true;
            }
            catch (Exception ex)
            {
                LogHandlerService.DefaultLogger.WriteLog(ex);
                return false;
            }
        }

        /// <summary>
        /// 用账户名和密码重新登录，刷新Cookie并交给爬虫
        /// </summary>
        public void AutoRefresh()
        {
            string message;
            string cookie = Login(this.Name, this.Password, out message);
            // A failed login returns null, and then the previous cookie is kept rather than
            // cleared.
            if (!string.IsNullOrEmpty(cookie))
            {
                this.Cookie = cookie;
            }
            // This runs even after a failed login, so the crawler gets the old cookie again.
            this.RefreshCookieInCrawlerService();
        }

        /// <summary>
        /// 把Cookie（及是否加速账户）交给爬虫
        /// </summary>
        public void RefreshCookieInCrawlerService()
        {
            // The speed flag is true only for AccountSpeed accounts.
            CrawlerService.GetInstance().SetCookie(this.Account.ID, this.Cookie, this.Account.AccountType == AccountType.AccountSpeed);
        }

        /// <summary>
        /// 从爬虫收回Cookie
        /// </summary>
        public void ReleaseCookie()
        {
            CrawlerService.GetInstance().RemoveCookie(this.Account.ID);
        }

        /// <summary>
        /// 登录百度推广：POST用户名和密码到BaiduLoginUrl，成功时返回由__cas__st__3和__cas__id__3组成的Cookie，失败返回null
        /// </summary>
        internal static string Login(string name, string password, out string message)
        {
            try
            {
                // Escaping keeps characters such as & or = in a name or password from breaking the
                // form fields.
                byte[] data = Encoding.UTF8.GetBytes(string.Format("username={0}&password={1}",
                    Uri.EscapeDataString(name ?? string.Empty), Uri.EscapeDataString(password ?? string.Empty)));
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings["BaiduLoginUrl"]);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded; charset=utf-8";
                // Without a redirect, the Set-Cookie header read below is the login reply's own
                // and not that of a followed page.
                request.AllowAutoRedirect = false;
                request.ContentLength = data.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // A missing header becomes an empty string, so both regex matches fail instead
                    // of throwing.
                    string setCookie = response.Headers["Set-Cookie"] ?? string.Empty;
                    Match token = AjaxSupplierBase.RegexToken.Match(setCookie);
                    Match userId = AjaxSupplierBase.RegexUserId.Match(setCookie);
                    // Both the token and the user id must match, and each regex must expose a
                    // group named value.
                    if (token.Success && userId.Success)
                    {
                        message = string.Empty;
                        return string.Format("__cas__st__3={0}; __cas__id__3={1}", token.Groups["value"].Value, userId.Groups["value"].Value);
                    }
                    message = "登录失败：无效的登录应答";
                }
            }
            catch (Exception ex)
            {
                message = "登录失败：" + ex.Message;
                LogHandlerService.DefaultLogger.WriteLog(ex);
            }
            // This is reached for an unrecognized reply or any exception; message is set on both
            // paths.
            return null;
        }
    }
}
