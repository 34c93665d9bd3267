/*
 * Runs the driver installer's Install step with a minimal install context and checks the log it
 * writes. The helper points XDG_CONFIG_HOME at a fresh temp folder, which moves the
 * ApplicationData folder on a Unix runtime, so each run finds exactly one log file. The second
 * test places a script named like PnPutil where the installer looks for it. That script prints
 * 100000 bytes, and the test expects the whole output in the log.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace ZalnoRex.Tests
{
    public class DriverInstallerTests
    {
        private static string InstallAndReadLog()
        {
            string config = Path.Combine(Path.GetTempPath(), "zalnorex-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            var installer = new DriverInstaller
            {
                Context = new InstallContext(null, new[] { "assemblypath=C:\\Program Files (x86)\\ZalnoRex\\ZalnoRex.exe" })
            };

            // Install runs on a worker task and must end within 20 seconds, so a hang fails the
            // test instead of blocking the run.
            Assert.True(Task.Run(() => installer.Install(new Hashtable())).Wait(20000));

            string logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZalnoRex", "Log");
            string logFile = Directory.GetFiles(logFolder, "log-*.txt").Single();
            // FileShare.ReadWrite allows the read while the logger may still hold the file open
            // for writing.
            using var reader = new StreamReader(new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            return reader.ReadToEnd();
        }

        [Fact]
        public void InstallLogsItsStartAndThePnPutilWarning()
        {
            string log = InstallAndReadLog();
            Assert.Contains("[Information] Installation driver FTDI started", log);
            Assert.Contains("[Warning] Error installation driver: ", log);
        }

        [Fact]
        public void InstallReadsAPnPutilOutputLargerThanThePipe()
        {
            // Mono finds the tool by its literal name, then runs it by the name with slashes.
            string folder = Path.Combine(Path.GetTempPath(), "pnputil-" + Guid.NewGuid().ToString("N"));
            string tool = Path.Combine(folder, "C:", "Windows", "sysnative", "PnPutil.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(tool));
            // The script prints 100000 'x' characters, more than a pipe holds, so the installer
            // must drain the output while the tool runs or both sides block.
            File.WriteAllText(tool, "#!/bin/sh\nhead -c 100000 /dev/zero | tr '\\0' x\n");
            Process.Start("chmod", $"+x \"{tool}\"").WaitForExit();
            // The -p option keeps the executable bit on the copy, whose file name contains
            // backslashes.
            Process.Start("cp", $"-p \"{tool}\" \"{folder}/C:\\Windows\\sysnative\\PnPutil.exe\"").WaitForExit();
            string directory = Environment.CurrentDirectory;
            // The installer's relative lookups resolve against this folder, so the old directory
            // is restored in finally for the tests that follow.
            Environment.CurrentDirectory = folder;
            try
            {
                Assert.Contains("[Information] Driver installed: " + new string('x', 100000), InstallAndReadLog());
            }
            finally
            {
                Environment.CurrentDirectory = directory;
            }
        }
    }
}
