/*
 * Runs each bootstrapper UI page end to end. Install writes an MSI with one UI action onto fresh
 * media, loads it into the static Globals, switches to install mode without GUI and can load a
 * --load input that sets an instance and feature paths. RunPreMsiActions then runs the pre-MSI
 * actions, and each test checks the properties, the feature selection, the error level or the
 * action's result string. Globals, BsUnattededData, ErrorState, MsCmdLineArgs and the environment
 * variables are shared by the whole process, so Install resets them for every test and parallel
 * test runs are turned off.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Helpers.Tests;
using Microsoft.Win32;
using torneTec.SetupGen.Bootstrapper.CommandLineOptions;
using torneTec.SetupGen.Bootstrapper.Datastores;
using torneTec.SetupGen.Bootstrapper.DataStores;
using torneTec.SetupGen.Bootstrapper.DataStores.Interfaces;
using torneTec.SetupGen.Bootstrapper.ErrorStates;
using torneTec.SetupGen.Bootstrapper.UserInterface;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms;
using torneTec.SetupGen.Helpers.Arp;
using torneTec.SetupGen.PackageDB;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BootstrapperUi.Tests
{
    /// <summary>
    /// The UI actions as ActionStore runs a CT_BS_Action row (UI=1, Executable=page) of the setup's
    /// package, after the packages and the --load input were read as an install reads them.
    /// </summary>
    public class UiActionTests
    {
        /// <summary>
        /// The main product code. A loaded instance id replaces its last digit: instance "3" turns
        /// "…00A0}" into "…00A3}", as the instance tests check.
        /// </summary>
        private const string Mpc = "{C0FFEE00-0000-4000-8000-0000000000A0}";
        /// <summary>
        /// A new folder for each run, so the registry, program folders, logs and media of earlier
        /// runs never mix in.
        /// </summary>
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "bsuitests_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The package GUIDs. Each package's MSI feature is named Name_GUID in "N" format, and
        /// Selected looks features up by these GUIDs.
        /// </summary>
        private static readonly Guid Tools = new Guid("10000000-0000-4000-8000-000000000001");
        private static readonly Guid Core = new Guid("10000000-0000-4000-8000-000000000002");
        private static readonly Guid Docs = new Guid("10000000-0000-4000-8000-000000000003");
        private static readonly Guid Extra = new Guid("10000000-0000-4000-8000-000000000004");

        /// <summary>
        /// Runs once before any test. It points MONO_REGISTRY_PATH and the program-file folder
        /// variables at folders under Root, so ARP entries and default install paths land there.
        /// </summary>
        static UiActionTests()
        {
            foreach (string[] variable in new[] { new[] { "MONO_REGISTRY_PATH", "registry" }, new[] { "CommonProgramFiles", "CommonFiles" },
                                                  new[] { "CommonProgramW6432", "CommonFiles" }, new[] { "ProgramFiles", "ProgramFiles" } })
            {
                Directory.CreateDirectory(Path.Combine(Root, variable[1]));
                Environment.SetEnvironmentVariable(variable[0], Path.Combine(Root, variable[1]));
            }
            // The logging folder must be set before InitLogfile creates the log file.
            torneTec.SetupGen.Bootstrapper.DataStores.Helpers.LoggingDirFullName = Root;
            torneTec.SetupGen.Bootstrapper.DataStores.Helpers.InitLogfile();
        }

        /// <summary>
        /// Package "Tools" with the required child "Core" (shown, forced) and the optional child
        /// "Docs"; package "Extra" needs a license (shown, forbidden).
        /// </summary>
        private static PackageTree Packages()
        {
            var core = new Package { GUID = Core, Name = "Core", UIName = "Core", Visible = true };
            var docs = new Package { GUID = Docs, Name = "Docs", UIName = "Docs" };
            var tools = new Package { GUID = Tools, Name = "Tools", UIName = "Tools" };
            // Because Core is a required child, selecting Tools or Docs also selects Core, as the
            // load-input and keyboard tests expect.
            tools.RelatedChilds.Add(new PackageRelation { DestinationPackage = core, IsRequired = true });
            tools.RelatedChilds.Add(new PackageRelation { DestinationPackage = docs, IsOptional = true });
            var extra = new Package { GUID = Extra, Name = "Extra", UIName = "Extra", Visible = true };
            // Extra has license text. Loaded paths and keyboard selection both leave it
            // unselected, yet SelectAllFeatures does select it.
            extra.LicenseInformation.Add("Extra license");
            var tree = new PackageTree { Name = "UI test" };
            // Children are listed beside their parents in the flat list. Only RelatedChilds forms
            // the tree.
            tree.Packages.AddRange(new[] { tools, core, docs, extra });
            return tree;
        }

        /// <summary>
        /// Media whose package has the one UI action <paramref name="page"/>, read as an install
        /// reads them (--install, _BsNoGui "1"), with the --load input if features are given.
        /// </summary>
        private static string Install(string page, string instanceId = null, params string[] features)
        {
            // Clears the static state a previous test may have left: the load input, the
            // custom-selection flag and the error level.
            BsUnattededData.BsInput = null;
            BsUnattededData.IsInitialized = false;
            CustomFeatureTreeSelection.CustumSelectionSucceeded = true;
            ErrorState.GuiMsiErrorLevel_6 = 0;

            // A fresh media folder, so each call reads only its own ui.msi.
            string media = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(media);
            File.WriteAllText(Path.Combine(media, "SetupInfo.xml"), "<SetupInfo ReleaseVersion=\"7.0\" />");
            new MsiPackageBuilder()
                .Properties("ProductCode", "{C0FFEE00-0000-4000-8000-0000000000B0}", "UpgradeCode", "{C0FFEE00-0000-4000-8000-0000000000C0}",
                            "ProductVersion", "1.0.0", "MAINPRODUCTCODE", Mpc, "CreationTimestamp", "2024-01-31T13:05:07")
                .Features(Packages().Packages.Select(p => p.Name + "_" + p.GUID.ToString("N")).ToArray())
                .PropertyValueTable("CT_BS_Info", "MsiInstallSequence", "1", "Transformations", "1")
                .PropertyValueTable("CT_Custom_Properties", "CP_KEEPTARGETDIR", "false")
                .Actions(new[] { page, "", "1", page, "", "", "", "1", "0", "1", "0" })
                .Binary("ReducedPackageDB", PackageTree.SerializePackageTree(Packages()))
                .Build(Path.Combine(media, "ui.msi"));

            // The trailing "/" is kept as given, and the AskMsiSearchPathDialog test expects this
            // exact string back.
            MsCmdLineArgs.CmdParams["--msisearchpath"] = media + "/";
            // Clears Globals first, so ExtractMsiFileInfoToGlobals fills them only from this
            // media.
            Globals.ClearGlobals();
            torneTec.SetupGen.Bootstrapper.Bootstrapper.ExtractMsiFileInfoToGlobals();
            // These mode properties are added after the extraction, which fills Globals from the
            // media.
            Globals.Properties.AddProperty("_BsNoGui", "1");
            Globals.Properties.AddProperty("_BsInstall", "1");
            // Without an instance id, no --load input is written or loaded. Tests that pass
            // features here also pass an id.
            if (instanceId != null)
            {
                string config = Path.Combine(media, "config.xml");
                // The main product code is written without braces. The instance id goes in as
                // _BS_INSTANCE_ID, and each feature path, such as "Tools\Docs", becomes one string
                // in the Features list.
                File.WriteAllText(config,
                    "<DsBootStrapperInput xmlns=\"http://torneTec.SetupGen.MasterSetup.Entities\" xmlns:a=\"http://schemas.microsoft.com/2003/10/Serialization/Arrays\">" +
                    "<MainProductCode>" + Mpc.Trim('{', '}') + "</MainProductCode><DsUserInputProduct><MainProductCode>" + Mpc.Trim('{', '}') + "</MainProductCode>" +
                    "<DsBootStrapperProperties><a:KeyValueOfstringstring><a:Key>_BS_INSTANCE_ID</a:Key><a:Value>" + instanceId + "</a:Value></a:KeyValueOfstringstring>" +
                    "</DsBootStrapperProperties></DsUserInputProduct><Features>" + string.Concat(features.Select(f => "<a:string>" + f + "</a:string>")) + "</Features></DsBootStrapperInput>");
                // The later assertions only mean something if the input was loaded.
                Assert.True(Globals.Actions.LoadBootStrapperInput(config));
            }
            return media;
        }

        /// <summary>Runs the pre-MSI actions; returns the action's result string (null if none).</summary>
        private static string RunPreMsiActions(bool expectContinue = true)
        {
            ActionStore actions = Globals.Actions;
            // Execute returns whether the setup goes on. Tests of refused input pass
            // expectContinue false.
            Assert.Equal(expectContinue, actions.Execute(ActionExecutePoint.PreMsi));
            string result;
            // The one action's result is read under key 1. When nothing was stored there, the
            // method returns null.
            return actions.PreMsiActionResults.TryGetValue(1, out result) ? result : null;
        }

        private static bool Selected(Guid package)
        {
            return Globals.Features.GetFeature(package).ToBeInstalled;
        }

        private static void InstallArpEntry(string productCode)
        {
            // Only creating the uninstall key with a DisplayName makes that product code count as
            // installed for the instance dialogs.
            Registry.LocalMachine.CreateSubKey(ArpEntry.UninstallKeyPath + "\\" + productCode).SetValue("DisplayName", "UI test");
        }

        [Fact]
        public void FeatureTreeSelectionDialog_SelectsTheLoadedFeaturePathsWithRequiredChildren()
        {
            // Instance "0" keeps the main product code. Only the Tools\Docs path is loaded.
            Install("FeatureTreeSelectionDialog", "0", @"Tools\Docs");

            string treeState = RunPreMsiActions();

            // Core is selected only through the required relation, and Extra because nothing
            // loaded it.
            Assert.True(Selected(Tools) && Selected(Docs) && Selected(Core));
            Assert.False(Selected(Extra));
            Assert.Equal(Globals.Features.TreeStateToString(), treeState);
            // The returned tree state must parse back, so a stored result can be applied again.
            Assert.True(Globals.Features.TreeStateFromString(treeState));
        }

        [Fact]
        public void FeatureTreeSelectionDialog_StopsTheSetupWhenALoadedPathIsMissing()
        {
            Install("FeatureTreeSelectionDialog", "0", @"Tools\Nothing");

            // A path that names no feature stops the setup: the setup is marked as skipped by the
            // user and the GUI error level is set.
            RunPreMsiActions(expectContinue: false);

            Assert.Equal("1", Globals.Properties.GetProperty("_BsSkipSetupByUser"));
            Assert.Equal(-100000, ErrorState.GuiMsiErrorLevel_6);
        }

        [Fact]
        public void NoFeatureTreeSelectionDialog_KeepsTheSelectionOfAnInstallWithoutLoadInput()
        {
            Install("NoFeatureTreeSelectionDialog");
            // Selects every feature, Extra included, so the test can check that the dialog keeps
            // this selection rather than rebuilding one.
            KeyStore2.SelectAllFeatures();

            string treeState = RunPreMsiActions();

            Assert.True(Selected(Tools) && Selected(Core) && Selected(Docs) && Selected(Extra));
            Assert.Equal(Globals.Features.TreeStateToString(), treeState);
        }

        [Fact]
        public void ModifyRepairOrUninstallDialog_AnswersTheRunningMode()
        {
            Install("ModifyRepairOrUninstallDialog");
            // Removing _BsInstall before setting _BsRepair leaves repair as the only running mode.
            Globals.Properties.DeleteProperty("_BsInstall");
            Globals.Properties.AddProperty("_BsRepair", "1");

            RunPreMsiActions();

            Assert.Equal("Repair", Globals.Properties.GetProperty("ModifyRepairOrUninstall"));
        }

        [Fact]
        public void SelectProductInstanceToInstallDialog_SwitchesTheInstallToTheLoadedInstance()
        {
            Install("SelectProductInstanceToInstallDialog", "3", "Tools");
            // The feature store is captured before the action runs, so the test can check that
            // switching instances puts a new store in Globals.
            IFeatureStore packageFeatures = Globals.Features;

            RunPreMsiActions();

            string instance = "{C0FFEE00-0000-4000-8000-0000000000A3}";
            Assert.Equal(instance, Globals.Properties.GetProperty("MAINPRODUCTCODE"));
            Assert.Equal(instance.Trim('{', '}'), Globals.Properties.GetProperty("CLEANMAINPRODUCTCODE"));
            // The installed bootstrapper path is rebuilt with the new instance's product code.
            Assert.Contains(instance, Globals.Properties.GetProperty("InstalledBootstrapperPath"));
            Assert.Equal("3", Globals.Properties.GetProperty("_BS_INSTANCE_ID"));
            Assert.NotSame(packageFeatures, Globals.Features);
            // Features rebuilt for the new instance must all report a license that is OK.
            Assert.True(Globals.Features.Features.All(f => f.LicenseOk));
        }

        [Fact]
        public void SelectProductInstanceToInstallDialog_RefusesAnInstalledInstance()
        {
            // With an ARP entry written for instance 5 first, that instance counts as installed,
            // so installing it is refused.
            InstallArpEntry("{C0FFEE00-0000-4000-8000-0000000000A5}");
            Install("SelectProductInstanceToInstallDialog", "5", "Tools");

            RunPreMsiActions(expectContinue: false);

            // The main product code stays at the original value when the switch is refused.
            Assert.Equal(Mpc, Globals.Properties.GetProperty("MAINPRODUCTCODE"));
            Assert.Equal(-100000, ErrorState.GuiMsiErrorLevel_6);
        }

        [Fact]
        public void SelectProductInstanceToModifyDialog_RefusesAnInstanceThatIsNotInstalled()
        {
            Install("SelectProductInstanceToModifyDialog", "7", "Tools");
            // Modify mode. Instance 7 has no ARP entry, so the dialog refuses it.
            Globals.Properties.DeleteProperty("_BsInstall");
            Globals.Properties.AddProperty("_BsModify", "1");

            RunPreMsiActions(expectContinue: false);

            Assert.Equal(Mpc, Globals.Properties.GetProperty("MAINPRODUCTCODE"));
        }

        [Fact]
        public void AskRunExternalProgamDialog_AnswersTheLoadedChoice()
        {
            Install("AskRunExternalProgamDialog");
            Globals.Properties.AddProperty("_BsLaunchExternalProgram", "1");

            // The result is one SetProperty line that quotes the current value, ended by
            // Environment.NewLine.
            Assert.Equal("SetProperty _BsLaunchExternalProgram=\"1\"" + Environment.NewLine, RunPreMsiActions());
        }

        [Fact]
        public void GetInstallPathDialog_AndAskMsiSearchPathDialog_AnswerThePaths()
        {
            Install("GetInstallPathDialog");
            // Without DSTARGETDIR, the dialog must work out a default path.
            Globals.Properties.DeleteProperty("DSTARGETDIR");

            RunPreMsiActions();
            // The default is the ProgramFiles variable from the static constructor plus
            // "\torneTec", for example Root\ProgramFiles\torneTec.
            Assert.Equal(Path.Combine(Root, "ProgramFiles") + "\\torneTec", Globals.Properties.GetProperty("DSTARGETDIR"));

            // A second Install in the same test resets Globals before the next page runs.
            Install("AskMsiSearchPathDialog");
            Assert.Equal("SetProperty MsiSearchPath=\"" + MsCmdLineArgs.CmdParams["--msisearchpath"] + "\"" + Environment.NewLine, RunPreMsiActions());
        }

        /// <summary>
        /// With a window (_BsNoGui "0"): Space on a node of the tree selects it, its parent and the
        /// parent's required child; a licence-less node stays unselected; Next writes the selection.
        /// </summary>
        [Fact]
        public void FeatureTreeSelectionDialog_ShowsTheTreeAndSelectsByKeyboard()
        {
            Install("FeatureTreeSelectionDialog");
            // Replaces the "1" that Install set, so the dialog really opens.
            Globals.Properties.AddProperty("_BsNoGui", "0");
            FeatureTreeNodeState[] states = null;
            Exception failure = null;

            // A Windows Forms timer ticks on this thread's message loop. The handler runs while
            // the dialog opened by RunPreMsiActions pumps messages, and it polls every 200 ms
            // until the dialog is visible.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                FeatureTreeSelectionDialog dialog = Application.OpenForms.OfType<FeatureTreeSelectionDialog>().FirstOrDefault();
                if (dialog == null || !dialog.Visible)
                {
                    return;
                }
                // The timer is stopped before any input, so the handler drives the dialog only
                // once.
                timer.Stop();
                try
                {
                    var tree = (FeatureTree)dialog.dxtlstFeatureTree.DataSource;
                    // Docs first selects Docs, Tools and the required Core. Extra then checks that
                    // a node without a license stays unselected. Core checks that a forced node
                    // stays selected when Space is pressed on it.
                    foreach (string name in new[] { "Docs", "Extra", "Core" })
                    {
                        Press(dialog, Keys.Home);
                        // The loop moves down from the top until the focused node has the wanted
                        // name. tree.Count bounds it, so a missing name cannot loop forever.
                        for (int i = 0; i < tree.Count && ((FeatureTreeNode)tree[dialog.dxtlstFeatureTree.FocusedNode.Id]).Name != name; i++)
                        {
                            Press(dialog, Keys.Down);
                        }
                        Press(dialog, Keys.Space);
                    }
                    // The states are read before Next, in the same order as the expected array
                    // below.
                    states = new[] { "Tools", "Core", "Docs", "Extra" }.Select(n => tree.Cast<FeatureTreeNode>().Single(node => node.Name == n).State).ToArray();
                    dialog.btnNext.PerformClick();
                }
                catch (Exception ex)
                {
                    // An exception raised in the handler would not reach the test thread. It is
                    // kept for the assertion after the dialog closes.
                    failure = ex;
                    // Cancel closes the dialog, so RunPreMsiActions returns instead of waiting on
                    // an open window.
                    dialog.btnCancel.PerformClick();
                }
            };
            timer.Start();

            string treeState = RunPreMsiActions();

            Assert.Null(failure);
            Assert.Equal(new[] { FeatureTreeNodeState.SelectedAllChildrenSelected, FeatureTreeNodeState.SelectedForcedOrNotAlterableAllChildrenSelected,
                                 FeatureTreeNodeState.SelectedAllChildrenSelected, FeatureTreeNodeState.UnselectedForbiddenOrNotAlterable }, states);
            Assert.True(Selected(Tools) && Selected(Core) && Selected(Docs));
            Assert.False(Selected(Extra));
            Assert.Equal(Globals.Features.TreeStateToString(), treeState);
        }

        /// <summary>A key pressed on the dialog's feature tree.</summary>
        private static void Press(FeatureTreeSelectionDialog dialog, Keys key)
        {
            // Calls the protected Control.OnKeyDown of the tree control through reflection, so the
            // key is handled without real keyboard focus or input.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog.dxtlstFeatureTree, new object[] { new KeyEventArgs(key) });
        }
    }
}
