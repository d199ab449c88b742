/*
 * Covers the Save button on the settings tab. Every field must be filled, or a warning is shown
 * and nothing is stored. A complete save writes the registry values, stores the password under a
 * dpapi: prefix, removes Connect and starts a refresh. Type fills all six fields with working
 * values, so a test can blank just one of them.
 */
using System.Windows.Forms;
using Xunit;

namespace DorriRa.Tests
{
    public class SaveTests
    {
        private static void Type(Form1 form, string gateway, string password)
        {
            App.Get<TabControl>(form, "tabControl1").SelectTab(1);
            form.txtfwip.Text = gateway;
            form.txtdata.Text = "127.0.0.1:3306/dorrira";
            form.txtid.Text = "dorrira";
            form.txtpass.Text = password;
            form.txtdosya.Text = App.Output;
            form.txtSorgu.Text = App.Query;
        }

        [Theory]
        [InlineData("txtfwip", "error_fwip")]
        [InlineData("txtdata", "error_data")]
        [InlineData("txtid", "error_id")]
        [InlineData("txtpass", "error_pass")]
        [InlineData("txtdosya", "error_file")]
        [InlineData("txtSorgu", "error_query")]
        public void EachEmptyFieldWarnsAndNothingIsSaved(string field, string warning)
        {
            App.Configure("SELECT 1 FROM DUAL");
            object password;
            using (Form1 form = App.Start())
            {
                // Read before typing, so the test can show afterwards that the stored password did
                // not change.
                using (var key = App.Key())
                    password = key.GetValue("Password");
                Type(form, "localhost", "new password");
                // A lone space must count as empty for the warning to appear.
                App.Get<TextBox>(form, field).Text = " ";
                string shown = App.MessageBoxText(() => App.Get<Button>(form, "SaveButton").PerformClick());
                Assert.Equal(Localization.ResourceManager.GetString(warning, Localization.Culture), shown);
            }
            using (var key = App.Key())
            {
                Assert.Equal("127.0.0.1", key.GetValue("Gtwy"));
                Assert.Equal(password, key.GetValue("Password"));
            }
        }

        [Fact]
        public void SaveStoresTheSettingsWithAnEncryptedPasswordAndRefreshes()
        {
            // Gtwy and Password start empty, so the first start cannot connect. The leftover
            // Connect value must be gone after saving.
            App.Configure("SELECT 7 FROM DUAL", "Gtwy", null, "Password", null, "Connect", "old");
            var gateway = App.Gateway();
            try
            {
                using (Form1 form = App.Start())
                {
                    Assert.Equal(Localization.baglanti_ayarlari_hatali, App.Status(form));
                    Type(form, "127.0.0.1", "dorrira");
                    App.Get<Button>(form, "SaveButton").PerformClick();
                    App.Pump(() => App.Status(form).StartsWith(Localization.veriler_guncel));
                    Assert.StartsWith(Localization.veriler_guncel, App.Status(form));
                    // The refresh that follows saving runs the configured query, whose single
                    // value 7 becomes one line.
                    Assert.Equal("7" + System.Environment.NewLine, System.IO.File.ReadAllText(App.Output));
                }
                using (var key = App.Key())
                {
                    Assert.Equal("127.0.0.1", key.GetValue("Gtwy"));
                    Assert.Equal("127.0.0.1:3306/dorrira", key.GetValue("Data Source"));
                    Assert.Equal("dorrira", key.GetValue("User ID"));
                    Assert.StartsWith("dpapi:", (string)key.GetValue("Password"));
                    Assert.Equal(App.Output, key.GetValue("Dosya Yolu"));
                    Assert.Equal(App.Query, key.GetValue("Query Dosya"));
                    Assert.Null(key.GetValue("Connect"));
                }
                // A second start must decrypt the stored dpapi: value back to the typed password.
                using (Form1 next = App.Start())
                    Assert.Equal("dorrira", next.txtpass.Text);
            }
            finally
            {
                gateway.Stop();
            }
        }
    }
}
