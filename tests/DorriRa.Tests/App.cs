using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorriRa.Tests
{
    /// <summary>Starts Form1 the way Program does and drives it as a user would.</summary>
    internal static class App
    {
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "dorrira-tests-" + Process.GetCurrentProcess().Id);

        static App()
        {
            // Mono keeps HKLM in this folder, away from the machine's own settings.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Dir, "registry"));
        }

        /// <summary>Replaces HKLM\Software\DorriRa with these values; null leaves no key.</summary>
        public static void Registry(params string[] namesAndValues)
        {
            Directory.CreateDirectory(Dir);
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"Software\DorriRa", false);
            if (namesAndValues == null) return;
            using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Software\DorriRa"))
                for (int i = 0; i < namesAndValues.Length; i += 2)
                    key.SetValue(namesAndValues[i], namesAndValues[i + 1]);
        }

        public static Form1 Start()
        {
            Form1.ApplySavedLanguage();
            var form = new Form1();
            form.Show();
            Pump(() => !string.IsNullOrEmpty(Status(form)));
            return form;
        }

        public static T Get<T>(Form1 form, string field)
        {
            return (T)typeof(Form1).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(form);
        }

        public static string Status(Form1 form)
        {
            return Get<Label>(form, "labelSonuc").Text;
        }

        /// <summary>Runs the message loop until the condition holds or 30 s pass.</summary>
        public static void Pump(Func<bool> until)
        {
            var watch = Stopwatch.StartNew();
            while (!until() && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }
    }
}
