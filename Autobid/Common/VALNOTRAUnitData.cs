using VALNOTRA.Common;

namespace VALNOTRA.Autobid.Common
{
    /// <summary>
    /// 推广单元数据
    /// </summary>
    public class VALNOTRAUnitData
    {
        /// <summary>
        /// 单元ID
        /// </summary>
        public long ID { get; set; }

        /// <summary>
        /// 单元名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 所属计划ID
        /// </summary>
        public long ParentID { get; set; }

        /// <summary>
        /// 单元状态
        /// </summary>
        public UnitStatus Status { get; set; }
    }
}
