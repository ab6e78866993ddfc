namespace VALNOTRA.Common
{
    /// <summary>
    /// 排名的特殊取值
    /// </summary>
    public static class PositionValue
    {
        /// <summary>
        /// 无展现
        /// </summary>
        public const int NoShow = 99;
    }
}
