/*
 * Body of a keyword request keyed by winfoid, with an int actonunit flag and string key/value
 * changes under items.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VALNOTRA.Ajax.Supplier.AjaxModel
{
    public class ModifyKeywordUrlAjaxPostPara
    {
        [JsonProperty("winfoid")]
        public List<string> KeywordIds { get; internal set; }

        [JsonProperty("actonunit")]
        public int IsUsedUnit { get; set; }

        [JsonProperty("items")]
        public Dictionary<string, string> Items { get; set; }
    }
}
