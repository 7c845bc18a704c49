namespace torneTec.SetupGen.Bootstrapper.UserInterface.Forms
{
    partial class ModifyRepairOrUninstallDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel pnlTopPanel;
        private System.Windows.Forms.PictureBox picTornetecLogo;
        private System.Windows.Forms.Panel pnlMiddlePanel;
        private System.Windows.Forms.Panel pnlBottomPanel;
        private System.Windows.Forms.Label lblHeaderTitle;
        private System.Windows.Forms.Label lblHeaderText;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.GroupBox gbxDividerMiddleBottomPanel;
        private System.Windows.Forms.GroupBox gbxDividerTopMiddlePanel;
        private System.Windows.Forms.Panel pnlSelectButtonGroup;
        private System.Windows.Forms.Panel pnlModify;
        private System.Windows.Forms.Panel pnlRepair;
        private System.Windows.Forms.Panel pnlUninstall;
        public System.Windows.Forms.RadioButton radModify;
        public System.Windows.Forms.RadioButton radRepair;
        public System.Windows.Forms.RadioButton radUninstall;
        public System.Windows.Forms.Label lblMaintenanceInfo;
        internal System.Windows.Forms.Label lblModify;
        internal System.Windows.Forms.Label lblRepair;
        internal System.Windows.Forms.Label lblUninstall;
        internal System.Windows.Forms.PictureBox picModify;
        internal System.Windows.Forms.PictureBox picRepair;
        internal System.Windows.Forms.PictureBox picUninstall;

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

        #region Windows Form-Designer-generierter Code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModifyRepairOrUninstallDialog));
			this.pnlTopPanel = new System.Windows.Forms.Panel();
			this.lblHeaderText = new System.Windows.Forms.Label();
			this.lblHeaderTitle = new System.Windows.Forms.Label();
			this.picTornetecLogo = new System.Windows.Forms.PictureBox();
			this.pnlMiddlePanel = new System.Windows.Forms.Panel();
			this.pnlSelectButtonGroup = new System.Windows.Forms.Panel();
			this.pnlUninstall = new System.Windows.Forms.Panel();
			this.lblUninstall = new System.Windows.Forms.Label();
			this.picUninstall = new System.Windows.Forms.PictureBox();
			this.pnlRepair = new System.Windows.Forms.Panel();
			this.lblRepair = new System.Windows.Forms.Label();
			this.picRepair = new System.Windows.Forms.PictureBox();
			this.pnlModify = new System.Windows.Forms.Panel();
			this.lblModify = new System.Windows.Forms.Label();
			this.picModify = new System.Windows.Forms.PictureBox();
			this.radUninstall = new System.Windows.Forms.RadioButton();
			this.radRepair = new System.Windows.Forms.RadioButton();
			this.radModify = new System.Windows.Forms.RadioButton();
			this.lblMaintenanceInfo = new System.Windows.Forms.Label();
			this.gbxDividerTopMiddlePanel = new System.Windows.Forms.GroupBox();
			this.pnlBottomPanel = new System.Windows.Forms.Panel();
			this.gbxDividerMiddleBottomPanel = new System.Windows.Forms.GroupBox();
			this.btnBack = new System.Windows.Forms.Button();
			this.btnNext = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.pnlTopPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.picTornetecLogo)).BeginInit();
			this.pnlMiddlePanel.SuspendLayout();
			this.pnlSelectButtonGroup.SuspendLayout();
			this.pnlUninstall.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.picUninstall)).BeginInit();
			this.pnlRepair.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.picRepair)).BeginInit();
			this.pnlModify.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.picModify)).BeginInit();
			this.pnlBottomPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlTopPanel
			// 
			resources.ApplyResources(this.pnlTopPanel, "pnlTopPanel");
			this.pnlTopPanel.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this.pnlTopPanel.BackColor = System.Drawing.Color.White;
			this.pnlTopPanel.Controls.Add(this.lblHeaderText);
			this.pnlTopPanel.Controls.Add(this.lblHeaderTitle);
			this.pnlTopPanel.Controls.Add(this.picTornetecLogo);
			this.pnlTopPanel.MinimumSize = new System.Drawing.Size(0, 60);
			this.pnlTopPanel.Name = "pnlTopPanel";
			// 
			// lblHeaderText
			// 
			resources.ApplyResources(this.lblHeaderText, "lblHeaderText");
			this.lblHeaderText.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
			this.lblHeaderText.AutoEllipsis = true;
			this.lblHeaderText.Name = "lblHeaderText";
			// 
			// lblHeaderTitle
			// 
			resources.ApplyResources(this.lblHeaderTitle, "lblHeaderTitle");
			this.lblHeaderTitle.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
			this.lblHeaderTitle.Name = "lblHeaderTitle";
			// 
			// picTornetecLogo
			// 
			resources.ApplyResources(this.picTornetecLogo, "picTornetecLogo");
			this.picTornetecLogo.AccessibleRole = System.Windows.Forms.AccessibleRole.Graphic;
			this.picTornetecLogo.Image = global::torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.imgdSPACELogo;
			this.picTornetecLogo.Name = "picTornetecLogo";
			this.picTornetecLogo.TabStop = false;
			// 
			// pnlMiddlePanel
			// 
			resources.ApplyResources(this.pnlMiddlePanel, "pnlMiddlePanel");
			this.pnlMiddlePanel.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this.pnlMiddlePanel.Controls.Add(this.pnlSelectButtonGroup);
			this.pnlMiddlePanel.Controls.Add(this.lblMaintenanceInfo);
			this.pnlMiddlePanel.Controls.Add(this.gbxDividerTopMiddlePanel);
			this.pnlMiddlePanel.Name = "pnlMiddlePanel";
			// 
			// pnlSelectButtonGroup
			// 
			resources.ApplyResources(this.pnlSelectButtonGroup, "pnlSelectButtonGroup");
			this.pnlSelectButtonGroup.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this.pnlSelectButtonGroup.Controls.Add(this.pnlUninstall);
			this.pnlSelectButtonGroup.Controls.Add(this.pnlRepair);
			this.pnlSelectButtonGroup.Controls.Add(this.pnlModify);
			this.pnlSelectButtonGroup.Controls.Add(this.radUninstall);
			this.pnlSelectButtonGroup.Controls.Add(this.radRepair);
			this.pnlSelectButtonGroup.Controls.Add(this.radModify);
			this.pnlSelectButtonGroup.Name = "pnlSelectButtonGroup";
			// 
			// pnlUninstall
			// 
			resources.ApplyResources(this.pnlUninstall, "pnlUninstall");
			this.pnlUninstall.Controls.Add(this.lblUninstall);
			this.pnlUninstall.Controls.Add(this.picUninstall);
			this.pnlUninstall.Name = "pnlUninstall";
			// 
			// lblUninstall
			// 
			resources.ApplyResources(this.lblUninstall, "lblUninstall");
			this.lblUninstall.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
			this.lblUninstall.Name = "lblUninstall";
			// 
			// picUninstall
			// 
			resources.ApplyResources(this.picUninstall, "picUninstall");
			this.picUninstall.AccessibleRole = System.Windows.Forms.AccessibleRole.Graphic;
			this.picUninstall.BackColor = System.Drawing.SystemColors.Control;
			this.picUninstall.Name = "picUninstall";
			this.picUninstall.TabStop = false;
			// 
			// pnlRepair
			// 
			resources.ApplyResources(this.pnlRepair, "pnlRepair");
			this.pnlRepair.Controls.Add(this.lblRepair);
			this.pnlRepair.Controls.Add(this.picRepair);
			this.pnlRepair.Name = "pnlRepair";
			// 
			// lblRepair
			// 
			resources.ApplyResources(this.lblRepair, "lblRepair");
			this.lblRepair.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
			this.lblRepair.Name = "lblRepair";
			// 
			// picRepair
			// 
			resources.ApplyResources(this.picRepair, "picRepair");
			this.picRepair.AccessibleRole = System.Windows.Forms.AccessibleRole.Graphic;
			this.picRepair.Name = "picRepair";
			this.picRepair.TabStop = false;
			// 
			// pnlModify
			// 
			resources.ApplyResources(this.pnlModify, "pnlModify");
			this.pnlModify.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this.pnlModify.Controls.Add(this.lblModify);
			this.pnlModify.Controls.Add(this.picModify);
			this.pnlModify.Name = "pnlModify";
			// 
			// lblModify
			// 
			resources.ApplyResources(this.lblModify, "lblModify");
			this.lblModify.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
			this.lblModify.Name = "lblModify";
			// 
			// picModify
			// 
			resources.ApplyResources(this.picModify, "picModify");
			this.picModify.AccessibleRole = System.Windows.Forms.AccessibleRole.Graphic;
			this.picModify.BackColor = System.Drawing.SystemColors.Control;
			this.picModify.Name = "picModify";
			this.picModify.TabStop = false;
			// 
			// radUninstall
			// 
			resources.ApplyResources(this.radUninstall, "radUninstall");
			this.radUninstall.AccessibleRole = System.Windows.Forms.AccessibleRole.RadioButton;
			this.radUninstall.Name = "radUninstall";
			this.radUninstall.UseVisualStyleBackColor = true;
			// 
			// radRepair
			// 
			resources.ApplyResources(this.radRepair, "radRepair");
			this.radRepair.AccessibleRole = System.Windows.Forms.AccessibleRole.RadioButton;
			this.radRepair.Name = "radRepair";
			this.radRepair.UseVisualStyleBackColor = true;
			// 
			// radModify
			// 
			resources.ApplyResources(this.radModify, "radModify");
			this.radModify.AccessibleRole = System.Windows.Forms.AccessibleRole.RadioButton;
			this.radModify.Checked = true;
			this.radModify.Name = "radModify";
			this.radModify.TabStop = true;
			this.radModify.UseVisualStyleBackColor = true;
			// 
			// lblMaintenanceInfo
			// 
			resources.ApplyResources(this.lblMaintenanceInfo, "lblMaintenanceInfo");
			this.lblMaintenanceInfo.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
			this.lblMaintenanceInfo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblMaintenanceInfo.Name = "lblMaintenanceInfo";
			// 
			// gbxDividerTopMiddlePanel
			// 
			resources.ApplyResources(this.gbxDividerTopMiddlePanel, "gbxDividerTopMiddlePanel");
			this.gbxDividerTopMiddlePanel.AccessibleRole = System.Windows.Forms.AccessibleRole.Separator;
			this.gbxDividerTopMiddlePanel.Name = "gbxDividerTopMiddlePanel";
			this.gbxDividerTopMiddlePanel.TabStop = false;
			// 
			// pnlBottomPanel
			// 
			resources.ApplyResources(this.pnlBottomPanel, "pnlBottomPanel");
			this.pnlBottomPanel.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this.pnlBottomPanel.BackColor = System.Drawing.Color.Transparent;
			this.pnlBottomPanel.Controls.Add(this.gbxDividerMiddleBottomPanel);
			this.pnlBottomPanel.Controls.Add(this.btnBack);
			this.pnlBottomPanel.Controls.Add(this.btnNext);
			this.pnlBottomPanel.Controls.Add(this.btnCancel);
			this.pnlBottomPanel.Name = "pnlBottomPanel";
			// 
			// gbxDividerMiddleBottomPanel
			// 
			resources.ApplyResources(this.gbxDividerMiddleBottomPanel, "gbxDividerMiddleBottomPanel");
			this.gbxDividerMiddleBottomPanel.AccessibleRole = System.Windows.Forms.AccessibleRole.Separator;
			this.gbxDividerMiddleBottomPanel.Name = "gbxDividerMiddleBottomPanel";
			this.gbxDividerMiddleBottomPanel.TabStop = false;
			// 
			// btnBack
			// 
			resources.ApplyResources(this.btnBack, "btnBack");
			this.btnBack.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.btnBack.Name = "btnBack";
			this.btnBack.UseVisualStyleBackColor = true;
			this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
			// 
			// btnNext
			// 
			resources.ApplyResources(this.btnNext, "btnNext");
			this.btnNext.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.btnNext.Name = "btnNext";
			this.btnNext.UseVisualStyleBackColor = true;
			this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// ModifyRepairOrUninstallDialog
			// 
			this.AcceptButton = this.btnNext;
			resources.ApplyResources(this, "$this");
			this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ControlBox = false;
			this.Controls.Add(this.pnlBottomPanel);
			this.Controls.Add(this.pnlMiddlePanel);
			this.Controls.Add(this.pnlTopPanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ModifyRepairOrUninstallDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.pnlTopPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.picTornetecLogo)).EndInit();
			this.pnlMiddlePanel.ResumeLayout(false);
			this.pnlSelectButtonGroup.ResumeLayout(false);
			this.pnlSelectButtonGroup.PerformLayout();
			this.pnlUninstall.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.picUninstall)).EndInit();
			this.pnlRepair.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.picRepair)).EndInit();
			this.pnlModify.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.picModify)).EndInit();
			this.pnlBottomPanel.ResumeLayout(false);
			this.ResumeLayout(false);

        }

        #endregion
    }
}
