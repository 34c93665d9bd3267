/*
 * Starts the desktop application: it creates one ZennoroContext, sets up console logging from the
 * app settings, then runs a splash form and a main form one after the other on the same thread,
 * handing the context to the main form.
 */
using ZalnoRex.Forms;
using ZalnoRex.Models;
using Serilog;
using System;
using System.Windows.Forms;

namespace ZalnoRex
{
    /// <summary>
    ///  This is a main program for WinForm.
    ///  </summary>
    static class Program
    {
        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            ZennoroContext zennoro = new ZennoroContext();
            // Serilog logging configuration
            Log.Logger = new LoggerConfiguration().ReadFrom.AppSettings().Enrich.FromLogContext()
                .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                .CreateLogger();
            Log.Information("--------------------------------------{0} v{1} Started--------------------------------------", Application.ProductName, Application.ProductVersion);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Run blocks until the splash form closes, so the port is set and the main form opens
            // only afterwards.
            Application.Run(new SplashScreen());

            zennoro.CurrentPort = "No Device";

            Application.Run(new MainForm(zennoro));
            Log.CloseAndFlush();
        }
    }
}
