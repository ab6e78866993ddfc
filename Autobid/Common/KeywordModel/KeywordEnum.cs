namespace VALNOTRA.Autobid.Common.KeywordModel
{
    /// <summary>
    /// 前台关键字状态
    /// </summary>
    public enum AutoBidKeywordStatus
    {
        Original = 0,
        Waiting = 1,
        Biding = 2,
        Succeeded = 3,
        Failed = 4,
        GetRanking = 5,
    }

    /// <summary>
    /// 日志详细信息
    /// </summary>
    public enum DetailInfo
    {

        #region 账户相关

        AccountBalanceInsufficient, //账户余额不足
        AccountBudgetOut,           //账户预算不足
        AdAllInvalid,               //创意已失效
        AdgroupPaused,              //推广组已暂停
        PlanBudgetOut,              //推广计划超过预算
        PlanIdNotExist,             //推广计划无效
        PlanPaused,                 //推广计划已暂停
        PlanPending,                //推广计划已被禁投
        UnitIdNotExist,             //推广单元无效
        #endregion

        #region 关键字相关
        InvalidArea,                //无效的地域
        InvalidDeviceType,          //设备类型错误
        InvalidToken,               //Token无效
        KeywordNotSuitable,         //关键字异常
        KeywordIdNotExist,          //关键字无效
        KeywordInvalidSearch,       //关键字长期无展现
        KeywordLowSearchVolume,     //关键字搜索量偏低
        KeywordPositionUnstable,    //当前位置不稳定
        KeywordToBeActivated,       //关键字待激活
        KeywordUnderReview,         //关键字审核中
        LimitedSeachInvild,         //过度受限关键字价格循环(正确)
        NetworkBroken,              //网络错误
        NoImpression,               //快照无展现
        Nomal,                      //正常
        OverTheLimited,             //超过百度上限
        OverTheMinLimited,          //低于百度最低
        PauseKeyword,               //关键字已暂停
        PositionFailed,             //排名竞价失败
        SuggestRank,                //建议排名变化
        TimeOut,                    //超时
        UnableAccessServer,         //无法访问服务器
        UnableExpected,             //无法预测
        UploadFailed,               //价格更新失败
        TheReverse,                 //排名竞价失败(负相关性重试失败)
        WaitingReview,              //价格修改审核中
        LimitSearchInvalid          //创意黑名单停投
        #endregion
    }

    /// <summary>
    /// 日志状态
    /// </summary>
    public enum LogStatus
    {
        Bidding = 2,            //竞价中
        Complete = 3,           //竞价完成
        Ignore = 33,
        OneStepHighestPrice = 5,
        PriceProtection,
        TheRevers,              //不相关性重试
        InvalidSearch,          //无展现
        BidStop,                //暂停竞价
        InvalidToken,           //Token无效
        InvalidArea,            //地域无效
        PositionFailed,         //排名竞价失败
        OverTheLimited,         //超过上限
        OverTheMinLimited,      //超过下限
        UploadFailed,      //价格保存失败

    }

    /// <summary>
    /// 审核状态
    /// </summary>
    public enum ReviewStatus
    {
        Nomal = 0,              //正常状态，未改价
        WaitingReview = 1,      //待审核
        Review = 2              //改价审核通过
    }
}
