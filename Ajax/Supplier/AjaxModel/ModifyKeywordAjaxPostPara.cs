/*
 * Body of a keyword-modify request: ids under mtlIds, a checkAll flag, a level condition nested as
 * mtlCond.levelCond, and string key/value changes under items.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VALNOTRA.Ajax.Supplier.AjaxModel
{
    public class ModifyKeywordAjaxPostPara
    {
        /// <summary>
        /// Ids are strings here, so they are written as JSON strings.
        /// </summary>
        [JsonProperty("mtlIds")]
        public List<string> KeywordIds { get; internal set; }

        [JsonProperty("checkAll")]
        public bool CheckAll { get; set; }

        [JsonProperty("mtlCond")]
        public MtlCond MtlCond { get; set; }

        [JsonProperty("items")]
        public Dictionary<string, string> Items { get; set; }
    }

    public class MtlCond
    {
        [JsonProperty("levelCond")]
        public Dictionary<string, string> LevelCond { get; set; }
    }
}
