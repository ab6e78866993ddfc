/*
 * Logs in through BaiduAccountCookie, CookieManager and the login dialog against the server that
 * StandInFixture describes. A single cookie gets its cookie string from AutoRefresh, and
 * CheckCookie tells whether that string is accepted. CookieManager keeps cookies per account:
 * AutoLoadCookie and AddAccount log in on another thread, so the tests poll with WaitFor.
 * FindCookie and GetCookie hand back the same instance, and RemoveAccount drops it. The dialog
 * test drives the form from a WinForms timer while ManualLogin is running.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using VALNOTRA.Autobid.Common;
using VALNOTRA.Autobid.Common.Cookie;
using VALNOTRA.MaterialDataAccess;
using Xunit;

namespace VALNOTRA.AutoBid.Tests
{
    /// <summary>Logging in to the stand-in through BaiduAccountCookie, CookieManager and the login dialog.</summary>
    [Collection(StandInCollection.Name)]
    public class CookieTests
    {
        /// <summary>
        /// Only the password varies between tests. Token and Mobile start empty, so the dialog test
        /// can see the mobile it types written back.
        /// </summary>
        private static VALNOTRAAccountData Account(string password)
        {
            return new VALNOTRAAccountData
            {
                ID = StandInFixture.UserId, Name = StandInFixture.UserName, Password = password, Token = "", Mobile = "",
                AccountType = AccountType.Normal, AccountDomains = new[] { StandInFixture.Domain }, RegionTarget = new int[0]
            };
        }

        [Fact]
        public void AutoRefreshLogsInAndCheckCookieAcceptsTheCookie()
        {
            BaiduAccountCookie cookie = new BaiduAccountCookie(Account(StandInFixture.Password));
            // A new cookie has no cookie string yet, so CheckCookie rejects it before AutoRefresh.
            Assert.False(cookie.CheckCookie());

            cookie.AutoRefresh();

            // The whole cookie must be exactly the two __cas__ entries, with the token made of
            // word characters.
            Assert.Matches("^__cas__st__3=\\w+; __cas__id__3=6300001$", cookie.Cookie);
            Assert.True(cookie.CheckCookie());
        }

        [Fact]
        public void WrongPasswordGivesNoCookie()
        {
            BaiduAccountCookie cookie = new BaiduAccountCookie(Account("wrong-password"));

            cookie.AutoRefresh();

            // A failed login leaves the cookie as the empty string, not null, which is also what
            // the WaitFor checks below poll on.
            Assert.Equal(string.Empty, cookie.Cookie);
            Assert.False(cookie.CheckCookie());
        }

        [Fact]
        public void CookieManagerLoadsFindsRefreshesAndReleasesCookies()
        {
            VALNOTRAAccountData account = Account(StandInFixture.Password);
            ISystemDataDal accounts = DataAccessFactory.GetISystemDataDal();
            // The account must be stored in the system data store before AutoLoadCookie runs; the
            // finally block deletes the stored row even when an assertion fails.
            Assert.True(accounts.SaveBaiduTuiguangUser(account));
            try
            {
                // AutoLoadCookie: its refresh thread logs in the stored accounts
                CookieManager.AutoLoadCookie(new List<VALNOTRAAccountData> { account });
                BaiduAccountCookie loaded = CookieManager.GetCookie(account.ID);
                Assert.True(StandInFixture.WaitFor(() => loaded.Cookie != string.Empty));
                Assert.True(loaded.CheckCookie());
                // Lookup by cookie string and lookup by account id both return the very instance
                // GetCookie gave.
                Assert.Same(loaded, CookieManager.FindCookie(loaded.Cookie));
                Assert.Same(loaded, CookieManager.FindCookie(account.ID));
            }
            finally
            {
                accounts.DeleteBaiduTuiguangUser(new[] { account });
            }

            // RemoveAccount runs after the stored row is gone; it only concerns the manager's
            // in-memory set.
            CookieManager.RemoveAccount(account);
            Assert.Null(CookieManager.GetCookie(account.ID));
            Assert.Null(CookieManager.FindCookie(account.ID));

            CookieManager.AddAccount(account);
            BaiduAccountCookie added = CookieManager.GetCookie(account.ID);
            Assert.True(StandInFixture.WaitFor(() => added.Cookie != string.Empty));
            Assert.True(added.CheckCookie());

            // RefreshAccountCookie logs in again when the cookie is refused
            added.Cookie = "__cas__st__3=expired; __cas__id__3=6300001";
            CookieManager.RefreshAccountCookie(account);
            // The polled prefix only appears on a fresh login, so seeing it proves the refused
            // token was replaced.
            Assert.True(StandInFixture.WaitFor(() => added.Cookie.StartsWith("__cas__st__3=st0StandIn_")));
            Assert.True(added.CheckCookie());

            CookieManager.RemoveAccount(account);
            Assert.Null(CookieManager.GetCookie(account.ID));
        }

        [Fact]
        public void ManualLoginDialogLogsInWithTheFilledFields()
        {
            BaiduAccountCookie cookie = new BaiduAccountCookie(Account("wrong-password"));
            int ticks = 0;
            // A WinForms timer ticks only while a message loop pumps. The ticks therefore run
            // inside the dialog that ManualLogin shows and drive it from within that call.
            using (Timer timer = new Timer { Interval = 300 })
            {
                timer.Tick += (sender, e) =>
                {
                    // The dialog is found by its title, and ticks that fire before it opens return
                    // without counting.
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "百度推广登录");
                    if (dialog == null)
                    {
                        return;
                    }
                    TextBox[] fields = dialog.Controls.OfType<TextBox>().ToArray();   // name, password, mobile
                    Button login = dialog.Controls.OfType<Button>().Single();
                    // Tick 1 clicks with the wrong password, tick 2 fills in the right password
                    // and a mobile and clicks again, and any later tick closes the dialog.
                    switch (++ticks)
                    {
                        case 1:
                            login.PerformClick();   // the wrong password: the dialog stays open
                            break;
                        case 2:
                            fields[1].Text = StandInFixture.Password;
                            fields[2].Text = "13800000000";
                            login.PerformClick();
                            break;
                        default:
                            dialog.Close();         // never hang the run
                            break;
                    }
                };
                timer.Start();

                Assert.True(CookieManager.ManualLogin(cookie));
            }

            // Exactly two ticks means the second click closed the dialog before a third tick could
            // fire.
            Assert.Equal(2, ticks);
            Assert.True(cookie.CheckCookie());
            // The fields typed into the dialog are written back to the account the cookie holds.
            Assert.Equal(StandInFixture.Password, cookie.Account.Password);
            Assert.Equal("13800000000", cookie.Account.Mobile);
        }
    }
}
