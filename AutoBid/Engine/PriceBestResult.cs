using VALNOTRA.Autobid.Common.KeywordModel;
namespace VALNOTRA.AutoBid.Engine {

    struct BidUnit{
        /// <summary>
        /// 关键词ID
        /// </summary>
        public long WordId;
        /// <summary>
        /// 初始出价
        /// </summary>
        public decimal Price;

        /// <summary>
        /// 目标排名
        /// </summary>
        public int Position;

        /// <summary>
        /// 精度
        /// </summary>
        public decimal Precision;

        /// <summary>
        ///前一个排名的域名
        /// </summary>
        public string[] BeforeNextDomain;

        /// <summary>
        /// 最大出价
        /// </summary>
        public decimal MaxBid;

        /// <summary>
        /// 最小出价
        /// </summary>
        public decimal MinBid;

        /// <summary>
        /// 出价真实排名
        /// </summary>
        public int TargetPosition;

    }
    struct PriceBestResult{
        public Suggest SuggestResult;

        public decimal Price;

        public int Position;

        public DetailInfo Error;
        public string[] BeforeNextDomain;
    }
}
