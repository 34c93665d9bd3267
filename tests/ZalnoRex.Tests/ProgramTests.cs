/*
 * Drives the real forms in-process on Unix. One test starts the program's entry point, one opens
 * the main form directly, and two run certificate uploads against a Python script whose
 * pseudo-terminal serves as the serial port. Tests run one at a time because they share the
 * Console output, the current directory and the open forms. Waits pump the Windows Forms message
 * loop so that clicks and their results are processed. Upload tests find the certificate view's
 * controls by name and read the outcome from its console text.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZalnoRex.Forms;
using ZalnoRex.Models;
using ZalnoRex.Views;
using Zennoro.Core.Certificates.Services;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalnoRex.Tests
{
    public class ProgramTests
    {
        private static T Find<T>(Control root, string name) where T : Control
        {
            // Searches the whole control tree; Single throws if the name is missing or used twice.
            return (T)root.Controls.Find(name, true).Single();
        }

        private static void PumpUntil(Func<bool> done, int seconds)
        {
            var watch = Stopwatch.StartNew();
            // Returns when the condition holds or the time runs out, without failing, so callers
            // assert afterwards.
            while (!done() && watch.Elapsed.TotalSeconds < seconds)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        [DllImport("libc")]
        private static extern int readlink(string path, byte[] buffer, int size);

        private static string ReadLink(string path)
        {
            var buffer = new byte[4096];
            // readlink returns -1 on error, which Math.Max turns into an empty string. The result
            // has no terminator, so only the returned count of bytes is decoded.
            return Encoding.UTF8.GetString(buffer, 0, Math.Max(0, readlink(path, buffer, buffer.Length)));
        }

        private static MainForm ShowUploadForm(string port)
        {
            // The context starts on No Device so that setting the combo box text below changes it
            // and reaches the context.
            var form = new MainForm(new ZennoroContext { CurrentPort = "No Device" });
            form.Show();
            Find<ComboBox>(form, "cmbPort").Text = port;
            Find<TextBox>(form, "txtWiFiCert").Text = Path.GetFullPath(Path.Combine("Data", "chain.pfx"));
            Find<TextBox>(form, "txtPasswdWiFiCert").Text = "test";
            return form;
        }

        [Fact]
        public void StartShowsTheSplashThenTheMainFormWithNoDevice()
        {
            var output = new StringWriter();
            Console.SetOut(output);
            // The entry point runs on its own STA thread, as Windows Forms requires, while this
            // thread polls for the main form.
            var program = new Thread(() => typeof(MainForm).Assembly.EntryPoint.Invoke(null, null));
            program.SetApartmentState(ApartmentState.STA);
            program.Start();

            MainForm form = null;
            var watch = Stopwatch.StartNew();
            while (form == null && watch.Elapsed.TotalSeconds < 30)
            {
                Thread.Sleep(100);
                form = Application.OpenForms.OfType<MainForm>().FirstOrDefault();
            }
            Assert.NotNull(form);
            Thread.Sleep(500);
            // The controls belong to the program's thread, so they are read through Invoke.
            string port = (string)form.Invoke(new Func<string>(() => Find<ComboBox>(form, "cmbPort").Text));
            bool view = (bool)form.Invoke(new Func<bool>(() => form.Controls.Find("RadiusCertificatesView", true).Length == 1));
            form.Invoke(new Action(form.Close));
            // Closing the main form must end the program thread within ten seconds.
            Assert.True(program.Join(10000));
            // Console output goes back to standard output so that later tests do not write into
            // this test's writer.
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });

            Assert.Contains("ZalnoRex v1.0.0 Started", output.ToString());
            Assert.Equal("No Device", port);
            Assert.True(view);
        }

        [Fact]
        public void PortBoxListsThePortsAndSetsTheCurrentPort()
        {
            var context = new ZennoroContext { CurrentPort = "No Device" };
            using var form = new MainForm(context);
            var portBox = Find<ComboBox>(form, "cmbPort");

            Assert.Equal("No Device", portBox.Text);
            // The box lists exactly what the system reports, in the same order.
            Assert.Equal(SerialPort.GetPortNames(), portBox.Items.Cast<string>());
            portBox.Text = "/dev/ttyUSB3";
            Assert.Equal("/dev/ttyUSB3", context.CurrentPort);
        }

        [Fact]
        public void UploadWritesTheCertificateToTheModule()
        {
            string folder = Path.Combine(Path.GetTempPath(), "cc3200-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string link = Path.Combine(folder, "tty");
            // The module script is found five folders above the build output folder.
            string stub = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/cc3200_module.py"));
            // The script gets the link path to create and a folder where the received files are
            // expected under cert.
            using var module = Process.Start(new ProcessStartInfo("python3", $"\"{stub}\" \"{link}\" \"{folder}\"") { UseShellExecute = false });
            try
            {
                // Waits up to ten seconds for the script to create the link.
                PumpUntil(() => File.Exists(link), 10);
                using var form = ShowUploadForm(link);
                var password = Find<TextBox>(form, "txtPasswdWiFiCert");
                Assert.True(password.UseSystemPasswordChar);
                // Checking the show-password box turns the masking off.
                Find<CheckBox>(form, "chBoxNetwShPasswd").Checked = true;
                Assert.False(password.UseSystemPasswordChar);
                Find<Button>(form, "btnWiFiCertUpload").PerformClick();

                var console = Find<Control>(form, "deviceConsoleWiFiCert").Controls[0];
                // Upload output lands in the text box inside the console control, and the test
                // waits up to a minute for the Finished line.
                PumpUntil(() => console.Text.Contains("Finished"), 60);

                Assert.Contains("Writing Client certificate", console.Text);
                Assert.Contains("Finished", console.Text);
                // Each stored file must match the DER fixture byte for byte.
                Assert.Equal(CertificateTests.Data("root.der"), File.ReadAllBytes(Path.Combine(folder, "cert", "ca.pem")));
                Assert.Equal(CertificateTests.Data("key.der"), File.ReadAllBytes(Path.Combine(folder, "cert", "private.key")));
                Assert.Equal(CertificateTests.Data("client.der"), File.ReadAllBytes(Path.Combine(folder, "cert", "client.pem")));
            }
            finally
            {
                // Killing the script in finally removes the port even when an assertion fails.
                module.Kill();
            }
        }

        [Fact]
        public void UploadClosesThePortWhenTheModuleDoesNotAnswer()
        {
            string link = Path.Combine(Path.GetTempPath(), "silent-" + Guid.NewGuid().ToString("N"));
            // The script opens a pseudo-terminal, links its slave side to the given path and then
            // only sleeps, so no answer ever arrives.
            string pty = "import os, sys, time; master, slave = os.openpty(); os.symlink(os.ttyname(slave), sys.argv[1]); time.sleep(120)";
            using var module = Process.Start(new ProcessStartInfo("python3", $"-c \"{pty}\" \"{link}\"") { UseShellExecute = false });
            try
            {
                PumpUntil(() => File.Exists(link), 10);
                using var form = ShowUploadForm(link);
                Find<Button>(form, "btnWiFiCertUpload").PerformClick();

                Form box = null;
                // The first open form other than the main form is taken as the error box.
                PumpUntil(() => (box = Application.OpenForms.OfType<Form>().FirstOrDefault(open => open != form)) != null, 30);
                Assert.NotNull(box);
                box.Invoke(new Action(box.Close));
                // The link's target is the device path that an open descriptor of this process
                // would resolve to.
                string port = ReadLink(link);
                // Each entry in /proc/self/fd links to something this process has open, so the
                // port counts as open while any entry resolves to the device.
                Func<bool> portOpen = () => Directory.GetFiles("/proc/self/fd").Select(ReadLink).Contains(port);
                // After the box closes, the port has five seconds to be released.
                PumpUntil(() => !portOpen(), 5);
                Assert.False(portOpen());
            }
            finally
            {
                module.Kill();
            }
        }
    }
}
