/*
 * Declares enums for account type, configuration type, report time range, plan and word
 * properties, and region level, with no behaviour of their own.
 */
namespace VALNOTRA.Autobid.Common
{
    /// <summary>
    /// Numbering starts at 1, so a zero-initialised AccountType holds no named member.
    /// </summary>
    public enum AccountType
    {
        Normal = 1,
        AccountSpeed = 2
    }

    public enum ConfigType
    {
        CommonConfig = 1,
        TimerPowerOffConfig = 2
    }

    public enum PerformanceTimeRange
    {
        PreDay = 1,
        Last7Day = 2,
        LastOneWeek = 3,
        CurrentMonth = 4,
        LastMonth = 5,
        All = 6
    }

    public enum PlanProperty
    {
        MPriceFactor
    }

    public enum RegionType
    {
        Province,
        City
    }

    public enum WordProperty
    {
        Pause,          //0 推广状态
        MatchType,      //1 匹配模式
        Price,          //2 出价
        ReplaceKeyword, //3 关键字替换
    }
}
