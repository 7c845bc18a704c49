/*
 * Connects a product (its destination root) to the installed MATLAB versions, which MATLAB lists
 * under HKLM\SOFTWARE\MathWorks\MATLAB\<version>, value MATLABROOT. The connections are kept
 * under HKLM\SOFTWARE\torneTec\MatlabConnections\<CLEANMAINPRODUCTCODE>: DestinationRoot, one
 * value per connected version (its MATLABROOT) and, for the preferred one, PreferredMatlab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using torneTec.SetupGen.Bootstrapper.DataStores;
using torneTec.SetupGen.Helpers;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.Bootstrapper.ExternalResources
{
    public class MatlabConfiguration
    {
        /// <summary>
        /// There is one sub key per product, named by CLEANMAINPRODUCTCODE. Every method here
        /// writes or deletes only that key.
        /// </summary>
        private static string ConnectionsKey
        {
            get { return @"SOFTWARE\torneTec\MatlabConnections\" + Globals.Properties.GetProperty("CLEANMAINPRODUCTCODE"); }
        }

        public bool AddAllCompatibleMatlabConnectionsForProduct(string destinationRoot)
        {
            // The MATLAB versions are read before the connections key is opened. Existing values
            // under the key are not cleared: listed versions are added or overwritten, and other
            // versions stay.
            var matlabs = InstalledMatlabs();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ConnectionsKey))
            {
                key.SetValue("DestinationRoot", destinationRoot, RegistryValueKind.String);
                foreach (var matlab in matlabs)
                {
                    key.SetValue(matlab.Key, matlab.Value, RegistryValueKind.String);
                    Logger.Instance.LogInfoMessage("Connected MATLAB {0} <{1}> to <{2}>.", matlab.Key, matlab.Value, destinationRoot);
                }
            }
            // The result is true even when no MATLAB is installed. In that case only
            // DestinationRoot has been written.
            return true;
        }

        /// <summary>
        /// Connects the newest MATLAB and makes it the preferred one. False when none is installed.
        /// </summary>
        public bool ConfigureNewestPreferredMatlabForProduct(string destinationRoot)
        {
            // Versions are ordered by their key names parsed as MsiVersion, not compared as
            // strings. On an empty list, LastOrDefault gives a default pair.
            var newest = InstalledMatlabs().OrderBy(m => new MsiVersion(m.Key)).LastOrDefault();
            // A default KeyValuePair has a null Key, which is how the "none installed" case is
            // detected.
            if (newest.Key == null)
            {
                Logger.Instance.LogWarningMessage("No MATLAB installation found.");
                return false;
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ConnectionsKey))
            {
                key.SetValue("DestinationRoot", destinationRoot, RegistryValueKind.String);
                key.SetValue(newest.Key, newest.Value, RegistryValueKind.String);
                // PreferredMatlab holds the version name. That version's own value, written just
                // above, holds its MATLABROOT.
                key.SetValue("PreferredMatlab", newest.Key, RegistryValueKind.String);
            }
            Logger.Instance.LogInfoMessage("Preferred MATLAB {0} <{1}> for <{2}>.", newest.Key, newest.Value, destinationRoot);
            return true;
        }

        public bool RemoveMatlabConnectionsForProduct(string destinationRoot)
        {
            // Passing false means a missing key raises no error. destinationRoot is used only in
            // the log message.
            Registry.LocalMachine.DeleteSubKeyTree(ConnectionsKey, false);
            Logger.Instance.LogInfoMessage("Removed the MATLAB connections of <{0}>.", destinationRoot);
            return true;
        }

        private static List<KeyValuePair<string, string>> InstalledMatlabs()
        {
            var matlabs = new List<KeyValuePair<string, string>>();
            // OpenSubKey returns null when MATLAB has no registry key. The loop then runs over an
            // empty array, and the result is an empty list.
            using (RegistryKey versions = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MathWorks\MATLAB"))
            {
                foreach (string version in versions == null ? new string[0] : versions.GetSubKeyNames())
                {
                    using (RegistryKey key = versions.OpenSubKey(version))
                    {
                        // The `as string` cast turns a missing or non-string MATLABROOT into null.
                        // Such entries, and empty ones, are skipped.
                        string root = key.GetValue("MATLABROOT") as string;
                        if (!string.IsNullOrEmpty(root))
                        {
                            // Each pair is the version sub key name and its MATLABROOT folder. The
                            // callers write these as the value name and the value data.
                            matlabs.Add(new KeyValuePair<string, string>(version, root));
                        }
                    }
                }
            }
            return matlabs;
        }
    }
}
