/*
 * Registry entries of a product instance beside its ARP entry:
 * - the local license storage: HKLM\SOFTWARE\torneTec\LicenseMap, value CLEANMAINPRODUCTCODE = the
 *   product's ProgramData folder (which holds license.dsp);
 * - the installation sets: HKLM\SOFTWARE\torneTec\InstallationInformation\InstallationInstances\*
 *   with InstallationRoot; an entry whose set is gone is removed.
 */
using System;
using System.IO;
using Microsoft.Win32;
using torneTec.SetupGen.Bootstrapper.DataStores;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    /// <summary>
    /// Wraps every failure of the RegistryManipulator methods and keeps the original exception as
    /// the inner exception.
    /// </summary>
    public class RegistryManipulatorException : Exception
    {
        public RegistryManipulatorException(string message) : base(message) { }
        public RegistryManipulatorException(string message, Exception inner) : base(message, inner) { }
    }

    public static class RegistryManipulator
    {
        /// <summary>
        /// Holds one value per product, named by CLEANMAINPRODUCTCODE.
        /// </summary>
        internal const string LicenseMapKey = @"SOFTWARE\torneTec\LicenseMap";
        /// <summary>
        /// Derived from InstallationSetHandler's key, so both classes work under the same
        /// InstallationInformation key.
        /// </summary>
        internal const string InstallationInstancesKey = InstallationSetHandler.InstallationInformationKey + @"\InstallationInstances";

        public static void CreateLocalLicenseStorage()
        {
            string productCode = Globals.Properties.GetProperty("CLEANMAINPRODUCTCODE");
            // For example, CommonAppDataFolder C:\ProgramData and product code ABC give
            // C:\ProgramData\torneTec\ABC; only this path is registered, and no folder is created
            // here.
            string storage = Path.Combine(Globals.Properties.GetProperty("CommonAppDataFolder"), "torneTec", productCode);
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(LicenseMapKey))
                {
                    // A second call for the same product overwrites its value rather than adding
                    // one.
                    key.SetValue(productCode, storage, RegistryValueKind.String);
                }
                Logger.Instance.LogInfoMessage("Local license storage of {0}: <{1}>", productCode, storage);
            }
            catch (Exception ex)
            {
                throw new RegistryManipulatorException("Could not create the local license storage: " + ex.Message, ex);
            }
        }

        public static void RemoveLicenseMap()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(LicenseMapKey, true))
                {
                    if (key != null)
                    {
                        // A missing LicenseMap key or value is not an error, so removal can run
                        // more than once.
                        key.DeleteValue(Globals.Properties.GetProperty("CLEANMAINPRODUCTCODE"), false);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new RegistryManipulatorException("Could not remove the license map: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Removes only stale entries: those with an empty InstallationRoot or without the
        /// InstallationSetInstance.xml that ActivateInstallationSet also requires. Sets still on
        /// disk keep their entries.
        /// </summary>
        public static void RemoveInstallationSetRegistryInfo()
        {
            try
            {
                using (RegistryKey instances = Registry.LocalMachine.OpenSubKey(InstallationInstancesKey, true))
                {
                    if (instances == null)
                    {
                        return;
                    }
                    // GetSubKeyNames returns an array taken before the loop, so deleting subkeys
                    // inside the loop does not disturb the enumeration.
                    foreach (string instance in instances.GetSubKeyNames())
                    {
                        string root;
                        // Opened read-only and disposed before the deletion, so the instance key
                        // is not held open while its tree is removed.
                        using (RegistryKey instanceKey = instances.OpenSubKey(instance))
                        {
                            // A value that is missing or not a string reads as null and makes the
                            // entry count as stale.
                            root = instanceKey.GetValue("InstallationRoot") as string;
                        }
                        if (string.IsNullOrEmpty(root) || !File.Exists(Path.Combine(root, @"InstallationSet\Info\InstallationSetInstance.xml")))
                        {
                            Logger.Instance.LogInfoMessage("Removing registry info of installation set <{0}> ({1}).", instance, root);
                            // DeleteSubKeyTree also removes any subkeys below the instance key.
                            instances.DeleteSubKeyTree(instance);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure stops the loop, and entries deleted before it stay deleted.
                throw new RegistryManipulatorException("Could not remove the installation set info: " + ex.Message, ex);
            }
        }
    }
}
