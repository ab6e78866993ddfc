/*
 * Maps one monitor folder from JSON: its id and name, a status where -1 means deleted and 0 valid,
 * the count of monitored keywords, and float click, cost and show totals.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VALNOTRA.Ajax.Supplier.AjaxModel
{
    public class MonitorFolderEntity
    {
        [JsonProperty("folderid")]
        public long Id { get; set; }

        [JsonProperty("foldername")]
        public string Name { get; set; }

        /// <summary>
        /// -1: 删除， 0： 有效
        /// </summary>
        [JsonProperty("fstat")]
        public int Status { get; internal set; }

        /// <summary>
        /// 受监控关键词数
        /// </summary>
        [JsonProperty("moniwordcount")]
        public int KeywordCount { get; internal set; }

        #region 效果数据

        /// <summary>
        /// 点击
        /// </summary>
        [JsonProperty("clks")]
        public float Click { get; internal set; }

        /// <summary>
        /// 消费
        /// </summary>
        [JsonProperty("paysum")]
        public float Cost { get; internal set; }

        /// <summary>
        /// 展现
        /// </summary>
        [JsonProperty("shows")]
        public float Show { get; internal set; }
        #endregion

        /// <summary>
        /// Has no JsonProperty attribute, unlike the other members, so it is not bound to a
        /// lowercase response key.
        /// </summary>
        public List<long> KeywordIds { get; set; }
    }
}
