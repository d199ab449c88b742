/*
 * Runs the form's refresh against a MariaDB table and checks the output file and the status label.
 * A successful refresh replaces the file with one line per row, shows veriler_guncel and a time in
 * dark green, and is repeated by the timer. Each failure shows its message in red and leaves the
 * earlier file as it was.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace DorriRa.Tests
{
    public class RefreshTests
    {
        private const string Select = "SELECT id, name, note FROM rows_out ORDER BY id";

        public RefreshTests()
        {
            // Recreated before every test. Row 1 has a NULL note, and row 2's name holds a
            // semicolon and a CR LF, which test how the writer handles them.
            App.Sql("DROP TABLE IF EXISTS rows_out; CREATE TABLE rows_out (id INT, name VARCHAR(20), note VARCHAR(20));"
                + "INSERT INTO rows_out VALUES (1, 'a', NULL), (2, 'b;c' || CHR(13) || CHR(10) || 'd', 'x'), (3, 'e', 'f')");
        }

        [Fact]
        public void StartWritesTheRowsAndShowsTheTimeInGreen()
        {
            App.Configure(Select);
            File.WriteAllText(App.Output, "an older and longer output file");
            var gateway = App.Gateway();
            try
            {
                using (Form1 form = App.Start())
                {
                    App.Pump(() => App.Status(form).StartsWith(Localization.veriler_guncel));
                    Assert.StartsWith(Localization.veriler_guncel, App.Status(form));
                    DateTime.Parse(App.Status(form).Substring(Localization.veriler_guncel.Length));
                    Assert.Equal(Color.DarkGreen, App.Get<Label>(form, "labelSonuc").ForeColor);
                    byte[] written = File.ReadAllBytes(App.Output);
                    string nl = Environment.NewLine;
                    // Traced: the NULL note is written as one space. In b;c CR LF d the semicolon,
                    // CR and LF each become a space, giving b c  d. The older, longer file is
                    // wholly replaced, with no leftover tail.
                    Assert.Equal("1;a; " + nl + "2;b c  d;x" + nl + "3;e;f" + nl, Encoding.UTF8.GetString(written));
                    // The file must not start with a UTF-8 byte order mark.
                    Assert.NotEqual(0xEF, written[0]);

                    // The timer refreshes again: 10 minutes in the program, shortened here.
                    App.Sql("DELETE FROM rows_out WHERE id < 3");
                    App.Get<Timer>(form, "timer1").Interval = 100;
                    App.Pump(() => File.ReadAllText(App.Output) == "3;e;f" + nl);
                    Assert.Equal("3;e;f" + nl, File.ReadAllText(App.Output));
                }
            }
            finally
            {
                gateway.Stop();
            }
        }

        [Theory]
        [InlineData("baglanti_ayarlari_hatali", "", Select, "User ID", null)]
        [InlineData("dosya_yolu_bulunamadi", "", null, null, null)]
        [InlineData("girdiginiz_bilgiler_hatali", "", " \r\n ", null, null)]
        [InlineData("obvelor_firewall_cihazina_erisilemiyor", "", Select, null, null)]
        [InlineData("error_code", ": 1146 - Table 'dorrira.no_such_table' doesn't exist", "SELECT * FROM no_such_table", null, null)]
        [InlineData("error_code", ": 1045 - Access denied for user 'dorrira'", Select, "Password", "wrong")]
        public void RefreshErrorsShowTheirStatusAndKeepTheOldOutput(string message, string detail, string query, string setting, string value)
        {
            // The expected status is the localized message for the key plus any detail. The
            // error_code cases append the server error number and its text.
            string expected = Localization.ResourceManager.GetString(message, Localization.Culture) + detail;
            if (setting == null) App.Configure(query);
            else App.Configure(query, setting, value);
            File.WriteAllText(App.Output, "old");
            // Only the firewall case runs without App.Gateway, and it is the case expected to
            // report that message.
            var gateway = message == "obvelor_firewall_cihazina_erisilemiyor" ? null : App.Gateway();
            try
            {
                using (Form1 form = App.Start())
                {
                    App.Pump(() => App.Status(form).StartsWith(expected));
                    Assert.StartsWith(expected, App.Status(form));
                    Assert.Equal(Color.Red, App.Get<Label>(form, "labelSonuc").ForeColor);
                    Assert.Equal("old", File.ReadAllText(App.Output));
                }
            }
            finally
            {
                if (gateway != null) gateway.Stop();
            }
        }
    }
}
