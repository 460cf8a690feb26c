namespace TalviTo.DualUse
{
    partial class MainForm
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
            this.labelInst = new System.Windows.Forms.Label();
            this.labelDiagnostics = new System.Windows.Forms.Label();
            this.labelLifeSciences = new System.Windows.Forms.Label();
            this.nanoMenuButtonIVD = new TalviTo.Touch.NanoImageButton();
            this.nanoMenuButtonRUO = new TalviTo.Touch.NanoImageButton();
            this.nanoOptionButtonVersion = new TalviTo.Touch.Controls.NanoOptionButton();
            this.nanoOptionButtonServiceReboot = new TalviTo.Touch.Controls.NanoOptionButton();
            this.background = new TalviTo.x5.GUI.Controls.DuoFormBackground();
            this.SuspendLayout();
            // 
            // labelInst
            // 
            this.labelInst.Location = new System.Drawing.Point(13, 143);
            this.labelInst.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelInst.Name = "labelInst";
            this.labelInst.Size = new System.Drawing.Size(614, 50);
            this.labelInst.TabIndex = 32;
            this.labelInst.Text = "<TBD>";
            // 
            // labelDiagnostics
            // 
            this.labelDiagnostics.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.labelDiagnostics.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.labelDiagnostics.Location = new System.Drawing.Point(58, 337);
            this.labelDiagnostics.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelDiagnostics.Name = "labelDiagnostics";
            this.labelDiagnostics.Size = new System.Drawing.Size(216, 27);
            this.labelDiagnostics.TabIndex = 34;
            this.labelDiagnostics.Text = "TalviTo® ";
            this.labelDiagnostics.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // labelLifeSciences
            // 
            this.labelLifeSciences.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.labelLifeSciences.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.labelLifeSciences.Location = new System.Drawing.Point(359, 337);
            this.labelLifeSciences.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelLifeSciences.Name = "labelLifeSciences";
            this.labelLifeSciences.Size = new System.Drawing.Size(216, 27);
            this.labelLifeSciences.TabIndex = 35;
            this.labelLifeSciences.Text = "TalviTo® ";
            this.labelLifeSciences.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // nanoMenuButtonIVD
            // 
            this.nanoMenuButtonIVD.FlatAppearance.BorderSize = 0;
            this.nanoMenuButtonIVD.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.nanoMenuButtonIVD.Image = global::TalviTo.DualUse.Properties.Resources.menu_btn_ivd_tile;
            this.nanoMenuButtonIVD.ImageDisabled = null;
            this.nanoMenuButtonIVD.ImagePressed = global::TalviTo.DualUse.Properties.Resources.menu_btn_sel_ivd_tile;
            this.nanoMenuButtonIVD.Location = new System.Drawing.Point(91, 196);
            this.nanoMenuButtonIVD.MaximumSize = new System.Drawing.Size(137, 122);
            this.nanoMenuButtonIVD.MinimumSize = new System.Drawing.Size(127, 122);
            this.nanoMenuButtonIVD.Name = "nanoMenuButtonIVD";
            this.nanoMenuButtonIVD.TabIndex = 38;
            this.nanoMenuButtonIVD.Click += new System.EventHandler(this.nanoMenuButtonIVD_Click);
            // 
            // nanoMenuButtonRUO
            // 
            this.nanoMenuButtonRUO.FlatAppearance.BorderSize = 0;
            this.nanoMenuButtonRUO.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.nanoMenuButtonRUO.Image = global::TalviTo.DualUse.Properties.Resources.menu_btn_ruo_tile;
            this.nanoMenuButtonRUO.ImageDisabled = null;
            this.nanoMenuButtonRUO.ImagePressed = null;
            this.nanoMenuButtonRUO.Location = new System.Drawing.Point(406, 196);
            this.nanoMenuButtonRUO.MaximumSize = new System.Drawing.Size(137, 122);
            this.nanoMenuButtonRUO.MinimumSize = new System.Drawing.Size(137, 122);
            this.nanoMenuButtonRUO.Name = "nanoMenuButtonRUO";
            this.nanoMenuButtonRUO.TabIndex = 37;
            this.nanoMenuButtonRUO.Click += new System.EventHandler(this.nanoMenuButtonRUO_Click);
            // 
            // nanoOptionButtonVersion
            // 
            this.nanoOptionButtonVersion.ButtonType = TalviTo.Touch.NanoButtonImageType.Info;
            this.nanoOptionButtonVersion.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.nanoOptionButtonVersion.Location = new System.Drawing.Point(234, 420);
            this.nanoOptionButtonVersion.Name = "nanoOptionButtonVersion";
            this.nanoOptionButtonVersion.TabIndex = 36;
            this.nanoOptionButtonVersion.Text = "System Info";
            this.nanoOptionButtonVersion.UseVisualStyleBackColor = false;
            this.nanoOptionButtonVersion.Click += new System.EventHandler(this.nanoOptionButtonVersion_Click);
            // 
            // nanoOptionButtonServiceReboot
            // 
            this.nanoOptionButtonServiceReboot.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.nanoOptionButtonServiceReboot.Location = new System.Drawing.Point(12, 420);
            this.nanoOptionButtonServiceReboot.Name = "nanoOptionButtonServiceReboot";
            this.nanoOptionButtonServiceReboot.TabIndex = 39;
            this.nanoOptionButtonServiceReboot.Text = "Service Reboot";
            this.nanoOptionButtonServiceReboot.UseVisualStyleBackColor = false;
            this.nanoOptionButtonServiceReboot.Click += new System.EventHandler(this.nanoOptionButtonServiceReboot_Click);
            // 
            // background
            // 
            this.background.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.background.Dock = System.Windows.Forms.DockStyle.Fill;
            this.background.Font = new System.Drawing.Font("Miriam", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.background.Margin = new System.Windows.Forms.Padding(4);
            this.background.Name = "background";
            this.background.TabIndex = 4;
            this.background.Text = "DuoFormBackground1";
            this.background.TitleText = "<TBD>";
            // 
            // MainForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.White;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(640, 480);
            this.Controls.Add(this.nanoMenuButtonIVD);
            this.Controls.Add(this.nanoMenuButtonRUO);
            this.Controls.Add(this.nanoOptionButtonVersion);
            this.Controls.Add(this.nanoOptionButtonServiceReboot);
            this.Controls.Add(this.labelLifeSciences);
            this.Controls.Add(this.labelDiagnostics);
            this.Controls.Add(this.labelInst);
            this.Controls.Add(this.background);
            this.Font = new System.Drawing.Font("Miriam", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Dx Dual Use";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.ResumeLayout(false);
        }

        #endregion

        private TalviTo.x5.GUI.Controls.DuoFormBackground background;
        private System.Windows.Forms.Label labelInst;
        private System.Windows.Forms.Label labelDiagnostics;
        private System.Windows.Forms.Label labelLifeSciences;
        private TalviTo.Touch.Controls.NanoOptionButton nanoOptionButtonVersion;
        private TalviTo.Touch.Controls.NanoOptionButton nanoOptionButtonServiceReboot;
        private TalviTo.Touch.NanoImageButton nanoMenuButtonRUO;
        private TalviTo.Touch.NanoImageButton nanoMenuButtonIVD;
    }
}
