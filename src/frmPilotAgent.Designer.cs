namespace pilot_agent
{
    partial class frmPilotAgent
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblState = new System.Windows.Forms.Label();
            this.lblAddress = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.lblStatus = new System.Windows.Forms.Label();
            this.btnSaveTraces = new System.Windows.Forms.Button();
            this.tmrStatus = new System.Windows.Forms.Timer(this.components);
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.SuspendLayout();
            // 
            // lblState
            // 
            this.lblState.AutoSize = true;
            this.lblState.Location = new System.Drawing.Point(12, 15);
            this.lblState.Name = "lblState";
            this.lblState.Text = "Server: Stopped";
            // 
            // lblAddress
            // 
            this.lblAddress.AutoSize = true;
            this.lblAddress.Location = new System.Drawing.Point(12, 40);
            this.lblAddress.Name = "lblAddress";
            this.lblAddress.Text = "";
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.Location = new System.Drawing.Point(12, 65);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Text = "Version:";
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new System.Drawing.Point(12, 90);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Text = "";
            // 
            // btnSaveTraces
            // 
            this.btnSaveTraces.Location = new System.Drawing.Point(12, 120);
            this.btnSaveTraces.Name = "btnSaveTraces";
            this.btnSaveTraces.Size = new System.Drawing.Size(120, 28);
            this.btnSaveTraces.Text = "Save traces";
            this.btnSaveTraces.UseVisualStyleBackColor = true;
            this.btnSaveTraces.Click += new System.EventHandler(this.btnSaveTraces_Click);
            // 
            // tmrStatus
            // 
            this.tmrStatus.Interval = 1000;
            this.tmrStatus.Tick += new System.EventHandler(this.tmrStatus_Tick);
            // 
            // notifyIcon
            // 
            this.notifyIcon.Icon = System.Drawing.SystemIcons.Information;
            this.notifyIcon.Text = "Rainbow Pilot Agent";
            this.notifyIcon.Visible = true;
            // 
            // frmPilotAgent
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(360, 160);
            this.Controls.Add(this.lblState);
            this.Controls.Add(this.lblAddress);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.btnSaveTraces);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "frmPilotAgent";
            this.Text = "Rainbow Pilot Agent";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmPilotAgent_FormClosing);
            this.Load += new System.EventHandler(this.frmPilotAgent_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblState;
        private System.Windows.Forms.Label lblAddress;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Button btnSaveTraces;
        private System.Windows.Forms.Timer tmrStatus;
        private System.Windows.Forms.NotifyIcon notifyIcon;
    }
}
