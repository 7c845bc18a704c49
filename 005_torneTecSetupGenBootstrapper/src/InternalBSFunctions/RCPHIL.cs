/*
 * Configuration of an RCP and HIL installation: its configuration work folder (DSTARGETDIR\Config,
 * which also holds Config\tornetec.vs and the license files), its Master Setup registration
 * (HKLM\SOFTWARE\torneTec\torneTec Master Setup\<release>\<MAINPRODUCTCODE>, torneTecPath, read
 * by Helpers.GetTornetecRoots) and the active installation set. SetEnvironment and
 * SetASMEnvironment only log: the RCP and HIL software is not here and they name no file or key.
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
            Logger.Instance.LogInfoMessage("RCPHIL environment: the RCP and HIL software is not on this system, nothing to configure.");
        }

        public void SetASMEnvironment()
        {
            Logger.Instance.LogInfoMessage("RCPHIL ASM environment: the RCP and HIL software is not on this system, nothing to configure.");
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
        /// Removes the configuration work folder as far as it is empty: license files stay (the
        /// uninstall saves a target folder that still holds files).
        /// </summary>
        public void CleanUpUninstall()
        {
            if (!string.IsNullOrEmpty(TargetDir))
            {
                Filesystem.DeleteEmptyDirectoryRecursive(ConfigWorkDir);
            }
        }

        /// <summary>
        /// This installation is no longer the active installation set.
        /// </summary>
        public void DeactivateTornetecSet()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(InstallationSetHandler.InstallationInformationKey, true))
            {
                string active = key == null ? null : key.GetValue("ActiveInstallationRoot") as string;
                if (active != null && TargetDir != null
                    && active.TrimEnd('\\', '/').Equals(TargetDir.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase))
                {
                    key.DeleteValue("ActiveInstallationRoot", false);
                }
            }
        }
    }
}
