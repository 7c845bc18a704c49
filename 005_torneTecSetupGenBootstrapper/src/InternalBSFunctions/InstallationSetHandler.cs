/*
 * Activates an installation set for the torneTec Installation Manager: the set whose
 * InstallationSet\Info\InstallationSetInstance.xml lies in the target folder becomes the active one
 * (HKLM\SOFTWARE\torneTec\InstallationInformation, ActiveInstallationRoot). Needs an installed
 * Installation Manager.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    /// <summary>
    /// Construct this class only where the Installation Manager is installed: the constructor
    /// throws FileNotFoundException when InstallationManager.exe is missing, so creating an
    /// instance also serves as that check.
    /// </summary>
    public class InstallationSetHandler
    {
        /// <summary>
        /// RegistryManipulator builds its InstallationInstances key under this key, and
        /// RCPHIL.DeactivateTornetecSet deletes the ActiveInstallationRoot value written here.
        /// </summary>
        internal const string InstallationInformationKey = @"SOFTWARE\torneTec\InstallationInformation";

        public InstallationSetHandler()
        {
            // CommonProgramW6432 names the 64-bit Common Files folder even in a 32-bit process;
            // where it is unset, the path falls back to the process's CommonProgramFiles folder.
            string imPath = Path.Combine(Environment.GetEnvironmentVariable("CommonProgramW6432") ?? Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles),
                                         @"torneTec\InstallationManager\bin\InstallationManager.exe");
            if (!File.Exists(imPath))
            {
                throw new FileNotFoundException("torneTec Installation Manager not found.", imPath);
            }
        }

        public bool ActivateInstallationSet(string targetDir)
        {
            // The null or empty test comes first because Path.Combine would throw on null; either
            // failure only logs a warning and writes nothing.
            if (string.IsNullOrEmpty(targetDir) || !File.Exists(Path.Combine(targetDir, @"InstallationSet\Info\InstallationSetInstance.xml")))
            {
                Logger.Instance.LogWarningMessage("No installation set in <{0}>.", targetDir);
                return false;
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(InstallationInformationKey))
            {
                // Overwrites any earlier active root, storing the path as given;
                // DeactivateTornetecSet trims trailing separators when comparing.
                key.SetValue("ActiveInstallationRoot", targetDir, RegistryValueKind.String);
            }
            Logger.Instance.LogInfoMessage("Activated installation set <{0}>.", targetDir);
            return true;
        }
    }
}
