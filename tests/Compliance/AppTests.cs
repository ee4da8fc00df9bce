/*
 * Tests the compliance application's main page, its Utility helpers and testForm. The test
 * constructor calls Ui.Start before each test, and window tests run their forms inside
 * Ui.OnOwnThread. WithIni replaces Belreren.ini in the working directory for one action and then
 * writes the shipped text back. Database expectations are checked after the UI work has finished,
 * through Ui.Count.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ComplianceApplication;
using Xunit;

namespace Tests.Compliance
{
    public class AppTests
    {
        public AppTests()
        {
            Ui.Start();
        }

        // Writes Belreren.ini for the action and puts the shipped one back after it.
        private static void WithIni(string text, Action action)
        {
            // The shipped file must exist in the working directory, or ReadAllText throws before
            // anything is changed.
            string shipped = File.ReadAllText("Belreren.ini");
            try
            {
                // Null deletes the file, so a test can cover the case where no ini file exists.
                if (text == null)
                    File.Delete("Belreren.ini");
                else
                    File.WriteAllText("Belreren.ini", text);
                action();
            }
            finally { File.WriteAllText("Belreren.ini", shipped); }
        }

        [Fact]
        public void MainPage_ShowsUserAndPc_AndClosingRemovesItsConnectionAndEndsProgram()
        {
            string pc = Environment.MachineName;
            // This PC has one row of product type 1 and one of type 2, and OTHER-PC has one row of
            // type 1. The counts below expect only this PC's type 1 row to be gone after the page
            // closes.
            Ui.Db("delete from tbl_connections");
            Ui.Db("insert into tbl_connections(pc_name, lastupdate, product_type) values (@p0, @p1, 1)", pc, DateTime.Now);
            Ui.Db("insert into tbl_connections(pc_name, lastupdate, product_type) values (@p0, @p1, 2)", pc, DateTime.Now);
            Ui.Db("insert into tbl_connections(pc_name, lastupdate, product_type) values (@p0, @p1, 1)", "OTHER-PC", DateTime.Now);
            Ui.OnOwnThread(() =>
            {
                // The login window stays hidden behind the main page, as the program's main form.
                var login = new LoginForm();
                Assert.True(Ui.RunUntilClosed(login, () =>
                {
                    login.Hide();
                    var page = new ComplianceMainPage("admin", pc);
                    page.Show();
                    // Controls holds only the page's direct children, so the user and PC labels
                    // must sit directly on the page.
                    var texts = page.Controls.Cast<Control>().Select(c => c.Text).ToList();
                    Assert.Contains("User : admin", texts);
                    Assert.Contains("PC : " + pc, texts);
                    page.Close();
                }));
                // Application.Exit closed the main form too, which ended Application.Run.
                Assert.True(login.IsDisposed);
            });
            Assert.Equal(0, Ui.Count("pc_name = @p0 and product_type = 1", pc));
            Assert.Equal(1, Ui.Count("pc_name = @p0 and product_type = 2", pc));
            Assert.Equal(1, Ui.Count("pc_name = @p0", "OTHER-PC"));
        }

        [Theory]
        [InlineData("usewindowsauth=1\r\nusername=u\r\npassword=p", "integrated security=True;")]
        [InlineData("usewindowsauth=0\r\nusername=u\r\npassword=p", "integrated security=False;Uid=u;Pwd=p;")]
        [InlineData("usewindowsauth=0", "integrated security=False;Uid=sa;Pwd=")]
        [InlineData("username=u\r\npassword=p", "integrated security=False;Uid=sa;Pwd=")]
        public void ConnectionString_FollowsIniAuthentication(string authLines, string expected)
        {
            WithIni("host=dbhost\r\ndatabasename=belreren\r\n" + authLines + "\r\n", () =>
            {
                string connection = Utility.getConnectionString();
                Assert.StartsWith("server=dbhost;database=belreren;" + expected, connection);
                // Only expectations that end in ";" are matched exactly. For the "Pwd=" cases the
                // check is a prefix, so whatever follows Pwd= is not pinned.
                if (expected.EndsWith(";"))
                    Assert.Equal("server=dbhost;database=belreren;" + expected, connection);
            });
        }

        [Fact]
        public void SqlHelpers_WriteAndReadTheDatabase()
        {
            // Emptying the table first lets Single() below expect exactly the one row inserted
            // here.
            Ui.Db("delete from tbl_system");
            // The helper is expected to return 1, the count of rows a single-row insert affects.
            Assert.Equal(1, Utility.executeSqlCommand("insert into tbl_system(field, value) values ('RetentionDays', '30')", CommandType.Text));
            DataTable table = Utility.executeSqlDatatable("select value from tbl_system where field = @field", CommandType.Text, new SqlParameter("@field", "RetentionDays"));
            Assert.Equal("30", table.Rows.Cast<DataRow>().Single()[0]);
            DataSet set = Utility.executeSqlDataset("select field, value from tbl_system", CommandType.Text, null);
            Assert.Equal("RetentionDays", set.Tables[0].Rows.Cast<DataRow>().Single()["field"]);
        }

        [Fact]
        public void RecordingsStoragePath_ComesFromIni_OrIsEmptyAndLoggedWithoutIt()
        {
            // With the shipped Belreren.ini, the path is "Recordings".
            Assert.Equal("Recordings", Utility.getRecordingsStoragePath());
            WithIni(null, () =>
            {
                int boxes;
                // Without the file, the helper is expected to return "" and log the file-not-found
                // message under user "all".
                string log = Ui.Logged(() => Assert.Equal("", Utility.getRecordingsStoragePath()), out boxes);
                Assert.Contains("User : all" + Environment.NewLine + "Message : Could not find file", log);
                Assert.Contains("Location :Utility|Get Recording Storage Path", log);
            });
        }

        [Fact]
        public void MaskedString_HidesLastFiveDigitsOnly()
        {
            // A ten-digit string keeps its first five characters and stars the last five. "12345",
            // five characters long, stays unchanged, and so does a string ending in letters.
            Assert.Equal("07700*****", Utility.maskedString("0770090012"));
            Assert.Equal("12345", Utility.maskedString("12345"));
            Assert.Equal("07700900ab", Utility.maskedString("07700900ab"));
        }

        [Fact]
        public void TestForm_OpensWithItsBackgroundImage()
        {
            Ui.OnOwnThread(() =>
            {
                using (var form = new testForm())
                {
                    form.Show();
                    Assert.NotNull(form.BackgroundImage);
                    // The width pins the expected image, 64 pixels wide, and not merely that some
                    // image is set.
                    Assert.Equal(64, form.BackgroundImage.Width);
                }
            });
        }
    }
}
