namespace Maupdate
{
    partial class frmMain
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.lbMalody = new System.Windows.Forms.Label();
            this.lbClose = new System.Windows.Forms.Label();
            this.lbMin = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pbProgressbar = new System.Windows.Forms.PictureBox();
            this.cmdStartMalody = new System.Windows.Forms.Button();
            this.lbUpdateStatus = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.cmdInstallvcred = new System.Windows.Forms.LinkLabel();
            this.cmdDownloadNA = new System.Windows.Forms.LinkLabel();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbProgressbar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // lbMalody
            // 
            resources.ApplyResources(this.lbMalody, "lbMalody");
            this.lbMalody.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lbMalody.ForeColor = System.Drawing.Color.Snow;
            this.lbMalody.Name = "lbMalody";
            this.lbMalody.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FormDrag);
            // 
            // lbClose
            // 
            resources.ApplyResources(this.lbClose, "lbClose");
            this.lbClose.ForeColor = System.Drawing.Color.Snow;
            this.lbClose.Name = "lbClose";
            this.lbClose.Click += new System.EventHandler(this.lbClose_Click);
            this.lbClose.MouseDown += new System.Windows.Forms.MouseEventHandler(this.TabsMouseDown);
            this.lbClose.MouseEnter += new System.EventHandler(this.TabsMouseEnter);
            this.lbClose.MouseLeave += new System.EventHandler(this.TabsMouseLeave);
            this.lbClose.MouseUp += new System.Windows.Forms.MouseEventHandler(this.TabsMouseUp);
            // 
            // lbMin
            // 
            resources.ApplyResources(this.lbMin, "lbMin");
            this.lbMin.ForeColor = System.Drawing.Color.Snow;
            this.lbMin.Name = "lbMin";
            this.lbMin.Click += new System.EventHandler(this.lbMin_Click);
            this.lbMin.MouseDown += new System.Windows.Forms.MouseEventHandler(this.TabsMouseDown);
            this.lbMin.MouseEnter += new System.EventHandler(this.TabsMouseEnter);
            this.lbMin.MouseLeave += new System.EventHandler(this.TabsMouseLeave);
            this.lbMin.MouseUp += new System.Windows.Forms.MouseEventHandler(this.TabsMouseUp);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(10, 17, 23);
            this.panel1.Controls.Add(this.pbProgressbar);
            this.panel1.Controls.Add(this.cmdStartMalody);
            this.panel1.Controls.Add(this.lbMin);
            this.panel1.Controls.Add(this.lbClose);
            this.panel1.Controls.Add(this.lbUpdateStatus);
            this.panel1.Controls.Add(this.lbMalody);
            this.panel1.Controls.Add(this.pictureBox1);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            this.panel1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FormDrag);
            // 
            // pbProgressbar
            // 
            this.pbProgressbar.BackColor = System.Drawing.SystemColors.Highlight;
            resources.ApplyResources(this.pbProgressbar, "pbProgressbar");
            this.pbProgressbar.Name = "pbProgressbar";
            this.pbProgressbar.TabStop = false;
            // 
            // cmdStartMalody
            // 
            this.cmdStartMalody.BackColor = System.Drawing.Color.FromArgb(25, 32, 38);
            resources.ApplyResources(this.cmdStartMalody, "cmdStartMalody");
            this.cmdStartMalody.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(30, 37, 43);
            this.cmdStartMalody.FlatAppearance.BorderSize = 0;
            this.cmdStartMalody.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(20, 27, 33);
            this.cmdStartMalody.ForeColor = System.Drawing.Color.White;
            this.cmdStartMalody.Name = "cmdStartMalody";
            this.cmdStartMalody.UseVisualStyleBackColor = false;
            this.cmdStartMalody.Click += new System.EventHandler(this.cmdStartMalody_Click);
            // 
            // lbUpdateStatus
            // 
            this.lbUpdateStatus.BackColor = System.Drawing.Color.FromArgb(0, 255, 255, 255);
            resources.ApplyResources(this.lbUpdateStatus, "lbUpdateStatus");
            this.lbUpdateStatus.ForeColor = System.Drawing.Color.White;
            this.lbUpdateStatus.Name = "lbUpdateStatus";
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            this.pictureBox1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FormDrag);
            // 
            // cmdInstallvcred
            // 
            this.cmdInstallvcred.ActiveLinkColor = System.Drawing.Color.FromArgb(239, 102, 102);
            resources.ApplyResources(this.cmdInstallvcred, "cmdInstallvcred");
            this.cmdInstallvcred.BackColor = System.Drawing.Color.Transparent;
            this.cmdInstallvcred.LinkColor = System.Drawing.Color.White;
            this.cmdInstallvcred.Name = "cmdInstallvcred";
            this.cmdInstallvcred.TabStop = true;
            this.cmdInstallvcred.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.cmdInstallvcred_LinkClicked);
            // 
            // cmdDownloadNA
            // 
            this.cmdDownloadNA.ActiveLinkColor = System.Drawing.Color.FromArgb(239, 102, 102);
            resources.ApplyResources(this.cmdDownloadNA, "cmdDownloadNA");
            this.cmdDownloadNA.BackColor = System.Drawing.Color.Transparent;
            this.cmdDownloadNA.LinkColor = System.Drawing.Color.White;
            this.cmdDownloadNA.Name = "cmdDownloadNA";
            this.cmdDownloadNA.TabStop = true;
            this.cmdDownloadNA.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.cmdDownloadNA_LinkClicked);
            // 
            // frmMain
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(10, 17, 23);
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.cmdDownloadNA);
            this.Controls.Add(this.cmdInstallvcred);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "frmMain";
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.frmMain_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FormDrag);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbProgressbar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lbMalody;
        private System.Windows.Forms.Label lbClose;
        private System.Windows.Forms.Label lbMin;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lbUpdateStatus;
        private System.Windows.Forms.LinkLabel cmdInstallvcred;
        private System.Windows.Forms.LinkLabel cmdDownloadNA;
        private System.Windows.Forms.Button cmdStartMalody;
        private System.Windows.Forms.PictureBox pbProgressbar;
    }
}
