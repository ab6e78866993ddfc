/*
 * Converts bids between PC and mobile by the plan's mobile factor, rounding to two decimals.
 */
using System;

namespace VALNOTRA.Common
{
    /// <summary>
    /// 计算机出价与移动出价的换算（移动出价 = 计算机出价 * 计划的移动出价比例）
    /// </summary>
    public static class PriceConversion
    {
        /// <summary>
        /// 移动出价换算为计算机出价
        /// </summary>
        public static float MobileToPC(float mobilePrice, float mPriceFactor)
        {
            // e.g. 1.0 / 0.3 gives 3.333… and rounds to 3.33; a zero factor gives infinity or NaN
            // rather than an exception.
            return (float)Math.Round(mobilePrice / mPriceFactor, 2);
        }

        /// <summary>
        /// 计算机出价换算为移动出价
        /// </summary>
        public static float PCToMobile(this float pcPrice, float mPriceFactor)
        {
            return (float)Math.Round(pcPrice * mPriceFactor, 2);
        }
    }
}
