/*
 * Error codes for crawls, stored as strings: 1xxxx for page or request input problems, 2xxxx for
 * access problems.
 */
namespace VALNOTRA.CrawlerComm
{
    /// <summary>
    /// 爬虫错误码
    /// </summary>
    public static class CrawlerErrorDefine
    {
        public const string NullOrEmpty = "10001";      //页面为空
        public const string InvalidArgument = "10002";  //参数无效
        public const string InvalidArea = "10003";      //地域无效
        /// <summary>
        /// CrawlerService.Fetch maps timeouts and HTTP 400, 404, 401, 403 and 429 to these codes,
        /// and anything else to OtherCrawlerErr.
        /// </summary>
        public const string NetworkErr = "20001";       //网络错误
        public const string TimeOut = "20002";          //访问超时
        public const string InvalidCookie = "20003";    //Cookie无效
        public const string OffenAccess = "20004";      //访问频繁
        public const string OtherCrawlerErr = "20005";  //页面出现问题
        public const string VifCodeErr = "20006";       //禁止访问（验证码）
    }
}
