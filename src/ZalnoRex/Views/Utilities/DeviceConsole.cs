/*
 * A read-only, black, monospaced multiline text box that fills the control. AppendLine adds text
 * one line at a time and ends each line with the platform's newline.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ZalnoRex.Views.Utilities
{
    public class DeviceConsole : UserControl
    {
        private TextBox txtConsole;
        private IContainer components = null;

        public DeviceConsole()
        {
            InitializeComponent();
        }

        public void AppendLine(string line)
        {
            this.txtConsole.AppendText(line + Environment.NewLine);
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
            this.txtConsole = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // txtConsole
            // 
            this.txtConsole.BackColor = System.Drawing.Color.Black;
            this.txtConsole.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtConsole.Font = new System.Drawing.Font("Consolas", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtConsole.ForeColor = System.Drawing.Color.LightGray;
            this.txtConsole.Multiline = true;
            this.txtConsole.Name = "txtConsole";
            this.txtConsole.ReadOnly = true;
            this.txtConsole.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtConsole.TabIndex = 0;
            // 
            // DeviceConsole
            // 
            this.Controls.Add(this.txtConsole);
            this.Name = "DeviceConsole";
            this.Size = new System.Drawing.Size(460, 246);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
