/*
 * JSON model for a tree node. mtlId binds to Id and subMtlCount binds to the string SubMtlCount;
 * ParentId has no attribute.
 */
using Newtonsoft.Json;

namespace VALNOTRA.Ajax.Supplier.AjaxModel
{
    public class AccountTreeEntity
    {
        [JsonProperty("mtlId")]
        public long Id { get; set; }

        /// <summary>
        /// 子物料个数
        /// </summary>
        [JsonProperty("subMtlCount")]
        public string SubMtlCount { get; set; }

        /// <summary>
        /// Without a JsonProperty attribute, Newtonsoft reads and writes this property under its
        /// own name, ParentId.
        /// </summary>
        public long ParentId { get; set; }
    }
}
