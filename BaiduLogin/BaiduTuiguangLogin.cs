/*
 * Builds a fixed-size modal login dialog in code, with rows for account name, password and mobile
 * number, a red message line and a login button. Pressing the button or Enter calls
 * BaiduAccountCookie.Login. On failure the returned message is shown and the dialog stays open. On
 * success Cookie, Mobile and BaiduAccount.AccountPsd are filled and DialogResult becomes OK.
 * Callers should read those values only after an OK result, since they stay null until then.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using VALNOTRA.Autobid.Common.Cookie;

namespace VALNOTRA.BaiduLogin
{
    /// <summary>
    /// 百度推广手动登录窗口
    /// </summary>
    public class BaiduTuiguangLogin : Form
    {
        private readonly TextBox txtName = new TextBox();
        private readonly TextBox txtPassword = new TextBox();
        private readonly TextBox txtMobile = new TextBox();
        private readonly Button btnLogin = new Button();
        private readonly Label lblMessage = new Label();

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="name">账户名</param>
        /// <param name="password">密码</param>
        /// <param name="mobile">手机号码</param>
        /// <param name="isReLogin">已有账户重新登录：账户名不可修改</param>
        public BaiduTuiguangLogin(string name, string password, string mobile, bool isReLogin)
        {
            // Created up front so BaiduAccount is never null; only its AccountPsd is filled, and
            // only on a successful login.
            this.BaiduAccount = new BaiduAccount();
            this.Text = "百度推广登录";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new Size(300, 170);

            // Rows sit 30 pixels apart starting at 15; the message label at 105 and the button at
            // 132 continue below the third row at 75.
            this.AddRow("账户名：", this.txtName, 15);
            this.AddRow("密码：", this.txtPassword, 45);
            this.AddRow("手机号码：", this.txtMobile, 75);
            this.txtName.Text = name;
            // On re-login the name can't be edited, but it is still the value sent to Login.
            this.txtName.ReadOnly = isReLogin;
            this.txtPassword.Text = password;
            this.txtPassword.UseSystemPasswordChar = true;
            this.txtMobile.Text = mobile;

            this.lblMessage.Location = new Point(15, 105);
            this.lblMessage.Size = new Size(270, 20);
            this.lblMessage.ForeColor = Color.Red;
            this.Controls.Add(this.lblMessage);

            this.btnLogin.Text = "登录";
            this.btnLogin.Location = new Point(110, 132);
            this.btnLogin.Size = new Size(80, 26);
            this.btnLogin.Click += this.btnLogin_Click;
            this.Controls.Add(this.btnLogin);
            // Makes Enter in any text box trigger btnLogin_Click.
            this.AcceptButton = this.btnLogin;
        }

        /// <summary>
        /// 登录成功后的Cookie
        /// </summary>
        public string Cookie { get; private set; }

        /// <summary>
        /// 手机号码
        /// </summary>
        public string Mobile { get; private set; }

        /// <summary>
        /// 登录所用的账户
        /// </summary>
        public BaiduAccount BaiduAccount { get; private set; }

        /// <summary>
        /// Places the caption label 3 pixels lower than its text box, with the label at x 15 and
        /// the box at x 95, and adds both to this form.
        /// </summary>
        private void AddRow(string caption, TextBox textBox, int top)
        {
            Label label = new Label();
            label.Text = caption;
            label.Location = new Point(15, top + 3);
            label.Size = new Size(75, 20);
            textBox.Location = new Point(95, top);
            textBox.Size = new Size(190, 22);
            this.Controls.Add(label);
            this.Controls.Add(textBox);
        }

        private void btnLogin_Click(object sender, EventArgs e)
        {
            string message;
            // Only the name is trimmed; the password is passed exactly as typed. A null or empty
            // cookie counts as failure, whatever the message says.
            string cookie = BaiduAccountCookie.Login(this.txtName.Text.Trim(), this.txtPassword.Text, out message);
            if (string.IsNullOrEmpty(cookie))
            {
                this.lblMessage.Text = message;
                return;
            }
            this.Cookie = cookie;
            this.Mobile = this.txtMobile.Text.Trim();
            this.BaiduAccount.AccountPsd = this.txtPassword.Text;
            // When the form was opened with ShowDialog, setting DialogResult closes it; the
            // properties above are already set for the caller to read.
            this.DialogResult = DialogResult.OK;
        }
    }
}
