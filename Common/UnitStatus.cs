namespace VALNOTRA.Common
{
    /// <summary>
    /// 推广单元状态（ajax状态转换后的值）
    /// </summary>
    public enum UnitStatus
    {
        Normal = 31,        //有效
        Paused = 32,        //暂停推广
        PlanPaused = 33     //推广计划暂停推广
    }
}
