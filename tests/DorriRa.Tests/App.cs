using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorriRa.Tests
{
    /// <summary>Starts Form1 the way Program does and drives it as a user would.</summary>
    internal static class App
    {
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "dorrira-tests-" + Process.GetCurrentProcess().Id);
        public static readonly string Output = Path.Combine(Dir, "out.txt");
        public static readonly string Query = Path.Combine(Dir, "query.sql");

        static App()
        {
            // Mono keeps HKLM in this folder, away from the machine's own settings.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Dir, "registry"));
            // With no saved language the program follows the UI culture: the invariant one is Turkish.
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// Writes the settings of the stand-ins to HKLM\Software\DorriRa and the query file (none
        /// when query is null); changes are name, value pairs, a null value leaves the name out.
        /// </summary>
        public static void Configure(string query, params string[] changes)
        {
            var values = new Dictionary<string, string>
            {
                { "Gtwy", "127.0.0.1" }, { "Data Source", "127.0.0.1:3306/dorrira" }, { "User ID", "dorrira" },
                { "Password", "dorrira" }, { "Dosya Yolu", Output }, { "Query Dosya", Query }, { "INsdir", Dir }
            };
            for (int i = 0; i < changes.Length; i += 2)
                values[changes[i]] = changes[i + 1];

            Registry(values);
            File.Delete(Query);
            if (query != null) File.WriteAllText(Query, query);
        }

        /// <summary>Replaces HKLM\Software\DorriRa with these values; null leaves no key.</summary>
        public static void Registry(Dictionary<string, string> values)
        {
            Directory.CreateDirectory(Dir);
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"Software\DorriRa", false);
            if (values == null) return;
            using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Software\DorriRa"))
                foreach (var pair in values)
                    if (pair.Value != null) key.SetValue(pair.Key, pair.Value);
        }

        public static RegistryKey Key()
        {
            return Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\DorriRa");
        }

        public static void Sql(string sql)
        {
            using (var connection = new MySqlConnection("Server=127.0.0.1;Database=dorrira;User ID=dorrira;Password=dorrira"))
            using (var command = new MySqlCommand(sql, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>The gateway firewall: a listener on port 8400, stopped by the caller.</summary>
        public static TcpListener Gateway()
        {
            var listener = new TcpListener(IPAddress.Loopback, 8400);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            return listener;
        }

        /// <summary>Program.Main's steps, with Application.Run's context, and the load shown.</summary>
        public static Form1 Start(Action<Form1> beforeShow = null)
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            Form1.ApplySavedLanguage();
            var form = new Form1();
            if (beforeShow != null) beforeShow(form);
            form.Show();
            Pump(() => !string.IsNullOrEmpty(Status(form)));
            return form;
        }

        public static T Get<T>(Form1 form, string field)
        {
            return (T)typeof(Form1).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(form);
        }

        public static void Click(Form1 form, string field)
        {
            Get<ToolStripItem>(form, field).PerformClick();
            Application.DoEvents();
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

        /// <summary>Runs the action and closes the message box it shows; returns its text, or null.</summary>
        public static string MessageBoxText(Action action)
        {
            string text = null;
            using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += delegate
                {
                    foreach (Form open in Application.OpenForms)
                    {
                        FieldInfo field = open.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                        if (field == null) continue;
                        text = (string)field.GetValue(open);
                        open.Close();
                        break;
                    }
                };
                timer.Start();
                action();
            }
            return text;
        }
    }
}
