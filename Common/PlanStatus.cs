namespace VALNOTRA.Common
{
    /// <summary>
    /// 推广计划状态（ajax状态转换后的值）
    /// </summary>
    public enum PlanStatus
    {
        Normal = 21,                        //有效
        PlanTimePaused = 22,                //处于暂停时段
        Paused = 23,                        //暂停推广
        PlanIsNotHaveEnoughBudgets = 24,    //推广计划预算不足
        AccountBalanceIsInsufficient = 25   //账户预算不足
    }
}
