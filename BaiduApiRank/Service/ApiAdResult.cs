/*
 * Holds one keyword's ads in page order and counts how many sit on the left, at the head and on
 * the right.
 */
using System.Collections.Generic;
using System.Linq;
using VALNOTRA.CrawlerComm;

namespace VALNOTRA.BaiduApiRank.Service
{
    /// <summary>
    /// 一个关键词的广告排名
    /// </summary>
    public class ApiAdResult
    {
        /// <summary>
        /// GetRank fills this from the reply's keyword field.
        /// </summary>
        public string Keyword { get; set; }

        /// <summary>
        /// 所有广告，按页面顺序
        /// </summary>
        public List<AdInformation> AllAdItems { get; set; }

        /// <summary>
        /// Each count scans AllAdItems on every read, so it always matches the list's current
        /// contents.
        /// </summary>
        public int LeftCount
        {
            get { return this.AllAdItems.Count(a => a.PostionType == PositionType.Left); }
        }

        public int TopCount
        {
            get { return this.AllAdItems.Count(a => a.PostionType == PositionType.Head); }
        }

        public int RightCount
        {
            get { return this.AllAdItems.Count(a => a.PostionType == PositionType.Right); }
        }
    }
}
