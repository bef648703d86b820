/*
 * Runs launchCeement end to end. A temp folder stands in as USERPROFILE, with one .cee file in its
 * SetupManager cee folder, and CeePath in HKLM points at the uploader exe built beside the test
 * assembly. The test then polls for up to 30 seconds until the file has moved into "sent" and the
 * uploader's "Sending" line has reached CeeWriter.log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace taltaVel.CeeWriter.Tests
{
    public class LaunchCeementTests
    {
        private const string SDPAppKey = @"SOFTWARE\MellaDor\SDPApp";

        /// <summary>
        /// With CeePath pointing at the built uploader stand-in, launchCeement starts it for the
        /// application's cee folder, and the stand-in's output reaches the log.
        /// </summary>
        [Fact]
        public void LaunchStartsTheUploaderFromCeePathAndLogsItsOutput()
        {
            string profile = Path.Combine(Path.GetTempPath(), "ceeprofile-" + Guid.NewGuid().ToString("N"));
            string ceeFolder = Path.Combine(profile, "AppData", "Roaming", "mellador", "SetupManager", "cee");
            // A random name keeps a line left in the shared log from an earlier run from
            // satisfying the search. Logger only appends and never clears the file.
            string ceeName = new Random().Next(1, int.MaxValue) + ".cee";
            Directory.CreateDirectory(ceeFolder);
            File.WriteAllText(Path.Combine(ceeFolder, ceeName), "<payload />");
            string oldProfile = Environment.GetEnvironmentVariable("USERPROFILE");
            string logPath = Path.Combine(Path.GetTempPath(), "CeeWriter.log");
            // The uploader prints "Sending <name> (<n> bytes)", so the log line is matched with
            // Contains and not compared whole.
            string sentLine = "Ceement exe  command Output Data:  - Sending " + ceeName;

            // This changes USERPROFILE for the whole process. A started child process inherits the
            // environment, and the uploader builds its folder from this variable, so it finds the
            // temp file.
            Environment.SetEnvironmentVariable("USERPROFILE", profile);
            RegistryKey key = Registry.LocalMachine.CreateSubKey(SDPAppKey);
            try
            {
                key.SetValue("CeePath", Path.Combine(Path.GetDirectoryName(typeof(LaunchCeementTests).Assembly.Location), "HPCee.exe"));

                CeeManager.launchCeement("SetupManager");

                string sentFile = Path.Combine(ceeFolder, "sent", ceeName);
                Stopwatch clock = Stopwatch.StartNew();
                // The move and the logged output can arrive after launchCeement returns, so the
                // test waits instead of asserting at once.
                while (clock.Elapsed < TimeSpan.FromSeconds(30)
                    && !(File.Exists(sentFile) && File.Exists(logPath) && File.ReadAllText(logPath).Contains(sentLine)))
                {
                    Thread.Sleep(100);
                }
                Assert.True(File.Exists(sentFile));
                // The file must be moved, not copied.
                Assert.False(File.Exists(Path.Combine(ceeFolder, ceeName)));
                Assert.Contains(sentLine, File.ReadAllText(logPath));
            }
            finally
            {
                key.DeleteValue("CeePath", false);
                key.Close();
                // Restores the variable and removes the temp profile even when an assertion fails.
                Environment.SetEnvironmentVariable("USERPROFILE", oldProfile);
                Directory.Delete(profile, true);
            }
        }
    }
}
