/*
 * Extends the base account with a licence period, security details, account type, domain and
 * region settings, balance and cost, plus read-only text properties that a grid binds to. The text
 * properties derive their output from IsLocalAccount, IsExpired and the two dates, checked in a
 * fixed order. IsSpeedAccount is a boolean view over AccountType.
 */
using System;
using VALNOTRA.Common;

namespace VALNOTRA.Autobid.Common
{
    /// <summary>
    /// 扩展的SEM账户数据
    /// </summary>
    public class VALNOTRAAccountData : VALNOTRAAccount
    {
        /// <summary>
        /// 用于表格显示的图片索引
        /// </summary>
        public int ImageIndex { get; set; }

        /// <summary>
        /// 授权开始时间
        /// </summary>
        public DateTime? StartDate { get; set; }

        /// <summary>
        /// 授权结束时间
        /// </summary>
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// 密保问题
        /// </summary>
        public string SecretQuestion { get; set; }

        /// <summary>
        /// 密保答案
        /// </summary>
        public string SecretAnwser { get; set; }

        /// <summary>
        /// 手机号码
        /// </summary>
        public string Mobile { get; set; }

        /// <summary>
        /// 是否已经过期
        /// </summary>
        public bool IsExpired { get; set; }

        /// <summary>
        /// 是否本地账户
        /// </summary>
        public bool IsLocalAccount { get; set; }

        /// <summary>
        /// 构造
        /// </summary>
        public VALNOTRAAccountData()
            : base()
        {
            // New accounts count as local, so the date columns show '-' and the status column
            // shows the not-authorised text until IsLocalAccount is cleared.
            IsLocalAccount = true;
        }

        #region 用于在表格显示的属性---------------------------------------------

        /// <summary>
        /// 开始日期显示文本
        /// </summary>
        public string StartDateText
        {
            get
            {
                // Local accounts hide the start date whatever StartDate holds.
                if (IsLocalAccount)
                {
                    return "-";
                }

                if (StartDate == null)
                {
                    return "-";
                }

                // Formatted as a four-digit year, a two-digit month and a two-digit day joined by
                // hyphens; the time part is dropped.
                return this.StartDate.Value.ToString("yyyy-MM-dd");
            }
        }

        /// <summary>
        /// 结束日期显示文本
        /// </summary>
        public string EndDateText
        {
            get
            {
                if (IsLocalAccount)
                {
                    return "-";
                }

                // A set EndDate is shown even when IsExpired is true.
                if (EndDate != null)
                {
                    return this.EndDate.Value.ToString("yyyy-MM-dd");
                }

                // Trace for a non-local account: EndDate null with IsExpired false gives the
                // never-expires text, while EndDate null with IsExpired true falls through to '-'.
                if (EndDate == null && !IsExpired)
                {
                    return "永不过期";
                }

                return "-";
            }
        }

        /// <summary>
        /// 授权状态显示文本
        /// </summary>
        public string LimitStatusText
        {
            get
            {
                // Order matters: a local account reports not authorised even if IsExpired is true.
                // Otherwise IsExpired alone picks expired or authorised, and the dates are not
                // consulted.
                if (IsLocalAccount)
                {
                    return "未授权";
                }

                if (IsExpired)
                {
                    return "已过期";
                }

                return "已授权";
            }
        }

        /// <summary>
        /// 编辑文本
        /// </summary>
        public string EditText
        {
            get { return "编辑"; }
        }

        /// <summary>
        /// 移除文本
        /// </summary>
        public string RemoveText
        {
            get { return "删除"; }
        }

        /// <summary>
        /// 登陆状态文本
        /// </summary>
        public string LoginStatusText { get; set; }

        /// <summary>
        /// 登陆文本
        /// </summary>
        public string LoginText
        {
            get { return "手动登陆"; }
        }

        #endregion

        #region 账户类型（加速账户等）-------------------------------------------

        /// <summary>
        /// 是否加速账户
        /// </summary>
        public bool IsSpeedAccount
        {
            get { return AccountType == AccountType.AccountSpeed; }
            // Assigning false writes Normal, which also replaces any other AccountType value.
            // Reading gives true only for AccountSpeed.
            set { AccountType = value ? AccountType.AccountSpeed : AccountType.Normal; }
        }

        /// <summary>
        /// 账户类型
        /// </summary>
        public AccountType AccountType { get; set; }
        #endregion

        /// <summary>
        /// 账户启动域列表
        /// </summary>
        public string[] AccountDomains { get; set; }

        /// <summary>
        ///  用户设置启动域
        /// </summary>
        public string[] UserSettingDomain { get; set; }

        /// <summary>
        ///  是否指定启动域
        /// </summary>
        public bool IsSpecifiedDomains { get; set; }

        /// <summary>
        /// 区域目标
        /// </summary>
        public int[] RegionTarget { get; set; }

        /// <summary>
        /// 账户余额
        /// </summary>
        public double AccountBalance { get; set; }

        /// <summary>
        /// 账户花费
        /// </summary>
        public double AccountCost { get; set; }
    }
}
