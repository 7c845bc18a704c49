/*
 * The scripted UI actions: the CT_BS_Action rows flagged UI name one of these by their Executable
 * column, and ActionStore runs it through Actions[Executable].ShowWithArgs. Each action returns
 * the page result (Next, Back, Skip, Cancel) and a result string: for the feature tree pages the
 * feature state (FeatureStore.TreeStateToString), for all others "SetProperty" lines that
 * ActionIO.InterpretCommandOutput applies. While _BsNoGui is "1" no window is shown: the answers
 * come from the --load input (BsUnattededData), the installed instances and _BS_INSTANCE_ID.
 * GetInstallPathDialog and AskMsiSearchPathDialog have no form: they answer from the properties.
 */
namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    using System;
    using System.Collections.Generic;
    using torneTec.SetupGen.Bootstrapper.Datastores;
    using torneTec.SetupGen.Bootstrapper.ErrorStates;
    using torneTec.SetupGen.Bootstrapper.UserInterface;
    using torneTec.SetupGen.Bootstrapper.UserInterface.Forms;
    using torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources;
    using torneTec.SetupGen.Helpers;
    using torneTec.SetupGen.Helpers.Arp;
    using Tornetec.SetupGen.Logging;

    /// <summary>
    /// The UI actions identified by action name.
    /// </summary>
    public class UIActionStore
    {
        private const string AskRunExternalProgamDialogName = "AskRunExternalProgamDialog";

        private readonly IDictionary<string, UIAction> m_Actions = new Dictionary<string, UIAction>();

        /// <summary>
        /// Gets the UI actions by the name used in the Executable column of CT_BS_Action.
        /// </summary>
        public IDictionary<string, UIAction> Actions
        {
            get { return m_Actions; }
        }

        public UIActionStore()
        {
            AddAction(Constants.FeatureTreeSelectionDialogName, ShowFeatureTreeSelectionDialog);
            AddAction(Constants.NoFeatureTreeSelectionDialogName, ShowNoFeatureTreeSelectionDialog);
            AddAction(Constants.ModifyRepairOrUninstallDialogName, ShowModifyRepairOrUninstallDialog);
            AddAction(Constants.SelectProductInstanceToModifyDialogName, ShowSelectProductInstanceToModifyDialog);
            AddAction(Constants.SelectProductInstanceToInstallDialogName, ShowSelectProductInstanceToInstallDialog);
            AddAction(AskRunExternalProgamDialogName, ShowAskRunExternalProgamDialog);
            AddAction(Constants.GetInstallPathDialogName, ShowGetInstallPathDialog);
            AddAction(Constants.AskMsiSearchPathDialogName, ShowAskMsiSearchPathDialog);
        }

        private void AddAction(string name, UIAction.ShowUIDialogWithArgsMethod showMethod)
        {
            m_Actions.Add(name, new UIAction(name, true, true, true, new object[0], showMethod));
        }

        private static bool NoGui
        {
            get { return "1" == Globals.Properties.GetProperty("_BsNoGui"); }
        }

        /// <summary>
        /// A result line as ActionIO.InterpretCommandOutput reads it.
        /// </summary>
        private static string SetPropertyLine(string name, string value)
        {
            return Constants.SetpropertyCommandName + " " + name + "=\"" + value + "\"" + Environment.NewLine;
        }

        #region Feature selection

        private static UIAction.UIActionResult ShowFeatureTreeSelectionDialog(out string uiResult, object[] args)
        {
            return SelectFeatures(out uiResult, !NoGui);
        }

        private static UIAction.UIActionResult ShowNoFeatureTreeSelectionDialog(out string uiResult, object[] args)
        {
            return SelectFeatures(out uiResult, false);
        }

        /// <summary>
        /// Builds the feature tree (all features when _BsTreeStateAll is "1", the feature paths of
        /// the --load input when loaded, else the features' current state), lets the user change it
        /// when a dialog is shown, and writes the selection into the features.
        /// </summary>
        private static UIAction.UIActionResult SelectFeatures(out string uiResult, bool showDialog)
        {
            uiResult = string.Empty;
            bool installMode = "1" == Globals.Properties.GetProperty("_BsInstall");

            FeatureTree.InitialSelectionState selectState = FeatureTree.InitialSelectionState.CopySelectionStateFromFeature;
            if ("1" == Globals.Properties.GetProperty("_BsTreeStateAll"))
            {
                selectState = FeatureTree.InitialSelectionState.SelectAllTopLevel;
            }
            else if (BsUnattededData.IsInitialized)
            {
                selectState = FeatureTree.InitialSelectionState.SelectCustom;
            }
            Logger.Instance.LogTraceMessage("Feature tree selection: {0}.", selectState);
            FeatureTree featureTree = new FeatureTree(Globals.Features, selectState);

            if (!CustomFeatureTreeSelection.CustumSelectionSucceeded)
            {
                Logger.Instance.LogErrorMessage("The features of the configuration file could not be selected.");
                return UIAction.UIActionResult.Cancel;
            }

            UIAction.UIActionResult result = UIAction.UIActionResult.Next;
            if (showDialog)
            {
                long addDiskCost = installMode ? Helpers.GetAdditionalDiskCost("AddDiskCost") : 0;
                long addSysDiskCost = installMode ? Helpers.GetAdditionalDiskCost("AddSysDiskCost") : 0;
                using (FeatureTreeSelectionDialog dialog = new FeatureTreeSelectionDialog(featureTree, installMode, Globals.AlreadyInstalledSize, addDiskCost, addSysDiskCost))
                {
                    result = UIAction.ShowUIDialogWithStdSize(dialog);
                }
            }
            else
            {
                featureTree.PropagateSelectionStateToFeatures();
            }

            if (UIAction.UIActionResult.Next == result)
            {
                uiResult = Globals.Features.TreeStateToString();
            }
            return result;
        }

        #endregion Feature selection

        #region Maintenance

        /// <summary>
        /// Modify, repair or uninstall: preset from the running mode, result in ModifyRepairOrUninstall.
        /// </summary>
        private static UIAction.UIActionResult ShowModifyRepairOrUninstallDialog(out string uiResult, object[] args)
        {
            string choice = "Modify";
            if ("1" == Globals.Properties.GetProperty("_BsRepair"))
            {
                choice = "Repair";
            }
            else if ("1" == Globals.Properties.GetProperty("_BsUninstall"))
            {
                choice = "Uninstall";
            }

            UIAction.UIActionResult result = UIAction.UIActionResult.Next;
            if (!NoGui)
            {
                using (ModifyRepairOrUninstallDialog dialog = new ModifyRepairOrUninstallDialog())
                {
                    dialog.radRepair.Checked = "Repair" == choice;
                    dialog.radUninstall.Checked = "Uninstall" == choice;
                    result = UIAction.ShowUIDialogWithStdSize(dialog);
                    choice = dialog.radRepair.Checked ? "Repair" : (dialog.radUninstall.Checked ? "Uninstall" : "Modify");
                }
            }

            uiResult = SetPropertyLine("ModifyRepairOrUninstall", choice);
            return result;
        }

        #endregion Maintenance

        #region Product instances

        private static UIAction.UIActionResult ShowSelectProductInstanceToInstallDialog(out string uiResult, object[] args)
        {
            return SelectProductInstance(out uiResult, true);
        }

        private static UIAction.UIActionResult ShowSelectProductInstanceToModifyDialog(out string uiResult, object[] args)
        {
            return SelectProductInstance(out uiResult, false);
        }

        /// <summary>
        /// The instance is the last hex digit of the product codes: _BS_INSTANCE_ID of the --load
        /// input, else that of MAINPRODUCTCODE. Choosing another instance than MAINPRODUCTCODE's
        /// switches the setup to it; a new instance must not be installed yet, one to modify must be.
        /// </summary>
        private static UIAction.UIActionResult SelectProductInstance(out string uiResult, bool newInstance)
        {
            uiResult = string.Empty;
            string mainProductCode = Globals.Properties.GetProperty("MAINPRODUCTCODE");
            string instanceId = Globals.Properties.GetProperty("_BS_INSTANCE_ID");
            if (string.IsNullOrEmpty(instanceId))
            {
                instanceId = InstanceGuids.GetLastDigit(mainProductCode).ToString();
            }

            UIAction.UIActionResult result = UIAction.UIActionResult.Next;
            if (!NoGui)
            {
                using (SelectProductInstanceToModifyDialog dialog = new SelectProductInstanceToModifyDialog())
                {
                    dialog.lblHeaderTitle.Text = newInstance ? Resources.ShowSelectProductInstanceToInstallDialog_HeaderTitle : Resources.ShowSelectProductInstanceToModifyDialog_HeaderTitle;
                    dialog.lblHeaderText.Text = newInstance ? Resources.ShowSelectProductInstanceToInstallDialog_HeaderText : Resources.ShowSelectProductInstanceToModifyDialog_HeaderText;
                    for (int i = 0; i < dialog.radGrpInstances.Properties.Items.Count; i++)
                    {
                        string instanceCode = InstanceGuids.ReplaceLastDigit(mainProductCode, i.ToString("X")[0]);
                        dialog.radGrpInstances.Properties.Items[i].Enabled = newInstance != new ArpMainEntry(instanceCode).IsActiveInstance;
                    }
                    foreach (ArpMainEntry installedInstance in InstanceStore.InstalledInstances)
                    {
                        dialog.listViewInstances.Items.Add(installedInstance.InstallLocation);
                    }
                    dialog.radGrpInstances.SelectedIndex = Convert.ToInt32(instanceId, 16);

                    result = UIAction.ShowUIDialogWithStdSize(dialog);
                    if (0 <= dialog.radGrpInstances.SelectedIndex)
                    {
                        instanceId = dialog.radGrpInstances.SelectedIndex.ToString("X");
                    }
                }
            }
            if (UIAction.UIActionResult.Next != result)
            {
                return result;
            }

            string chosenProductCode = InstanceGuids.ReplaceLastDigit(mainProductCode, instanceId[0]);
            if (chosenProductCode != mainProductCode)
            {
                if (newInstance == new ArpMainEntry(chosenProductCode).IsActiveInstance)
                {
                    Logger.Instance.LogErrorMessage(newInstance ? "Product instance {0} ({1}) is already installed." : "Product instance {0} ({1}) is not installed.",
                                                    instanceId, chosenProductCode);
                    ErrorState.GuiMsiErrorLevel_6 = -100000;
                    return UIAction.UIActionResult.Cancel;
                }
                UseProductInstance(chosenProductCode);
            }

            uiResult = SetPropertyLine("_BS_INSTANCE_ID", instanceId);
            return result;
        }

        /// <summary>
        /// Makes the instance the one this setup works on: MAINPRODUCTCODE and the data read for it
        /// (install: the packages, the --load input, the installed bootstrapper path and INSTANCE;
        /// maintenance: its saved state).
        /// </summary>
        private static void UseProductInstance(string instanceProductCode)
        {
            Logger.Instance.LogInfoMessage("Switching to product instance \"{0}\".", instanceProductCode);
            Globals.Properties.AddProperty("MAINPRODUCTCODE", instanceProductCode);
            Globals.Properties.AddProperty("CLEANMAINPRODUCTCODE", instanceProductCode.Trim('{', '}').ToUpper());
            Globals.ClearInstanceInfos();

            if ("1" == Globals.Properties.GetProperty("_BsInstall"))
            {
                Bootstrapper.ExtractMsiFileInfoToGlobals();
                if (BsUnattededData.IsInitialized)
                {
                    BsUnattededData.SetActionResultsFromXml();
                }
                Globals.Properties.AddProperty("InstalledBootstrapperPath", VariablePattern.ReplaceVariables("[%CommonProgramFiles]\\torneTec\\Setup\\[MAINPRODUCTCODE]\\Bootstrapper\\"));
                Globals.Properties.AddProperty("INSTANCE", Helpers.GetDSActualInstanceName());
            }
            else
            {
                Globals.LoadGlobalSettings(instanceProductCode);
            }
        }

        #endregion Product instances

        #region Other pages

        /// <summary>
        /// Whether a program is started at the end: _BsLaunchExternalProgram "1" or "0".
        /// </summary>
        private static UIAction.UIActionResult ShowAskRunExternalProgamDialog(out string uiResult, object[] args)
        {
            bool launch = "1" == Globals.Properties.GetProperty("_BsLaunchExternalProgram");

            UIAction.UIActionResult result = UIAction.UIActionResult.Next;
            if (!NoGui)
            {
                using (AskRunExternalProgamDialog dialog = new AskRunExternalProgamDialog())
                {
                    dialog.checkBoxStartPrgram.Checked = launch;
                    result = UIAction.ShowUIDialogWithStdSize(dialog);
                    launch = dialog.checkBoxStartPrgram.Checked;
                }
            }

            uiResult = SetPropertyLine("_BsLaunchExternalProgram", launch ? "1" : "0");
            return result;
        }

        /// <summary>
        /// The installation folder DSTARGETDIR; the default folder when none is given.
        /// </summary>
        private static UIAction.UIActionResult ShowGetInstallPathDialog(out string uiResult, object[] args)
        {
            string installPath = Globals.Properties.GetProperty("DSTARGETDIR");
            if (string.IsNullOrEmpty(installPath))
            {
                installPath = VariablePattern.ReplaceVariables(Constants.GetInstallPathDialogDefaultPath);
            }

            uiResult = SetPropertyLine("DSTARGETDIR", installPath);
            return UIAction.UIActionResult.Next;
        }

        /// <summary>
        /// The folder of the MSI packages, MsiSearchPath (from --msisearchpath).
        /// </summary>
        private static UIAction.UIActionResult ShowAskMsiSearchPathDialog(out string uiResult, object[] args)
        {
            uiResult = SetPropertyLine("MsiSearchPath", Globals.Properties.GetProperty("MsiSearchPath"));
            return UIAction.UIActionResult.Next;
        }

        #endregion Other pages
    }
}
