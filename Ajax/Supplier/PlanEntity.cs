/*
 * Carries one plan's settings and statistics as read from the ajax JSON. Each attribute names the
 * JSON key the property is filled from. Because the attribute is present, Json.NET can use the
 * internal setters, while code outside the assembly can only read these values.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VALNOTRA.Ajax.Supplier
{
    public class PlanEntity
    {
        [JsonProperty("planid")]
        public long PlanId { get; set; }

        [JsonProperty("planname")]
        public string PlanName { get; set; }

        [JsonProperty("planstat")]
        public int Status { get; internal set; }

        [JsonProperty("pausestat")]
        public int PauseStatus { get; internal set; }

        [JsonProperty("deviceprefer")]
        public int DevicePrefer { get; internal set; }

        /// <summary>
        /// Nullable, so it stays null when the key is absent or null in the response.
        /// </summary>
        [JsonProperty("devicecfgstat")]
        public int? DeviceStatus { get; internal set; }

        /// <summary>
        /// Nullable for the same reason; a missing budget stays null rather than becoming zero.
        /// </summary>
        [JsonProperty("wbudget")]
        public double? Budget { get; internal set; }

        [JsonProperty("wregion")]
        public string Region { get; internal set; }

        [JsonProperty("mPriceFactor")]
        public string MPriceFactor { get; internal set; }

        [JsonProperty("showprob")]
        public int Showprob { get; internal set; }

        /// <summary>
        /// Each entry is a string array, deserialized as given without further parsing.
        /// </summary>
        [JsonProperty("plancyc")]
        public List<string[]> Plancyc { get; internal set; } 

        [JsonProperty("negative")]
        public string[] Negative { get; internal set; }

        [JsonProperty("accuratenegative")]
        public string[] AccurateNegative { get; internal set; }

        [JsonProperty("ipblack")]
        public string[] Ipblack { get; internal set; }


        /// <summary>
        /// Has no attribute, and its setter is internal, so Json.NET does not fill it. It stays 0
        /// unless code in the assembly sets it.
        /// </summary>
        public int DeviceType { get; internal set; }

        [JsonProperty("shows")]
        public int Shows { get; internal set; }

        [JsonProperty("clks")]
        public int Click { get; internal set; }

        [JsonProperty("paysum")]
        public double Cost { get; internal set; }

        [JsonProperty("trans")]
        public int Conversion { get; internal set; }
    }
}
