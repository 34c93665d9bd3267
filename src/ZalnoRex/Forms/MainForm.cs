/*
 * Shows the main window: a serial-port combo box above a body panel whose content a navigation
 * service swaps. The constructor lists the system's port names, shows the port stored in the
 * shared context and puts the certificate view in the body. That view receives the same context
 * object that the combo box handler keeps updated.
 */
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Windows.Forms;
using ZalnoRex.Models;
using ZalnoRex.Services.Navigation;
using ZalnoRex.Views;

namespace ZalnoRex.Forms
{
    public class MainForm : Form
    {
        private readonly ZennoroContext context;
        private readonly NavigationService navigationService;

        private Label lblPort;
        private ComboBox cmbPort;
        private Panel panelBody;
        private IContainer components = null;

        public MainForm(ZennoroContext context)
        {
            InitializeComponent();
            this.context = context;
            this.cmbPort.Items.AddRange(SerialPort.GetPortNames());
            // When the stored port differs from the empty box, this raises TextChanged, which
            // writes the same value back into the context.
            this.cmbPort.Text = this.context.CurrentPort;

            this.navigationService = new NavigationService(this.panelBody);
            this.navigationService.Navigate(new RadiusCertificatesView(this.navigationService, this.context));
        }

        private void CmbPort_TextChanged(object sender, EventArgs e)
        {
            // A port picked from the list or a typed port path is what the views read.
            this.context.CurrentPort = this.cmbPort.Text;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblPort = new System.Windows.Forms.Label();
            this.cmbPort = new System.Windows.Forms.ComboBox();
            this.panelBody = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // lblPort
            // 
            this.lblPort.AutoSize = true;
            this.lblPort.Location = new System.Drawing.Point(11, 15);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(26, 13);
            this.lblPort.TabIndex = 0;
            this.lblPort.Text = "Port";
            // 
            // cmbPort
            // 
            this.cmbPort.Location = new System.Drawing.Point(46, 12);
            this.cmbPort.Name = "cmbPort";
            this.cmbPort.Size = new System.Drawing.Size(200, 21);
            this.cmbPort.TabIndex = 1;
            this.cmbPort.TextChanged += new System.EventHandler(this.CmbPort_TextChanged);
            // 
            // panelBody
            // 
            this.panelBody.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelBody.Location = new System.Drawing.Point(0, 44);
            this.panelBody.Name = "panelBody";
            this.panelBody.Size = new System.Drawing.Size(460, 454);
            this.panelBody.TabIndex = 2;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(460, 498);
            this.Controls.Add(this.panelBody);
            this.Controls.Add(this.cmbPort);
            this.Controls.Add(this.lblPort);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ZalnoRex";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
