/*
 * Lets the user pick which features to install from a FeatureTree shown in a DevExpress tree list,
 * and shows the disk space the current selection needs. Clicking a node's state image or pressing
 * Space on the focused node goes through processNodeClick. That method hands the node to
 * FeatureTree.NodeClicked, then recomputes the size label and redraws the tree. Next propagates
 * the selection into the features and returns OK, Back returns Retry, and Cancel returns Cancel.
 * After the dialog closes, the caller can read the chosen size through CurrentInstallSizeInMBytes.
 */
using Tornetec.SetupGen.Logging;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace torneTec.SetupGen.Bootstrapper.UserInterface.Forms
{
    /// <summary>
    /// In this dialog the user may select the features of a given package that should become installed.
    /// </summary>
    public partial class FeatureTreeSelectionDialog : Form
    {
        #region Constructor

        /// <summary>
        /// Private, so code outside the class must create the dialog through the constructor that
        /// takes the feature tree and sizes.
        /// </summary>
        private FeatureTreeSelectionDialog()
        {
        }

        /// <summary>
        /// The dialog gets constructed with an initialized feature tree that is partially initialized (remember called evaluations etc. based on persistent storage)
        /// </summary>
        /// <param name="featureTree">Initialized feature tree structure.</param>
        public FeatureTreeSelectionDialog(FeatureTree featureTree, bool installMode, long alreadyInstalledSizeInBytes, long additionalSizeDiskInMBytes, long additionalSizeSysDiskInMBytes)
        {
            this.featureTree = featureTree;
            this.alreadyInstalledSizeInBytes = alreadyInstalledSizeInBytes;
            this.installMode = installMode;
            this.additionalSizeDiskInMBytes = additionalSizeDiskInMBytes;
            this.additionalSizeSysDiskInMBytes = additionalSizeSysDiskInMBytes;

            InitializeComponent();

            // These settings must come after InitializeComponent, because the designer code sets
            // FixedDialog and hides the size grip, and these lines override that.
            this.SizeGripStyle = SizeGripStyle.Show;
            this.FormBorderStyle = FormBorderStyle.Sizable;

            // Runs after InitializeComponent because it writes lblSelectedSize, so the size label
            // is filled before the dialog is first shown.
            updateSizeOfToBeInstalledFeatures();
            this.dxtlstFeatureTree.RefreshDataSource();
        }

        #endregion Constructor

        #region GUI event handling

        #region Buttons

        /// <summary>
        /// When the next button is clicked the current selection states are propagated to the actual FeatureTree feature states.
        /// </summary>
        private void btnNext_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes a modal form only after this handler returns, so the
            // propagation still finishes before ShowDialog returns OK.
            this.DialogResult = DialogResult.OK;
            this.FeatureTree.PropagateSelectionStateToFeatures();
        }

        /// <summary>
        /// When the user cancels the selection return and keep the already existing features of the FeatureTree.
        /// </summary>
        private void btnBack_Click(object sender, EventArgs e)
        {
            // Retry is the value that tells the caller the user went back a step.
            this.DialogResult = DialogResult.Retry;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // The designer also makes this button the form's CancelButton with DialogResult
            // Cancel, so pressing Escape gives the same result.
            this.DialogResult = DialogResult.Cancel;
        }

        #endregion Buttons

        /// <summary>
        /// Sets the datasource of the tree list to the actually displayed feature tree.
        /// </summary>
        private void FeatureTreeSelectionDialog_Load(object sender, EventArgs e)
        {
            // The update is batched. Index and ParentIndex give the hierarchy. The State column is
            // hidden because state is drawn from StateImageIndex. Column widths are fitted only
            // after EndUpdate, once every node is expanded.
            this.dxtlstFeatureTree.BeginUpdate();

            this.dxtlstFeatureTree.DataSource = this.FeatureTree;
            this.dxtlstFeatureTree.KeyFieldName = "Index";
            this.dxtlstFeatureTree.ParentFieldName = "ParentIndex";
            this.dxtlstFeatureTree.Columns["State"].Visible = false;
            this.dxtlstFeatureTree.Columns["Name"].SortOrder = SortOrder.Ascending;
            this.dxtlstFeatureTree.ExpandAll();
            dxtlstFeatureTree.EndUpdate();
            dxtlstFeatureTree.BestFitColumns();
        }

        private void dxtlstFeatureTree_Click(object sender, EventArgs e) { }

        /// <summary>
        /// Processes the click event on a given node of the feature tree control.
        /// </summary>
        /// <param name="node">Node where the user has clicked on.</param>
        private void processNodeClick(DevExpress.XtraTreeList.Nodes.TreeListNode node)
        {
            // Relies on each tree list node's Id matching that feature's position in FeatureTree,
            // and on the entry there being a FeatureTreeNode.
            FeatureTreeNode clickedNode = (FeatureTreeNode)this.FeatureTree[node.Id];

            Cursor currentCursor = this.Cursor;

            // A failure in NodeClicked is logged and not rethrown. The wait cursor is restored in
            // finally, and the size label and tree are refreshed anyway.
            try
            {
                this.Cursor = Cursors.WaitCursor;
                this.FeatureTree.NodeClicked(clickedNode);
            }
            catch (Exception exp)
            {
                // The log text depends on the node's Selected value read after the failed call,
                // not before it.
                if (clickedNode.Selected)
                {
                    Logger.Instance.LogErrorMessage("Error deselecting feature \"{0}\", exception \"{1}\".", clickedNode.Name, exp.Message);
                }
                else
                {
                    Logger.Instance.LogErrorMessage("Error selecting feature \"{0}\", exception \"{1}\".", clickedNode.Name, exp.Message);
                }
            }
            finally
            {
                this.Cursor = currentCursor;
            }

            // A click can change the state of other nodes as well, so the whole data source is
            // refreshed to redraw their state images.
            this.updateSizeOfToBeInstalledFeatures();
            this.dxtlstFeatureTree.RefreshDataSource();
        }

        /// <summary>
        /// Process any key down event on any node in the feature tree.
        /// </summary>
        private void dxtlstFeatureTree_KeyDown(object sender, KeyEventArgs e)
        {
            DevExpress.XtraTreeList.TreeList sndrTreeLiust = sender as DevExpress.XtraTreeList.TreeList;

            // Only in case that any node has focus.
            if (sndrTreeLiust.FocusedNode != null)
            {
                // Space acts exactly like clicking the node's state image.
                if (Keys.Space == e.KeyCode)
                {
                    this.processNodeClick(sndrTreeLiust.FocusedNode);
                }
                else if (Keys.Left == e.KeyCode)
                {
                    sndrTreeLiust.FocusedNode.Expanded = false;
                }
                else if (Keys.Right == e.KeyCode)
                {
                    sndrTreeLiust.FocusedNode.Expanded = true;
                }
            }
        }

        // If the user clicks on a state image.
        private void dxtlstFeatureTree_SelectImageClick(object sender, DevExpress.XtraTreeList.NodeClickEventArgs e)
        {
            // Only clicks on the state image toggle a feature; the empty Click handler does
            // nothing.
            this.processNodeClick(e.Node);
        }

        /// <summary>
        /// Updates the description label if the current focused node has changed.
        /// </summary>
        private void dxtlstFeatureTree_FocusedNodeChanged(object sender, DevExpress.XtraTreeList.FocusedNodeChangedEventArgs e)
        {
            // When no node has focus the label keeps its previous text.
            if (e.Node != null)
            {
                FeatureTreeNode node = (FeatureTreeNode)this.FeatureTree[e.Node.Id];
                this.lblDescription.Text = node.Description;
            }
        }

        /// <summary>
        /// Highlight the whole focused node.
        /// </summary>
        private void dxtlstFeatureTree_CustomDrawNodeCell(object sender, DevExpress.XtraTreeList.CustomDrawNodeCellEventArgs e)
        {
            DevExpress.XtraTreeList.TreeList tl = (sender as DevExpress.XtraTreeList.TreeList);
            if (tl != null)
            {
                if (e.Node == tl.FocusedNode)
                {
                    // The whole cell is cleared, then only the text width is highlighted.
                    // Convert.ToInt32 rounds the measured width plus one, so 57.4 becomes 58.4 and
                    // then 58 pixels. Setting Handled stops the default drawing.
                    e.Graphics.FillRectangle(SystemBrushes.Window, e.Bounds);

                    Rectangle r = new Rectangle(e.EditViewInfo.ContentRect.Left, e.EditViewInfo.ContentRect.Top,
                        Convert.ToInt32(e.Graphics.MeasureString(e.CellText, e.Appearance.Font).Width + 1), e.EditViewInfo.ContentRect.Height);

                    e.Graphics.FillRectangle(SystemBrushes.Highlight, r);
                    e.Graphics.DrawString(e.CellText, e.Appearance.Font,
                        SystemBrushes.HighlightText, r);

                    e.Handled = true;
                }
            }
        }

        private void ttcToolTipController_GetActiveObjectInfo(object sender, DevExpress.Utils.ToolTipControllerGetActiveObjectInfoEventArgs e)
        {
            // Builds tooltip info for any point over the tree. When no node is under the pointer
            // the text stays empty.
            if (e.SelectedControl is DevExpress.XtraTreeList.TreeList)
            {
                var selectedControl = (DevExpress.XtraTreeList.TreeList)e.SelectedControl;
                DevExpress.XtraTreeList.TreeListHitInfo clickedNode = selectedControl.CalcHitInfo(e.ControlMousePosition);

                string toolTipText = string.Empty;

                if (clickedNode.Node != null)
                {
                    toolTipText = ((FeatureTreeNode)this.FeatureTree[clickedNode.Node.Id]).Description;
                }

                object toolTipInfo = new DevExpress.XtraTreeList.ViewInfo.TreeListCellToolTipInfo(clickedNode.Node, clickedNode.Column, null);
                e.Info = new DevExpress.Utils.ToolTipControlInfo(toolTipInfo, toolTipText);
            }
        }
        #endregion GUI event handling

        #region Private helper functions
        /// <summary>
        /// Compute the features which are selected for a (later on) installation.
        /// </summary>
        private void updateSizeOfToBeInstalledFeatures()
        {
            // The local variable shares the field's name; the subtraction reads the field through
            // the property. Example: 3,500,000 minus 1,000,000 is 2,500,000 bytes, and integer
            // division by 1,048,576 truncates that to 2 MB. A negative difference also truncates
            // toward zero, so -2,500,000 becomes -2.
            long alreadyInstalledSizeInBytes = this.FeatureTree.ComputeCurrentInstallSize();
            alreadyInstalledSizeInBytes -= this.AlreadyInstalledSizeInBytes;

            long alreadyInstalledSizeInMBytes = (alreadyInstalledSizeInBytes / 1024 / 1024);

            // Any positive size under one megabyte would truncate to 0, so it is shown as 1. For
            // example, 300,000 bytes gives 0, which becomes 1.
            if (alreadyInstalledSizeInMBytes == 0 && alreadyInstalledSizeInBytes > 0)
            {
                alreadyInstalledSizeInMBytes = 1;
            }

            // The stored value never includes the additional sizes; only the label gets them.
            this.currentInstallSizeInMBytes = alreadyInstalledSizeInMBytes;

            // Example: 2 MB in install mode with 100 and 50 extra shows 152, while
            // CurrentInstallSizeInMBytes stays 2. A size of zero or less is shown without the
            // extras.
            if (alreadyInstalledSizeInMBytes > 0 && this.InstallMode)
            {
                alreadyInstalledSizeInMBytes = alreadyInstalledSizeInMBytes + this.AdditionalSizeSysDiskInMBytes + this.AdditionalSizeDiskInMBytes;
            }

            this.lblSelectedSize.Text = alreadyInstalledSizeInMBytes.ToString();
        }
        #endregion Private helper functions

        #region Properties
        private FeatureTree FeatureTree
        {
            get { return this.featureTree; }
        }

        private long AlreadyInstalledSizeInBytes
        {
            get { return this.alreadyInstalledSizeInBytes; }
        }

        /// <summary>
        /// Updated by every click, so after the dialog closes it holds the last selection's size,
        /// without the additional disk sizes.
        /// </summary>
        public long CurrentInstallSizeInMBytes
        {
            get { return this.currentInstallSizeInMBytes; }
        }

        private long AdditionalSizeDiskInMBytes
        {
            get { return this.additionalSizeDiskInMBytes; }
        }

        private long AdditionalSizeSysDiskInMBytes
        {
            get { return this.additionalSizeSysDiskInMBytes; }
        }

        public bool InstallMode
        {
            get { return this.installMode; }
        }
        #endregion Properties

        // Forces the equal height calculation of all nodes, works with flat skins only.
        private void dxtlstFeatureTree_CalcNodeHeight(object sender, DevExpress.XtraTreeList.CalcNodeHeightEventArgs e)
        {
            // The first height the tree list reports is stored, and every node, the first
            // included, gets that height minus 2. For example, 18 becomes 16. While the reported
            // height is 0 nothing is stored or changed.
            if (this.initialNodeheight == 0)
            {
                this.initialNodeheight = e.NodeHeight;
            }

            if (this.initialNodeheight != 0)
            {
                e.NodeHeight = this.initialNodeheight - 2;
            }
        }

        #region Instance variables

        /// <summary>
        /// Current version of the defined product feature tree structure,
        /// </summary>
        FeatureTree featureTree;

        /// <summary>
        /// The already installed size in bytes.
        /// </summary>
        long alreadyInstalledSizeInBytes;

        /// <summary>
        /// The selected install size on disk in MBytes.
        /// </summary>
        long currentInstallSizeInMBytes;

        /// <summary>
        /// An additional size of disk space reserved for the users.
        /// </summary>
        long additionalSizeDiskInMBytes;

        /// <summary>
        /// An additional size of disk space reserved for the system.
        /// </summary>
        long additionalSizeSysDiskInMBytes;

        /// <summary>
        /// Install (true) or update (false) mode.
        /// </summary>
        bool installMode;

        /// <summary>
        /// The initial default height of the nodes.
        /// </summary>
        int initialNodeheight = 0;

        #endregion Instance variables
    }
}
