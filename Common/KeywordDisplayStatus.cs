namespace VALNOTRA.Common
{
    /// <summary>
    /// 关键词显示状态（上级未推广）
    /// </summary>
    public enum KeywordDisplayStatus
    {
        UnitNotPromote = 61,    //推广单元未推广
        PlanNotPromote = 62     //推广计划未推广
    }
}
