/*
 * Checks startup in three cases: no registry key, a plain password with a leftover Connect value,
 * and a password that will not decrypt. A plain password is rewritten with a dpapi: prefix and
 * Connect is removed. A password that fails to decrypt is shown empty and counted as a missing
 * setting.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;

namespace DorriRa.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartsAndReportsMissingSettings()
        {
            App.Registry(null);
            var shown = new List<string>();
            // The handler is attached through the Start callback, so the first status, set during
            // startup, is recorded too.
            using (Form1 form = App.Start(f => App.Get<Label>(f, "labelSonuc").TextChanged += (s, e) => shown.Add(App.Status(f))))
            {
                Assert.True(form.Visible);
                Assert.Equal(new[] { Localization.kayit_defteri_anahtari_acilamadi, Localization.baglanti_ayarlari_hatali }, shown);
            }
        }

        [Fact]
        public void PlainPasswordAndLeftoverConnectAreRewrittenEncrypted()
        {
            App.Configure(null, "Password", "se;cret", "Connect", "old");
            using (Form1 form = App.Start())
            using (var key = App.Key())
            {
                Assert.StartsWith("dpapi:", (string)key.GetValue("Password"));
                Assert.Null(key.GetValue("Connect"));
                Assert.Equal("se;cret", form.txtpass.Text);
                Assert.Equal(Localization.dosya_yolu_bulunamadi, App.Status(form));
            }
        }

        [Fact]
        public void PasswordThatFailsToDecryptCountsAsMissing()
        {
            App.Configure("SELECT 1 FROM DUAL", "Password", "dpapi:not base64");
            using (Form1 form = App.Start())
            {
                Assert.Equal(Localization.baglanti_ayarlari_hatali, App.Status(form));
                Assert.Equal("", form.txtpass.Text);
            }
        }
    }
}
