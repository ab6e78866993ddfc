/*
 * Data holder for a monitor folder: its ID, its name and the IDs of the keywords it holds.
 */
namespace VALNOTRA.Autobid.Common.VALNOTRAModelExtension
{
    /// <summary>
    /// 监视文件夹
    /// </summary>
    public class VALNOTRAMonitorFolder
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public long[] KeywordIds { get; set; }
        
    }
}
