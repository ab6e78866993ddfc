namespace VALNOTRA.Common
{
    /// <summary>
    /// 地域
    /// </summary>
    public class VALNOTRARegion
    {
        /// <summary>
        /// API地域代码
        /// </summary>
        public int ApiId { get; set; }

        /// <summary>
        /// Ajax地域代码
        /// </summary>
        public int AjaxId { get; set; }

        /// <summary>
        /// 地域名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 本机所在地域（由宿主程序设置），搜索结果页按此地域展现
        /// </summary>
        public static VALNOTRARegion CurrentRegion { get; set; } = new VALNOTRARegion() { ApiId = 0, AjaxId = 0, Name = "本地" };
    }
}
