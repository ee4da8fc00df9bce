/*
 * Tests the login window: its theming, each reason for refusing a sign-in and the two ways of
 * closing it. The constructor empties the login, connection and system tables, then adds three
 * users. The admin user, of type 1, and the clerk user, of type 2, have hashed passwords. The
 * plain user, of type 1, has its password stored unhashed. SignIn fills the two text boxes, calls
 * the click handler and returns what Ui.Logged captured. Connection rows are added with a chosen
 * age through AddConnection.
 */
using System;
using System.Windows.Forms;
using ComplianceApplication;
using Telerik.WinControls.UI;
using Xunit;

namespace Tests.Compliance
{
    public class LoginTests
    {
        private static readonly string PC = Environment.MachineName;

        public LoginTests()
        {
            Ui.Start();
            Ui.Db("delete from tbl_login");
            Ui.Db("delete from tbl_connections");
            Ui.Db("delete from tbl_system");
            Ui.Db("insert into tbl_login(name, pass, usertype) values (@p0, @p1, @p2)", "admin", LoginForm.HashPassword("secret"), 1);
            Ui.Db("insert into tbl_login(name, pass, usertype) values (@p0, @p1, @p2)", "clerk", LoginForm.HashPassword("secret"), 2);
            // Its password is stored as written, not hashed, so signing in with "secret" is
            // expected to fail with a mismatch.
            Ui.Db("insert into tbl_login(name, pass, usertype) values (@p0, @p1, @p2)", "plain", "secret", 1);
        }

        private static string SignIn(LoginForm login, string user, string pass)
        {
            Ui.Field<RadTextBox>(login, "txtUserName").Text = user;
            Ui.Field<RadTextBox>(login, "txtPassword").Text = pass;
            int boxes;
            // Each attempt must give boxes equal to 1, and the login button must be enabled again
            // once the handler returns.
            string log = Ui.Logged(() => Ui.Call(login, "btnLogin_Click", login, EventArgs.Empty), out boxes);
            Assert.Equal(1, boxes);
            Assert.True(Ui.Field<RadButton>(login, "btnLogin").Enabled);
            return log;
        }

        private static void AddConnection(string pc, int minutesAgo)
        {
            // The row's lastupdate is set minutesAgo minutes before now. The tests below treat a
            // 5-minute-old row as active and a 30-minute-old row as expired.
            Ui.Db("insert into tbl_connections(pc_name, lastupdate, product_type) values (@p0, @p1, 1)", pc, DateTime.Now.AddMinutes(-minutesAgo));
        }

        [Theory]
        [InlineData("23", "Breeze")]
        [InlineData("99", "VisualStudio2012Light")]
        public void Start_ShowsLoginWindowThemedByThemeId(string themeId, string theme)
        {
            // The previous value returned here is written back in finally, so other tests see the
            // configured theme again.
            string configured = Ui.Setting("ThemeID", themeId);
            try
            {
                Ui.OnOwnThread(() =>
                {
                    using (var login = new LoginForm())
                    {
                        login.Show();
                        Application.DoEvents();
                        Assert.True(login.Visible);
                        // The password box is expected to mask its text with '*'.
                        Assert.Equal('*', Ui.Field<RadTextBox>(login, "txtPassword").PasswordChar);
                        Assert.Equal(theme, Ui.Field<RadTextBox>(login, "txtUserName").ThemeName);
                        Assert.Equal(theme, Ui.Field<RadTextBox>(login, "txtPassword").ThemeName);
                        Assert.Equal(theme, Ui.Field<RadButton>(login, "btnLogin").ThemeName);
                        Assert.Equal(theme, Ui.Field<RadButton>(login, "btnCancel").ThemeName);
                    }
                });
            }
            finally { Ui.Setting("ThemeID", configured); }
        }

        [Theory]
        [InlineData("", "secret", "Please enter the Username and Password!")]
        [InlineData("admin", "", "Please enter the Username and Password!")]
        [InlineData("nobody", "secret", "Invalid User!")]
        [InlineData("clerk", "secret", "User not authorized to login.")]
        [InlineData("admin", "wrong", "Username and Password do not match.")]
        [InlineData("plain", "secret", "Username and Password do not match.")]
        public void SignIn_RefusesWithMessageAndLog(string user, string pass, string expected)
        {
            Ui.OnOwnThread(() =>
            {
                using (var login = new LoginForm())
                {
                    string log = SignIn(login, user, pass);
                    Assert.Contains("User : " + user + Environment.NewLine + "Message : Login Failed! " + expected, log);
                    Assert.Contains("Location :Login|SignIn", log);
                }
            });
            // With the always-true condition 1 = 1, Ui.Count must give 0 after every refusal shown
            // here.
            Assert.Equal(0, Ui.Count("1 = 1"));
        }

        [Fact]
        public void SignIn_WithActiveConnectionOnThisPc_IsRefused()
        {
            AddConnection(PC, 5);
            Ui.OnOwnThread(() =>
            {
                using (var login = new LoginForm())
                    Assert.Contains("Message : Login Failed! Active connection/unexpired sessions exist.", SignIn(login, "admin", "secret"));
            });
            // Refusal leaves the active row for this PC in place.
            Assert.Equal(1, Ui.Count("pc_name = @p0", PC));
        }

        // The licence check stays in force: no value written here passes it.
        [Theory]
        [InlineData(null)]
        [InlineData("abc")]
        public void SignIn_WithoutValidLicence_IsRefusedAfterClearingExpiredRows(string licence)
        {
            // With null, no ComplianceLicCount row exists at all. With "abc", the row exists but
            // is not a number.
            if (licence != null)
                Ui.Db("insert into tbl_system(field, value) values (@p0, @p1)", "ComplianceLicCount", licence);
            // This PC's 30-minute-old row is expected to be deleted, while OTHER-PC's 5-minute-old
            // row is kept. Expired rows are therefore cleared before the licence check refuses the
            // sign-in.
            AddConnection(PC, 30);
            AddConnection("OTHER-PC", 5);
            Ui.OnOwnThread(() =>
            {
                using (var login = new LoginForm())
                    Assert.Contains("Message : Login Failed! Configuration Settings for the Application missing/incorrect.", SignIn(login, "admin", "secret"));
            });
            Assert.Equal(0, Ui.Count("pc_name = @p0", PC));
            Assert.Equal(1, Ui.Count("pc_name = @p0", "OTHER-PC"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void EscOrCancel_ClosesLoginAndEndsProgram(bool esc)
        {
            Ui.OnOwnThread(() =>
            {
                var login = new LoginForm();
                var userBox = Ui.Field<RadTextBox>(login, "txtUserName");
                Assert.True(Ui.RunUntilClosed(login, () =>
                {
                    if (esc)
                        // Esc typed in the user name box, as the window's message loop hands it on.
                        Ui.Call(userBox, "ProcessKeyMessage", Message.Create(userBox.Handle, 0x0102, (IntPtr)27, IntPtr.Zero));
                    else
                        Ui.Field<RadButton>(login, "btnCancel").PerformClick();
                }));
                // Either way, the window must end up disposed and not just hidden.
                Assert.True(login.IsDisposed);
            });
        }
    }
}
