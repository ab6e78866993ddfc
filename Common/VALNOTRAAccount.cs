namespace VALNOTRA.Common
{
    /// <summary>
    /// SEM账户
    /// </summary>
    public class VALNOTRAAccount
    {
        /// <summary>
        /// 账户ID
        /// </summary>
        public long ID { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Token
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// 上级ID
        /// </summary>
        public long ParentID { get; set; }
    }
}
