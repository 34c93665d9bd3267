using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using Xunit;

namespace ZalnoRex.Tests
{
    public class DriverInstallerTests
    {
        [Fact]
        public void InstallLogsItsStartAndThePnPutilWarning()
        {
            string config = Path.Combine(Path.GetTempPath(), "zalnorex-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            var installer = new DriverInstaller
            {
                Context = new InstallContext(null, new[] { "assemblypath=C:\\Program Files (x86)\\ZalnoRex\\ZalnoRex.exe" })
            };

            installer.Install(new Hashtable());

            string logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZalnoRex", "Log");
            string logFile = Directory.GetFiles(logFolder, "log-*.txt").Single();
            using var reader = new StreamReader(new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            string log = reader.ReadToEnd();
            Assert.Contains("[Information] Installation driver FTDI started", log);
            Assert.Contains("[Warning] Error installation driver: ", log);
        }
    }
}
