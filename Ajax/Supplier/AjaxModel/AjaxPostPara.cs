/*
 * Request parameters written with lowercase JSON keys: a start and end time, a level, an optional
 * row limit, the field names to return and a condition map.
 */
using Newtonsoft.Json;
using System.Collections.Generic;



namespace VALNOTRA.Ajax.Supplier.AjaxModel
{
    public class AjaxPostPara
    {
        [JsonProperty("starttime")]
        public string StartTime { get; internal set; }
        [JsonProperty("endtime")]
        public string EndTime { get; internal set; }

        [JsonProperty("level")]
        public string Level { get; set; }
        /// <summary>
        /// Nullable, so a request can carry no limit at all.
        /// </summary>
        [JsonProperty("limit")]
        public int? Limit { get; internal set; }

        [JsonProperty("fields")]
        public List<string> Fields { get; set; }
        /// <summary>
        /// Each condition key maps to a list of long ids.
        /// </summary>
        [JsonProperty("condition")]
        public Dictionary<string, List<long>> Condition { get; set; }
    }
}
