/*
 * Builds a Windows Forms panel that takes a .pfx or .p12 file and its password and writes the
 * certificates inside it to a CC3200 device. Clicking Upload hands the path and password to a
 * BackgroundWorker. Upload checks the file and splits it with PfxSplitter. On success,
 * write_certificates connects on the port held by the shared ZennoroContext, switches to the
 * bootloader, writes the CA chain, key and client certificate as separate files, and disconnects.
 * Progress lines from the worker thread reach the on-screen console through PostMessage, which
 * marshals each call to the UI thread.
 */
using Zennoro.Core.Certificates.Models;
using Zennoro.Core.Certificates.Services;
using Zennoro.Extensions;
using ZalnoRex.Forms;
using ZalnoRex.Models;
using ZalnoRex.Module;
using ZalnoRex.Services.Certificate;
using ZalnoRex.Services.Extensions;
using ZalnoRex.Services.Navigation;
using ZalnoRex.Views.Utilities;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace ZalnoRex.Views
{
    public class RadiusCertificatesView : UserControl
    {
        public delegate void PostMessageDelegate(string message);
        /// <summary>
        /// Created once in the constructor and reused by every upload run.
        /// </summary>
        private PfxSplitter pfxSplitter;
        private readonly SynchronizationContext synchroContext;
        private readonly NavigationService navigationService;
        private readonly ZennoroContext context;
        /// <summary>
        /// A single worker serves every click; BtnWiFiCertUpload_Click ignores clicks while it is
        /// still running.
        /// </summary>
        private BackgroundWorker worker;
        private MessageBoxForm msgForm;

        private Button btnWiFiCertUpload;
        private Label lblWiFiCert;
        /// <summary>
        /// Read-only, so its path can only be set through the Open button's file dialog.
        /// </summary>
        private TextBox txtWiFiCert;
        private Button btnWiFiCertOpen;
        private Label lblWiFiCertTitle;
        private DeviceConsole deviceConsoleWiFiCert;
        private OpenFileDialog openFileDialog1;
        private Label lblPasswdWiFiCert;
        private TextBox txtPasswdWiFiCert;
        private CheckBox chBoxNetwShPasswd;
        private IContainer components = null;

        /// <summary>
        /// InitializeComponent must run first so the controls exist before the worker events are
        /// wired to methods that use them.
        /// </summary>
        public RadiusCertificatesView(NavigationService navigationService, ZennoroContext context)
        {
            InitializeComponent();
            this.pfxSplitter = new PfxSplitter();
            this.synchroContext = SynchronizationContext.Current;
            this.navigationService = navigationService;
            this.context = context;

            this.worker = new BackgroundWorker();
            this.worker.DoWork += Upload;
            this.worker.RunWorkerCompleted += UploadDone;
        }

        private void UploadDone(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        private void PostMessage(string message)
        {
            // Upload and write_certificates call this from the worker thread. Invoke is
            // synchronous, so the worker waits until the line has been appended, and console lines
            // keep the order in which they were posted.
            if (this.deviceConsoleWiFiCert.InvokeRequired)
            {
                PostMessageDelegate d = new PostMessageDelegate(PostMessage);
                this.Invoke(d, new object[] { message });
            }
            else
            {
                this.deviceConsoleWiFiCert.AppendLine(message);
            }
        }

        private void Upload(object sender, DoWorkEventArgs e)
        {
            // The certificate path and password are read on the UI thread and handed in here.
            string[] fields = (string[])e.Argument;
            // Check if input txtbox is valid
            if (!File.Exists(fields[0]))
            {
                PostMessage("ERROR: Certificate must be a valid file");
                this.msgForm = new MessageBoxForm("ERROR: Certificate must be a valid file");
                this.msgForm.ShowDialog();
                return;
            }

            // Split the pfx
            try
            {
                PostMessage("Extracting certificates from " + fields[0]);
                // The file is read in full and the password text is converted with ToSecureString
                // before splitting.
                var splitResult = this.pfxSplitter.Split(File.ReadAllBytes(fields[0]),
                    fields[1].ToSecureString());

                // The success handler passes the split parts to write_certificates on this same
                // worker thread. The error handler only reports the message, so nothing is sent to
                // the device.
                splitResult.Switch(write_certificates, error =>
                {
                    PostMessage("Error during extraction: " + error.Value);
                    MessageBox.Show(error.Value, "Error message", MessageBoxButtons.OK, MessageBoxIcon.Error);
                });
            }
            catch (Exception ex)
            {
                // Catches failures from reading or splitting the file, and anything the Switch
                // handlers let escape.
                PostMessage("Error during extraction: " + ex.Message);
                msgForm = new MessageBoxForm(ex.Message);
                msgForm.ShowDialog();
            }
        }

        private void write_certificates(PfxSplitterResult cert)
        {
            /* Get the name of the port from the context object */
            string comPort;
            try
            {
                // If reading the port name throws, the user sees the message and no connection is
                // attempted.
                comPort = this.context.CurrentPort;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Application.ProductName,
                            MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            // Creating an object of the module
            string filePath;
            // Starts as null so the catch block skips Disconnect when the CC3200 constructor
            // itself threw.
            CC3200 radiocc3200Instance = null;

            PostMessage("Connecting");
            try
            {
                radiocc3200Instance = new CC3200(comPort, 921600);
                radiocc3200Instance.Connect();

                PostMessage("Switching to bootloader");
                radiocc3200Instance.SwitchToBootloader();


                // One formatter converts all three parts. Each part is turned into an array first.
                PemToDerFormatter pemToDerFormatter = new PemToDerFormatter();

                // Write the root certificate
                filePath = "/cert/ca.pem";
                PostMessage("Writing Root certificate");
                // The files are written in a fixed order (CA, key, client certificate); if one
                // write throws, the later writes are skipped and the catch closes the port.
                radiocc3200Instance.WriteFile(
                    pemToDerFormatter.Format(cert.ParentCertificates.ToArray()), filePath);

                // Write the key
                filePath = "/cert/private.key";
                PostMessage("Writing Key");
                radiocc3200Instance.WriteFile(
                    pemToDerFormatter.Format(cert.Key.ToArray()), filePath);

                // Write the certificate
                filePath = "/cert/client.pem";
                PostMessage("Writing Client certificate");
                radiocc3200Instance.WriteFile(
                    pemToDerFormatter.Format(cert.Certificate.ToArray()), filePath);

                PostMessage("Restarting");
                // After all three writes succeed, the console labels Disconnect as the restart.
                radiocc3200Instance.Disconnect();

                PostMessage("Finished");

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Application.ProductName,
                            MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                radiocc3200Instance?.Disconnect();
            }
        }

        private void btnUpload_Click(object sender, EventArgs e)
        {

        }

        private void BtnWiFiCertOpen_Click(object sender, EventArgs e)
        {
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                this.txtWiFiCert.Text = openFileDialog1.FileName;
            }
        }

        private void ChBoxNetwShPasswd_CheckedChanged(object sender, EventArgs e)
        {
            // Checking the box turns the mask off. For example, Checked = true sets
            // UseSystemPasswordChar = false, so the password shows as plain text.
            this.txtPasswdWiFiCert.UseSystemPasswordChar = !this.chBoxNetwShPasswd.Checked;
        }

        private void BtnWiFiCertUpload_Click(object sender, EventArgs e)
        {
            // RunWorkerAsync throws InvalidOperationException while a run is still in progress, so
            // a second click during an upload returns here instead.
            if (this.worker.IsBusy)
            {
                return;
            }
            // The path and password are read here on the UI thread. Upload reads index 0 as the
            // path and index 1 as the password.
            this.worker.RunWorkerAsync(new[] { this.txtWiFiCert.Text, this.txtPasswdWiFiCert.Text });
        }

        /// <summary>
        /// Only the designer container is disposed here. The worker and the dialog form fields are
        /// not disposed by this method.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls. The file dialog filter admits only *.pfx and *.p12
        /// files, and the password box starts masked, which matches the unchecked Show Password
        /// box.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnWiFiCertUpload = new System.Windows.Forms.Button();
            this.lblWiFiCert = new System.Windows.Forms.Label();
            this.txtWiFiCert = new System.Windows.Forms.TextBox();
            this.btnWiFiCertOpen = new System.Windows.Forms.Button();
            this.lblWiFiCertTitle = new System.Windows.Forms.Label();
            this.deviceConsoleWiFiCert = new ZalnoRex.Views.Utilities.DeviceConsole();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.lblPasswdWiFiCert = new System.Windows.Forms.Label();
            this.txtPasswdWiFiCert = new System.Windows.Forms.TextBox();
            this.chBoxNetwShPasswd = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // btnWiFiCertUpload
            // 
            this.btnWiFiCertUpload.Location = new System.Drawing.Point(14, 178);
            this.btnWiFiCertUpload.Margin = new System.Windows.Forms.Padding(0);
            this.btnWiFiCertUpload.Name = "btnWiFiCertUpload";
            this.btnWiFiCertUpload.Size = new System.Drawing.Size(74, 23);
            this.btnWiFiCertUpload.TabIndex = 54;
            this.btnWiFiCertUpload.Text = "Upload";
            this.btnWiFiCertUpload.UseVisualStyleBackColor = true;
            this.btnWiFiCertUpload.Click += new System.EventHandler(this.BtnWiFiCertUpload_Click);
            // 
            // lblWiFiCert
            // 
            this.lblWiFiCert.AutoSize = true;
            this.lblWiFiCert.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblWiFiCert.Location = new System.Drawing.Point(11, 64);
            this.lblWiFiCert.Name = "lblWiFiCert";
            this.lblWiFiCert.Size = new System.Drawing.Size(61, 15);
            this.lblWiFiCert.TabIndex = 53;
            this.lblWiFiCert.Text = "Certificate";
            // 
            // txtWiFiCert
            // 
            this.txtWiFiCert.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtWiFiCert.Location = new System.Drawing.Point(14, 81);
            this.txtWiFiCert.Margin = new System.Windows.Forms.Padding(0);
            this.txtWiFiCert.Name = "txtWiFiCert";
            this.txtWiFiCert.ReadOnly = true;
            this.txtWiFiCert.Size = new System.Drawing.Size(357, 20);
            this.txtWiFiCert.TabIndex = 52;
            // 
            // btnWiFiCertOpen
            // 
            this.btnWiFiCertOpen.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnWiFiCertOpen.Location = new System.Drawing.Point(376, 79);
            this.btnWiFiCertOpen.Margin = new System.Windows.Forms.Padding(0);
            this.btnWiFiCertOpen.Name = "btnWiFiCertOpen";
            this.btnWiFiCertOpen.Size = new System.Drawing.Size(74, 23);
            this.btnWiFiCertOpen.TabIndex = 51;
            this.btnWiFiCertOpen.Text = "Open";
            this.btnWiFiCertOpen.UseVisualStyleBackColor = true;
            this.btnWiFiCertOpen.Click += new System.EventHandler(this.BtnWiFiCertOpen_Click);
            // 
            // lblWiFiCertTitle
            // 
            this.lblWiFiCertTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblWiFiCertTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblWiFiCertTitle.Location = new System.Drawing.Point(0, 0);
            this.lblWiFiCertTitle.Margin = new System.Windows.Forms.Padding(0);
            this.lblWiFiCertTitle.Name = "lblWiFiCertTitle";
            this.lblWiFiCertTitle.Size = new System.Drawing.Size(460, 52);
            this.lblWiFiCertTitle.TabIndex = 50;
            this.lblWiFiCertTitle.Text = "Write Wi-Fi Certificate";
            this.lblWiFiCertTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // deviceConsoleWiFiCert
            // 
            this.deviceConsoleWiFiCert.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.deviceConsoleWiFiCert.Location = new System.Drawing.Point(0, 208);
            this.deviceConsoleWiFiCert.Name = "deviceConsoleWiFiCert";
            this.deviceConsoleWiFiCert.Size = new System.Drawing.Size(460, 246);
            this.deviceConsoleWiFiCert.TabIndex = 55;
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.Filter = "Personal Information Exchange|*.pfx;*.p12";
            // 
            // lblPasswdWiFiCert
            // 
            this.lblPasswdWiFiCert.AutoSize = true;
            this.lblPasswdWiFiCert.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPasswdWiFiCert.Location = new System.Drawing.Point(11, 111);
            this.lblPasswdWiFiCert.Name = "lblPasswdWiFiCert";
            this.lblPasswdWiFiCert.Size = new System.Drawing.Size(61, 15);
            this.lblPasswdWiFiCert.TabIndex = 56;
            this.lblPasswdWiFiCert.Text = "Password";
            // 
            // txtPasswdWiFiCert
            // 
            this.txtPasswdWiFiCert.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtPasswdWiFiCert.Location = new System.Drawing.Point(14, 128);
            this.txtPasswdWiFiCert.Name = "txtPasswdWiFiCert";
            this.txtPasswdWiFiCert.Size = new System.Drawing.Size(357, 20);
            this.txtPasswdWiFiCert.TabIndex = 57;
            this.txtPasswdWiFiCert.UseSystemPasswordChar = true;
            // 
            // chBoxNetwShPasswd
            // 
            this.chBoxNetwShPasswd.AutoSize = true;
            this.chBoxNetwShPasswd.Location = new System.Drawing.Point(14, 154);
            this.chBoxNetwShPasswd.Name = "chBoxNetwShPasswd";
            this.chBoxNetwShPasswd.Size = new System.Drawing.Size(102, 17);
            this.chBoxNetwShPasswd.TabIndex = 58;
            this.chBoxNetwShPasswd.Text = "Show Password";
            this.chBoxNetwShPasswd.UseVisualStyleBackColor = true;
            this.chBoxNetwShPasswd.CheckedChanged += new System.EventHandler(this.ChBoxNetwShPasswd_CheckedChanged);
            // 
            // RadiusCertificatesView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.chBoxNetwShPasswd);
            this.Controls.Add(this.txtPasswdWiFiCert);
            this.Controls.Add(this.lblPasswdWiFiCert);
            this.Controls.Add(this.btnWiFiCertUpload);
            this.Controls.Add(this.lblWiFiCert);
            this.Controls.Add(this.txtWiFiCert);
            this.Controls.Add(this.btnWiFiCertOpen);
            this.Controls.Add(this.lblWiFiCertTitle);
            this.Controls.Add(this.deviceConsoleWiFiCert);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "RadiusCertificatesView";
            this.Size = new System.Drawing.Size(460, 454);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

}
