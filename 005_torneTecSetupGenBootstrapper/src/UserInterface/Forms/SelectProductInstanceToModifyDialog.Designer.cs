using DevExpress.XtraEditors;
namespace torneTec.SetupGen.Bootstrapper.UserInterface.Forms
{
    partial class SelectProductInstanceToModifyDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel pnlTopPanel;
        public System.Windows.Forms.Label lblHeaderTitle;
        public System.Windows.Forms.Label lblHeaderText;
        private System.Windows.Forms.PictureBox picTornetecLogo;
        private System.Windows.Forms.Panel pnlMiddlePanel;
        private System.Windows.Forms.Panel pnlBottomPanel;
        private System.Windows.Forms.Button btnCancel;
        public DevExpress.XtraEditors.RadioGroup radGrpInstances;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.GroupBox gbxDividerMiddleBottomPanel;
        private System.Windows.Forms.GroupBox gbxDividerTopMiddlePanel;
        public System.Windows.Forms.ListView listViewInstances;
        public System.Windows.Forms.Label lblDescription;
        public System.Windows.Forms.CheckBox checkBoxNext;
        public System.Windows.Forms.Button btnNext;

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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectProductInstanceToModifyDialog));
			this.pnlTopPanel = new System.Windows.Forms.Panel();
			this.lblHeaderText = new System.Windows.Forms.Label();
			this.lblHeaderTitle = new System.Windows.Forms.Label();
			this.picTornetecLogo = new System.Windows.Forms.PictureBox();
			this.pnlMiddlePanel = new System.Windows.Forms.Panel();
			this.checkBoxNext = new System.Windows.Forms.CheckBox();
			this.lblDescription = new System.Windows.Forms.Label();
			this.listViewInstances = new System.Windows.Forms.ListView();
			this.radGrpInstances = new DevExpress.XtraEditors.RadioGroup();
			this.gbxDividerTopMiddlePanel = new System.Windows.Forms.GroupBox();
			this.pnlBottomPanel = new System.Windows.Forms.Panel();
			this.gbxDividerMiddleBottomPanel = new System.Windows.Forms.GroupBox();
			this.btnBack = new System.Windows.Forms.Button();
			this.btnNext = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.pnlTopPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.picTornetecLogo)).BeginInit();
			this.pnlMiddlePanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.radGrpInstances.Properties)).BeginInit();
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
			this.picTornetecLogo.InitialImage = null;
			this.picTornetecLogo.Name = "picTornetecLogo";
			this.picTornetecLogo.TabStop = false;
			// 
			// pnlMiddlePanel
			// 
			resources.ApplyResources(this.pnlMiddlePanel, "pnlMiddlePanel");
			this.pnlMiddlePanel.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this.pnlMiddlePanel.BackColor = System.Drawing.Color.Transparent;
			this.pnlMiddlePanel.Controls.Add(this.checkBoxNext);
			this.pnlMiddlePanel.Controls.Add(this.lblDescription);
			this.pnlMiddlePanel.Controls.Add(this.listViewInstances);
			this.pnlMiddlePanel.Controls.Add(this.radGrpInstances);
			this.pnlMiddlePanel.Controls.Add(this.gbxDividerTopMiddlePanel);
			this.pnlMiddlePanel.Name = "pnlMiddlePanel";
			// 
			// checkBoxNext
			// 
			resources.ApplyResources(this.checkBoxNext, "checkBoxNext");
			this.checkBoxNext.Name = "checkBoxNext";
			this.checkBoxNext.UseVisualStyleBackColor = true;
			this.checkBoxNext.CheckedChanged += new System.EventHandler(this.checkBoxNext_CheckedChanged);
			// 
			// lblDescription
			// 
			resources.ApplyResources(this.lblDescription, "lblDescription");
			this.lblDescription.Name = "lblDescription";
			// 
			// listViewInstances
			// 
			this.listViewInstances.AutoArrange = false;
			resources.ApplyResources(this.listViewInstances, "listViewInstances");
			this.listViewInstances.MultiSelect = false;
			this.listViewInstances.Name = "listViewInstances";
			this.listViewInstances.ShowGroups = false;
			this.listViewInstances.ShowItemToolTips = true;
			this.listViewInstances.TabStop = false;
			this.listViewInstances.UseCompatibleStateImageBehavior = false;
			this.listViewInstances.View = System.Windows.Forms.View.List;
			// 
			// radGrpInstances
			// 
			resources.ApplyResources(this.radGrpInstances, "radGrpInstances");
			this.radGrpInstances.Name = "radGrpInstances";
			this.radGrpInstances.Properties.Columns = 1;
			this.radGrpInstances.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, resources.GetString("radGrpInstances.Properties.Items")),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, resources.GetString("radGrpInstances.Properties.Items1")),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, resources.GetString("radGrpInstances.Properties.Items2")),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, resources.GetString("radGrpInstances.Properties.Items3")),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, resources.GetString("radGrpInstances.Properties.Items4")),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, resources.GetString("radGrpInstances.Properties.Items5")),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, resources.GetString("radGrpInstances.Properties.Items6")),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, resources.GetString("radGrpInstances.Properties.Items7")),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, resources.GetString("radGrpInstances.Properties.Items8")),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, resources.GetString("radGrpInstances.Properties.Items9")),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, resources.GetString("radGrpInstances.Properties.Items10")),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, resources.GetString("radGrpInstances.Properties.Items11")),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, resources.GetString("radGrpInstances.Properties.Items12")),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, resources.GetString("radGrpInstances.Properties.Items13")),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, resources.GetString("radGrpInstances.Properties.Items14")),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, resources.GetString("radGrpInstances.Properties.Items15"))});
			// 
			// gbxDividerTopMiddlePanel
			// 
			resources.ApplyResources(this.gbxDividerTopMiddlePanel, "gbxDividerTopMiddlePanel");
			this.gbxDividerTopMiddlePanel.AccessibleRole = System.Windows.Forms.AccessibleRole.Separator;
			this.gbxDividerTopMiddlePanel.BackColor = System.Drawing.Color.Transparent;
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
			this.btnBack.TabStop = false;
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
			// SelectProductInstanceToModifyDialog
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
			this.Name = "SelectProductInstanceToModifyDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.pnlTopPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.picTornetecLogo)).EndInit();
			this.pnlMiddlePanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.radGrpInstances.Properties)).EndInit();
			this.pnlBottomPanel.ResumeLayout(false);
			this.ResumeLayout(false);

        }

        #endregion
    }
}
