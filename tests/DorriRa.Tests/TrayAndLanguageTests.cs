/*
 * Exercises the tray and menu behaviour. The language items relabel tabs, menu items and the
 * current status, and keep the choice in Settings.Lang. Minimizing moves the window from the
 * taskbar to the tray until Göster or a double-click brings it back. About shows a balloon tip,
 * and Exit disposes the form and its icon.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace DorriRa.Tests
{
    public class TrayAndLanguageTests
    {
        [Fact]
        public void LanguageMenuRelabelsTheWindowAndStatusAndIsKeptForTheNextStart()
        {
            App.Registry(null);
            using (Form1 form = App.Start())
            {
                App.Click(form, "LangEn");
                Assert.Equal("Home", App.Get<TabPage>(form, "tabPage1").Text);
                Assert.Equal("Exit", App.Get<ToolStripItem>(form, "cikisToolStripMenuItem").Text);
                Assert.Equal("The connection settings are invalid.", App.Status(form));
            }
            // Reloading the settings and clearing Localization.Culture drop what is held in
            // memory, so the next start has only the saved language to go by, and English must
            // survive.
            Settings.Default.Reload();
            Localization.Culture = null;
            using (Form1 form = App.Start())
            {
                Assert.Equal("Settings", App.Get<TabPage>(form, "tabPage2").Text);
                App.Click(form, "LangTr");
                Assert.Equal("Ayarlar", App.Get<TabPage>(form, "tabPage2").Text);
                Assert.Equal("Göster", App.Get<ToolStripItem>(form, "gosterToolStripMenuItem").Text);
                Assert.Equal("Bağlantı ayarları hatalı.", App.Status(form));
            }
            Settings.Default.Reload();
            // The Turkish menu item stores Türkçe as the saved language.
            Assert.Equal("Türkçe", Settings.Default.Lang);
        }

        [Fact]
        public void MinimizingHidesToTheTrayAndShowOrDoubleClickRestores()
        {
            App.Registry(null);
            using (Form1 form = App.Start())
            {
                var show = App.Get<ToolStripItem>(form, "gosterToolStripMenuItem");
                NotifyIcon tray = App.Get<NotifyIcon>(form, "notifyIcon1");
                // Mono gives the window a new handle when ShowInTaskbar changes, and the new one is
                // not minimized, so Göster is read as soon as the window has left the taskbar.
                Func<bool?> minimize = delegate
                {
                    // Stays null until the first SizeChanged seen with the window out of the
                    // taskbar. The ?? keeps that first reading of whether Göster is offered.
                    bool? showOffered = null;
                    EventHandler handler = delegate { if (!form.ShowInTaskbar) showOffered = showOffered ?? show.Available; };
                    form.SizeChanged += handler;
                    form.WindowState = FormWindowState.Minimized;
                    App.Pump(() => showOffered != null);
                    form.SizeChanged -= handler;
                    return showOffered;
                };

                // Göster must be available while the window is minimized.
                Assert.True(minimize());
                App.Click(form, "gosterToolStripMenuItem");
                Assert.Equal(FormWindowState.Normal, form.WindowState);
                Assert.True(form.ShowInTaskbar);

                Assert.True(minimize());
                // NotifyIcon has no public way to raise a double-click, so the protected
                // OnMouseDoubleClick is called by reflection with a two-click left-button event.
                typeof(NotifyIcon).GetMethod("OnMouseDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(tray, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0) });
                Assert.Equal(FormWindowState.Normal, form.WindowState);
                Assert.True(form.ShowInTaskbar);
                Assert.True(tray.Visible);
            }
        }

        [Fact]
        public void AboutShowsTheNameAndExitClosesTheProgramWithItsTrayIcon()
        {
            App.Registry(null);
            // The form is not in a using block because Exit is expected to dispose it.
            Form1 form = App.Start();
            NotifyIcon tray = App.Get<NotifyIcon>(form, "notifyIcon1");
            bool trayDisposed = false;
            tray.Disposed += delegate { trayDisposed = true; };

            App.Click(form, "hakkindaToolStripMenuItem");
            Assert.Equal(Localization.app_name_txt, tray.BalloonTipText);
            Assert.Equal(ToolTipIcon.Info, tray.BalloonTipIcon);

            App.Click(form, "cikisToolStripMenuItem");
            Assert.True(form.IsDisposed);
            Assert.True(trayDisposed);
        }
    }
}
