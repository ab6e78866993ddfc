/*
 * Shared helpers: a host-set main window, region lookup across API and Ajax region codes, and a
 * substring test for health-related keywords.
 */
using System.Linq;
using System.Windows.Forms;
using VALNOTRA.Ajax.Supplier.AjaxComm;

namespace VALNOTRA.Common
{
    /// <summary>
    /// 公共中心
    /// </summary>
    public static class CommonCenter
    {
        /// <summary>
        /// 医疗健康类关键词包含的词
        /// </summary>
        private static readonly string[] HealthTerms = new string[]
        {
            "医院", "医生", "医疗", "治疗", "诊所", "门诊", "手术", "整形", "药", "病", "症", "疗法",
            "男科", "妇科", "不孕", "不育", "癫痫", "牛皮癣", "白癜风", "皮肤科", "肿瘤", "癌"
        };

        /// <summary>
        /// 程序主窗口（由宿主程序设置）
        /// </summary>
        public static Form AppMainForm { get; set; }

        /// <summary>
        /// 按父地域API代码和子地域Ajax代码取地域；子地域优先，都找不到时为本机所在地域
        /// </summary>
        public static VALNOTRARegion GetVALNOTRARegionById(int parentApiId, int childAjaxId)
        {
            var list = RegionCodeMapping.GetRegionMappingList();
            // The child Ajax code is tried first, then the parent API code; e.g. (1, 999) with no
            // entry for Ajax code 999 falls back to the entry whose API code is 1.
            RegionMappingEntity entity = list.FirstOrDefault(p => p.AjaxRegionCode == childAjaxId.ToString())
                ?? list.FirstOrDefault(p => p.ApiRegionCode == parentApiId.ToString());
            if (entity == null)
            {
                // The shared current-region object itself is returned, not a copy, so changes a
                // caller makes to it affect every later user.
                return VALNOTRARegion.CurrentRegion;
            }

            return new VALNOTRARegion()
            {
                ApiId = int.Parse(entity.ApiRegionCode),
                AjaxId = int.Parse(entity.AjaxRegionCode),
                Name = entity.Name
            };
        }

        /// <summary>
        /// 是否医疗健康类关键词
        /// </summary>
        public static bool IsHealthWord(string keyword)
        {
            // A single term as a substring is enough, e.g. "感冒药" matches through "药"; null or
            // empty gives false.
            return !string.IsNullOrEmpty(keyword) && HealthTerms.Any(p => keyword.Contains(p));
        }
    }
}
