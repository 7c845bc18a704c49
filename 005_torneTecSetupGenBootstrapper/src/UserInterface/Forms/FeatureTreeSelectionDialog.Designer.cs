namespace torneTec.SetupGen.Bootstrapper.UserInterface.Forms
{
    partial class FeatureTreeSelectionDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FeatureTreeSelectionDialog));
            this.pnlTopPanel = new System.Windows.Forms.Panel();
            this.lblHeaderText = new System.Windows.Forms.Label();
            this.lblHeaderTitle = new System.Windows.Forms.Label();
            this.picTornetecLogo = new System.Windows.Forms.PictureBox();
            this.pnlMiddlePanel = new System.Windows.Forms.Panel();
            this.fplSelectedSize = new System.Windows.Forms.FlowLayoutPanel();
            this.lblSelectedSizePrefix = new System.Windows.Forms.Label();
            this.lblSelectedSize = new System.Windows.Forms.Label();
            this.lblSelectedSizeUnit = new System.Windows.Forms.Label();
            this.lblFeatureTreeHeader = new System.Windows.Forms.Label();
            this.gbxDescription = new System.Windows.Forms.GroupBox();
            this.lblDescription = new System.Windows.Forms.Label();
            this.dxtlstFeatureTree = new DevExpress.XtraTreeList.TreeList();
            this.clmnState = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.clmnName = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.imlSelectionStateImages = new System.Windows.Forms.ImageList(this.components);
            this.toolTipController1 = new DevExpress.Utils.ToolTipController(this.components);
            this.gbxDividerTopMiddlePanel = new System.Windows.Forms.GroupBox();
            this.pnlBottomPanel = new System.Windows.Forms.Panel();
            this.gbxDividerMiddleBottomPanel = new System.Windows.Forms.GroupBox();
            this.btnBack = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.pnlTopPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picTornetecLogo)).BeginInit();
            this.pnlMiddlePanel.SuspendLayout();
            this.fplSelectedSize.SuspendLayout();
            this.gbxDescription.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dxtlstFeatureTree)).BeginInit();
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
            this.pnlMiddlePanel.Controls.Add(this.fplSelectedSize);
            this.pnlMiddlePanel.Controls.Add(this.lblFeatureTreeHeader);
            this.pnlMiddlePanel.Controls.Add(this.gbxDescription);
            this.pnlMiddlePanel.Controls.Add(this.dxtlstFeatureTree);
            this.pnlMiddlePanel.Controls.Add(this.gbxDividerTopMiddlePanel);
            this.pnlMiddlePanel.Name = "pnlMiddlePanel";
            // 
            // fplSelectedSize
            // 
            resources.ApplyResources(this.fplSelectedSize, "fplSelectedSize");
            this.fplSelectedSize.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this.fplSelectedSize.Controls.Add(this.lblSelectedSizePrefix);
            this.fplSelectedSize.Controls.Add(this.lblSelectedSize);
            this.fplSelectedSize.Controls.Add(this.lblSelectedSizeUnit);
            this.fplSelectedSize.Name = "fplSelectedSize";
            // 
            // lblSelectedSizePrefix
            // 
            resources.ApplyResources(this.lblSelectedSizePrefix, "lblSelectedSizePrefix");
            this.lblSelectedSizePrefix.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            this.lblSelectedSizePrefix.Name = "lblSelectedSizePrefix";
            // 
            // lblSelectedSize
            // 
            resources.ApplyResources(this.lblSelectedSize, "lblSelectedSize");
            this.lblSelectedSize.AccessibleRole = System.Windows.Forms.AccessibleRole.Text;
            this.lblSelectedSize.Name = "lblSelectedSize";
            // 
            // lblSelectedSizeUnit
            // 
            resources.ApplyResources(this.lblSelectedSizeUnit, "lblSelectedSizeUnit");
            this.lblSelectedSizeUnit.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            this.lblSelectedSizeUnit.Name = "lblSelectedSizeUnit";
            // 
            // lblFeatureTreeHeader
            // 
            resources.ApplyResources(this.lblFeatureTreeHeader, "lblFeatureTreeHeader");
            this.lblFeatureTreeHeader.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            this.lblFeatureTreeHeader.Name = "lblFeatureTreeHeader";
            // 
            // gbxDescription
            // 
            resources.ApplyResources(this.gbxDescription, "gbxDescription");
            this.gbxDescription.AccessibleRole = System.Windows.Forms.AccessibleRole.Border;
            this.gbxDescription.Controls.Add(this.lblDescription);
            this.gbxDescription.Name = "gbxDescription";
            this.gbxDescription.TabStop = false;
            // 
            // lblDescription
            // 
            resources.ApplyResources(this.lblDescription, "lblDescription");
            this.lblDescription.AccessibleRole = System.Windows.Forms.AccessibleRole.Text;
            this.lblDescription.AutoEllipsis = true;
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.UseMnemonic = false;
            // 
            // dxtlstFeatureTree
            // 
            resources.ApplyResources(this.dxtlstFeatureTree, "dxtlstFeatureTree");
            this.dxtlstFeatureTree.AccessibleRole = System.Windows.Forms.AccessibleRole.List;
            // 
            // 
            // 
            this.dxtlstFeatureTree.Appearance.FocusedCell.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.dxtlstFeatureTree.Appearance.FocusedCell.BackColor2 = System.Drawing.SystemColors.ActiveCaption;
            this.dxtlstFeatureTree.Appearance.FocusedCell.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.dxtlstFeatureTree.Appearance.FocusedCell.Options.UseBackColor = true;
            this.dxtlstFeatureTree.Appearance.FocusedCell.Options.UseForeColor = true;
            this.dxtlstFeatureTree.Appearance.FocusedCell.Options.UseTextOptions = true;
            this.dxtlstFeatureTree.Appearance.FocusedCell.TextOptions.Trimming = DevExpress.Utils.Trimming.EllipsisWord;
            this.dxtlstFeatureTree.Appearance.FocusedRow.Options.UseTextOptions = true;
            this.dxtlstFeatureTree.Appearance.FocusedRow.TextOptions.Trimming = DevExpress.Utils.Trimming.EllipsisWord;
            this.dxtlstFeatureTree.Appearance.HorzLine.Options.UseTextOptions = true;
            this.dxtlstFeatureTree.Appearance.HorzLine.TextOptions.Trimming = DevExpress.Utils.Trimming.EllipsisWord;
            this.dxtlstFeatureTree.Appearance.Row.Options.UseTextOptions = true;
            this.dxtlstFeatureTree.Appearance.Row.TextOptions.Trimming = DevExpress.Utils.Trimming.EllipsisWord;
            this.dxtlstFeatureTree.Appearance.TreeLine.Options.UseTextOptions = true;
            this.dxtlstFeatureTree.Appearance.TreeLine.TextOptions.Trimming = DevExpress.Utils.Trimming.EllipsisWord;
            this.dxtlstFeatureTree.Appearance.VertLine.Options.UseTextOptions = true;
            this.dxtlstFeatureTree.Appearance.VertLine.TextOptions.Trimming = DevExpress.Utils.Trimming.EllipsisWord;
            // 
            // 
            // 
            this.dxtlstFeatureTree.AppearancePrint.Row.Options.UseTextOptions = true;
            this.dxtlstFeatureTree.AppearancePrint.Row.TextOptions.Trimming = DevExpress.Utils.Trimming.EllipsisWord;
            this.dxtlstFeatureTree.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.clmnState,
            this.clmnName});
            this.dxtlstFeatureTree.ImageIndexFieldName = "StateImageIndex";
            this.dxtlstFeatureTree.KeyFieldName = "Index";
            this.dxtlstFeatureTree.LookAndFeel.SkinName = "Black";
            this.dxtlstFeatureTree.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Flat;
            this.dxtlstFeatureTree.LookAndFeel.UseDefaultLookAndFeel = false;
            this.dxtlstFeatureTree.Name = "dxtlstFeatureTree";
            this.dxtlstFeatureTree.OptionsBehavior.AutoNodeHeight = false;
            this.dxtlstFeatureTree.OptionsBehavior.Editable = false;
            this.dxtlstFeatureTree.OptionsBehavior.ImmediateEditor = false;
            this.dxtlstFeatureTree.OptionsBehavior.ShowToolTips = false;
            this.dxtlstFeatureTree.OptionsView.AutoWidth = false;
            this.dxtlstFeatureTree.OptionsView.ShowColumns = false;
            this.dxtlstFeatureTree.OptionsView.ShowHorzLines = false;
            this.dxtlstFeatureTree.OptionsView.ShowIndicator = false;
            this.dxtlstFeatureTree.OptionsView.ShowVertLines = false;
            this.dxtlstFeatureTree.ParentFieldName = "ParentIndex";
            this.dxtlstFeatureTree.SelectImageList = this.imlSelectionStateImages;
            this.dxtlstFeatureTree.ToolTipController = this.toolTipController1;
            this.dxtlstFeatureTree.CalcNodeHeight += new DevExpress.XtraTreeList.CalcNodeHeightEventHandler(this.dxtlstFeatureTree_CalcNodeHeight);
            this.dxtlstFeatureTree.CustomDrawNodeCell += new DevExpress.XtraTreeList.CustomDrawNodeCellEventHandler(this.dxtlstFeatureTree_CustomDrawNodeCell);
            this.dxtlstFeatureTree.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dxtlstFeatureTree_KeyDown);
            this.dxtlstFeatureTree.SelectImageClick += new DevExpress.XtraTreeList.NodeClickEventHandler(this.dxtlstFeatureTree_SelectImageClick);
            this.dxtlstFeatureTree.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler(this.dxtlstFeatureTree_FocusedNodeChanged);
            this.dxtlstFeatureTree.Click += new System.EventHandler(this.dxtlstFeatureTree_Click);
            // 
            // clmnState
            // 
            resources.ApplyResources(this.clmnState, "clmnState");
            this.clmnState.FieldName = "State";
            this.clmnState.Name = "clmnState";
            this.clmnState.OptionsColumn.AllowEdit = false;
            this.clmnState.OptionsColumn.AllowMove = false;
            this.clmnState.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.clmnState.OptionsColumn.AllowSize = false;
            this.clmnState.OptionsColumn.AllowSort = false;
            this.clmnState.OptionsColumn.FixedWidth = true;
            this.clmnState.OptionsColumn.ReadOnly = true;
            this.clmnState.OptionsColumn.ShowInCustomizationForm = false;
            // 
            // clmnName
            // 
            this.clmnName.AllowIncrementalSearch = false;
            this.clmnName.AppearanceCell.Options.UseTextOptions = true;
            this.clmnName.AppearanceCell.TextOptions.Trimming = DevExpress.Utils.Trimming.EllipsisWord;
            resources.ApplyResources(this.clmnName, "clmnName");
            this.clmnName.FieldName = "Name";
            this.clmnName.Name = "clmnName";
            this.clmnName.OptionsColumn.AllowEdit = false;
            this.clmnName.OptionsColumn.AllowMove = false;
            this.clmnName.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.clmnName.OptionsColumn.AllowSort = false;
            this.clmnName.OptionsColumn.ReadOnly = true;
            // 
            // imlSelectionStateImages
            // 
            this.imlSelectionStateImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlSelectionStateImages.ImageStream")));
            this.imlSelectionStateImages.TransparentColor = System.Drawing.Color.Transparent;
            this.imlSelectionStateImages.Images.SetKeyName(0, "CheckBox_Unselected.png");
            this.imlSelectionStateImages.Images.SetKeyName(1, "CheckBox_UnselectedForbidden.png");
            this.imlSelectionStateImages.Images.SetKeyName(2, "CheckBox_SelectedAllChildrenSelected.png");
            this.imlSelectionStateImages.Images.SetKeyName(3, "CheckBox_SelectedNotAllChildrenSelected.png");
            this.imlSelectionStateImages.Images.SetKeyName(4, "CheckBox_SelectedForcedAllChildrenSelected.png");
            this.imlSelectionStateImages.Images.SetKeyName(5, "CheckBox_SelectedForcedNotAllChildrenSelected.png");
            // 
            // toolTipController1
            // 
            this.toolTipController1.GetActiveObjectInfo += new DevExpress.Utils.ToolTipControllerGetActiveObjectInfoEventHandler(this.ttcToolTipController_GetActiveObjectInfo);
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
            // FeatureTreeSelectionDialog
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
            this.Name = "FeatureTreeSelectionDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Load += new System.EventHandler(this.FeatureTreeSelectionDialog_Load);
            this.pnlTopPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picTornetecLogo)).EndInit();
            this.pnlMiddlePanel.ResumeLayout(false);
            this.pnlMiddlePanel.PerformLayout();
            this.fplSelectedSize.ResumeLayout(false);
            this.fplSelectedSize.PerformLayout();
            this.gbxDescription.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dxtlstFeatureTree)).EndInit();
            this.pnlBottomPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel pnlTopPanel;
        private System.Windows.Forms.PictureBox picTornetecLogo;
        private System.Windows.Forms.Panel pnlMiddlePanel;
        private System.Windows.Forms.Panel pnlBottomPanel;
        private System.Windows.Forms.Label lblHeaderTitle;
        private System.Windows.Forms.Label lblHeaderText;
        private System.Windows.Forms.GroupBox gbxDividerMiddleBottomPanel;
        private System.Windows.Forms.GroupBox gbxDividerTopMiddlePanel;
        private System.Windows.Forms.ImageList imlSelectionStateImages;
        private System.Windows.Forms.GroupBox gbxDescription;
        private System.Windows.Forms.Label lblFeatureTreeHeader;
        private System.Windows.Forms.Label lblDescription;
        public DevExpress.XtraTreeList.Columns.TreeListColumn clmnName;
        public DevExpress.XtraTreeList.Columns.TreeListColumn clmnState;
        private DevExpress.Utils.ToolTipController toolTipController1;
        private System.Windows.Forms.FlowLayoutPanel fplSelectedSize;
        private System.Windows.Forms.Label lblSelectedSizePrefix;
        public System.Windows.Forms.Label lblSelectedSize;
        private System.Windows.Forms.Label lblSelectedSizeUnit;
        public DevExpress.XtraTreeList.TreeList dxtlstFeatureTree;
        public System.Windows.Forms.Button btnBack;
        public System.Windows.Forms.Button btnNext;
        public System.Windows.Forms.Button btnCancel;
    }
}
