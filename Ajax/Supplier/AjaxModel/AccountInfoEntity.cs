/*
 * Holds two account fields read from the JSON keys userstat and wregion.
 */
using Newtonsoft.Json;

namespace VALNOTRA.Ajax.Supplier.AjaxModel
{
    public class AccountInfoEntity
    {
        [JsonProperty("userstat")]
        public long Userstat { get; internal set; }

        [JsonProperty("wregion")]
        public string Wregion { get; internal set; }
    }
}
