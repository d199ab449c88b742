/*
 * Runs a tray-resident Windows Forms window that periodically exports the result of an Oracle
 * query to a semicolon-separated text file. Settings live under an HKLM registry key with the
 * password DPAPI-encrypted; Load reads them, and the Save button checks the text boxes, writes the
 * key and triggers a refresh. Each refresh reads the SQL file on the UI thread, then a worker task
 * probes the gateway's TCP port, runs the query and writes the file through a temporary copy. A
 * continuation on the UI thread turns the outcome or exception into a status on the first tab and
 * restarts the ten-minute timer, while _refreshing keeps refreshes from overlapping. Errors go to
 * a size-capped log under TargetDir or a shared fallback folder.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using Oracle.ManagedDataAccess.Client;
using System.IO;
using System.Net.Sockets;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace DorriRa
{
    public class Form1 : Form
    {
        /// <summary>
        /// Set from the registry value "INsdir" with backslashes turned into forward slashes;
        /// LogError uses it as the log directory and is static so worker code can reach it.
        /// </summary>
        public static string TargetDir { get; private set; }

        /// <summary>
        /// Opened under HKEY_LOCAL_MACHINE, so reading works for any user but writing needs
        /// administrator rights.
        /// </summary>
        private const string RegistrySubKey = @"Software\DorriRa";
        /// <summary>
        /// TCP port probed on the gateway before every query; a failed probe skips the query
        /// entirely.
        /// </summary>
        private const int FirewallPort = 8400;
        /// <summary>
        /// Milliseconds the probe waits for the connect, so an unreachable gateway costs at most
        /// about 6 seconds per refresh.
        /// </summary>
        private const int ConnectionTimeoutMs = 6000;
        /// <summary>
        /// Seconds, passed to OracleCommand.CommandTimeout for the export query.
        /// </summary>
        private const int QueryTimeoutSec = 300;
        /// <summary>
        /// 5 × 1024 × 1024 = 5,242,880 bytes; a log larger than this is rotated before the next
        /// append.
        /// </summary>
        private const long MaxLogBytes = 5 * 1024 * 1024;

        /// <summary>
        /// Each value except None maps to a label text in GetStatusText; None holds only until the
        /// first SetStatus call.
        /// </summary>
        private enum AppStatus
        {
            None,
            RegistryKeyNotFound,
            UnauthorizedAccess,
            UnexpectedError,
            ConnectionSettingsInvalid,
            FilePathNotFound,
            DataUpToDate,
            InputError,
            FirewallUnreachable,
            OracleError
        }

        /// <summary>
        /// Cached settings: filled from the registry on Load and replaced only after
        /// SaveRegistrySettings writes every value, so refreshes use the last saved settings rather
        /// than unsaved text box edits.
        /// </summary>
        private string _gatewayIp, _dataSource, _userId, _password, _outputFilePath, _queryFilePath;
        /// <summary>
        /// Read and written only on the UI thread (RefreshData and its continuation), so no lock is
        /// used.
        /// </summary>
        private bool _refreshing;
        private bool _isAdmin;
        private AppStatus _currentStatus;
        private DateTime _statusTime;
        private string _oracleErrorText;

        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Localization runs first so the admin warning balloon uses the saved language; the admin
        /// check comes before loading because migration depends on _isAdmin, and the refresh comes
        /// last because it needs the loaded fields.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            ApplyLocalization();
            CheckAdminPrivileges();
            LoadRegistrySettings();
            RefreshData();
        }

        /// <summary>
        /// Non-administrators get a warning and locked fields; the refresh continuation later
        /// re-enables SaveButton only when _isAdmin is true.
        /// </summary>
        private void CheckAdminPrivileges()
        {
            _isAdmin = IsUserAdministrator();
            if (_isAdmin) return;

            ShowBalloonTip(Localization.run_admin, ToolTipIcon.Warning);
            SetInputFieldsEnabled(false);
        }

        private void SetInputFieldsEnabled(bool enabled)
        {
            txtfwip.Enabled = enabled;
            txtdata.Enabled = enabled;
            txtid.Enabled = enabled;
            txtpass.Enabled = enabled;
            txtdosya.Enabled = enabled;
            txtSorgu.Enabled = enabled;
            SaveButton.Enabled = enabled;
        }

        private void LoadRegistrySettings()
        {
            try
            {
                bool needsMigration;
                // Opened read-only so non-administrators can still load settings; write access is
                // requested separately below.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistrySubKey))
                {
                    // The fields stay null here, so the RefreshData call that follows on Load
                    // replaces this status with ConnectionSettingsInvalid.
                    if (key == null)
                    {
                        SetStatus(AppStatus.RegistryKeyNotFound);
                        return;
                    }

                    string targetDir = ReadRegistryString(key, "INsdir");
                    TargetDir = targetDir != null ? targetDir.Replace(@"\", @"/") : null;

                    string storedPassword = ReadRegistryString(key, "Password");
                    _gatewayIp = ReadRegistryString(key, "Gtwy");
                    _dataSource = ReadRegistryString(key, "Data Source");
                    _userId = ReadRegistryString(key, "User ID");
                    // Returns null if decryption fails, which leaves the password box empty and
                    // makes ValidateConnectionFields fail.
                    _password = UnprotectPassword(storedPassword);
                    _outputFilePath = ReadRegistryString(key, "Dosya Yolu");
                    _queryFilePath = ReadRegistryString(key, "Query Dosya");

                    txtfwip.Text = _gatewayIp;
                    txtdata.Text = _dataSource;
                    txtid.Text = _userId;
                    txtpass.Text = _password;
                    txtdosya.Text = _outputFilePath;
                    txtSorgu.Text = _queryFilePath;

                    // Example: a stored password "abc" without the "dpapi:" prefix, or any
                    // "Connect" value present, sets this true; a stored "dpapi:..." with no
                    // "Connect" value leaves it false.
                    needsMigration = (storedPassword != null && !storedPassword.StartsWith(EncryptedPrefix, StringComparison.Ordinal))
                                     || key.GetValue("Connect") != null;
                }

                // Only administrators rewrite the key, since HKLM needs write access; the first
                // key is already closed here, so a second, writable handle is opened.
                if (needsMigration && _isAdmin)
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistrySubKey, true))
                    {
                        // Null means decryption failed, and nothing is written rather than
                        // overwriting the stored password.
                        if (_password != null)
                            key.SetValue("Password", ProtectPassword(_password), RegistryValueKind.String);

                        key.DeleteValue("Connect", false);
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                LogError(ex);
                SetStatus(AppStatus.UnauthorizedAccess);
            }
            catch (Exception ex)
            {
                LogError(ex);
                SetStatus(AppStatus.UnexpectedError);
            }
        }

        /// <summary>
        /// CreateSubKey opens the key or creates it; the cached fields are updated only after every
        /// SetValue succeeds, so a failed save leaves the refresh using the old values.
        /// </summary>
        private void SaveRegistrySettings()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RegistrySubKey))
                {
                    if (key == null)
                    {
                        SetStatus(AppStatus.RegistryKeyNotFound);
                        return;
                    }

                    key.SetValue("Gtwy", txtfwip.Text, RegistryValueKind.String);
                    key.SetValue("Data Source", txtdata.Text, RegistryValueKind.String);
                    key.SetValue("User ID", txtid.Text, RegistryValueKind.String);
                    key.SetValue("Password", ProtectPassword(txtpass.Text), RegistryValueKind.String);
                    key.SetValue("Dosya Yolu", txtdosya.Text, RegistryValueKind.String);
                    key.SetValue("Query Dosya", txtSorgu.Text, RegistryValueKind.String);

                    // The same value LoadRegistrySettings removes during migration; passing false
                    // means a missing value is not an error.
                    key.DeleteValue("Connect", false);

                    _gatewayIp = txtfwip.Text;
                    _dataSource = txtdata.Text;
                    _userId = txtid.Text;
                    _password = txtpass.Text;
                    _outputFilePath = txtdosya.Text;
                    _queryFilePath = txtSorgu.Text;
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                LogError(ex);
                SetStatus(AppStatus.UnauthorizedAccess);
            }
            catch (Exception ex)
            {
                LogError(ex);
                SetStatus(AppStatus.UnexpectedError);
            }
        }

        private const string EncryptedPrefix = "dpapi:";

        /// <summary>
        /// Must be the same bytes on protect and unprotect, or Unprotect throws and the password
        /// reads back as null.
        /// </summary>
        private static readonly byte[] PasswordEntropy =
            System.Text.Encoding.UTF8.GetBytes("DorriRa");

        /// <summary>
        /// LocalMachine scope ties the ciphertext to this computer rather than to one user, so any
        /// account on the machine can decrypt it; the result is "dpapi:" followed by Base64.
        /// </summary>
        private static string ProtectPassword(string plain)
        {
            byte[] cipher = System.Security.Cryptography.ProtectedData.Protect(
                System.Text.Encoding.UTF8.GetBytes(plain),
                PasswordEntropy,
                System.Security.Cryptography.DataProtectionScope.LocalMachine);
            return EncryptedPrefix + Convert.ToBase64String(cipher);
        }

        /// <summary>
        /// Values without the prefix pass through unchanged as plain text, and null stays null; bad
        /// Base64 or a failed decryption is logged and gives null.
        /// </summary>
        private static string UnprotectPassword(string stored)
        {
            if (stored == null || !stored.StartsWith(EncryptedPrefix, StringComparison.Ordinal))
                return stored;

            try
            {
                byte[] cipher = Convert.FromBase64String(stored.Substring(EncryptedPrefix.Length));
                byte[] plain = System.Security.Cryptography.ProtectedData.Unprotect(
                    cipher,
                    PasswordEntropy,
                    System.Security.Cryptography.DataProtectionScope.LocalMachine);
                return System.Text.Encoding.UTF8.GetString(plain);
            }
            catch (Exception ex)
            {
                LogError(ex);
                return null;
            }
        }

        /// <summary>
        /// The builder quotes values as needed, so characters such as ';' in the password don't
        /// break the connection string.
        /// </summary>
        private string BuildConnectionString()
        {
            var builder = new OracleConnectionStringBuilder
            {
                DataSource = _dataSource,
                UserID = _userId,
                Password = _password
            };

            return builder.ConnectionString;
        }

        public void RefreshData()
        {
            // A tick or Save click during a running refresh is ignored; the running refresh
            // restarts the timer when it finishes.
            if (_refreshing) return;

            // Every path below ends in FinishRefresh, which restarts the timer, so the ten-minute
            // countdown begins only after a refresh completes.
            timer1.Stop();

            string connectionString;
            string query;
            try
            {
                // Checks the cached fields, not the text boxes, so the settings must be saved
                // before they count.
                if (!ValidateConnectionFields())
                {
                    FinishRefresh(AppStatus.ConnectionSettingsInvalid);
                    return;
                }

                if (!File.Exists(_queryFilePath))
                {
                    FinishRefresh(AppStatus.FilePathNotFound);
                    return;
                }

                // Trimmed so a file containing only whitespace or newlines counts as empty below.
                query = File.ReadAllText(_queryFilePath, Encoding.UTF8).Trim();
                connectionString = BuildConnectionString();
            }
            catch (Exception ex)
            {
                LogError(ex);
                FinishRefresh(AppStatus.UnexpectedError);
                return;
            }

            if (string.IsNullOrEmpty(query))
            {
                FinishRefresh(AppStatus.InputError);
                return;
            }

            // Set before the task starts and cleared only in the continuation, which also
            // re-enables SaveButton.
            _refreshing = true;
            SaveButton.Enabled = false;

            // Copied to locals so the worker never reads fields that a later save on the UI thread
            // could change.
            string gatewayIp = _gatewayIp;
            string outputPath = _outputFilePath;

            // TaskScheduler.Default runs the work on the thread pool, and the continuation uses
            // the UI synchronization context captured here, so it may touch controls and
            // _refreshing.
            Task.Factory.StartNew(
                delegate { return RunRefresh(gatewayIp, connectionString, query, outputPath); },
                CancellationToken.None,
                TaskCreationOptions.None,
                TaskScheduler.Default)
                .ContinueWith(delegate(Task<AppStatus> t)
                {
                    _refreshing = false;
                    SaveButton.Enabled = _isAdmin;

                    // t.Exception is an AggregateException; its InnerException is the exception
                    // thrown inside RunRefresh.
                    if (t.Exception == null)
                    {
                        FinishRefresh(t.Result);
                        return;
                    }

                    Exception ex = t.Exception.InnerException;
                    LogError(ex);

                    OracleException oracleEx = ex as OracleException;
                    if (oracleEx != null)
                    {
                        // Stored for GetStatusText, which shows it as "<error code>: <number> -
                        // <message>".
                        _oracleErrorText = oracleEx.Number + " - " + oracleEx.Message;
                        FinishRefresh(AppStatus.OracleError);
                    }
                    else if (ex is SocketException)
                    {
                        FinishRefresh(AppStatus.FirewallUnreachable);
                    }
                    else
                    {
                        FinishRefresh(AppStatus.UnexpectedError);
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Switching to the first tab shows the status label to the user after each refresh,
        /// including after a save from the settings tab.
        /// </summary>
        private void FinishRefresh(AppStatus status)
        {
            SetStatus(status);
            tabControl1.SelectTab(0);
            timer1.Start();
        }

        /// <summary>
        /// Returns FirewallUnreachable without touching the database when the probe fails;
        /// exceptions from the fetch propagate to the continuation in RefreshData.
        /// </summary>
        private static AppStatus RunRefresh(string gatewayIp, string connectionString, string query, string outputPath)
        {
            if (!IsFirewallReachable(gatewayIp, FirewallPort, ConnectionTimeoutMs))
                return AppStatus.FirewallUnreachable;

            FetchAndWriteData(connectionString, query, outputPath);
            return AppStatus.DataUpToDate;
        }

        /// <summary>
        /// Never throws: a timeout, a refused connection or any exception gives false, and the
        /// TcpClient is disposed either way.
        /// </summary>
        private static bool IsFirewallReachable(string host, int port, int timeoutMs)
        {
            using (TcpClient tcp = new TcpClient())
            {
                try
                {
                    Socket socket = tcp.Client;
                    // Waits up to timeoutMs for the asynchronous connect; a signaled handle with
                    // no connection (refused) also counts as unreachable.
                    if (!socket.BeginConnect(host, port, null, null).AsyncWaitHandle.WaitOne(timeoutMs, true) || !socket.Connected)
                    {
                        socket.Close();
                        return false;
                    }
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// The whole result is built in memory before anything is written, so a failing query
        /// leaves the old output file untouched.
        /// </summary>
        private static void FetchAndWriteData(string connectionString, string query, string outputPath)
        {
            StringBuilder data = new StringBuilder();

            using (OracleConnection connection = new OracleConnection(connectionString))
            {
                connection.Open();

                using (OracleCommand command = new OracleCommand(query, connection))
                {
                    command.CommandTimeout = QueryTimeoutSec;

                    using (OracleDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                if (i > 0) data.Append(";");
                                // Each row becomes one line, for example values 1, NULL and "x;y"
                                // give "1; ;x y"; NULL becomes a single space.
                                data.Append(reader.IsDBNull(i) ? " " : CleanField(reader.GetValue(i).ToString()));
                            }
                            data.AppendLine();
                        }
                    }
                }
            }

            WriteOutputFile(outputPath, data.ToString());
        }

        /// <summary>
        /// Writes UTF-8 without a byte order mark; the temp-file route means readers see either the
        /// old or the new file, not a partial one.
        /// </summary>
        private static void WriteOutputFile(string outputPath, string content)
        {
            Encoding utf8NoBom = new UTF8Encoding(false);
            string tempPath = outputPath + ".tmp";

            try
            {
                File.WriteAllText(tempPath, content, utf8NoBom);
                // File.Replace needs an existing destination, so a first run moves the temp file
                // into place instead.
                if (File.Exists(outputPath))
                    File.Replace(tempPath, outputPath, null);
                else
                    File.Move(tempPath, outputPath);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // Fallback when the swap fails on I/O or access errors: the temp file is removed
                // and the output is written directly; a failure here propagates and reports as an
                // error status.
                try { File.Delete(tempPath); } catch { }
                File.WriteAllText(outputPath, content, utf8NoBom);
            }
        }

        /// <summary>
        /// Replacing ';', CR and LF keeps the column count and the one-row-per-line layout intact,
        /// for example "a;b\nc" becomes "a b c".
        /// </summary>
        private static string CleanField(string value)
        {
            return value.Replace(';', ' ').Replace('\r', ' ').Replace('\n', ' ');
        }

        private bool ValidateConnectionFields()
        {
            return !string.IsNullOrEmpty(_gatewayIp)
                && !string.IsNullOrEmpty(_dataSource)
                && !string.IsNullOrEmpty(_userId)
                && !string.IsNullOrEmpty(_password)
                && !string.IsNullOrEmpty(_queryFilePath)
                && !string.IsNullOrEmpty(_outputFilePath);
        }

        /// <summary>
        /// The timestamp is shown only in the DataUpToDate text.
        /// </summary>
        private void SetStatus(AppStatus status)
        {
            _currentStatus = status;
            _statusTime = DateTime.Now;
            ShowStatus();
        }

        private void ShowStatus()
        {
            // Green only for DataUpToDate; every other status, including None, is red.
            labelSonuc.ForeColor = _currentStatus == AppStatus.DataUpToDate ? System.Drawing.Color.DarkGreen : System.Drawing.Color.Red;
            labelSonuc.Text = GetStatusText(_currentStatus);
        }

        private string GetStatusText(AppStatus status)
        {
            switch (status)
            {
                case AppStatus.RegistryKeyNotFound:
                    return Localization.kayit_defteri_anahtari_acilamadi;
                case AppStatus.UnauthorizedAccess:
                    return Localization.yetkisiz_erisim;
                case AppStatus.UnexpectedError:
                    return Localization.beklenmeyen_bir_hata_olustu;
                case AppStatus.ConnectionSettingsInvalid:
                    return Localization.baglanti_ayarlari_hatali;
                case AppStatus.FilePathNotFound:
                    return Localization.dosya_yolu_bulunamadi;
                case AppStatus.DataUpToDate:
                    return Localization.veriler_guncel + _statusTime.ToString();
                case AppStatus.InputError:
                    return Localization.girdiginiz_bilgiler_hatali;
                case AppStatus.FirewallUnreachable:
                    return Localization.obvelor_firewall_cihazina_erisilemiyor;
                case AppStatus.OracleError:
                    return Localization.error_code + ": " + _oracleErrorText;
                default:
                    // None, the only unlisted value, clears the label.
                    return String.Empty;
            }
        }

        private void Timer1_Tick(object sender, EventArgs e)
        {
            RefreshData();
        }

        /// <summary>
        /// Checks the boxes in form order and stops at the first blank or whitespace-only one, so
        /// only one warning is shown per click.
        /// </summary>
        private void SaveButton_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtfwip.Text))
            {
                MessageBox.Show(Localization.error_fwip, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (string.IsNullOrWhiteSpace(txtdata.Text))
            {
                MessageBox.Show(Localization.error_data, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (string.IsNullOrWhiteSpace(txtid.Text))
            {
                MessageBox.Show(Localization.error_id, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (string.IsNullOrWhiteSpace(txtpass.Text))
            {
                MessageBox.Show(Localization.error_pass, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (string.IsNullOrWhiteSpace(txtdosya.Text))
            {
                MessageBox.Show(Localization.error_file, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (string.IsNullOrWhiteSpace(txtSorgu.Text))
            {
                MessageBox.Show(Localization.error_query, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // RefreshData runs even if the save failed, in which case it uses the previous cached
            // settings.
            SaveRegistrySettings();
            RefreshData();
        }

        private void NotifyIcon1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            RestoreWindow();
        }

        private void GosterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RestoreWindow();
        }

        private void CikisToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void HakkindaToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowBalloonTip(Localization.app_name_txt, ToolTipIcon.Info);
        }

        /// <summary>
        /// Minimizing hides the taskbar button, leaving the tray icon as the way back; the "show"
        /// menu item is offered only while minimized.
        /// </summary>
        private void Form1_SizeChanged(object sender, EventArgs e)
        {
            bool minimized = WindowState == FormWindowState.Minimized;
            if (minimized)
            {
                ShowInTaskbar = false;
                notifyIcon1.Visible = true;
            }
            gosterToolStripMenuItem.Visible = minimized;
        }

        /// <summary>
        /// Undoes the minimize handling in Form1_SizeChanged; the next SizeChanged event then hides
        /// the "show" item again.
        /// </summary>
        private void RestoreWindow()
        {
            WindowState = FormWindowState.Normal;
            ShowInTaskbar = true;
            notifyIcon1.Visible = true;
        }

        private void LangEn_Click(object sender, EventArgs e)
        {
            SwitchLanguage("en-US", "English");
        }

        private void LangTr_Click(object sender, EventArgs e)
        {
            SwitchLanguage(string.Empty, "Türkçe");
        }

        /// <summary>
        /// The display name is persisted rather than the culture code, and ApplySavedLanguage maps
        /// it back on the next start.
        /// </summary>
        private void SwitchLanguage(string cultureCode, string displayName)
        {
            // An empty code gives the invariant culture, which selects the neutral resources used
            // for the "Türkçe" choice.
            Localization.Culture = new System.Globalization.CultureInfo(cultureCode);
            Settings.Default.Lang = displayName;
            Settings.Default.Save();
            ApplyLocalization();
        }

        /// <summary>
        /// Any other saved value leaves Localization.Culture unchanged; exceptions are logged and
        /// ignored.
        /// </summary>
        public static void ApplySavedLanguage()
        {
            try
            {
                string lang = Settings.Default.Lang;
                if (lang == "English") Localization.Culture = new System.Globalization.CultureInfo("en-US");
                else if (lang == "Türkçe") Localization.Culture = System.Globalization.CultureInfo.InvariantCulture;
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
        }

        /// <summary>
        /// labelFwip and labelData keep their designer text here.
        /// </summary>
        public void ApplyLocalization()
        {
            tabPage1.Text = Localization.tab1;
            tabPage2.Text = Localization.tab2;
            labelDurum.Text = Localization.status;
            labelAyar.Text = Localization.setting;
            labelId.Text = Localization.user;
            labelPass.Text = Localization.pass;
            labelDosya.Text = Localization.file;
            labelSorgu.Text = Localization.query;
            SaveButton.Text = Localization.save;
            gosterToolStripMenuItem.Text = Localization.show;
            hakkindaToolStripMenuItem.Text = Localization.about;
            dilToolStripMenuItem.Text = Localization.lang;
            cikisToolStripMenuItem.Text = Localization.exit;

            // Re-rendered so an existing status switches language too; before the first status the
            // label stays empty.
            if (_currentStatus != AppStatus.None)
                ShowStatus();
        }

        /// <summary>
        /// 1000 is the requested display time in milliseconds.
        /// </summary>
        private void ShowBalloonTip(string text, ToolTipIcon icon)
        {
            notifyIcon1.BalloonTipText = text;
            notifyIcon1.BalloonTipIcon = icon;
            notifyIcon1.ShowBalloonTip(1000);
        }

        /// <summary>
        /// Null when the value is missing; non-string kinds are converted with ToString, so a DWORD
        /// becomes its decimal text.
        /// </summary>
        private static string ReadRegistryString(RegistryKey key, string valueName)
        {
            object value = key.GetValue(valueName);
            return value == null ? null : value.ToString();
        }

        /// <summary>
        /// Static so the worker thread and the static helpers can log. Falls back to
        /// CommonApplicationData\DorriRa when TargetDir is unset or unwritable.
        /// </summary>
        private static void LogError(Exception ex)
        {
            // Example line: "<local time> Error: System.IO.IOException: ..." followed by the stack
            // trace from the exception's ToString.
            string line = DateTime.Now.ToString() + " Error: " + ex + Environment.NewLine;

            // False when TargetDir is null or empty, or when any step of the write fails.
            if (!TryAppendLog(TargetDir, line))
            {
                string fallback = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "DorriRa");
                TryAppendLog(fallback, line);
            }
        }

        /// <summary>
        /// Never throws; any failure, including a missing or unwritable directory, returns false so
        /// LogError can try the fallback.
        /// </summary>
        private static bool TryAppendLog(string dir, string line)
        {
            try
            {
                if (string.IsNullOrEmpty(dir)) return false;

                Directory.CreateDirectory(dir);

                string logPath = Path.Combine(dir, "log.txt");
                FileInfo info = new FileInfo(logPath);
                // Rotation keeps at most two files: any previous log.old.txt is deleted and the
                // current log takes its place, so the next append starts a new log.txt.
                if (info.Exists && info.Length > MaxLogBytes)
                {
                    string archivePath = Path.Combine(dir, "log.old.txt");
                    File.Delete(archivePath);
                    File.Move(logPath, archivePath);
                }

                File.AppendAllText(logPath, line);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Any exception gives false; for a process without an elevated token under UAC, IsInRole
        /// reports false even for an administrator account.
        /// </summary>
        private static bool IsUserAdministrator()
        {
            try
            {
                return new System.Security.Principal.WindowsPrincipal(
                    System.Security.Principal.WindowsIdentity.GetCurrent()
                ).IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
            }
            catch
            {
                return false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
                // Mono's NotifyIcon(IContainer) does not join the container; left undisposed, its
                // finalizer closes the balloon after the display connection is gone and crashes.
                notifyIcon1.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The timer is created stopped with a 600000 ms (10 minute) interval and is started only
        /// by FinishRefresh; the tray icon is visible from the start, and the Load and SizeChanged
        /// handlers are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            timer1 = new System.Windows.Forms.Timer(components);
            notifyIcon1 = new System.Windows.Forms.NotifyIcon(components);
            contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(components);
            gosterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            hakkindaToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            dilToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            LangTr = new System.Windows.Forms.ToolStripMenuItem();
            LangEn = new System.Windows.Forms.ToolStripMenuItem();
            cikisToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            tabControl1 = new System.Windows.Forms.TabControl();
            tabPage1 = new System.Windows.Forms.TabPage();
            labelDurum = new System.Windows.Forms.Label();
            labelSonuc = new System.Windows.Forms.Label();
            tabPage2 = new System.Windows.Forms.TabPage();
            labelAyar = new System.Windows.Forms.Label();
            txtfwip = new System.Windows.Forms.TextBox();
            labelFwip = new System.Windows.Forms.Label();
            SaveButton = new System.Windows.Forms.Button();
            txtdosya = new System.Windows.Forms.TextBox();
            labelDosya = new System.Windows.Forms.Label();
            txtpass = new System.Windows.Forms.TextBox();
            txtid = new System.Windows.Forms.TextBox();
            txtdata = new System.Windows.Forms.TextBox();
            labelPass = new System.Windows.Forms.Label();
            labelId = new System.Windows.Forms.Label();
            labelData = new System.Windows.Forms.Label();
            txtSorgu = new System.Windows.Forms.TextBox();
            labelSorgu = new System.Windows.Forms.Label();
            contextMenuStrip1.SuspendLayout();
            tabControl1.SuspendLayout();
            tabPage1.SuspendLayout();
            tabPage2.SuspendLayout();
            SuspendLayout();
            // 
            // timer1
            // 
            timer1.Interval = 600000;
            timer1.Tick += Timer1_Tick;
            // 
            // notifyIcon1
            // 
            notifyIcon1.ContextMenuStrip = contextMenuStrip1;
            notifyIcon1.Icon = (System.Drawing.Icon)resources.GetObject("notifyIcon1.Icon");
            notifyIcon1.Text = "DorriRa";
            notifyIcon1.Visible = true;
            notifyIcon1.MouseDoubleClick += NotifyIcon1_MouseDoubleClick;
            // 
            // contextMenuStrip1
            // 
            contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { gosterToolStripMenuItem, hakkindaToolStripMenuItem, dilToolStripMenuItem, cikisToolStripMenuItem });
            contextMenuStrip1.Name = "contextMenuStrip1";
            contextMenuStrip1.Size = new System.Drawing.Size(125, 92);
            // 
            // gosterToolStripMenuItem
            // 
            gosterToolStripMenuItem.Name = "gosterToolStripMenuItem";
            gosterToolStripMenuItem.Size = new System.Drawing.Size(124, 22);
            gosterToolStripMenuItem.Text = "Göster";
            gosterToolStripMenuItem.Visible = false;
            gosterToolStripMenuItem.Click += GosterToolStripMenuItem_Click;
            // 
            // hakkindaToolStripMenuItem
            // 
            hakkindaToolStripMenuItem.Name = "hakkindaToolStripMenuItem";
            hakkindaToolStripMenuItem.Size = new System.Drawing.Size(124, 22);
            hakkindaToolStripMenuItem.Text = "Hakkında";
            hakkindaToolStripMenuItem.Click += HakkindaToolStripMenuItem_Click;
            // 
            // dilToolStripMenuItem
            // 
            dilToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { LangTr, LangEn });
            dilToolStripMenuItem.Name = "dilToolStripMenuItem";
            dilToolStripMenuItem.Size = new System.Drawing.Size(124, 22);
            dilToolStripMenuItem.Text = "Dil";
            // 
            // LangTr
            // 
            LangTr.Image = (System.Drawing.Image)resources.GetObject("LangTr.Image");
            LangTr.Name = "LangTr";
            LangTr.Size = new System.Drawing.Size(87, 22);
            LangTr.Text = "tr";
            LangTr.Click += LangTr_Click;
            // 
            // LangEn
            // 
            LangEn.Image = (System.Drawing.Image)resources.GetObject("LangEn.Image");
            LangEn.Name = "LangEn";
            LangEn.Size = new System.Drawing.Size(87, 22);
            LangEn.Text = "en";
            LangEn.Click += LangEn_Click;
            // 
            // cikisToolStripMenuItem
            // 
            cikisToolStripMenuItem.Name = "cikisToolStripMenuItem";
            cikisToolStripMenuItem.Size = new System.Drawing.Size(124, 22);
            cikisToolStripMenuItem.Text = "Çıkış";
            cikisToolStripMenuItem.Click += CikisToolStripMenuItem_Click;
            // 
            // tabControl1
            // 
            tabControl1.Controls.Add(tabPage1);
            tabControl1.Controls.Add(tabPage2);
            tabControl1.Location = new System.Drawing.Point(4, 2);
            tabControl1.Name = "tabControl1";
            tabControl1.SelectedIndex = 0;
            tabControl1.Size = new System.Drawing.Size(290, 313);
            tabControl1.TabIndex = 2;
            // 
            // tabPage1
            // 
            tabPage1.BackColor = System.Drawing.Color.WhiteSmoke;
            tabPage1.Controls.Add(labelDurum);
            tabPage1.Controls.Add(labelSonuc);
            tabPage1.Location = new System.Drawing.Point(4, 22);
            tabPage1.Name = "tabPage1";
            tabPage1.Padding = new System.Windows.Forms.Padding(3);
            tabPage1.Size = new System.Drawing.Size(282, 287);
            tabPage1.TabIndex = 0;
            tabPage1.Text = "Giriş";
            // 
            // labelDurum
            // 
            labelDurum.AutoSize = true;
            labelDurum.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 162);
            labelDurum.Location = new System.Drawing.Point(77, 72);
            labelDurum.Name = "labelDurum";
            labelDurum.Size = new System.Drawing.Size(121, 16);
            labelDurum.TabIndex = 15;
            labelDurum.Text = "Bağlantı Durumu";
            labelDurum.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labelSonuc
            // 
            labelSonuc.Dock = System.Windows.Forms.DockStyle.Fill;
            labelSonuc.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 162);
            labelSonuc.Location = new System.Drawing.Point(3, 3);
            labelSonuc.Name = "labelSonuc";
            labelSonuc.Size = new System.Drawing.Size(276, 281);
            labelSonuc.TabIndex = 42;
            labelSonuc.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // tabPage2
            // 
            tabPage2.BackColor = System.Drawing.Color.WhiteSmoke;
            tabPage2.Controls.Add(labelAyar);
            tabPage2.Controls.Add(txtfwip);
            tabPage2.Controls.Add(labelFwip);
            tabPage2.Controls.Add(SaveButton);
            tabPage2.Controls.Add(txtdosya);
            tabPage2.Controls.Add(labelDosya);
            tabPage2.Controls.Add(txtpass);
            tabPage2.Controls.Add(txtid);
            tabPage2.Controls.Add(txtdata);
            tabPage2.Controls.Add(labelPass);
            tabPage2.Controls.Add(labelId);
            tabPage2.Controls.Add(labelData);
            tabPage2.Controls.Add(txtSorgu);
            tabPage2.Controls.Add(labelSorgu);
            tabPage2.Location = new System.Drawing.Point(4, 22);
            tabPage2.Name = "tabPage2";
            tabPage2.Padding = new System.Windows.Forms.Padding(3);
            tabPage2.Size = new System.Drawing.Size(282, 287);
            tabPage2.TabIndex = 1;
            tabPage2.Text = "Ayarlar";
            // 
            // labelAyar
            // 
            labelAyar.AutoSize = true;
            labelAyar.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 162);
            labelAyar.Location = new System.Drawing.Point(78, 12);
            labelAyar.Name = "labelAyar";
            labelAyar.Size = new System.Drawing.Size(123, 16);
            labelAyar.TabIndex = 9;
            labelAyar.Text = "Bağlantı Ayarları";
            // 
            // txtfwip
            // 
            txtfwip.Location = new System.Drawing.Point(107, 54);
            txtfwip.Name = "txtfwip";
            txtfwip.Size = new System.Drawing.Size(144, 20);
            txtfwip.TabIndex = 3;
            // 
            // labelFwip
            // 
            labelFwip.AutoSize = true;
            labelFwip.Location = new System.Drawing.Point(21, 61);
            labelFwip.Name = "labelFwip";
            labelFwip.Size = new System.Drawing.Size(55, 13);
            labelFwip.TabIndex = 10;
            labelFwip.Text = "Firewall IP";
            // 
            // SaveButton
            // 
            SaveButton.Location = new System.Drawing.Point(173, 242);
            SaveButton.Name = "SaveButton";
            SaveButton.Size = new System.Drawing.Size(78, 29);
            SaveButton.TabIndex = 9;
            SaveButton.Text = "Kaydet";
            SaveButton.UseVisualStyleBackColor = true;
            SaveButton.Click += SaveButton_Click;
            // 
            // txtdosya
            // 
            txtdosya.Location = new System.Drawing.Point(107, 170);
            txtdosya.Name = "txtdosya";
            txtdosya.Size = new System.Drawing.Size(144, 20);
            txtdosya.TabIndex = 7;
            // 
            // labelDosya
            // 
            labelDosya.AutoSize = true;
            labelDosya.Location = new System.Drawing.Point(21, 177);
            labelDosya.Name = "labelDosya";
            labelDosya.Size = new System.Drawing.Size(61, 13);
            labelDosya.TabIndex = 14;
            labelDosya.Text = "Dosya Yolu";
            // 
            // txtpass
            // 
            txtpass.Location = new System.Drawing.Point(107, 141);
            txtpass.Name = "txtpass";
            txtpass.PasswordChar = '*';
            txtpass.Size = new System.Drawing.Size(144, 20);
            txtpass.TabIndex = 6;
            // 
            // txtid
            // 
            txtid.Location = new System.Drawing.Point(107, 112);
            txtid.Name = "txtid";
            txtid.Size = new System.Drawing.Size(144, 20);
            txtid.TabIndex = 5;
            // 
            // txtdata
            // 
            txtdata.Location = new System.Drawing.Point(107, 83);
            txtdata.Name = "txtdata";
            txtdata.Size = new System.Drawing.Size(144, 20);
            txtdata.TabIndex = 4;
            // 
            // labelPass
            // 
            labelPass.AutoSize = true;
            labelPass.Location = new System.Drawing.Point(21, 148);
            labelPass.Name = "labelPass";
            labelPass.Size = new System.Drawing.Size(37, 13);
            labelPass.TabIndex = 13;
            labelPass.Text = "Parola";
            // 
            // labelId
            // 
            labelId.AutoSize = true;
            labelId.Location = new System.Drawing.Point(21, 119);
            labelId.Name = "labelId";
            labelId.Size = new System.Drawing.Size(64, 13);
            labelId.TabIndex = 12;
            labelId.Text = "Kullanıcı Adı";
            // 
            // labelData
            // 
            labelData.AutoSize = true;
            labelData.Location = new System.Drawing.Point(21, 90);
            labelData.Name = "labelData";
            labelData.Size = new System.Drawing.Size(67, 13);
            labelData.TabIndex = 11;
            labelData.Text = "Data Source";
            // 
            // txtSorgu
            // 
            txtSorgu.Location = new System.Drawing.Point(107, 199);
            txtSorgu.Name = "txtSorgu";
            txtSorgu.Size = new System.Drawing.Size(144, 20);
            txtSorgu.TabIndex = 8;
            // 
            // labelSorgu
            // 
            labelSorgu.AutoSize = true;
            labelSorgu.Location = new System.Drawing.Point(21, 206);
            labelSorgu.Name = "labelSorgu";
            labelSorgu.Size = new System.Drawing.Size(59, 13);
            labelSorgu.TabIndex = 15;
            labelSorgu.Text = "Sorgu Yolu";
            // 
            // Form1
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(296, 315);
            Controls.Add(tabControl1);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            Name = "Form1";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Obvelor Otel Entegrasyon";
            Load += Form1_Load;
            SizeChanged += Form1_SizeChanged;
            contextMenuStrip1.ResumeLayout(false);
            tabControl1.ResumeLayout(false);
            tabPage1.ResumeLayout(false);
            tabPage1.PerformLayout();
            tabPage2.ResumeLayout(false);
            tabPage2.PerformLayout();
            ResumeLayout(false);
        }

        /// <summary>
        /// Owns the timer, tray icon and context menu, which Dispose releases through it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.Label labelSonuc;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.Label labelAyar;
        public System.Windows.Forms.TextBox txtfwip;
        private System.Windows.Forms.Label labelFwip;
        private System.Windows.Forms.Button SaveButton;
        public System.Windows.Forms.TextBox txtdosya;
        private System.Windows.Forms.Label labelDosya;
        public System.Windows.Forms.TextBox txtpass;
        public System.Windows.Forms.TextBox txtid;
        public System.Windows.Forms.TextBox txtdata;
        private System.Windows.Forms.Label labelPass;
        private System.Windows.Forms.Label labelId;
        private System.Windows.Forms.Label labelData;
        private System.Windows.Forms.Label labelDurum;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem gosterToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem hakkindaToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dilToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem LangTr;
        private System.Windows.Forms.ToolStripMenuItem LangEn;
        private System.Windows.Forms.ToolStripMenuItem cikisToolStripMenuItem;
        private System.Windows.Forms.Label labelSorgu;
        public System.Windows.Forms.TextBox txtSorgu;
    }
}
