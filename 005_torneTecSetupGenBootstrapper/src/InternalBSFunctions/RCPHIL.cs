/*
 * Configuration of an RCP and HIL installation: its configuration work folder (DSTARGETDIR\Config),
 * the machine environment variables TORNETEC_ROOT / TORNETEC_ASM_ROOT (DSTARGETDIR), its Master
 * Setup registration (HKLM\SOFTWARE\torneTec\torneTec Master Setup\<release>\<MAINPRODUCTCODE>,
 * torneTecPath) and the active installation set.
 */
using System;
using System.IO;
using Microsoft.Win32;
using torneTec.SetupGen.Bootstrapper.DataStores;
using torneTec.SetupGen.Helpers;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    public class RCPHIL
    {
        internal const string EnvironmentKey = @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment";
        internal const string MasterSetupKey = @"SOFTWARE\torneTec\torneTec Master Setup";

        private static string TargetDir
        {
            get { return Globals.Properties.GetProperty("DSTARGETDIR"); }
        }

        private static string ConfigWorkDir
        {
            get { return Path.Combine(TargetDir, "Config"); }
        }

        public void CreateConfigWorkDir()
        {
            Directory.CreateDirectory(ConfigWorkDir);
            Filesystem.SetFolderPermissionsEveryoneModify(ConfigWorkDir);
        }

        public void SetEnvironment()
        {
            SetMachineEnvironment("TORNETEC_ROOT", TargetDir);
        }

        public void SetASMEnvironment()
        {
            SetMachineEnvironment("TORNETEC_ASM_ROOT", TargetDir);
        }

        public void MasterSetupReg(string programFolder, string release)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(MasterSetupKey + "\\" + release + "\\" + Globals.Properties.GetProperty("MAINPRODUCTCODE")))
            {
                key.SetValue("torneTecPath", programFolder, RegistryValueKind.String);
            }
        }

        public void RemoveMasterSetupReg(string release)
        {
            using (RegistryKey releaseKey = Registry.LocalMachine.OpenSubKey(MasterSetupKey + "\\" + release, true))
            {
                if (releaseKey == null)
                {
                    return;
                }
                releaseKey.DeleteSubKeyTree(Globals.Properties.GetProperty("MAINPRODUCTCODE"), false);
                if (releaseKey.SubKeyCount == 0 && releaseKey.ValueCount == 0)
                {
                    Registry.LocalMachine.DeleteSubKey(MasterSetupKey + "\\" + release, false);
                }
            }
        }

        /// <summary>
        /// Removes the configuration work folder and the environment variables that point to this
        /// installation.
        /// </summary>
        public void CleanUpUninstall()
        {
            if (Directory.Exists(ConfigWorkDir))
            {
                Directory.Delete(ConfigWorkDir, true);
            }
            using (RegistryKey environment = Registry.LocalMachine.OpenSubKey(EnvironmentKey, true))
            {
                foreach (string name in new[] { "TORNETEC_ROOT", "TORNETEC_ASM_ROOT" })
                {
                    if (environment != null && TargetDir.Equals(environment.GetValue(name) as string, StringComparison.OrdinalIgnoreCase))
                    {
                        environment.DeleteValue(name, false);
                    }
                }
            }
        }

        /// <summary>
        /// This installation is no longer the active installation set.
        /// </summary>
        public void DeactivateTornetecSet()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(InstallationSetHandler.InstallationInformationKey, true))
            {
                if (key != null && TargetDir.Equals(key.GetValue("ActiveInstallationRoot") as string, StringComparison.OrdinalIgnoreCase))
                {
                    key.DeleteValue("ActiveInstallationRoot", false);
                }
            }
        }

        private static void SetMachineEnvironment(string name, string value)
        {
            using (RegistryKey environment = Registry.LocalMachine.CreateSubKey(EnvironmentKey))
            {
                environment.SetValue(name, value, RegistryValueKind.String);
            }
            Logger.Instance.LogInfoMessage("Machine environment: {0}={1}", name, value);
        }
    }
}
