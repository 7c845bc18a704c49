using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using DataBase = torneTec.SetupGen.Bootstrapper.DataStores;
using Datastores = torneTec.SetupGen.Bootstrapper.Datastores;
using ErrorState = torneTec.SetupGen.Bootstrapper.ErrorStates.ErrorState;
using Logger = Tornetec.SetupGen.Logging.Logger;

namespace torneTec.SetupGen.Bootstrapper.UserInterface
{
    /// <summary>
    /// This class holds FeatureTreeNodes and generates them from Features.
    /// </summary>
    public class FeatureTree : ArrayList
    {
        /// <summary>
        /// Chooses which preset selection the constructor applies once all nodes exist and their
        /// sizes are known.
        /// </summary>
        public enum InitialSelectionState
        {
            SelectNothing,
            SelectAllTopLevel,
            CopySelectionStateFromFeature,
            SelectAllInstalledAndNewKeys,
            SelectCustom,
        }

        #region Members
        /// <summary>
        /// Featurestore in which the tree was created.
        /// This is needed for donkey work.
        /// </summary>
        private DataBase.Interfaces.IFeatureStore featureStore;

        private DataBase.Interfaces.IFeatureStore FeatureStore
        {
            get { return featureStore; }
            set { featureStore = value; }
        }

        #endregion Members

        #region Constructors

        /// <summary>
        /// Standard constructor that creates an empty featuretree and should not be used!
        /// </summary>
        private FeatureTree() { }

        /// <summary>
        /// Create the feature tree by copying the feature structure from the Feature store, creating
        /// one FeatureTreeNode per Feature. Each FeatureTreeNode will contain a directionary with
        /// explicit neighbour nodes that were created based on the feature neighbourhood. One or more
        /// root nodes (one per top-level Feature) are added to the tree.
        /// </summary>
        /// <param name="featureStore">FeatureStore containing the features.</param>
        public FeatureTree(DataBase.Interfaces.IFeatureStore featureStore, InitialSelectionState selectState, bool selectInvisible = false)
        {
            // Must be set before any selection step, because NodeClicked ends in
            // PropagateSelectionStateToFeatures, which resets and writes back through this store.
            FeatureStore = featureStore;

            // The tree is itself the node list, so it starts empty and a node's Index equals its
            // position in this list.
            ClearTreeNodeStructure();

            CreateTreeNodeStructure(featureStore, selectInvisible); // creates root or top-level and children nodes

            // Sizes are computed before any preset selection runs, so they reflect the feature
            // graph only and not the current selection.
            CalculateInstallSizeForNodes();

            // Any value not listed here leaves each node as AddFeatureNode set it, taken from
            // Feature.ToBeInstalled.
            switch (selectState)
            {
                case InitialSelectionState.SelectNothing:
                    ClearAllSelection();
                    break;
                case InitialSelectionState.SelectAllTopLevel:
                    SelectAllAccessibleNodes();
                    break;
                case InitialSelectionState.SelectCustom:
                    SelectCustomNodes();
                    break;
                case InitialSelectionState.CopySelectionStateFromFeature:
                    RestoreInstalledPackagesAsSelection();
                    break;
                case InitialSelectionState.SelectAllInstalledAndNewKeys:
                    SelectInstalledPackagesAsSelectionAndNewKeys();
                    break;
                default:
                    break;
            }
        }

        #endregion Constructors

        #region Generating the tree

        /// <summary>
        /// Clears the members of TreeNodes in the ArrayList <see cref="FeatureTree"/>.
        /// </summary>
        private void ClearTreeNodeStructure()
        {
            if (this != null)
            {
                this.Clear();
            }
        }

        /// <summary>
        /// Dynamically create the nodes for all features currently loaded into the system, taking into account
        /// the actual contents of the Feature store. It will only contain the features selected for installation.
        /// </summary>
        /// <param name="featureStore"></param>
        private void CreateTreeNodeStructure(DataBase.Interfaces.IFeatureStore featureStore, bool selectInvisible)
        {
            // Only top-level features become root nodes. Deeper nodes come from AddChildrenNodes,
            // and only for licensed roots.
            foreach (DataBase.Feature feature in featureStore.TopLevelFeatures)
            {
                FeatureTreeNode rootNode = null;

                if (feature.LicenseOk)
                {
                    // A licensed root whose package data forces it off (false) is hidden unless
                    // selectInvisible is set. A null value means no forcing.
                    if (feature.ForceByPackageData != null && feature.ForceByPackageData == false && !selectInvisible)
                    {
                        continue;
                    }
                    // A licensed root is added as not forced, so the user can toggle it directly
                    // if it has no required features.
                    rootNode = AddFeatureNode(feature, feature.Package.UIName, feature.Package.UIDescription, string.Empty, null, false);

                    AddChildrenNodes(rootNode, feature);
                }
                else
                {
                    // An unlicensed root appears only when forced on or when selectInvisible is
                    // set. It gets no children and cannot be selected, because isSelectable
                    // follows LicenseOk.
                    if ((feature.ForceByPackageData != null && feature.ForceByPackageData == true) || selectInvisible)
                    {
                        rootNode = AddFeatureNode(feature, feature.Package.UIName, feature.Package.UIDescription, string.Empty, null, true);
                    }
                }
            }
        }


        /// <summary>
        /// Iterates the Feature Tree, calculates the sum of size for all packages
        /// required and optional features are included
        /// </summary>
        private void CalculateInstallSizeForNodes()
        {
            // Collects each feature that owns at least one node, once even if it appears under
            // several parents. Its size is then shown on its own node and is not added to the
            // sizes of its ancestors.
            IList<DataBase.Feature> featureListWithNodes = new List<DataBase.Feature>();
            foreach (FeatureTreeNode featTreeNode in this)
            {
                DataBase.Feature currentFeature = featTreeNode.Feature;
                if (!featureListWithNodes.Contains(currentFeature))
                {
                    featureListWithNodes.Add(currentFeature);
                }
            }

            foreach (FeatureTreeNode featTreeNode in this)
            {
                DataBase.Feature feature = featTreeNode.Feature;
                long installSize = 0;

                // An unlicensed node always shows 0, even if its sub-features are licensed.
                if (feature.LicenseOk)
                {
                    installSize = feature.Size;

                    // Add other features that should get installed automatically using this feature.
                    // Required features are always installed. As with optional features there are more Features in the
                    // tree then one Featurenode. So it is necessary to iterate the tree and to add every single Feature
                    // which has not node in the tree.
                    installSize = SizeOfSubFeatures(feature, installSize, featureListWithNodes);
                }
                // Every node's size is stored, including nodes that are added more than once for
                // the same feature.
                featTreeNode.InstallSize = installSize;
            }
        }

        /// <summary>
        /// Iterates the Feature Tree, calculates the sum of size for all packages
        /// required and optional features are included
        /// </summary>
        private long SizeOfSubFeatures(DataBase.Feature feature,
                                       long installSize,
                                       IList<DataBase.Feature> featureListWithNodes)
        {
            List<DataBase.Feature> requiredAndOptionalFeatures = new List<DataBase.Feature>();
            requiredAndOptionalFeatures.AddRange(feature.RequiredFeatures);
            requiredAndOptionalFeatures.AddRange(feature.OptionalFeatures);

            foreach (DataBase.Feature subFeature in requiredAndOptionalFeatures)
            {
                if (!featureListWithNodes.Contains(subFeature) && subFeature.LicenseOk)
                {
                    installSize += subFeature.Size;
                    installSize = SizeOfSubFeatures(subFeature, installSize, featureListWithNodes);
                }
            }
            return installSize;
        }

        /// <summary>
        /// More recursions: will call AddChildrenNodes and AddFeature according
        /// to DevEx ChangedNodes.Add
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="parent"></param>
        private void AddChildrenNodes(FeatureTreeNode parentNode, DataBase.Feature parent)
        {
            FeatureTreeNode childNode;
            foreach (DataBase.Feature feature in parent.RequiredFeatures)
            {
                // Defaults to the parent, so the grandchildren of an unforced required feature are
                // placed under the parent node.
                childNode = parentNode;

                if (feature.ForceByPackageData != null && feature.ForceByPackageData == true)
                {
                    // Feature has a required package which tells us
                    // to force-enable that package regardless what really
                    // is required or optional. Force feature.
                    childNode = AddFeatureNode(feature, feature.Package.UIName, feature.Package.UIDescription, string.Empty, parentNode, true);
                }

                // Only the subtree of a licensed required feature is expanded. A forced node for
                // an unlicensed one is still added, but with no children.
                if (feature.LicenseOk)
                {
                    AddChildrenNodes(childNode, feature);
                }
            }

            foreach (DataBase.Feature optFeature in parent.OptionalFeatures)
            {
                FeatureTreeNode childOptNode = parentNode;

                if (optFeature.LicenseOk) // Licensed
                {
                    // A licensed optional feature gets a node unless its package data forces it
                    // off (false). A forced-off feature adds no node, so its children attach to
                    // the parent node instead.
                    if (optFeature.ForceByPackageData == null || optFeature.ForceByPackageData == true)
                    {
                        // Feature has not a required package which tells us
                        // to force-disable that package regardless what really
                        // is required or optional. Don't force this feature.
                        childOptNode = AddFeatureNode(optFeature, optFeature.Package.UIName, optFeature.Package.UIDescription, string.Empty, parentNode, false);
                    }
                    AddChildrenNodes(childOptNode, optFeature);
                }
                else
                {
                    // An unlicensed optional feature is shown only when forced on. It is added as
                    // forced and its subtree is not expanded.
                    if (optFeature.ForceByPackageData != null && optFeature.ForceByPackageData == true)
                    {
                        // Feature has a required package which tells us
                        // to force-enable that package regardless what really
                        // is required or optional. Force feature.
                        childOptNode = AddFeatureNode(optFeature, optFeature.Package.UIName, optFeature.Package.UIDescription, string.Empty, parentNode, true);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the DataBase.Feature "feature" as FeatureTreeNode in the ArrayList creating this FeatureTree.
        /// see method CreateTreeNodeStructure()
        /// </summary>
        /// <param name="feature"></param>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="note"></param>
        /// <param name="parent"></param>
        /// <param name="forced"></param>
        private FeatureTreeNode AddFeatureNode(DataBase.Feature feature, string name, string description, string note, FeatureTreeNode parent, bool forced)
        {
            // The node's index is its position in this list, and the parent's index is taken from
            // the parent node, or -1 for a root.
            int index = this.Count;
            int parentIndex = (parent != null) ? parent.Index : -1;
            // Only a feature with no required features gets this value. It is passed in the node's
            // automaticDeselect slot, so a feature with required features is never implicitly
            // deselected by UpdateUpperNodesDeselect.
            bool directlyClickable = feature.RequiredFeatures.Count == 0;

            // The node's DirectlyClickable is !forced, so forced nodes ignore NodeClicked. The
            // constructor also links the node into the parent's Children.
            FeatureTreeNode node = new FeatureTreeNode(feature, name, description, note, index, parentIndex, parent,
                                                       !forced, directlyClickable);
            // The initial selection mirrors the feature's current ToBeInstalled flag. An
            // unlicensed feature stays unselected, because the Selected setter refuses true.
            node.Selected = feature.ToBeInstalled;

            this.Add(node);

            return node;
        }

        #endregion Generating the tree

        #region Calculations

        /// <summary>
        /// Computes the install size for the currently selected packages
        /// combination of packages.
        /// </summary>
        /// <returns>Installation size in bytes</returns>
        public long ComputeCurrentInstallSize()
        {
            long installSize = 0;
            var packageDone = new List<DataBase.Feature>();

            var _ = DataBase.Globals.Features.SelectedPackageGuids;

            Logger.Instance.LogTraceMessage("Packages to be installed start");
            // this loop is necessary to calculate the InstallSize when a node's parent is not selected
            foreach (var package in FeatureStore.Features)
            {
                if ((package.ToBeInstalled) && (!packageDone.Contains(package)))
                {
                    installSize += package.Size;
                    packageDone.Add(package);
                }
            }

            return installSize;
        }

        #endregion Calculations

        #region Selection propagation

        /// <summary>
        /// Clears the selections of all nodes in the ArrayList <see cref="FeatureTree"/>.
        /// </summary>
        private void ClearAllSelection()
        {
            foreach (FeatureTreeNode featTreeNode in this)
            {
                featTreeNode.Selected = false;
            }
        }

        /// <summary>
        /// Selects all toplevel features.
        /// (If this node is clickable.)
        /// </summary>
        public void SelectAllAccessibleNodes()
        {
            // Starts from an empty selection, because NodeClicked toggles a node. Without this
            // reset, a root that was already selected would be deselected.
            ClearAllSelection();

            foreach (FeatureTreeNode featTreeNode in this)
            {
                // Only roots are clicked. Children follow through UpdateSubtree. Roots that are
                // forced or have required features are skipped by NodeClicked's guard.
                if (featTreeNode.getParent() == null)
                {
                    NodeClicked(featTreeNode);
                }
            }
        }

        /// <summary>
        /// Selects all custom feature nodes.
        /// ONLY USE NODES from release branches or legacy configuration branches (ENDPACK17).
        /// From dev branches, custom features should be selected via GUI_Preselect action (SetupConfigData.xml)
        /// by using the feature selection input list.
        ///  Details:
        ///    - Uses node paths given by unattended XML file
        ///    - read of BsUnattededData is static (bad, but it's working as is).
        ///    - The node paths are sorted before they are selected.
        ///      Just because a list of node paths is given, it is not guaranteed
        ///      that the tree nodes can be selected in the same order! Example: Imagine two
        ///      custom node paths: A\B and A\B\C have to be selected. Since B is a child of A,
        ///      it is not enaugh to select B first. You may also select C if you want to!
        ///      So it is fact that other selections may trigger other tree nodes to got
        ///      selected as well. Normally this should not be a big issue, since Silent parameters
        ///      are used for sub-packages only, but if you use several SILENT nodes, you have to check data.
        ///    - You have to ensure that ALL nodes you want to select are available.
        ///    - Nodes that should not be visible by default because the Feature package is flagged as hidden
        ///      so it would normally not show up in tree, e.g. VCRedist2019 -32bit Package, use a ParentFeatureName-Node to show it in the GUI
        /// </summary>
        public void SelectCustomNodes()
        {
            Logger.Instance.LogTraceMessage("Selecting custom nodes from unattended xml");

            var success = true;
            var custom = new List<string>();


            Logger.Instance.LogTraceMessage("Collecting features");

            // Input problems only set success to false. A single empty entry stops collection and
            // cancels the whole selection, leaving the tree as the constructor built it.
            if (null == Datastores.BsUnattededData.BsInput)
            {
                Logger.Instance.LogErrorMessage("BsUnattededData.BsInput is null!");
                success = false;
            }
            else if (null != Datastores.BsUnattededData.BsInput.Features)
            {
                try
                {
                    foreach (var features in Datastores.BsUnattededData.BsInput.Features)
                    {
                        if (!string.IsNullOrEmpty(features))
                        {
                            Logger.Instance.LogTraceMessage("Add Feature UniqueName from unattended XML to select: <{0}>", features);
                            custom.Add(features);
                        }
                        else
                        {
                            Logger.Instance.LogErrorMessage("Empty Feature UniqueName found in unattended XML to select!");
                            success = false;
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.LogErrorMessage(ex.Message);
                    success = false;
                }
            }
            else
            {
                Logger.Instance.LogErrorMessage("BsUnattededData.BsInput.Features is null!");
                success = false;
            }


            if (success)
            {
                try
                {
                    Logger.Instance.LogTraceMessage("preparing selection");

                    // Selection starts from nothing, so only the listed paths and what they pull
                    // in end up selected.
                    ClearAllSelection();
                    // Sorting places a parent path such as A\B before A\B\C. The parent is
                    // selected first, which already selects its subtree, so the deeper path then
                    // reports that it is already selected.
                    custom.Sort();

                    foreach (string nodePath in custom)
                    {
                        Logger.Instance.LogTraceMessage("CustomFeatureTreeSelection: ----------- Preparing selection of: <{0}> -----------", nodePath);
                        // A failing path does not stop the loop. Later paths are still tried, and
                        // the run is then marked as failed below.
                        if (!SelectVisibleNodeByPackageName(nodePath))
                        {
                            Logger.Instance.LogErrorMessage("CustomFeatureTreeSelection: Node path not selected: <{0}>.", nodePath);
                            ErrorState.InternalBSActionStoreErrorLevel_5 = -10000;
                            success = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // big mistake: check data
                    Logger.Instance.LogErrorException(ex);
                    Logger.Instance.LogErrorMessage(ex.StackTrace);
                }
            }

            // Any failure, whether in the input or in a path, marks the custom selection as failed
            // and sets the error level. Whatever nodes were already selected remain selected.
            if (!success)
            {
                Logger.Instance.LogErrorMessage("Error in CustomFeatureTreeSelection. One or more nodes could not be selected! Check configuration data.");

                // well, we manipulated status data, but will using status data may permit us to stop gui mode with no further progress. So check silent mode as well
                Datastores.CustomFeatureTreeSelection.CustumSelectionSucceeded = false;
                ErrorState.GuiMsiErrorLevel_6 = -100000;
            }
        }

        /// <summary>
        /// The path is a backslash-separated list of Package.Name values, from a root node down to
        /// the node to select, for example A\B\C. Matching is case-sensitive through string.Equals.
        /// It returns true if the target ends up selected, including when it was already selected.
        /// </summary>
        private bool SelectVisibleNodeByPackageName(string nodePath)
        {
            if (string.IsNullOrEmpty(nodePath))
            {
                Logger.Instance.LogErrorMessage("Empty parameters are not allowed!");
                ErrorState.GuiMsiErrorLevel_6 = -100000;
                return false;
            }

            // A leading or trailing backslash would produce an empty first or last element, which
            // the whitespace check below would reject anyway. This check gives a clearer message.
            if (nodePath.StartsWith(@"\") || nodePath.EndsWith(@"\"))
            {
                Logger.Instance.LogErrorMessage(@"Leading or trailing backslashes are not allowed!");
                ErrorState.GuiMsiErrorLevel_6 = -100000;
                return false;
            }

            string[] delimStr = new string[] { @"\" };
            string[] nodePathElements = nodePath.Split(delimStr, StringSplitOptions.None);

            if (nodePathElements.Length == 0)
            {
                // should never happen - there is at least one entry when executing string.Split
                Logger.Instance.LogErrorMessage("CustomFeatureTreeSelection: Empty configuration block!");
                ErrorState.GuiMsiErrorLevel_6 = -100000;
                return false;
            }

            // no white space fields allowed, to get a clear and final error message during Buidl setup in Nant (XML validation)
            if (nodePathElements.Any(string.IsNullOrWhiteSpace))
            {
                Logger.Instance.LogErrorMessage("Node Path is invalid, empty or whitespace-only node names are not allowed: <{0}>",
                    nodePath);
                ErrorState.GuiMsiErrorLevel_6 = -100000;
                return false;
            }

            string rootNodeName = nodePathElements.First();
            string selectedNodeName = nodePathElements.Last();

            if (string.IsNullOrWhiteSpace(selectedNodeName))
            {
                Logger.Instance.LogErrorMessage("CustomFeatureTreeSelection: Cannot get last node Feature.Package.Name! Check configuration file.");
                ErrorState.GuiMsiErrorLevel_6 = -100000;
                return false;
            }

            // ok, go and select this node!
            // select via root node (Feature.Package.Name)
            foreach (FeatureTreeNode currentRootNode in this)
            {
                // look for root node
                if ((currentRootNode.getParent() == null)
                    && (currentRootNode.Feature.Package.Name.Equals(rootNodeName)))
                {
                    // A single-element path targets the root itself.
                    if (1 == nodePathElements.Count())
                    {
                        // if the lenght of the node path after split is equal to one, we try to select the root node
                        if (!currentRootNode.Selected)
                        {
                            // The explicit select ignores DirectlyClickable, so forced roots and
                            // roots with required features can also be selected. An unlicensed
                            // root stays unselected and ends up in the failure branch.
                            NodeClickedSelectExplicit(currentRootNode);
                            if (currentRootNode.Selected)
                            {
                                Logger.Instance.LogTraceMessage("CustomFeatureTreeSelection: Root Node (Feature.Package.Name) successfully selected: <{0}>. (Full node Path: <{1}>)",
                                    new object[] { currentRootNode.Feature.Package.Name, nodePath });
                                return true;
                            }

                            Logger.Instance.LogErrorMessage("CustomFeatureTreeSelection: FAILED to select Root Node (Feature.Package.Name) - mayabe not allowed): <{0}>. (Full node path: <{1}>)",
                                new object[] { currentRootNode.Feature.Package.Name, nodePath });
                            ErrorState.GuiMsiErrorLevel_6 = -100000;
                            return false;
                        }

                        Logger.Instance.LogTraceMessage("CustomFeatureTreeSelection: Root Node (Feature.Package.Name) is already selected: <{0}>. (Full node path: <{1}>)",
                            new object[] { currentRootNode.Feature.Package.Name, nodePath });
                        return true;
                    }

                    FeatureTreeNode currentNode = currentRootNode;
                    List<string> remainingParts = new List<string>();
                    remainingParts.AddRange(nodePathElements);
                    remainingParts.RemoveAt(0);

                    // root node matches, travel deeper into the tree!
                    foreach (var curPart in remainingParts)
                    {
                        // The lookup returns the parent itself when no child matches. A child is
                        // therefore treated as missing whenever the returned node's name equals
                        // the current node's name, and this also happens when a child has the same
                        // package name as its parent.
                        FeatureTreeNode childNode = GetChildNodeByPackageName(currentNode, curPart);

                        if (childNode.Feature.Package.Name.Equals(currentNode.Feature.Package.Name))
                        {
                            // default case: node not found
                            Logger.Instance.LogErrorMessage("CustomFeatureTreeSelection: ParentNode: <{0}> has no child node with name: <{1}>!",
                                new object[] { childNode.Feature.Package.Name, curPart });
                            Logger.Instance.LogErrorMessage("Possible Reasons:");
                            Logger.Instance.LogErrorMessage("- Feature is invisible");
                            Logger.Instance.LogErrorMessage("- Typo error: check exact name");
                            Logger.Instance.LogErrorMessage("- Feature does not exist");

                            ErrorState.GuiMsiErrorLevel_6 = -100000;
                            return false;
                        }

                        currentNode = childNode;
                    }
                    if (currentNode.Selected)
                    {
                        Logger.Instance.LogTraceMessage("CustomFeatureTreeSelection: Node is already selected: <{0}>. (Full node path: <{1}>)",
                            new object[] { currentNode.Feature.Package.Name, nodePath });
                        return true;
                    }

                    // if end of path is reached, select this node!
                    NodeClickedSelectExplicit(currentNode);
                    if (currentNode.Selected)
                    {
                        Logger.Instance.LogTraceMessage("CustomFeatureTreeSelection: Node successfully selected: <{0}>. (Full node path: <{1}>)",
                            new object[] { currentNode.Feature.Package.Name, nodePath });
                        return true;
                    }

                    Logger.Instance.LogErrorMessage("CustomFeatureTreeSelection: FAILED to select Node (myabe not allowed): <{0}>. (Full node path: <{1}>)",
                        new object[] { currentNode.Feature.Package.Name, nodePath });
                    ErrorState.GuiMsiErrorLevel_6 = -100000;
                    return false;
                }
            }

            Logger.Instance.LogErrorMessage("CustomFeatureTreeSelection: Node not found: <{0}>",
                nodePath);
            ErrorState.GuiMsiErrorLevel_6 = -100000;
            return false;
        }

        private FeatureTreeNode GetChildNodeByPackageName(FeatureTreeNode curParentNode, string curPart)
        {
            if (string.IsNullOrEmpty(curPart))
            {
                // should never happen
                Logger.Instance.LogTraceMessage("Empty part. Return parent node instead.");
                return curParentNode;
            }

            // The first child with an exactly matching Package.Name wins. Later children with the
            // same name are never reached.
            foreach (FeatureTreeNode curChildNode in curParentNode.Children.Where((curChildNode) => curChildNode.Feature.Package.Name.Equals(curPart)))
            {
                // only the node with the same Name will be found! There should be one!
                Logger.Instance.LogTraceMessage("CustomFeatureTreeDeSelection: Node (Feature.Package.Name) found: <{0}>",
                    curChildNode.Feature.Package.Name);
                return curChildNode;
            }

            // node not found
            Logger.Instance.LogTraceMessage("No corresponding child node found. Return parent node instead.");
            return curParentNode;
        }

        /// <summary>
        /// Restores the previous install, then clicks every licensed node that is still unselected.
        /// Because NodeClicked toggles and cascades, a node that is already selected by an earlier
        /// click in this loop is skipped by the Selected check.
        /// </summary>
        public void SelectInstalledPackagesAsSelectionAndNewKeys()
        {
            RestoreInstalledPackagesAsSelection();

            foreach (FeatureTreeNode nodeToCheck in this)
            {
                if (!nodeToCheck.Selected && nodeToCheck.Feature.LicenseOk)
                {
                    NodeClicked(nodeToCheck);
                }
            }
        }

        /// <summary>
        /// Selects all packages installed previously and all its parents
        /// (if possible). Thus it recreates a previously made selection.
        /// </summary>
        public void RestoreInstalledPackagesAsSelection()
        {
            foreach (FeatureTreeNode node in this)
            {
                // Only roots with an installed feature that are not yet selected are clicked. The
                // click selects the whole subtree, and DeselectChildrenIfNecessary then walks it
                // against the installed state.
                if (node.getParent() == null && node.Feature.ToBeInstalled && !node.Selected)
                {
                    NodeClicked(node);
                    DeselectChildrenIfNecessary(node);
                }
            }
        }

        private void DeselectChildrenIfNecessary(FeatureTreeNode node)
        {

            // The walk goes down only through children whose feature is still to be installed.
            IEnumerator<FeatureTreeNode> enumChildren = node.enumOfChildren();
            while (enumChildren.MoveNext())
            {
                FeatureTreeNode childNode = enumChildren.Current;

                var name = childNode.Feature.Package.UIName;

                if (!childNode.Feature.ToBeInstalled)
                {
                    if (childNode.Selected)
                    {
                        NodeClicked(childNode);
                    }
                }
                else
                {
                    DeselectChildrenIfNecessary(childNode);
                }
            }
        }

        /// <summary>
        /// Select a TreeNode using a mouse click.
        /// This change Selected-State of the FeatureTreeNode itself, his children and additional propagates
        /// the select state changes to that feature's parents.
        /// </summary>
        /// <param name="clickedNode">Current TreeNode which is clicked and will change select state</param>
        public void NodeClicked(FeatureTreeNode clickedNode)
        {
            // Only licensed nodes that are directly clickable toggle. Any other node is left
            // unchanged, and nothing is propagated to the features.
            if (clickedNode.isSelectable && clickedNode.DirectlyClickable)
            {
                clickedNode.Selected = !clickedNode.Selected;

                // Selecting pulls in the ancestors and their required children. Deselecting clears
                // only those ancestors that allow automatic deselect and have no selected child
                // left.
                if (clickedNode.Selected)
                {
                    UpdateUpperNodesSelect(clickedNode);
                }
                else
                {
                    UpdateUpperNodesDeselect(clickedNode);
                }

                // The subtree runs after the ancestors, so the clicked node's children take its
                // new state last.
                UpdateSubtree(clickedNode, clickedNode.Selected);

                // Every click rewrites the ToBeInstalled flags of all features in the store.
                PropagateSelectionStateToFeatures(); // Create a list of feature nodes from FeatureTreeNodes that are to be installed.
            }
        }

        /// <summary>
        /// Selects unconditionally, skipping the toggle and the DirectlyClickable check. An
        /// unlicensed node stays unselected because the Selected setter refuses true.
        /// </summary>
        public void NodeClickedSelectExplicit(FeatureTreeNode clickedNode)
        {
            clickedNode.Selected = true;

            UpdateUpperNodesSelect(clickedNode);
            UpdateSubtree(clickedNode, clickedNode.Selected);

            PropagateSelectionStateToFeatures(); // Create a list of feature nodes from FeatureTreeNodes that are to be installed.
        }

        /// <summary>
        /// Change the select state of the children of the clicked FeatureTreeNode. If the select state is selected
        /// ALL children are selected, otherwise ALL children select state is deselected. But this method does NOT
        /// change the select state of clicked node!
        /// </summary>
        /// <param name="clickedNode">Current TreeNode which is clicked and will change select state</param>
        /// <param name="selected">true = all child nodes will be selected; false = all child nodes deselected.</param>
        private void UpdateSubtree(FeatureTreeNode clickedNode, bool selected)
        {
            IEnumerator<FeatureTreeNode> enumChildren = clickedNode.enumOfChildren();

            while (enumChildren.MoveNext())
            {
                FeatureTreeNode childNode = enumChildren.Current;

                // An unlicensed child is skipped together with its whole subtree.
                if (childNode.isSelectable)
                {
                    childNode.Selected = selected;

                    UpdateSubtree(childNode, selected);
                }
            }
        }

        /// <summary>
        /// This method changes the node state of the FeatureTreeNodes by using an update queue.
        /// 
        /// This method changes the select state of all FeatureTreeNodes for installing required
        /// features, the parent nodes and additional the required childrens.
        /// </summary>
        /// <param name="clickedNode">Current TreeNode which is clicked and will change select state</param>
        private void UpdateUpperNodesSelect(FeatureTreeNode clickedNode)
        {
            // For each ancestor that gets selected, its required children are selected too, and
            // then their required children, through this queue.
            Queue<FeatureTreeNode> queuedNodes = new Queue<FeatureTreeNode>();

            // Get the clicked node's parent.
            FeatureTreeNode parentNode = clickedNode.getParent();

            // select parent nodes one by one and preselect their required children
            while (parentNode != null)
            {
                // if already selected, there maybe already set parent and children nodes, but parents able to installing may be not selected -> bug nr. 616
                if (parentNode.isSelectable)
                {
                    // if no selected, the parent node has to selected
                    parentNode.Selected = true;
                    queuedNodes.Enqueue(parentNode);

                    parentNode = parentNode.getParent();
                }
                else
                {
                    parentNode = null;
                }

                // process update queue
                while (queuedNodes.Count != 0)
                {
                    FeatureTreeNode node = queuedNodes.Dequeue();

                    foreach (FeatureTreeNode childNode in node.Children)
                    {
                        // if node is selectable: implicit selection
                        if (node.Feature.RequiredFeatures.Contains(childNode.Feature) && childNode.isSelectable)
                        {
                            childNode.Selected = true;

                            queuedNodes.Enqueue(childNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This method changes the node state of the FeatureTreeNodes by using explicit
        /// recursive checks for possible parents.
        /// </summary>
        /// <param name="clickedNode">Current TreeNode which is clicked and will change select state</param>
        private void UpdateUpperNodesDeselect(FeatureTreeNode clickedNode)
        {
            FeatureTreeNode parentNode = clickedNode.getParent();

            while (parentNode != null)
            {
                // The walk stops at the first ancestor that is unselectable, has automatic
                // deselect switched off, or is already unselected.
                if (parentNode.isSelectable && parentNode.AutomaticDeselect && parentNode.Selected)
                {
                    // Implicit deselect of parent node
                    // only if all childNodes are deselected

                    bool childSelected = false;

                    // The loop stops at the first selected child. The condition is checked before
                    // MoveNext, so the last child's state is still read.
                    for (IEnumerator<FeatureTreeNode> childrenEnum = parentNode.enumOfChildren();
                        (!childSelected && childrenEnum.MoveNext());
                        childSelected = childrenEnum.Current.Selected)
                    {
                        // Empty Loop
                    }

                    if (!childSelected)
                    {
                        // All children deselected: deselect parent  
                        parentNode.Selected = false;
                        parentNode = parentNode.getParent(); // walk upstairs the tree
                        // check if parent can be implicitly deselected, too.
                    }
                    else
                    {
                        // if at least one node is still selected => stop walking the tree
                        parentNode = null;
                    }
                }
                else
                {
                    // stop walking the tree
                    parentNode = null;
                }
            }
        }

        /// <summary>
        /// After: a change in a FeatureTreeNode
        /// Can be called by an action that propagates the selection state
        /// </summary>
        public void PropagateSelectionStateToFeatures()
        {
            // reset "toBeInstalled" for all features
            var featureStore = FeatureStore;
            featureStore.resetToBeInstalled();

            // necessary to avoid wrongly added new features
            IList<DataBase.Feature> featureListWithNodes = new List<DataBase.Feature>();
            foreach (FeatureTreeNode featTreeNode in this)
            {
                if (featTreeNode.Feature != null)
                {
                    DataBase.Feature currentFeature = featTreeNode.Feature;

                    // do Not add if the feature is already in the list, this can only happen if
                    // a feature is in the tree more than once
                    if (!featureListWithNodes.Contains(currentFeature))
                    {
                        Logger.Instance.LogTraceMessage("Adding FeatureTreeNode with Feature: \"{0}\".", featTreeNode.Name);
                        featureListWithNodes.Add(currentFeature);
                    }
                    else
                    {
                        Logger.Instance.LogTraceMessage("Skipping FeatureTreeNode without Feature: \"{0}\".", featTreeNode.Name);
                    }
                }
            }

            // Every selected node is processed, not only roots. An unselected node can still have
            // its feature marked when a selected node requires it.
            foreach (FeatureTreeNode rootNode in this)
            {
                if (rootNode.Selected)
                {
                    DataBase.Feature feature = rootNode.Feature;

                    // The feature is marked even if unlicensed, but the Selected setter already
                    // keeps unlicensed nodes unselected.
                    feature.ToBeInstalled = true;

                    MarkFeatureAsToBeInstalled(feature, featureListWithNodes);
                }
            }

            featureStore.setNewSelectionState();
        }

        private void MarkFeatureAsToBeInstalled(DataBase.Feature feature,
                                                IList<DataBase.Feature> featureListWithNodes)
        {
            #region Required features
            // Licensed required features are always installed, whether or not they have a node,
            // and recursively through their own requirements.
            foreach (DataBase.Feature feat in feature.RequiredFeatures)
            {
                if (feat.LicenseOk)
                {
                    feat.ToBeInstalled = true;

                    MarkFeatureAsToBeInstalled(feat, featureListWithNodes);
                }
            }
            #endregion

            #region Optional features
            // Check subpackage without any TreeNodes and add it to the list of packages to be installed
            foreach (DataBase.Feature feat in feature.OptionalFeatures)
            {
                // An optional feature is pulled in only when it is forced off in the tree, has no
                // node and is licensed. Optional features that have a node follow their own node's
                // selection.
                if (feat.ForceByPackageData != null
                    && feat.ForceByPackageData == false
                    && !featureListWithNodes.Contains(feat)
                    && feat.LicenseOk)
                {
                    feat.ToBeInstalled = true;

                    MarkFeatureAsToBeInstalled(feat, featureListWithNodes);
                }
            }
            #endregion
        }

#endregion Selection propagation
    }
}
