namespace VALNOTRA.AutoBid.Engine {
    enum Suggest {
        /// <summary>
        /// 成功
        /// </summary>
        Succeed,
        /// <summary>
        /// 失败
        /// </summary>
        Fail,
        /// <summary>
        /// 继续
        /// </summary>
        Continue
    }
}
