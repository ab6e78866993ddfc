/*
 * Immutable pair of error code and message; ToString joins them with a colon, e.g. code 20002 and
 * message m give 20002:m.
 */
namespace VALNOTRA.CrawlerEngine.Entity
{
    /// <summary>
    /// 爬虫错误（错误码见 CrawlerErrorDefine）
    /// </summary>
    public class CrawlerError
    {
        public CrawlerError(string errorCode, string message)
        {
            this.ErrorCode = errorCode;
            this.Message = message;
        }

        public string ErrorCode { get; private set; }

        public string Message { get; private set; }

        public override string ToString()
        {
            return this.ErrorCode + ":" + this.Message;
        }
    }
}
