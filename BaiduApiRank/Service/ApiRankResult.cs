using System.Collections.Generic;

namespace VALNOTRA.BaiduApiRank.Service
{
    /// <summary>
    /// 排名API的回答
    /// </summary>
    public class ApiRankResult
    {
        /// <summary>
        /// 剩余查询配额
        /// </summary>
        public int LeftQuota { get; set; }

        /// <summary>
        /// 错误，成功时为null
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// 各关键词的广告
        /// </summary>
        public List<ApiAdResult> ApiAdResults { get; set; }
    }
}
