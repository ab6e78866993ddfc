namespace VALNOTRA.Autobid.Common.TaskModel
{
    /// <summary>
    /// 竞价设备
    /// </summary>
    public enum BidDevice
    {
        All = 1,
        PC = 2,
        Mobile = 3
    }

    /// <summary>
    /// 竞价速度
    /// </summary>
    public enum BidSpeed
    {
        Fast = 1,
        Normal = 2,
        Slow = 3
    }

    /// <summary>
    /// 作战室类型
    /// </summary>
    public enum GroupBidType
    {
        Avoid = 1,
        Follow = 2
    }

    /// <summary>
    /// 本地缓存状态
    /// </summary>
    public enum LocalStatus
    {
        Initial = 0,
        Eidit = 1
    }

    /// <summary>
    /// 过高价格策略
    /// </summary>
    public enum StrategyOverlimitedPrice
    {
        Rollback = 0,
        CeilingPrice = 1,
        Ignore = 2,
        OptimalRank = 3,
        DoubleOptimal = 4
    }

    /// <summary>
    /// 已到达目标策略
    /// </summary>
    public enum StrategyReachedPosition
    {
        NoSkip = 1,
        EqualSkip = 2,
        GreaterSkip = 3,
        EqualGreaterSkip = 4
    }

    public enum TaskProperty
    {
        BidSpeed,                   //执行速度
        TaskName,                   //作战室名称
        BidDevice,                  //生效设备
        AreaId,                     //地域ID
        AreaChildId,                //子地域ID，可以没有值
        LeftDesiredPosition,        //期望位置排名
        LeftMaxBid,                 //出价封顶
        TopDesiredPosition,          //首位期望位置排名
        TopMaxBid,                  //首位出价封顶
        RightDesiredPosition,       //右侧期望位置排名
        RightMaxBid,                //右侧出价封顶
        StrategyOverlimitedPrice,	//过高价格策略
        StrategyReachedPosition,	//已到达目标策略
        IsReview,
        IsForbidKeywordFilterEnabled,   //是否启用屏蔽关键字过滤
        IsShowForbidKeyword,        //是否显示屏蔽关键字
        IsShowForbidKeywordRank,    //屏蔽关键字高于该排名显示
        ForbidKeywords,             //屏蔽关键字
        IsAutoBidScheduleEnabled,   //是否开启定时竞价
        IsStopAccountException,     //账户预算不足时停止竞价
        IntervalTime,               //循环间隔时间
        CycleTimes,                 //定投账户循环次数
        ScheduleStartTime,          //时间段竞价开始时间
        ScheduleEndTime,            //时间段竞价结束时间
        IsMinPriceEnable,           //是否开启最低价格
        MinPrice,                   //最低价格
        IsAssignPrecisionEnable,    //是否开启指定精度
        AssignedPrecision           //指定精度
    }

    /// <summary>
    /// 关键字调整时间策略
    /// </summary>
    public enum TaskScheduleType
    {
        AssignTimeSlot = 1,
        AssignTimes = 2
    }

    /// <summary>
    /// 作战室状态
    /// </summary>
    public enum TaskStatus
    {
        Original = 0,           //初始态
        Bidding = 1,            //竞价中
        SyncingWord = 2         //同步关键字
    }
}
