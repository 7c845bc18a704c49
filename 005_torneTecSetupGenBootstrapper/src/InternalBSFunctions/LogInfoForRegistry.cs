/*
 * The log folder of the running bootstrapper, kept in the registry
 * (HKLM\SOFTWARE\torneTec\Setup, BootStrapperLoggingDir) so that cascaded children and the Master
 * Setup find it. A child restores its parent's value when it ends.
 */
using Microsoft.Win32;

namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    public static class LogInfoForRegistry
    {
        private const string SetupKey = @"SOFTWARE\torneTec\Setup";
        private const string ValueName = "BootStrapperLoggingDir";

        public static string GetRegistryInfoForLog()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SetupKey))
            {
                return key == null ? null : key.GetValue(ValueName) as string;
            }
        }

        /// <summary>
        /// An empty folder removes the value.
        /// </summary>
        public static void SetRegistryInfoForLog(string logDir)
        {
            if (string.IsNullOrEmpty(logDir))
            {
                RemoveRegistryInfoForLog();
                return;
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SetupKey))
            {
                key.SetValue(ValueName, logDir, RegistryValueKind.String);
            }
        }

        public static void RemoveRegistryInfoForLog()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SetupKey, true))
            {
                if (key != null)
                {
                    key.DeleteValue(ValueName, false);
                }
            }
        }
    }
}
