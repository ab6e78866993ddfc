/*
 * Holds one ranking query: the task and account it belongs to, the device, the API region code and
 * the keyword list, plus a slot for the answer.
 */
using System;
using System.Collections.Generic;

namespace VALNOTRA.BaiduApiRank.Service
{
    /// <summary>
    /// 排名API请求，完成后 Result 有值并回调 RequestCallBack
    /// </summary>
    public class ApiRankRequest
    {
        public int TaskId { get; set; }

        public long AccountId { get; set; }

        public ApiRankDevice DeviceCode { get; set; }

        /// <summary>
        /// 地域（API地域码）
        /// </summary>
        public int RegionApiCode { get; set; }

        public List<string> Keywords { get; set; }

        /// <summary>
        /// The handler receives an ApiRankRequest, so it reads the answer from that object's Result
        /// rather than from a separate argument.
        /// </summary>
        public Action<ApiRankRequest> RequestCallBack { get; set; }

        public ApiRankResult Result { get; set; }
    }
}
