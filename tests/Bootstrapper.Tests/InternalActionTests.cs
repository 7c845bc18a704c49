/*
 * Runs the bootstrapper's internal actions in this process through InProcess.Action, which returns
 * null on success and the action's result text otherwise, then checks what they did on disk, in
 * Mono's registry and in the global property store. Each test instance gets its own folder under
 * Sandbox.Root. The constructor points DSTARGETDIR, the data, menu and search folders and the
 * product code properties into that folder. The property store is shared by the whole process, so
 * each constructor overwrites what the previous test left, and SingleMsiPackages then replaces two
 * of these properties for its own media.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

namespace Bootstrapper.Tests
{
    /// <summary>
    /// One test per family of internal actions (InternalBsActionStore.ExecuteFunction), on folders
    /// and registry keys made here.
    /// </summary>
    public class InternalActionTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh folder named by
        /// six hex characters, while Root is shared by the whole run.
        /// </summary>
        private readonly string dir = Path.Combine(Sandbox.Root, "ia" + Guid.NewGuid().ToString("N").Substring(0, 6));

        /// <summary>
        /// Actions read these properties when they resolve [DSTARGETDIR], the menu and data folders
        /// and the product code. CLEANMAINPRODUCTCODE is the same GUID without braces, and
        /// PythonSearchPaths expects it in its .pth file name.
        /// </summary>
        public InternalActionTests()
        {
            Directory.CreateDirectory(dir);
            InProcess.Property("DSTARGETDIR", dir);
            InProcess.Property("MAINPRODUCTCODE", "{11111111-2222-3333-4444-555555555550}");
            InProcess.Property("CLEANMAINPRODUCTCODE", "11111111-2222-3333-4444-555555555550");
            InProcess.Property("CommonAppDataFolder", dir + "/data/");
            // RemoveMaintenanceShortcut in General finds its -menufolder under this folder:
            // dir/menu/Prod is the folder it removes.
            InProcess.Property("ProgramMenuFolder", dir + "/menu/");
            // Relative file names used later (a.zip, setup.sh, Mapping.xml) are written straight
            // into dir, which both this and DSTARGETDIR point at.
            InProcess.Property("MsiSearchPath", dir + "/");
        }

        /// <summary>
        /// Reads a string value from HKLM in Mono's registry. It returns null when the key is
        /// missing, and also when the value is missing or is not a string, because of the as cast.
        /// </summary>
        private static string Value(string key, string name)
        {
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(key))
            {
                return k == null ? null : k.GetValue(name) as string;
            }
        }

        /// <summary>
        /// Arguments are ;-separated segments of "-name value". SetProperty also accepts its own
        /// name as a leading segment, as the first call shows.
        /// </summary>
        [Fact]
        public void StoreActions()
        {
            Assert.Null(InProcess.Action("SetProperty", "SetProperty;-name IA_P;-value v"));
            Assert.Equal("v", InProcess.Properties.GetProperty("IA_P"));
            // Without -value the error level is raised, so InProcess.Action hands back the
            // action's message instead of null.
            Assert.Equal("No parameter value issued.", InProcess.Action("SetProperty", "-name IA_P"));
            Assert.Null(InProcess.Action("ForceReboot", ""));
            Assert.Equal("1", InProcess.Properties.GetProperty("_BsActionRebootNeeded"));

            // DeleteProductConfig takes a folder relative to DSINITIALCONFIG and removes it
            // together with its subfolders.
            InProcess.Property("DSINITIALCONFIG", dir);
            Directory.CreateDirectory(Path.Combine(dir, "cfg", "sub"));
            Assert.Null(InProcess.Action("DeleteProductConfig", "cfg"));
            Assert.False(Directory.Exists(Path.Combine(dir, "cfg")));
            Assert.Equal("Wrong parameter!", InProcess.Action("DeleteProductConfig", ""));
            // An unknown top-level action gives the text "Not defined" rather than an exception.
            Assert.Equal("Not defined", InProcess.Action("NoSuchAction", ""));
        }

        /// <summary>
        /// General picks its sub-function from the first segment. The steps build on one another:
        /// the folder made first becomes the zip target, is then emptied of .txt files, and is
        /// removed once it is empty.
        /// </summary>
        [Fact]
        public void General()
        {
            string folder = Path.Combine(dir, "new");
            Assert.Null(InProcess.Action("General", "CreateFolder;-folder " + folder));
            Assert.True(Directory.Exists(folder));
            // A -folder flag with no value counts as missing and gives the same message shape as
            // SetProperty's.
            Assert.Equal("No parameter folder issued.", InProcess.Action("General", "CreateFolder;-folder"));

            // The entry is nested so that extraction has to create sub/ under the target.
            using (ZipArchive zip = ZipFile.Open(Path.Combine(dir, "a.zip"), ZipArchiveMode.Create))
            {
                using (var w = new StreamWriter(zip.CreateEntry("sub/x.txt").Open())) { w.Write("x"); }
            }
            Assert.Null(InProcess.Action("General", "ExtractZipFile;-zipFile a.zip;-target " + folder));
            Assert.True(File.Exists(Path.Combine(folder, "sub", "x.txt")));
            // There is no folder argument; the cleanup reaches folder/sub because folder lies
            // under DSTARGETDIR.
            Assert.Null(InProcess.Action("General", "CleanupFilesInTargetDir;-extension txt"));
            Assert.False(File.Exists(Path.Combine(folder, "sub", "x.txt")));
            // This succeeds only because the cleanup above left sub and folder empty.
            Assert.Null(InProcess.Action("General", "RemoveEmptyDirectoryRecursive;-dirToDelete " + folder));
            Assert.False(Directory.Exists(folder));

            // Leaf has no subkeys and Tree has one. Names are compared in lower case, matching the
            // lower-cased folders of Mono's registry (see Sandbox.Registry).
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\IaBase\Leaf").Close();
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\IaBase\Tree\Sub").Close();
            Assert.Null(InProcess.Action("General", @"DeleteHKLMRegKeyWithoutSubkeys;-basekey SOFTWARE\IaBase;-key Leaf"));
            Assert.Null(InProcess.Action("General", @"DeleteHKLMRegKeyWithoutSubkeys;-basekey SOFTWARE\IaBase;-key Tree"));
            // Tree survives because it still holds Sub, yet the call for Tree still returned null.
            Assert.Equal(new[] { "tree" }, Array.ConvertAll(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\IaBase").GetSubKeyNames(), n => n.ToLowerInvariant()));

            // There is no Mapping.xml in dir yet, so the check sets the flag to 0;
            // InstallationSetEntries gets 1 once that file exists.
            Assert.Null(InProcess.Action("General", "CheckInstallationSetInstance"));
            Assert.Equal("0", InProcess.Properties.GetProperty("_BsConfigureInstallationSetInstance"));
            // An unknown General sub-function raises the error level with an empty result, so the
            // result is "" and not null.
            Assert.Equal(string.Empty, InProcess.Action("General", "Unknown"));

            // The menu folder goes with its last shortcut.
            Directory.CreateDirectory(Path.Combine(dir, "menu", "Prod"));
            File.WriteAllText(Path.Combine(dir, "menu", "Prod", "Maintenance.lnk"), "");
            // -name is matched to Maintenance.lnk inside ProgramMenuFolder/Prod. Removing the only
            // shortcut takes the folder with it.
            Assert.Null(InProcess.Action("General", "RemoveMaintenanceShortcut;-name Maintenance;-menufolder Prod"));
            Assert.False(Directory.Exists(Path.Combine(dir, "menu", "Prod")));
        }

        /// <summary>
        /// Builds InstallationSetInstance.xml under dir/InstallationSet/Info step by step. The
        /// first action creates the file and the later ones edit it, so the order matters. Each
        /// assertion reloads the file and sees what was written to disk.
        /// </summary>
        [Fact]
        public void InstallationSetEntries()
        {
            string isi = Path.Combine(dir, "InstallationSet", "Info", "InstallationSetInstance.xml");
            // These actions take bare parameters with no leading sub-function segment.
            Assert.Null(InProcess.Action("CreateInstallationSetInstanceProduct", "-un Prod;-ver 1.2"));
            Assert.Equal("1.2", (string)XDocument.Load(isi).Root.Element("Products").Element("Product").Attribute("Version"));

            Assert.Null(InProcess.Action("SetProductInstalledFlagISIxml", "-file " + isi + ";-uniquename Prod;-installed 0"));
            Assert.Equal("0", (string)XDocument.Load(isi).Root.Element("Products").Element("Product").Attribute("Installed"));
            // There is no entry for the unique name Other, so the update fails and the message
            // names the file.
            Assert.Equal("Failed updating install flag for: " + isi + "!", InProcess.Action("SetProductInstalledFlagISIxml", "-file " + isi + ";-uniquename Other;-installed 1"));

            // This action's parameters sit space-separated in one segment, unlike the ;-separated
            // ones above.
            Assert.Null(InProcess.Action("ConfigurePredefinedInstallationSetInfo", "-un Prod -sbn GR -ver 2.0"));
            Assert.Equal("2.0", (string)XDocument.Load(isi).Root.Element("GlobalResource").Attribute("Version"));

            // SetInstallationSet marks the products of the packages (Mapping.xml) as installed.
            File.WriteAllText(Path.Combine(dir, "Mapping.xml"), "<Mapping><Package Name=\"Pkg\" UniqueName=\"Prod\" /></Mapping>");
            // This is the same check as in General, now giving 1 because Mapping.xml exists in
            // dir.
            Assert.Null(InProcess.Action("General", "CheckInstallationSetInstance"));
            Assert.Equal("1", InProcess.Properties.GetProperty("_BsConfigureInstallationSetInstance"));

            Assert.Null(InProcess.Action("ISIRemoveProductEntry", "-un Prod"));
            Assert.Null(XDocument.Load(isi).Root.Element("Products").Element("Product"));
            // A second removal finds no entry, and the message names the product.
            Assert.Contains("No product entry <Prod>", InProcess.Action("ISIRemoveProductEntry", "-un Prod"));
        }

        [Fact]
        public void RcpHil()
        {
            // Config is created under DSTARGETDIR; CleanUpUninstall below relies on it existing.
            Assert.Null(InProcess.Action("RCPHIL", "CreateConfigWorkDir"));
            Assert.True(Directory.Exists(Path.Combine(dir, "Config")));
            // The key path combines -release and MAINPRODUCTCODE with its braces, and the value
            // holds -programFolder.
            Assert.Null(InProcess.Action("RCPHIL", "MasterSetupReg;-programFolder " + dir + ";-release 2024-A"));
            Assert.Equal(dir, Value(@"SOFTWARE\torneTec\torneTec Master Setup\2024-A\{11111111-2222-3333-4444-555555555550}", "torneTecPath"));

            Assert.Null(InProcess.Action("RCPHIL", "RemoveMasterSetupReg;-release 2024-A"));
            // Removal deletes the whole release key, not only the product subkey beneath it.
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\torneTec\torneTec Master Setup\2024-A"));
            // The license files in Config stay, the empty folders go.
            Directory.CreateDirectory(Path.Combine(dir, "Config", "empty"));
            File.WriteAllText(Path.Combine(dir, "Config", "license.dsp"), "x");
            Assert.Null(InProcess.Action("RCPHIL", "CleanUpUninstall"));
            Assert.True(File.Exists(Path.Combine(dir, "Config", "license.dsp")));
            Assert.False(Directory.Exists(Path.Combine(dir, "Config", "empty")));

            // The active set is this one, written with a trailing separator.
            using (RegistryKey info = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\torneTec\InstallationInformation"))
            {
                info.SetValue("ActiveInstallationRoot", dir + "\\");
            }
            // The value is removed even though the stored path ends in a separator and DSTARGETDIR
            // does not.
            Assert.Null(InProcess.Action("RCPHIL", "DeactivateTornetecSet"));
            Assert.Null(Value(@"SOFTWARE\torneTec\InstallationInformation", "ActiveInstallationRoot"));
        }

        [Fact]
        public void ProductConfigurations()
        {
            string template = Path.Combine(dir, "impl.imf");
            // The template carries a [DSTARGETDIR] placeholder so that resolution is visible in
            // the output.
            File.WriteAllText(template, "<Manifest Path=\"[DSTARGETDIR]\" />");
            // Writes a resolved copy under -path with the same file name; the template itself is
            // left as it was.
            Assert.Null(InProcess.Action("XILAPI", "ConfigureImplementationManifest;-file " + template + ";-path " + dir + "/imf"));
            Assert.Equal("<Manifest Path=\"" + dir + "\" />", File.ReadAllText(Path.Combine(dir, "imf", "impl.imf")));
            // This resolves the template in place, so it has to run after the copy above has been
            // checked.
            Assert.Null(InProcess.Action("ControlDesk", "CDNGConfigureIn2softConfigXml;-file " + template));
            Assert.DoesNotContain("[DSTARGETDIR]", File.ReadAllText(template));

            Assert.Null(InProcess.Action("ControlDesk", "ConfigureControlDesk;-install"));
            // Asking for both -install and -remove is rejected.
            Assert.Equal("Only one of -install, -modify, -repair or -remove must be specified as parameter.", InProcess.Action("ControlDesk", "ConfigureControlDesk;-install;-remove"));

            // SystemDesk, AutomationDesk and SYNECT are not here: their actions only log.
            Assert.Null(InProcess.Action("SystemDesk", "-install -ver 4.0"));
            // Without -install or -remove the action fails with this text.
            Assert.Equal("Neither install nor remove have been specified as valid command.", InProcess.Action("SystemDesk", "-ver 4.0"));
            Assert.Null(InProcess.Action("AutomationDesk", "ConfigureInstall"));
            Assert.Null(InProcess.Action("SYNECT", "InstallSYNECTServerMsSql;-Shortversion 24"));
        }

        [Fact]
        public void PythonSearchPaths()
        {
            // DSPYTHON39ROOT points into dir. The action creates Lib/site-packages there and
            // writes a .pth file named with the brace-less product code, whose content is
            // DSTARGETDIR plus a newline.
            string python = Path.Combine(dir, "Python39");
            InProcess.Property("DSPYTHON39ROOT", python);
            string sitePackages = Path.Combine(python, "Lib", "site-packages");
            Assert.Null(InProcess.Action("PythonExtensions", "ConfigurePythonExtensionsSearchPath;-x64"));
            Assert.Equal(dir + "\n", File.ReadAllText(Path.Combine(sitePackages, "torneTec_11111111-2222-3333-4444-555555555550.pth")));
            Assert.Null(InProcess.Action("PythonExtensions", "CleanUpPythonExtensionsSearchPath"));
            // Cleanup removes the file it wrote and leaves the folder empty.
            Assert.Empty(Directory.GetFiles(sitePackages));
            // ConfigureRtt needs -ver; without it the usual missing-parameter text comes back.
            Assert.Equal("No parameter ver issued.", InProcess.Action("RTT", "ConfigureRtt"));
        }

        [Fact]
        public void OlderInstallationsAndMatlab()
        {
            // ModelCompare and TargetLink are not here: the checks find nothing.
            Assert.Null(InProcess.Action("ModelCompare", "CheckOldMOC"));
            Assert.Null(InProcess.Action("TargetLink", "CheckOldTL"));

            // Two versions are registered. 23.2 must win as the newest even though "9.6" sorts
            // after it as text, so versions are compared as numbers.
            foreach (string version in new[] { "9.6", "23.2" })
            {
                Registry.LocalMachine.CreateSubKey(@"SOFTWARE\MathWorks\MATLAB\" + version).SetValue("MATLABROOT", "/opt/matlab/" + version);
            }
            string connections = @"SOFTWARE\torneTec\MatlabConnections\11111111-2222-3333-4444-555555555550";
            // These three actions take the product folder as their whole argument. The connections
            // key is named by the brace-less product code.
            Assert.Null(InProcess.Action("ConfigureNewestPreferredMatlabForProduct", dir));
            Assert.Equal("23.2", Value(connections, "PreferredMatlab"));
            Assert.Null(InProcess.Action("AddAllCompatibleMatlabConnectionsForProduct", dir));
            // Every registered version becomes a value named by the version that holds its root
            // path.
            Assert.Equal("/opt/matlab/9.6", Value(connections, "9.6"));
            Assert.Null(InProcess.Action("RemoveMatlabConnectionsForProduct", dir));
            // Removal deletes the whole connections key.
            Assert.Null(Registry.LocalMachine.OpenSubKey(connections));
        }

        [Fact]
        public void SingleMsiPackages()
        {
            // Real example media: MsiSearchPath and MAINPRODUCTCODE are pointed at it, replacing
            // the constructor's values for this test.
            Media media = Sandbox.MakeMedia();
            string msi = Path.Combine(media.MediaPath, media.Name + ".msi");
            InProcess.Property("MsiSearchPath", media.MediaPath);
            InProcess.Property("MAINPRODUCTCODE", media.ProductCode);

            // The relative -file is found through MsiSearchPath. -targetdir becomes TARGETDIR and
            // -bscmd adds EXTRA=1, and both show up in products.txt.
            Assert.Null(InProcess.Action("InstallMSIFile", "-file " + media.Name + ".msi;-targetdir " + dir + ";-bscmd EXTRA=1"));
            string record = Sandbox.StandIn("products.txt");
            Assert.Contains("ProductName\ttorneTec " + media.Name, record);
            Assert.Contains("Property.EXTRA\t1", record);
            Assert.Contains("Property.TARGETDIR\t" + dir, record);
            // An additional file that cannot be found fails the action, and the message names that
            // file.
            Assert.Contains("not found: <missing.cab>", InProcess.Action("InstallMSIFile", "-file " + msi + ";-additionalFile1 missing.cab"));

            // Repair shows up as a REINSTALL line in msistandin.log.
            Assert.Null(InProcess.Action("RepairMSIFile", "-file " + msi));
            Assert.Contains("REINSTALL=ALL REINSTALLMODE=emusv", Sandbox.StandIn("msistandin.log"));
            // The installed package is the media's version: nothing to update, the actions go on.
            Assert.Null(InProcess.Action("PrepareUpdateBsMsi", ""));
        }

        [Fact]
        public void SetupPrograms()
        {
            // The script writes its first argument to ran.txt next to itself and exits with its
            // second argument.
            string script = Path.Combine(dir, "setup.sh");
            File.WriteAllText(script, "#!/bin/sh\necho \"$1\" > \"$(dirname \"$0\")/ran.txt\"\nexit $2\n");
            // File.WriteAllText creates the script without execute permission, so it is granted
            // here before the action runs it.
            System.Diagnostics.Process.Start("chmod", "+x " + script).WaitForExit();

            // "hello 0" reaches the script as $1 and $2, so it writes hello and exits with 0.
            Assert.Null(InProcess.Action("ExecuteSetupExe", "-file setup.sh;-args hello 0"));
            Assert.Equal("hello\n", File.ReadAllText(Path.Combine(dir, "ran.txt")));
            // A non-zero exit code makes the action fail with an empty result text.
            Assert.Equal(string.Empty, InProcess.Action("ExecuteSetupExe", "-file setup.sh;-args bye 1603"));
        }
    }
}
