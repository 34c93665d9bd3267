/*
 * A borderless window that shows the product name and version, then closes itself. The constructor
 * starts a 2000 ms timer whose first tick stops it before closing the form, so it never ticks
 * twice.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ZalnoRex.Forms
{
    public class SplashScreen : Form
    {
        private Label lblTitle;
        private Timer timerClose;
        private IContainer components = null;

        public SplashScreen()
        {
            InitializeComponent();
            this.lblTitle.Text = Application.ProductName + " v" + Application.ProductVersion;
            this.timerClose.Start();
        }

        private void TimerClose_Tick(object sender, EventArgs e)
        {
            this.timerClose.Stop();
            this.Close();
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
            this.components = new System.ComponentModel.Container();
            this.lblTitle = new System.Windows.Forms.Label();
            this.timerClose = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.TabIndex = 0;
            this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // timerClose
            // 
            this.timerClose.Interval = 2000;
            this.timerClose.Tick += new System.EventHandler(this.TimerClose_Tick);
            // 
            // SplashScreen
            // 
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(400, 200);
            this.Controls.Add(this.lblTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SplashScreen";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }
    }
}
