/*
 * Exercises the install session against a medium built by TestMedia. Load builds the medium and
 * copies its DVDInfo.xml beside the test binaries. It also resets the static error count, disc
 * root, release name and target system facts, then constructs a DsInstallSession from them. Other
 * tests drive sessions made by NewBsSession through RefreshInstallAction, config file writing,
 * argument line building and registry reference counts. The rest cover serialization, selection
 * states and command-line checks. Since the values Load sets are static, it must run before each
 * session is constructed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using torneTec.SetupGen.Helpers.Arp;
using torneTec.SetupGen.MasterSetup.Core.CommandParameters;
using torneTec.SetupGen.MasterSetup.Core.Entities;
using torneTec.SetupGen.MasterSetup.Core.Enums;
using torneTec.SetupGen.MasterSetup.Core.Serialization;
using torneTec.SetupGen.MasterSetup.Helper.Errors;
using Tornetec.SetupGen.Logging;
using Xunit;

namespace MasterSetupCore.Tests
{
    /// <summary>
    /// The jobs on a medium made by TestMedia. They share the process-wide state of 003 (disc root, DVDInfo.xml
    /// beside the program, error count, target system facts, registry), so they run one after another.
    /// </summary>
    [Collection("MasterSetup")]
    public class MasterSetupCoreTests
    {
        /// <summary>
        /// xUnit creates a new class instance per test, so each test gets its own temp folder and
        /// medium.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "mscore_" + Guid.NewGuid().ToString("N"));

        public MasterSetupCoreTests()
        {
            // The shared logger is initialised before any test reaches code that logs.
            Logger.Instance.Init(Modes.Null, null, "torneTec_MasterSetup", null);
        }

        /// <summary>Builds the medium, puts its DVDInfo.xml beside the program and loads the session.</summary>
        private DsInstallSession Load(string msiMainProductCode = TestMedia.MainProductCode, Func<string, string> editDvdInfo = null)
        {
            // msiMainProductCode only reaches the MSI's MAINPRODUCTCODE property; DVDInfo.xml and
            // SetupInfo.xml keep TestMedia.MainProductCode, so another value gives a package that
            // disagrees with the medium.
            string medium = TestMedia.Build(dir, msiMainProductCode);
            string dvdInfo = File.ReadAllText(Path.Combine(medium, "DVDInfo.xml"));
            // editDvdInfo changes the text after TestMedia signed it, which lets a test make the
            // copy beside the program fail its signature check.
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DVDInfo.xml"), editDvdInfo == null ? dvdInfo : editDvdInfo(dvdInfo));
            // Resets the static error counter through reflection before each load so a count left
            // by an earlier test cannot affect later asserts; the zero is boxed as long (0L)
            // because SetValue throws on a boxed int for a long property.
            typeof(DsErrorState).GetProperty("ErrorCount").SetValue(null, 0L);
            DsBasicInformation.InitialDvdRoot = medium;
            DsBasicInformation.DvdArpNameConverted = TestMedia.DvdArpName;
            // Target system facts come from the XML TestMedia wrote, with every program folder
            // placed under dir/programs.
            DsTargetSystemInformations.Instance = DsEntitySerialization.DeSerializeEntity<DsTargetSystemInformations>(Path.Combine(dir, "targetsystem.xml"));
            return new DsInstallSession();
        }

        private static DsBootStrapperSession NewBsSession(string instanceCode, string featureState)
        {
            // FULL matches the single feature path declared in the medium's DVDInfo.xml.
            DsProductFeature feature = new DsProductFeature { FeaturePath = "FULL", MainProductCode = new Guid(TestMedia.MainProductCode) };
            // featureState must be the exact name of a SelectionStateEnum member, such as
            // 'NotInstalledAndSelected'; Enum.Parse throws on any other text.
            feature.SelectionStatePf = (SelectionStateEnum)Enum.Parse(typeof(SelectionStateEnum), featureState);
            // The instance GUID comes from instanceCode; the install test passes the main product
            // code itself, the registry test a separate code.
            DsBootStrapperSession bs = new DsBootStrapperSession { MainProductCode = feature.MainProductCode, InstanceGuid = new Guid(instanceCode), NotOnMedia = false };
            bs.SetupFeatures["FULL"] = feature;
            return bs;
        }

        [Fact]
        public void InstallSessionLoadsTheSignedMedium()
        {
            DsInstallSession session = Load();

            DsReleaseDvdConfig config = session.DsReleaseDvd.DsReleaseDvDConfig;
            Assert.Equal("TestRelease", config.DvdId);
            // DVDInfo.xml declares 260, yet 248 is the value expected after loading.
            Assert.Equal("248", config.MaxPathLength);
            DsProductSetInstance instance = config.DsSelection.DsProductSetDefinitions.Single().DsProductSetInstances.Single();
            // The medium has one set with one instance and one feature, whose InstanceId is
            // expected as '0'.
            Assert.Equal("0", instance.DsProductFeatures.Single().InstanceId);

            DsProduct product = session.DsReleaseDvd.DsProductSetupsOnDvd[new Guid(TestMedia.MainProductCode)];
            Assert.Equal("1.2.0", product.MsiProductVersion);
            Assert.Equal(new Guid(TestMedia.ProductCode), product.MsiProductCode);
            Assert.Equal(1, product.FirstMsiFile.SequenceNo);
            Assert.False(product.IsMultiinstance);
            // SetupInfo.xml gives a [ProgramFilesFolder] placeholder; the expected path is the x86
            // program folder from targetsystem.xml, matching MsiPlatform x86, followed by the
            // folder named after the placeholder.
            Assert.Equal(Path.Combine(dir, "programs", "Program Files (x86)", "torneTec"), product.SetupInfoXml.DefaultTargetBaseDir);
            Assert.Equal(Path.Combine(dir, "programs", "Program Files (x86)", "Common Files", "torneTec", "Setup", "TestRelease"), session.MasterSetupTargetDir);
        }

        [Fact]
        public void MediumWithBadSignatureOrMismatchingMsiIsRejected()
        {
            // Changing DvdId after signing invalidates the enveloped signature, so loading throws
            // with 'Signature error' in the message.
            Exception e = Assert.ThrowsAny<Exception>(() => Load(editDvdInfo: text => text.Replace("<DvdId>TestRelease<", "<DvdId>OtherRelease<")));
            Assert.Contains("Signature error", e.Message);

            // Here the signature is valid but the MSI's MAINPRODUCTCODE differs from DVDInfo.xml;
            // loading still throws, and the counter Load reset to zero is expected to have risen.
            Assert.ThrowsAny<Exception>(() => Load("{7D3B1E52-9C04-4F6A-B8E1-2A5C4D6E7E00}"));
            Assert.True(DsErrorState.ErrorCount > 0);
        }

        [Fact]
        public void NewSelectedProductIsInstalledWithUnattendedFileAndCommandLine()
        {
            DsInstallSession session = Load();
            DsProduct product = session.DsReleaseDvd.DsProductSetupsOnDvd[new Guid(TestMedia.MainProductCode)];
            DsUserInputProduct input = new DsUserInputProduct { MainProductCode = new Guid(TestMedia.MainProductCode) };
            input.DsBootStrapperProperties["DSTARGETDIR"] = "/opt/ProductA";
            session.DsUserInputProducts.Add(input);
            DsBootStrapperSession bs = NewBsSession(TestMedia.MainProductCode, "NotInstalledAndSelected");

            // Passed true, the call leaves the action Untouched; the parameterless call then
            // yields Install for a not installed but selected feature, listing FULL to increment.
            bs.RefreshInstallAction(true);
            Assert.Equal(BsInstallActionEnum.Untouched, bs.BsInstallAction);
            bs.RefreshInstallAction();
            Assert.Equal(BsInstallActionEnum.Install, bs.BsInstallAction);
            Assert.Equal(new[] { "FULL" }, bs.IncrementList);

            // Writes the unattended config to dir/data as the instance GUID plus _config.xml and
            // records that path on the product as ProductUnattendedFile.
            Assert.True(bs.WriteBsConfigFile(session.DsUserInputProducts, session.DsReleaseDvd, Path.Combine(dir, "data")));
            string file = Path.Combine(dir, "data", TestMedia.MainProductCode + "_config.xml");
            Assert.Equal(file, product.ProductUnattendedFile);
            DsBootStrapperInput read = DsEntitySerialization.DeSerializeEntity<DsBootStrapperInput>(file);
            Assert.Equal(new Guid(TestMedia.MainProductCode), read.MainProductCode);
            Assert.Equal(new[] { "FULL" }, read.Features);
            // Besides the user's DSTARGETDIR, the file carries properties the session adds:
            // _BsMsiInstallSuccessful as 1 and _BS_INSTANCE_ID as 0.
            Assert.Equal("1", read.DsUserInputProduct.DsBootStrapperProperties["_BsMsiInstallSuccessful"]);
            Assert.Equal("0", read.DsUserInputProduct.DsBootStrapperProperties["_BS_INSTANCE_ID"]);
            Assert.Equal("/opt/ProductA", read.DsUserInputProduct.DsBootStrapperProperties["DSTARGETDIR"]);

            // For an install the bootstrapper comes from the product folder on the medium; the
            // argument line loads the config written above and points both search paths at the
            // medium.
            product.GenerateBootStrapperArgumentLineInstall();
            Assert.Equal(Path.Combine(product.DvdProductPath, DsSetupBase.BsExtension), product.ProductDvdBsFullName);
            Assert.Equal("--install --ignorependingreboot --load \"" + file + "\" --msisearchPath=\"" + product.DvdProductPath + "\" --searchPath=\"" +
                product.DvdProductSearchPathCommon + "\"", product.ProductDvdBootStrapperArgs);
        }

        [Fact]
        public void InstalledInstanceIsRemovedOrModifiedByItsReferenceCounts()
        {
            DsInstallSession session = Load();
            // The registry entry is keyed by this instance code; its InstallLocation is what
            // FindInstallLocation and the written config are expected to return.
            const string instanceCode = "{7D3B1E52-9C04-4F6A-B8E1-2A5C4D6E7F83}";
            ArpMainEntry arp = new ArpMainEntry(instanceCode, new Dictionary<string, string> { { "InstallLocation", "/opt/ProductA_Set 3" } }, new List<string>());
            // The entry records this bootstrapper path, which the modify and uninstall lines are
            // expected to use; the finally block removes the machine-wide key so it does not
            // outlive the test.
            arp.WriteArpEntryToRegistry("/opt/Bootstrapper/Bootstrapper.exe");
            try
            {
                // FULL is counted once and the release is linked, so this medium is the only one
                // counting the feature.
                arp.IncrementFeatureRefCountRegistry("FULL");
                arp.SetReferencedReleaseToRegistry(TestMedia.DvdArpName);

                // only this medium's feature is counted: deselecting it removes the instance
                DsBootStrapperSession bs = NewBsSession(instanceCode, "InstalledAndNotSelected");
                bs.RefreshInstallAction();
                Assert.Equal(BsInstallActionEnum.Uninstall, bs.BsInstallAction);
                Assert.Equal(new[] { "FULL" }, bs.DecrementList);
                Assert.Equal("/opt/ProductA_Set 3", bs.FindInstallLocation());

                // a feature counted by another medium stays: the instance is modified
                arp.IncrementFeatureRefCountRegistry("Other");
                bs = NewBsSession(instanceCode, "InstalledAndNotSelected");
                bs.InstanceId = "3";
                bs.RefreshInstallAction();
                Assert.Equal(BsInstallActionEnum.Modify, bs.BsInstallAction);
                // With Other still counted, the written config lists only Other and takes
                // DSTARGETDIR from the registry InstallLocation, not from user input.
                session.DsUserInputProducts.Add(new DsUserInputProduct { MainProductCode = new Guid(TestMedia.MainProductCode) });
                Assert.True(bs.WriteBsConfigFile(session.DsUserInputProducts, session.DsReleaseDvd, Path.Combine(dir, "data")));
                DsBootStrapperInput read = DsEntitySerialization.DeSerializeEntity<DsBootStrapperInput>(Path.Combine(dir, "data", instanceCode + "_config.xml"));
                Assert.Equal(new[] { "Other" }, read.Features);
                Assert.Equal("/opt/ProductA_Set 3", read.DsUserInputProduct.DsBootStrapperProperties["DSTARGETDIR"]);

                DsProduct product = session.DsReleaseDvd.DsProductSetupsOnDvd[new Guid(TestMedia.MainProductCode)];
                // The UninstallString stored by WriteArpEntryToRegistry is read back from the
                // uninstall key and passed to both argument builders.
                string uninstallString = (string)Registry.LocalMachine.OpenSubKey(ArpEntry.UninstallKeyPath + "\\" + instanceCode).GetValue("UninstallString");
                product.GenerateBootStrapperArgumentLineModify(uninstallString, bs.InstanceGuid);
                Assert.StartsWith("--modify \"" + instanceCode + "\" --ignorependingreboot --load \"" + product.ProductUnattendedFile + "\"", product.ProductDvdBootStrapperArgs);
                // For modify and uninstall the bootstrapper path comes from the registry entry
                // rather than from the medium.
                Assert.Equal("/opt/Bootstrapper/Bootstrapper.exe", product.ProductDvdBsFullName);
                product.GenerateBootStrapperArgumentLineUninstall(uninstallString);
                Assert.Equal("/opt/Bootstrapper/Bootstrapper.exe", product.ProductDvdBsFullName);
                Assert.StartsWith("--uninstall " + instanceCode, product.ProductDvdBootStrapperArgs);

                // Applying the decrements drops FULL from the registry counts while Other stays;
                // unlinking the release leaves no referenced releases.
                bs.ManageRefCounts();
                bs.ManageReferencedReleases(TestMedia.DvdArpName);
                Assert.Equal(new[] { "Other" }, arp.GetAllFeatureRefCountsFromRegistry().Keys);
                Assert.Empty(arp.GetReferencedRelasesFromRegistry());
            }
            finally
            {
                arp.RemoveArpEntryFromRegistry();
            }
        }

        [Fact]
        public void FailedSerializationKeepsThePreviousFile()
        {
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "input.xml");
            // A valid first write gives the content that the failing calls below must leave
            // untouched.
            Assert.True(DsEntitySerialization.SerializeEntity<DsBootStrapperInput>(file, new DsBootStrapperInput { MainProductCode = new Guid(TestMedia.MainProductCode) }));

            // A DsUserInputProduct does not serialize as DsBootStrapperInput; the call returns
            // false and the file keeps its earlier content.
            Assert.False(DsEntitySerialization.SerializeEntity<DsBootStrapperInput>(file, new DsUserInputProduct()));

            Assert.Equal(new Guid(TestMedia.MainProductCode), DsEntitySerialization.DeSerializeEntity<DsBootStrapperInput>(file).MainProductCode);

            // A file another program holds open can't be backed up: the call fails and leaves it as it was.
            using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                Assert.False(DsEntitySerialization.SerializeEntity<DsBootStrapperInput>(file, new DsBootStrapperInput { MainProductCode = Guid.NewGuid() }));
            }

            Assert.Equal(new Guid(TestMedia.MainProductCode), DsEntitySerialization.DeSerializeEntity<DsBootStrapperInput>(file).MainProductCode);
            // A missing file throws FileNotFoundException instead of returning a default entity.
            Assert.Throws<FileNotFoundException>(() => DsEntitySerialization.DeSerializeEntity<DsBootStrapperInput>(file + ".missing"));
        }

        [Fact]
        public void SelectionStatesFollowTheUserActions()
        {
            // One set with one instance and one feature, built in memory without any medium.
            DsProductSet set = new DsProductSet { UniqueProductSetName = "SetA" };
            DsProductSetInstance instance = new DsProductSetInstance { Parent = set, SelectionState = SelectionStateEnum.NotInstalledAndNotSelected };
            instance.DsProductFeatures.Add(new DsProductFeature());
            set.DsProductSetInstances.Add(instance);

            instance.UiActionState = InstallationActionStateEnum.Install;
            // Install on a not installed instance marks its features NotInstalledAndSelected;
            // Deinstall on an installed one then turns the instance itself to
            // InstalledAndNotSelected.
            instance.SetSelectionState(instance, false, false);
            Assert.Equal(SelectionStateEnum.NotInstalledAndSelected, instance.DsProductFeatures[0].SelectionStatePf);

            instance.SelectionState = SelectionStateEnum.InstalledAndSelected;
            instance.UiActionState = InstallationActionStateEnum.Deinstall;
            instance.SetSelectionState(instance, false, false);
            Assert.Equal(SelectionStateEnum.InstalledAndNotSelected, instance.SelectionState);

            // Cloning for Install keeps the Deinstall action and points the copied instance at the
            // clone; cloning for Repair resets the action to NoAction.
            DsProductSet clone = set.Clone("TestRelease", InstallStateEnum.Install);
            Assert.Equal(InstallationActionStateEnum.Deinstall, clone.DsProductSetInstances[0].UiActionState);
            Assert.Same(clone, clone.DsProductSetInstances[0].Parent);
            Assert.Equal(InstallationActionStateEnum.NoAction, set.Clone("TestRelease", InstallStateEnum.Repair).DsProductSetInstances[0].UiActionState);
        }

        [Fact]
        public void CommandLineRejectsForbiddenCombinations()
        {
            // MsCmdLineStates holds static flags, so the finally block clears both for later
            // tests.
            try
            {
                MsCmdLineStates.Install = true;
                Assert.True(MsCmdLineStates.VerifyCmdLine());
                // Install alone passes; adding Uninstall makes VerifyCmdLine reject the pair.
                MsCmdLineStates.Uninstall = true;
                Assert.False(MsCmdLineStates.VerifyCmdLine());
            }
            finally
            {
                MsCmdLineStates.Install = false;
                MsCmdLineStates.Uninstall = false;
            }
        }
    }
}
