namespace VALNOTRA.BaiduLogin
{
    /// <summary>
    /// 登录窗口中输入的百度推广账户
    /// </summary>
    public class BaiduAccount
    {
        /// <summary>
        /// 账户密码
        /// </summary>
        public string AccountPsd { get; set; }
    }
}
