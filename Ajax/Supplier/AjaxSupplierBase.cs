/*
 * Wraps calls to a remote ajax endpoint that is authenticated by a browser cookie, and is the
 * shared base for the typed suppliers. The constructor pulls a token and a user id out of the
 * cookie. GetMaterial sends those two values, with the JSON-serialized query, as a form post and
 * retries it through DoRetryFunction. Subclasses then validate the raw text with
 * CheckResponseResult. They pass any failure to ThrowException, which logs it and rethrows it as
 * an AjaxRequestException carrying a numeric code.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using VALNOTRA.Ajax.Supplier.AjaxComm;
using VALNOTRA.Ajax.Supplier.AjaxModel;

namespace VALNOTRA.Ajax.Supplier
{
    internal class AjaxSupplierBase
    {
        #region Const
        /// <summary>
        /// Number of extra attempts after the first one. With 1, a request runs at most twice.
        /// </summary>
        private const int TimeoutRetryTimes = 1;
        /// <summary>
        /// Taken from app settings when the key is present; otherwise the built-in default endpoint
        /// is used.
        /// </summary>
        protected readonly string AjaxRequestBaseUrl = ConfigurationManager.AppSettings["FengchaoRequestUrl"] ?? "https://fengchao.baidu.com/nirvana/request.ajax";
        #endregion

        #region Regex
        /// <summary>
        /// The value group accepts zero or more word characters, so a cookie entry with nothing
        /// after the equals sign still matches, with an empty capture.
        /// </summary>
        protected internal static readonly Regex RegexToken = new Regex("__cas__st__3=(?<value>[\\w]*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        protected internal static readonly Regex RegexUserId = new Regex("__cas__id__3=(?<value>[\\w]*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        #endregion

        #region Private Members
        protected string UserId;
        protected string RequestedCookie;
        protected string UserToken;


        #endregion

        #region Constructor
        /// <summary>
        /// Null or empty input gives code 801. A cookie that lacks either the token entry or the
        /// user id entry gives 802. The full cookie string is kept so it can be sent again with
        /// each request.
        /// </summary>
        public AjaxSupplierBase(string httpCookie)
        {
            if (string.IsNullOrEmpty(httpCookie))
            {
                throw new AjaxRequestException("801", "Cookie为空");
            }

            var tokenMatch = RegexToken.Match(httpCookie);
            var userIdMatch = RegexUserId.Match(httpCookie);
            if (!tokenMatch.Success || !userIdMatch.Success)
            {
                throw new AjaxRequestException("802", "无效cookie");
            }
            UserToken = tokenMatch.Groups["value"].Value;
            UserId = userIdMatch.Groups["value"].Value;
            RequestedCookie = httpCookie;
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// The request path is put both in the query string and in the form body. Null properties
        /// of the parameters are left out of the JSON. One HttpRequestUtility is built outside the
        /// lambda, so a retry reuses the same instance.
        /// </summary>
        protected virtual string GetMaterial(AjaxPostPara parameters)
        {
            string requestURl = string.Format("{0}?{1}", AjaxRequestBaseUrl, "path=vega/GET/material");
            string paras = JsonConvert.SerializeObject(parameters,new JsonSerializerSettings {NullValueHandling = NullValueHandling.Ignore});
            var postData = new Dictionary<string, string>();
            postData.Add("path", "vega/GET/material");
            postData.Add("userid", UserId);
            postData.Add("token", UserToken);
            postData.Add("params", paras);
            var webUtility = new HttpRequestUtility(UserId, RequestedCookie);
            return DoRetryFunction(() => webUtility.SendHttpRequest(requestURl, postData));
        }
        /// <summary>
        /// An empty body gives 9005. A body containing an html tag gives 802 with the text
        /// attached, since the caller expects JSON rather than a page.
        /// </summary>
        protected virtual void CheckResponseResult(string result)
        {
            if (string.IsNullOrEmpty(result))
            {
                throw new AjaxRequestException("9005","Ajax返回结果为空");
            }
            if (result.Contains("<html>"))
            {
                throw new AjaxRequestException("802", "获取数据错误,错误信息：" + result);
            }
        }
        /// <summary>
        /// Always ends by throwing. Raising the exception inside the try lets the catch clauses
        /// sort it by type. An AjaxRequestException passes through unchanged. Timeouts become 9002,
        /// other IO errors 9001, and anything unrecognised 9007.
        /// </summary>
        public void ThrowException(Exception exception)
        {
            try
            {
                Logger.Instance.WriteLog(exception);
                throw exception;
            }
            catch (AjaxRequestException)
            {
                throw;
            }
            catch (TimeoutException timeout)
            {
                throw new AjaxRequestException("9002", timeout.Message, timeout);
            }
            catch (IOException io)
            {
                throw new AjaxRequestException("9001", io.Message, io);
            }
            catch (WebException web)
            {
                // Failure to resolve or connect maps to 9006, a web timeout maps to 9002 like
                // TimeoutException, and every other status maps to 9001.
                switch (web.Status)
                {
                    case WebExceptionStatus.NameResolutionFailure:
                    case WebExceptionStatus.ConnectFailure:
                        throw new AjaxRequestException("9006", web.Message, web);
                    case WebExceptionStatus.Timeout:
                        throw new AjaxRequestException("9002", web.Message, web);
                    default:
                        throw new AjaxRequestException("9001", web.Message, web);
                }
            }
            catch(Exception other)
            {
                throw new AjaxRequestException("9007", other.Message, other);
            }
        }

        /// <summary>
        /// Only WebException and TimeoutException are retried, and any other exception propagates
        /// at once. With TimeoutRetryTimes = 1, the first failure increments the counter to 1 and
        /// sleeps 1 × 1000 ms. A second failure then fails the inner check and is rethrown.
        /// </summary>
        protected T DoRetryFunction<T>(Func<T> function)
        {
            int currentTimeoutRetryTimes = 0;
            while (currentTimeoutRetryTimes <= TimeoutRetryTimes)
            {
                try
                {
                    return function();
                }
                catch (Exception exception)
                {
                    if (exception is WebException || exception is TimeoutException)
                    {
                        //超时后重试
                        if (currentTimeoutRetryTimes < TimeoutRetryTimes)
                        {
                            currentTimeoutRetryTimes++;
                            Thread.Sleep(currentTimeoutRetryTimes * 1000);
                        }
                        else
                        {
                            throw exception;
                        }
                    }
                    else
                    {
                        throw exception;
                    }
                }
            }
            return default(T);
        }
        #endregion
    }
}
