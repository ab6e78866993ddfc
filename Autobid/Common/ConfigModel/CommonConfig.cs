using System;
using VALNOTRA.Autobid.Common.Common;

namespace VALNOTRA.Autobid.Common.ConfigModel
{
    /// <summary>
    /// 常规配置
    /// </summary>
    [Serializable]
    public class CommonConfig
    {
        /// <summary>
        /// 性能分析时间范围
        /// </summary>
        public PerformanceTimeRange PerformanceTimeRange { get; set; }

        /// <summary>
        /// 价格生效时间
        /// </summary>
        public int PriceEffectTime { get; set; }

        /// <summary>
        /// 跳过自动出价异常
        /// </summary>
        public bool IsSkipAutoBidException { get; set; }

        /// <summary>
        /// 出价下降百分比幅度
        /// </summary>
        public float PriceFallPercentage { get; set; }
    }
}
