/*
 * Holds a matched ad together with its neighbors in the same position type.
 */
namespace VALNOTRA.CrawlerComm
{
    /// <summary>
    /// 匹配到的广告及其同一位置类型中的前一条、后一条
    /// </summary>
    public class AdPositionItem
    {
        public AdInformation Value { get; set; }

        public AdInformation LastItem { get; set; }

        public AdInformation NextItem { get; set; }
    }
}
