using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Serilog;
using Serilog.Events;

namespace ZalnoRex
{
    [RunInstaller(true)]
    public class DriverInstaller : Installer
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public DriverInstaller()
        {
            InitializeComponent();
        }

        public override void Install(IDictionary savedState)
        {
            base.Install(savedState);
            // Any failure below is only logged as a warning, so a driver problem never aborts the
            // setup.
            try
            {

                // Logs go under the roaming app-data folder, one file per half hour, keeping the
                // three newest.
                var appDataProg = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                // Serilog log config
                Log.Logger = new LoggerConfiguration().WriteTo.RollingFile(appDataProg + "\\ZalnoRex\\Log\\" + @"log-{HalfHour}.txt", LogEventLevel.Verbose,
                        outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level}] {Message}{NewLine}{Exception}", retainedFileCountLimit: 3).CreateLogger();

                Log.Information("Installation driver FTDI started");

                string argAssemblyPath = "";

                // With no parameters the path stays empty, so the search starts at "\ZENNORO_FTDI"
                // on the current drive.
                if (Context.Parameters.Count > 0)
                {
                    foreach (string key in Context.Parameters.Keys)
                    {
                        // If more than one key matches, the last one wins.
                        if (key.ToLower().Equals("assemblypath"))
                        {
                            argAssemblyPath = Context.Parameters[key];
                        }
                    }
                    // Keeps only the folder, e.g. "C:\Program Files (x86)\ZalnoRex\ZalnoRex.exe"
                    // becomes "C:\Program Files (x86)\ZalnoRex". With no backslash, LastIndexOf
                    // gives -1, Substring throws and the catch below logs it.
                    argAssemblyPath = argAssemblyPath.Substring(0, argAssemblyPath.LastIndexOf("\\"));
                }

                // The wildcard lets PnPutil add every .inf file in that folder.
                string driverSrcPath = argAssemblyPath + @"\ZENNORO_FTDI\*.inf";
                driverInstall(driverSrcPath);

            }
            catch (Exception ex)
            {

                Log.Warning("Error installation driver: " + ex.Message);
            }
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
        }

        /// <summary>
        /// This function install FTDI USB driver.
        /// The driver path comes from the total installation path say, for example, C:\Program Files (x86)\ZalnoRex.
        /// This function is called from Install, when performing the MSI installation.
        /// </summary>
        /// <param name="driverPath"></param>
        private static void driverInstall(string driverPath)
        {
            try
            {
                Process proc = new Process();
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.RedirectStandardError = true;
                proc.StartInfo.Verb = "runas";

                // On 64-bit Windows a 32-bit process is redirected away from the real System32;
                // sysnative reaches the 64-bit PnPutil.
                if (Environment.Is64BitOperatingSystem)
                {
                    proc.StartInfo.FileName = "C:\\Windows\\sysnative\\PnPutil.exe";
                }
                else
                {
                    proc.StartInfo.FileName = "C:\\Windows\\System32\\PnPutil.exe";
                }
                proc.StartInfo.Arguments = "/add-driver \"" + driverPath + "\" /install";

                proc.Start();

                // Standard output is read alongside, so a full pipe never blocks the tool.
                var strStdOutTask = proc.StandardOutput.ReadToEndAsync();
                string strErrOut = proc.StandardError.ReadToEnd();
                string strStdOut = strStdOutTask.Result;

                proc.WaitForExit();
                proc.Dispose();

                // Any text on standard error counts as failure and ends up in the warning log.
                if (strErrOut.Length > 0)
                {
                    throw new Exception(strErrOut);
                }

                Log.Information("Driver installed: " + strStdOut);

            }
            catch (Exception ex)
            {
                // Errors stop here and are not rethrown, so Install's own catch never sees them.
                Log.Warning("Error installation driver: " + ex.Message);
            }
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        }

        #endregion Component Designer generated code
    }
}
