/*
 * Checks where startup errors are logged. Errors go to the folder named by the INsdir setting,
 * where a log over 5 MiB is first renamed to log.old.txt. Otherwise, when INsdir is unset or is a
 * file, they go to DorriRa under CommonApplicationData. Each test raises the error with a stored
 * password that fails to decrypt.
 */
using System;
using System.IO;
using Xunit;

namespace DorriRa.Tests
{
    public class LogTests
    {
        private const long MaxLogBytes = 5 * 1024 * 1024;

        private static void StartWithAnError(string logDir)
        {
            // The text after dpapi: is not valid base64, so decrypting it at start throws the
            // FormatException that the log must contain.
            App.Configure(null, "Password", "dpapi:not base64", "INsdir", logDir);
            using (App.Start()) { }
        }

        [Fact]
        public void ErrorsGoToTheINsdirFolderAndTheLogRollsOverPastFiveMiB()
        {
            string dir = Path.Combine(App.Dir, "logs");
            Directory.CreateDirectory(dir);
            using (var big = File.Create(Path.Combine(dir, "log.txt")))
                big.SetLength(MaxLogBytes + 1);

            StartWithAnError(dir.Replace('/', '\\'));

            // One byte over the limit forces the roll-over, and the renamed file keeps every byte
            // of the old log.
            Assert.Equal(MaxLogBytes + 1, new FileInfo(Path.Combine(dir, "log.old.txt")).Length);
            string log = File.ReadAllText(Path.Combine(dir, "log.txt"));
            Assert.Contains(" Error: System.FormatException", log);
            Assert.True(log.Length < 10000);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("log folder is a file")]
        public void WithoutAWritableINsdirErrorsGoToCommonApplicationData(string insdir)
        {
            if (insdir != null)
            {
                insdir = Path.Combine(App.Dir, insdir);
                File.WriteAllText(insdir, "");
            }
            var fallback = new FileInfo(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DorriRa", "log.txt"));
            long before = fallback.Exists ? fallback.Length : 0;

            StartWithAnError(insdir);

            fallback.Refresh();
            Assert.True(fallback.Length > before);
        }
    }
}
