/*
 * Exercises the master setup helpers against real side effects: temp files, machine-wide registry
 * keys, environment variables, a Windows Installer install and a spawned process. The static
 * constructor sets up the setup log once, before any test runs. NewFolder gives each test its own
 * fresh temp folder. Tests run one at a time because several of them write the same registry keys
 * and environment variables. They also read shared static state, such as the log line count, the
 * overall progress, the error count and the running-programs singleton.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using Microsoft.Win32;
using torneTec.SetupGen.MasterSetup.DataAccess;
using torneTec.SetupGen.MasterSetup.Helper.Cryptography;
using torneTec.SetupGen.MasterSetup.Helper.Errors;
using torneTec.SetupGen.MasterSetup.Helper.Exceptions;
using torneTec.SetupGen.MasterSetup.Helper.FileSystem;
using torneTec.SetupGen.MasterSetup.Helper.InstallationManager;
using torneTec.SetupGen.MasterSetup.Helper.LogFiles;
using torneTec.SetupGen.MasterSetup.Helper.MsiHelper;
using torneTec.SetupGen.MasterSetup.Helper.ObjectHelper;
using torneTec.SetupGen.MasterSetup.Helper.Path;
using torneTec.SetupGen.MasterSetup.Helper.PreSelection;
using torneTec.SetupGen.MasterSetup.Helper.ProgressHelper;
using torneTec.SetupGen.MasterSetup.Helper.Registry;
using torneTec.SetupGen.MasterSetup.Helper.RunningPrograms;
using torneTec.SetupGen.MasterSetup.Helper.StringOperations;
using Helpers.Tests;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.MsInstallerInterface;
using Xunit;
using Ini = torneTec.SetupGen.MasterSetup.Helper.IniFile;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MasterSetupHelper.Tests
{
    public class MasterSetupHelperTests
    {
        /// <summary>
        /// Runs once, before the first test of the class touches the type, so every test (log
        /// merging and exception logging included) finds the setup log already initialized in a
        /// folder no other run uses.
        /// </summary>
        static MasterSetupHelperTests()
        {
            // As the MasterSetup host does first: the logger writes to a setup log file.
            DsLogFile.InitLogfile(System.IO.Path.Combine(NewFolder(), DsLogFile.MasterSetupLogName));
        }

        private static string NewFolder()
        {
            // The "N" format gives 32 hex digits without hyphens, so each call names a distinct
            // folder under the temp path; the folder is created before it is returned.
            var dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "msh_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static XmlDocument Doc(string xml)
        {
            // Whitespace text nodes are part of the canonical form that a signed XML digest
            // covers, so keeping them keeps the loaded text identical to what is signed and later
            // verified.
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(xml);
            return doc;
        }

        [Fact]
        public void SignedXmlVerifiesOnlyWhenUntouched()
        {
            var doc = Doc("<DVDInfo Release=\"R1\"><Product Name=\"A\"/></DVDInfo>");
            // An unsigned document has no Signature element, so verification fails rather than
            // passing vacuously.
            Assert.False(XmlSigning.Verify(doc));

            // Appends an enveloped Signature element to the root; reloading from OuterXml checks
            // that the signature survives serialization, not just the in-memory document.
            TestSigning.Sign(doc);
            Assert.True(XmlSigning.Verify(Doc(doc.OuterXml)));

            // Changing one attribute after signing changes the digest of the signed content, so
            // the same signature no longer verifies.
            var tampered = Doc(doc.OuterXml.Replace("Name=\"A\"", "Name=\"B\""));
            Assert.False(XmlSigning.Verify(tampered));
        }

        [Fact]
        public void SetupInfoAttributesComeFromTheRootOfAUtf8File()
        {
            var dir = NewFolder();
            var file = System.IO.Path.Combine(dir, "SetupInfo.xml");
            // UTF8Encoding(false) writes no byte order mark, so a UTF-8 file without a BOM is
            // accepted.
            File.WriteAllText(file, "<SetupInfo MainProductCode=\"{6F1A}\" SetupKind=\"Main\"><X DisplayName=\"inner\"/></SetupInfo>",
                new UTF8Encoding(false));

            Assert.Equal("{6F1A}", SetupInfoXmlData.GetAttributeInfoFromXml(file, "MainProductCode"));
            // DisplayName exists only on the child element X, and only root attributes are read,
            // so the result is an empty string rather than null.
            Assert.Equal("", SetupInfoXmlData.GetAttributeInfoFromXml(file, "DisplayName"));

            // Encoding.Unicode writes UTF-16 with a BOM; the failure comes as a plain Exception
            // whose inner exception carries the encoding message.
            File.WriteAllText(file, "<SetupInfo SetupKind=\"Main\"/>", Encoding.Unicode);
            var e = Assert.Throws<Exception>(() => SetupInfoXmlData.GetAttributeInfoFromXml(file, "SetupKind"));
            Assert.Equal("Wrong encoding: is not UTF-8", e.InnerException.Message);
            // A missing file surfaces as ArgumentException.
            Assert.Throws<ArgumentException>(() => SetupInfoXmlData.GetAttributeInfoFromXml(file + ".missing", "SetupKind"));
        }

        [Fact]
        public void MsiTablesAreReadThroughDtf()
        {
            // A fresh upper-case braced ProductCode keeps the install later in this test from
            // meeting a product already installed by an earlier run.
            var code = "{" + Guid.NewGuid().ToString().ToUpper() + "}";
            var blob = Encoding.ASCII.GetBytes("reduced package db");
            // Properties and PropertyValueTable take alternating name/value pairs; the second
            // Binary row is the one read back as the reduced package database, and the "Other" row
            // checks that only that row is picked.
            var msi = new MsiPackageBuilder()
                .Properties("ProductCode", code, "ProductVersion", "2.1.0", "MAINPRODUCTCODE", "{5E1D}", "ProductName", "Msh")
                .PropertyValueTable("CT_BS_Info", "Transformations", ":T1", "DisplayVersion", "2.1")
                .Binary("Other", new byte[] { 1 })
                .Binary("ReducedPackageDB", blob)
                .Build();

            Assert.Equal(":T1", MsiData.ReadAll_CT_BS_Info_FromMsiFile(msi)[MsiData.Transformations]);
            // A package without a CT_Custom_Properties table yields an empty collection instead of
            // throwing.
            Assert.Empty(MsiData.ReadAll_CT_Custom_Properties_FromMsiFile(msi));
            Assert.Equal("2.1.0", MsiData.ReadAllPropertiesFromMsiFile(msi)[MsiData.ProductVersion]);
            // The lower-case "productcode" finds ProductCode, and a missing property gives an
            // empty string, not null.
            Assert.Equal(code, MsiData.ReadPropertyFromTableProperty(msi, "productcode"));
            Assert.Equal("", MsiData.ReadPropertyFromTableProperty(msi, "Missing"));
            Assert.Equal(blob, MsiData.ReadCtBsBinariesFromMsiFile(msi));

            // This package has a CT_Custom_Properties table but no CT_BS_Info table, and its
            // ReducedPackageDB row is built with an extra length argument; the custom properties
            // still read, the binary read throws an Exception wrapping MsiAccessException, and the
            // CT_BS_Info read throws.
            var broken = new MsiPackageBuilder().Properties("ProductCode", code)
                .PropertyValueTable("CT_Custom_Properties", MsiData.CpForceTargetDir, "1")
                .Binary("ReducedPackageDB", blob, blob.Length + 2).Build();
            Assert.Equal("1", MsiData.ReadAll_CT_Custom_Properties_FromMsiFile(broken)[MsiData.CpForceTargetDir]);
            Assert.IsType<MsiAccessException>(Assert.Throws<Exception>(() => MsiData.ReadCtBsBinariesFromMsiFile(broken)).InnerException);
            Assert.Throws<Exception>(() => MsiData.ReadAll_CT_BS_Info_FromMsiFile(broken));

            // Installed version: unknown before, the package's ProductVersion after the install.
            Assert.Null(InternalMsiHelper.GetInstalledProductVersion(new Guid(code)));
            // Installs the package with an empty command line; 0 is the Windows Installer success
            // code, after which the installed version is the package's ProductVersion.
            Assert.Equal(0u, MsInstallerComInterop.MsiInstallProduct(msi, ""));
            Assert.Equal("2.1.0", InternalMsiHelper.GetInstalledProductVersion(new Guid(code)));
        }

        [Fact]
        public void IniValuesAreWrittenAndReadThroughKernel32()
        {
            var file = System.IO.Path.Combine(NewFolder(), "unattended.ini");

            // The first write creates the file with its header comment line; the '=' inside the
            // value reads back intact, so only the first '=' on a line separates key from value.
            Assert.True(Ini.IniFile.IniWriteValue(file, true, "Setup", "TargetDir", "C:\\Program Files\\x=y"));
            Assert.True(Ini.IniFile.IniWriteValue(file, true, "Setup", "Mode", "quiet"));
            // Writing "mode" updates the existing "Mode" entry rather than adding a key: the later
            // read gives "full" and GetKeys still lists "Mode" once, under its first spelling.
            Assert.True(Ini.IniFile.IniWriteValue(file, false, "Setup", "mode", "full"));
            Assert.True(Ini.IniFile.IniWriteValue(file, false, "Other", "Key", "v"));

            var text = File.ReadAllText(file);
            Assert.StartsWith("; torneTec Setup unattended configuration file (do not remove this comment line).", text);
            Assert.Equal(Encoding.UTF8, Ini.Encodings.GetEncoding(file));
            // Section and key lookups ignore case ("setup", "TARGETDIR").
            Assert.Equal("C:\\Program Files\\x=y", Ini.IniFile.IniReadValue(file, "setup", "TARGETDIR"));
            Assert.Equal("full", Ini.IniFile.IniReadValue(file, "Setup", "Mode"));
            Assert.Equal(new[] { "TargetDir", "Mode" }, Ini.IniFile.GetKeys(file, "Setup"));
            // A missing key in an existing section reports false, while a missing section makes
            // IniReadValue throw ArgumentException.
            Assert.False(Ini.IniFile.HasReadValue(file, "Other", "Missing"));
            Assert.Throws<ArgumentException>(() => Ini.IniFile.IniReadValue(file, "Missing", "Key"));
        }

        [Fact]
        public void LogFilesAreMergedAndTheirNewPartCopiedToTheAdditionalFolder()
        {
            var source = NewFolder();
            var target = NewFolder();
            var extra = System.IO.Path.Combine(NewFolder(), "more");
            // The target already holds a two-line master log; the source holds a new master log
            // and a pre-master log, which the target lacks.
            File.WriteAllLines(System.IO.Path.Combine(target, DsLogFile.MasterSetupLogName), new[] { "old 1", "old 2" });
            File.WriteAllLines(System.IO.Path.Combine(source, DsLogFile.MasterSetupLogName), new[] { "new 1" });
            File.WriteAllLines(System.IO.Path.Combine(source, DsLogFile.PreMasterSetupLogName), new[] { "pre 1" });

            // After the move no .log file is left in the source; the new master log is appended to
            // the old one behind a separator line, and the pre-master log is carried over as it
            // is.
            DsLogFile.MoveLogFiles(source, target);

            Assert.Empty(Directory.GetFiles(source, "*.log"));
            var merged = File.ReadAllLines(System.IO.Path.Combine(target, DsLogFile.MasterSetupLogName));
            Assert.Equal(new[] { "old 1", "old 2" }, merged.Take(2));
            Assert.Contains("========================== new log ==========================", merged);
            Assert.Contains("new 1", merged);
            // The static count is 2, the length of the target log before the merge; the copy made
            // by AddLogfiles later holds "new 1" but not "old 2", so only the new part reaches the
            // extra folder.
            Assert.Equal(2, DsLogFile.masterSetupLogLineCount);
            Assert.Equal(new[] { "pre 1" }, File.ReadAllLines(System.IO.Path.Combine(target, DsLogFile.PreMasterSetupLogName)));

            var actual = System.IO.Path.Combine(target, DsLogFile.MasterSetupLogName);
            // The extra folder does not exist yet; the call creates it and writes a one-line
            // pointer file named with the "T1" suffix.
            DsLogFile.AddLogfilePath(actual, extra, "T1");
            var extraLog = System.IO.Path.Combine(extra, "torneTec_MasterSetup_T1.log");
            Assert.Equal("Logfile location (read only): " + actual, File.ReadAllLines(extraLog).Single());

            DsLogFile.AddLogfiles();
            var copied = File.ReadAllLines(extraLog);
            Assert.DoesNotContain("old 2", copied);
            Assert.Contains("new 1", copied);
            Assert.Equal(new[] { "pre 1" }, File.ReadAllLines(System.IO.Path.Combine(extra, "torneTec_PreMastersetup_T1.log")));

            // the same folder written another way is no move: the logs stay as they are
            DsLogFile.MoveLogFiles(target, target + System.IO.Path.DirectorySeparatorChar);
            Assert.Equal(new[] { "pre 1" }, File.ReadAllLines(System.IO.Path.Combine(target, DsLogFile.PreMasterSetupLogName)));
        }

        [Fact]
        public void PreSelectionListsTheProductSetsOfTheMatchingRelease()
        {
            var file = System.IO.Path.Combine(NewFolder(), "preselection.xml");
            File.WriteAllText(file,
                "<SetupPreSelection><ProductSetPreSelection>" +
                "<Release Name=\"R1\"><SalesItem><ProductSetList><string>Base</string><x><string>Extra</string></x></ProductSetList></SalesItem></Release>" +
                "<Release><SalesItem><ProductSetList><string>Nameless</string></ProductSetList></SalesItem></Release>" +
                "<Release Name=\"R2\"><SalesItem><ProductSetList><string>Other</string></ProductSetList></SalesItem></Release>" +
                "<Release Name=\"R1\"><SalesItem><ProductSetList><string>Second</string></ProductSetList></SalesItem></Release>" +
                "</ProductSetPreSelection></SetupPreSelection>");
            // Filled by the call through ref; it stays null unless a problem is reported.
            string message = null;

            // Every Release named R1 contributes, in document order, including strings nested
            // deeper (Extra under x); R2 is skipped, and the Release without a Name is reported in
            // the message instead of failing the call.
            var names = PreSelectionXml.GetProductSetNamesFromVeProFile(file, "R1", ref message);

            Assert.Equal(new[] { "Base", "Extra", "Second" }, names);
            Assert.Equal("Missing Attribute \"Name\" in <" + file + ">.", message);
        }

        [Fact]
        public void ProgressMessagesAreParsedAndWrittenAsPercent()
        {
            var file = System.IO.Path.Combine(NewFolder(), "progress.txt");

            // The message is "value#setup name#action" with the value on a 0..1000 scale: 555
            // becomes "55" percent, because 55.5 is truncated.
            var state = MsProgress.ProgressMsgConverter("555#Setup A#Copying files");
            Assert.Equal(555, state.StatusProgressValue);
            Assert.Equal("55", state.StatusPercentText);
            Assert.Equal("Setup A", state.StatusSetupNameText);
            Assert.Equal("Copying files", state.StatusActionText);
            // The overall progress is static and shared by every call in the process, so only a
            // lower bound can be checked.
            Assert.True(MsProgress.CurrentOverAllProgress >= 555);
            ProgressLog.WriteProgressLogFile(file, state);
            Assert.Equal("Running: 55%", File.ReadAllText(file));

            // A value of 1000 with the action part left out still parses and is written as
            // finished at 100%.
            ProgressLog.WriteProgressLogFile(file, MsProgress.ProgressMsgConverter("1000#Setup A"));
            Assert.Equal("Finished: 100%", File.ReadAllText(file));

            // A non-numeric value rejects the whole message: the given setup name "Setup B" is
            // replaced by the defaults along with the value.
            var bad = MsProgress.ProgressMsgConverter("abc#Setup B#x");
            Assert.Equal(0, bad.StatusProgressValue);
            Assert.Equal("torneTec Setup", bad.StatusSetupNameText);
            Assert.Equal("Initializing...", bad.StatusActionText);
        }

        [Fact]
        public void AbortedFlagAndRebootMarkAreKeptInTheRegistry()
        {
            // A fresh upper-case braced id guarantees no uninstall key exists yet, so the flag
            // reads 0 for an absent key.
            var dvdId = "{" + Guid.NewGuid().ToString().ToUpper() + "}";
            const string uninstall = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\";
            Assert.Equal(0, AbortedFlags.GetAbortedFlag(dvdId));
            try
            {
                using (var key = Registry.LocalMachine.CreateSubKey(uninstall + dvdId))
                    key.SetValue("AbortedMasterSetup", 1, RegistryValueKind.DWord);
                Assert.Equal(1, AbortedFlags.GetAbortedFlag(dvdId));
            }
            finally
            {
                // Passing false makes the delete quiet when the key is already gone; the finally
                // keeps a failed assert from leaving the key in HKLM.
                Registry.LocalMachine.DeleteSubKeyTree(uninstall + dvdId, false);
            }

            try
            {
                // The reboot mark is machine-wide state, so the finally clears it; once cleared,
                // PendingRebootByDs returns 0 again.
                MsRebootRequired.MarkForDsReboot();
                Assert.Equal(1, PreConditions.PendingRebootByDs());
            }
            finally
            {
                RebootRequired.SetIsPrevRebootRequired(false);
            }
            Assert.Equal(0, PreConditions.PendingRebootByDs());
        }

        [Fact]
        public void ArpEntriesAreMadeForTheInstancesOfEachMainCode()
        {
            // Ensures the Uninstall key exists before entries are looked up; the returned key
            // handle is disposed at once.
            Registry.LocalMachine.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall").Dispose();
            var main = new Guid("6f1a0000-0000-0000-0000-000000000000");

            // The main code is passed twice but the count is still 15: none of the keys ends in 0
            // (so the main code itself is left out) and one ends in f; with the second argument
            // true, the count is 16.
            var entries = Arp.GetTornetecInstallationArpMainEntries(new List<Guid> { main, main });

            Assert.Equal(15, entries.Count);
            Assert.DoesNotContain(entries.Keys, g => g.ToString().EndsWith("0"));
            Assert.Contains(new Guid("6f1a0000-0000-0000-0000-00000000000f"), entries.Keys);
            Assert.Equal(16, Arp.GetTornetecInstallationArpMainEntries(new List<Guid> { main }, true).Count);
        }

        [Fact]
        public void InstallationManagerRunOnceEntryStartsTheInstalledExe()
        {
            const string runOnce = "Software\\Microsoft\\Windows\\CurrentVersion\\RunOnce";
            var common = NewFolder();
            var old = Environment.GetEnvironmentVariable("CommonProgramW6432");
            try
            {
                // The process-wide environment variable is pointed at a temp folder, so the
                // installed exe is looked for there; the finally restores it.
                Environment.SetEnvironmentVariable("CommonProgramW6432", common);
                // Without the exe on disk, no RunOnce value is created.
                InstallationManager.CreateInstallationManagerRunOnceKey();
                using (var key = Registry.LocalMachine.OpenSubKey(runOnce))
                    Assert.Null(key?.GetValue("torneTec_MS2_StartIMGui"));

                var exe = System.IO.Path.Combine(common, "torneTec", "InstallationManager", "bin", "InstallationManager.exe");
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(exe));
                File.WriteAllText(exe, "");
                // Once the exe exists, the value starts it through cmd start, whose first quoted
                // argument is the window title, here the exe name.
                InstallationManager.CreateInstallationManagerRunOnceKey();
                using (var key = Registry.LocalMachine.OpenSubKey(runOnce))
                    Assert.Equal("cmd /c \"start \"InstallationManager.exe\" \"" + System.IO.Path.Combine(common, "torneTec\\InstallationManager\\bin\\InstallationManager.exe") + "\"\"",
                        key.GetValue("torneTec_MS2_StartIMGui"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("CommonProgramW6432", old);
                // Deletes the value in the finally with throwOnMissingValue false, so cleanup also
                // works when the value was never written.
                using (var key = Registry.LocalMachine.OpenSubKey(runOnce, true))
                    key?.DeleteValue("torneTec_MS2_StartIMGui", false);
            }
        }

        [Fact]
        public void ConflictingGuiLessProgramIsFoundAndKilled()
        {
            // A copy of sleep under an own name, so that no other process on the machine matches.
            var exe = System.IO.Path.Combine(NewFolder(), "mshconflict");
            // Copies a Unix sleep binary, so this test needs a Unix host running the code under
            // Mono; chmod makes the copy executable.
            File.Copy("/bin/sleep", exe);
            Process.Start("chmod", "+x " + exe).WaitForExit();
            var config = System.IO.Path.Combine(NewFolder(), "executables.xml");
            File.WriteAllText(config,
                "<Executables><Executable Name=\"mshconflict.exe\" Kind=\"GUIless\"/><Executable Name=\"torneTec.MasterSetup\" Kind=\"GUIless\"/></Executables>");
            var manager = RunningProgramsManager.Instance;
            manager.ReadListOfExecutables(config);
            Assert.Contains("mshconflict", manager.ExecutablesWithoutGui);

            // The argument 60 keeps the process alive for the checks; disposing the Process object
            // at the end of the block does not end it.
            using (var process = Process.Start(exe, "60"))
            {
                Assert.True(Snapshot(() => manager.ConflictingProgramsRunning));
                Assert.Equal(new[] { "mshconflict" }, Snapshot(() => manager.ConflictingGuiLessPrograms));
                Assert.Empty(Snapshot(() => manager.ConflictingGuiPrograms));

                // The kill reports true, and the wait of up to 10 seconds confirms the process
                // really ended before conflicts are checked again.
                Assert.True(manager.KillConflictingGuilessPrograms());
                Assert.True(process.WaitForExit(10000));
            }
            Assert.False(Snapshot(() => manager.ConflictingProgramsRunning));
        }

        /// <summary>
        /// Windows takes the process names in the GetProcesses snapshot; Mono reads a name when it
        /// is asked for, so another process of the machine that ends meanwhile throws: ask again.
        /// </summary>
        private static T Snapshot<T>(Func<T> query)
        {
            // Attempts 0 to 4 swallow InvalidOperationException and retry; at i = 5 the filter no
            // longer matches, so the sixth failure propagates.
            for (var i = 0; ; i++)
            {
                try { return query(); }
                catch (InvalidOperationException) when (i < 5) { }
            }
        }

        /// <summary>
        /// Has data contract attributes, so a clone can carry both members; NotSerializable below
        /// has neither the attributes nor a parameterless constructor.
        /// </summary>
        [DataContract]
        public class Entity
        {
            [DataMember] public string Name { get; set; }
            [DataMember] public List<string> Items { get; set; }
        }

        public class NotSerializable
        {
            public NotSerializable(int x) { }
        }

        [Fact]
        public void ObjectCopierClonesDeepAndCountsFailures()
        {
            var source = new Entity { Name = "A", Items = new List<string> { "x" } };
            var copy = ObjectCopier.CloneClass(source);
            // Adding to the source list after cloning leaves the copy with only "x", so the list
            // itself was copied, not shared.
            source.Items.Add("y");
            Assert.Equal("A", copy.Name);
            Assert.Equal(new[] { "x" }, copy.Items);

            // The error count is static and other tests may have raised it, so the test checks an
            // increase of exactly one from the value read here.
            var errors = DsErrorState.ErrorCount;
            Assert.Null(ObjectCopier.CloneClass(new NotSerializable(1)));
            Assert.Equal(errors + 1, DsErrorState.ErrorCount);
        }

        [Fact]
        public void PathChecks()
        {
            var dir = NewFolder();
            Assert.True(PathParse.IsPartOfPath(dir, System.IO.Path.Combine(dir, "a", "b")));
            Assert.True(PathParse.IsPartOfPath(dir, dir));
            // "a" is not part of "ab", so paths are compared by whole segments rather than by
            // string prefix; a folder counts as part of itself.
            Assert.False(PathParse.IsPartOfPath(System.IO.Path.Combine(dir, "a"), System.IO.Path.Combine(dir, "ab")));

            var target = System.IO.Path.Combine(dir, "Out");
            Directory.CreateDirectory(target);
            // With "Out" and "Out (1)" already present, the first free suffix "Out (2)" is
            // returned.
            Directory.CreateDirectory(target + " (1)");
            Assert.Equal(target + " (2)", PathParse.GenerateNonExistingDirectoryNameString(target));

            var drive = UncDriveInfo.GetDrive(dir);
            Assert.True(drive.TotalNumberOfBytes > 0);
            Assert.True(drive.BytesPerSector * drive.SectorsPerCluster > 0);
            // Free bytes on the volume lie between the bytes available to the caller and the total
            // size.
            Assert.InRange(drive.TotalNumbersOfFreeBytes, drive.FreeBytesAvailable, drive.TotalNumberOfBytes);

            var install = System.IO.Path.Combine(dir, "Inst");
            Directory.CreateDirectory(System.IO.Path.Combine(install, "Config"));
            // A Config folder alone is not enough; the search only succeeds once Config holds
            // tornetec.vs.
            Assert.False(OtherInstallations.FindDSInstallationInPath(System.IO.Path.Combine(install, "sub")));
            File.WriteAllText(System.IO.Path.Combine(install, "Config", "tornetec.vs"), "");
            // The start path need not exist: from Inst/sub/deeper the search reaches Inst and
            // finds Config/tornetec.vs there.
            Assert.True(OtherInstallations.FindDSInstallationInPath(System.IO.Path.Combine(install, "sub", "deeper")));
        }

        [Fact]
        public void UnhandledExceptionIsWrittenToTheFallBackLog()
        {
            // The fallback log sits at a fixed temp path shared across runs, so the unique marker
            // tells this run's entry from older text.
            var log = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "torneTecMasterSetup", "torneTec_MasterSetup.log");
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(log));
            var marker = Guid.NewGuid().ToString("N");

            // Both the outer and the inner message are written, so the handler follows
            // InnerException.
            MsExceptions.HandleUnknownException(this,
                new UnhandledExceptionEventArgs(new Exception("outer " + marker, new Exception("inner " + marker)), true));

            var text = File.ReadAllText(log);
            Assert.Contains("Error message : outer " + marker, text);
            Assert.Contains("Error message : inner " + marker, text);
        }

        [Fact]
        public void CompatLayerAndQuoting()
        {
            var old = Environment.GetEnvironmentVariable("__COMPAT_LAYER");
            try
            {
                // The variable holds a space-separated list of layers: the list with WinXPSP3
                // makes the check true, RunAsAdmin alone makes it false; the finally restores the
                // old value.
                Environment.SetEnvironmentVariable("__COMPAT_LAYER", "WinXPSP3 RunAsAdmin");
                Assert.True(PreConditions.CheckCompatLayer());
                Environment.SetEnvironmentVariable("__COMPAT_LAYER", "RunAsAdmin");
                Assert.False(PreConditions.CheckCompatLayer());
            }
            finally
            {
                Environment.SetEnvironmentVariable("__COMPAT_LAYER", old);
            }

            var args = new[] { "/i", "C:\\My Dir", "\"C:\\My Dir\"" };
            // Only the argument containing a space is wrapped in quotes; a space-free argument and
            // one already quoted stay as they are.
            StringQuotation.QuoteCmdArgumentsIfRequired(ref args);
            Assert.Equal(new[] { "/i", "\"C:\\My Dir\"", "\"C:\\My Dir\"" }, args);
        }
    }
}
