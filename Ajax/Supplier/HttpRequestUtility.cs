/*
 * Sends a form-encoded POST with a fixed Cookie header and returns the response body read as UTF-8
 * text. The cookie is stored once at construction and reused for every request made through the
 * instance.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace VALNOTRA.Ajax.Supplier
{
    internal class HttpRequestUtility
    {
        private readonly string _cookie;

        public HttpRequestUtility(string userId, string cookie)
        {
            _cookie = cookie;
        }

        /// <summary>
        /// 以表单POST请求，带上账户的Cookie，返回响应内容
        /// </summary>
        public string SendHttpRequest(string url, Dictionary<string, string> postData)
        {
            // Joins the pairs as key=value with '&'. Only values pass through
            // WebUtility.UrlEncode; keys are inserted as given. Example: {"a":"x y","b":"1&2"}
            // becomes "a=x+y&b=1%262". An empty dictionary gives an empty body.
            string form = string.Join("&", postData.Select(p => p.Key + "=" + WebUtility.UrlEncode(p.Value)).ToArray());
            byte[] body = Encoding.UTF8.GetBytes(form);

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded; charset=utf-8";
            request.Headers[HttpRequestHeader.Cookie] = _cookie;
            // Lets gzip or deflate responses be decompressed before they are read as text.
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            // This must be set before GetRequestStream opens the body. It is the byte count of the
            // UTF-8 form, not its character count.
            request.ContentLength = body.Length;
            using (var requestStream = request.GetRequestStream())
            {
                requestStream.Write(body, 0, body.Length);
            }
            // HttpWebRequest throws WebException for error status codes, so only successful
            // responses reach ReadToEnd.
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
