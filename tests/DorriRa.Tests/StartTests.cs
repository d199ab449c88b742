using Xunit;

namespace DorriRa.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartsAndReportsMissingSettings()
        {
            App.Registry(null);
            using (Form1 form = App.Start())
            {
                App.Pump(() => App.Status(form) == Localization.baglanti_ayarlari_hatali);
                Assert.True(form.Visible);
                Assert.Equal(Localization.baglanti_ayarlari_hatali, App.Status(form));
            }
        }
    }
}
