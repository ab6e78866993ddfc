/*
 * Distinguishes PC from mobile devices for ranking API requests.
 */
namespace VALNOTRA.BaiduApiRank.Service
{
    /// <summary>
    /// 排名API的设备
    /// </summary>
    public enum ApiRankDevice
    {
        PC,
        Mobile
    }
}
