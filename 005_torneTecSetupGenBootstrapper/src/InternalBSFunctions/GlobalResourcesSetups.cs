/*
 * Global resources are shared components (such as the Installation Manager) that have their own
 * setup in a sub-folder of the media and are installed by a cascaded bootstrapper run. GRSetups.xml
 * (in MsiSearchPath, or in the installed bootstrapper folder) names them:
 *   <GRSetups><GRSetup PackageName="Cascaded_X" Folder="X" ProductCode="{...}" /></GRSetups>
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using torneTec.SetupGen.Bootstrapper.CommandLineOptions;
using torneTec.SetupGen.Bootstrapper.DataStores;
using torneTec.SetupGen.Bootstrapper.Exceptions;
using torneTec.SetupGen.MasterSetup.Core.Entities;
using torneTec.SetupGen.MasterSetup.Core.Serialization;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    public static class GlobalResourcesSetups
    {
        /// <summary>
        /// components: {package name, install state} with the states of
        /// VariablePattern.ReplaceFeatureInstallState (1 install, 2 repair, 3 remove, 0 nothing).
        /// Packages that GRSetups.xml does not name are no global resources and are skipped.
        /// </summary>
        public static void InstallGlobalResources(string[][] components, bool debug)
        {
            foreach (string[] component in components)
            {
                XElement setup = FindSetup(component[0]);
                if (setup == null)
                {
                    Logger.Instance.LogTraceMessage("No global resource setup for package <{0}>.", component[0]);
                    continue;
                }
                string guid = (string)setup.Attribute("ProductCode");
                string mediaPath = MediaPath((string)setup.Attribute("Folder"));
                string args;
                switch (component[1])
                {
                    case "1":
                        args = "--install --all --msisearchpath \"" + mediaPath + "\"";
                        break;
                    case "2":
                        args = "--repair " + guid + " --msisearchpath \"" + mediaPath + "\"";
                        break;
                    case "3":
                        args = "--uninstall " + guid;
                        break;
                    default:
                        continue;
                }
                RunChild(component[0], args, debug);
            }
        }

        /// <summary>
        /// Runs a setup program of the media (path relative to MsiSearchPath or absolute) and waits
        /// for it. True when it returns 0 or 3010 (success, restart needed).
        /// </summary>
        public static bool ExecuteSetupExe(string file, string args)
        {
            string setupPath = Path.IsPathRooted(file) ? file : Path.Combine(Globals.Properties.GetProperty("MsiSearchPath"), file);
            using (Process setup = new Process())
            {
                setup.StartInfo.FileName = setupPath;
                setup.StartInfo.Arguments = args;
                setup.StartInfo.UseShellExecute = false;
                Logger.Instance.LogInfoMessage("Starting setup: \"{0}\" {1}", setupPath, args);
                setup.Start();
                setup.WaitForExit();
                Logger.Instance.LogInfoMessage("Setup returns: {0}", setup.ExitCode);
                if (3010 == setup.ExitCode)
                {
                    Globals.Properties.AddProperty("_BsMsiRebootNeeded", "1");
                }
                return 0 == setup.ExitCode || 3010 == setup.ExitCode;
            }
        }

        /// <summary>
        /// Repairs, or modifies with all features selected, the installed cascaded setup guid whose
        /// media is the folder foldername of MsiSearchPath.
        /// </summary>
        public static void RepairModifyCascadedSetup(string packageName, string folderName, string guid, bool isModify, bool debug)
        {
            string args = (isModify ? "--modify " : "--repair ") + guid + " --msisearchpath \"" + MediaPath(folderName) + "\"";
            if (isModify)
            {
                // A modify runs unattended from a configuration file, as the Master Setup starts it.
                var input = new DsBootStrapperInput { MainProductCode = new Guid(guid) };
                input.DsUserInputProduct = new DsUserInputProduct { MainProductCode = input.MainProductCode };
                input.DsUserInputProduct.DsBootStrapperProperties["_BS_INSTANCE_ID"] = guid.Trim('{', '}').Substring(35).ToUpper();
                string configFile = Path.Combine(DataStores.Helpers.LoggingDirFullName, packageName + "_config.xml");
                if (!DsEntitySerialization.SerializeEntity<DsBootStrapperInput>(configFile, input))
                {
                    throw new BootstrapperException("Could not write the configuration file <" + configFile + ">.");
                }
                args += " --load \"" + configFile + "\"";
            }
            RunChild(packageName, args, debug);
        }

        private static void RunChild(string packageName, string args, bool debug)
        {
            if (debug)
            {
                args += " --verbose";
            }
            if (MsCmdLineArgs.CmdParams["--ignorependingreboot"] != "false")
            {
                args += " --ignorependingreboot";
            }
            int result = new BootStrapperCascaded().ExecuteBootstrapperSetup(args);
            if (0 != result)
            {
                throw new BootstrapperException("Setup of global resource <" + packageName + "> failed: " + result);
            }
        }

        private static string MediaPath(string folderName)
        {
            return Path.Combine(Globals.Properties.GetProperty("MsiSearchPath"), folderName) + "\\";
        }

        private static XElement FindSetup(string packageName)
        {
            foreach (string folder in new[] { Globals.Properties.GetProperty("MsiSearchPath"), Globals.Properties.GetProperty("InstalledBootstrapperPath") })
            {
                string file = string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, "GRSetups.xml");
                if (file != null && File.Exists(file))
                {
                    return XDocument.Load(file).Root.Elements("GRSetup")
                                    .FirstOrDefault(s => packageName.Equals((string)s.Attribute("PackageName"), StringComparison.OrdinalIgnoreCase));
                }
            }
            return null;
        }
    }
}
