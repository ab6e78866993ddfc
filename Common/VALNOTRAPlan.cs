namespace VALNOTRA.Common
{
    /// <summary>
    /// 推广计划
    /// </summary>
    public class VALNOTRAPlan
    {
        /// <summary>
        /// 计划ID
        /// </summary>
        public long ID { get; set; }

        /// <summary>
        /// 计划名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 计划状态
        /// </summary>
        public PlanStatus Status { get; set; }

        /// <summary>
        /// 所属账户ID
        /// </summary>
        public long ParentID { get; set; }
    }
}
