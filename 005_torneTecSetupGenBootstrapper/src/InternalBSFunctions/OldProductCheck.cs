/*
 * ModelCompare and TargetLink cannot be installed beside an older installation of themselves that
 * does not belong to this product: the checks fail while the ARP list holds one.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using torneTec.SetupGen.Bootstrapper.DataStores;

namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    public class ModelCompareFunctionsException : Exception
    {
        public ModelCompareFunctionsException(string message) : base(message) { }
    }

    public class TargetLinkFunctionsException : Exception
    {
        public TargetLinkFunctionsException(string message) : base(message) { }
    }

    public static class ModelCompareFunctions
    {
        public static void CheckOldMOC()
        {
            string found = OtherInstallation("ModelCompare");
            if (found != null)
            {
                throw new ModelCompareFunctionsException("An older ModelCompare is installed: " + found + ". Uninstall it first.");
            }
        }

        /// <summary>
        /// DisplayName of an ARP entry starting with name that is no instance of this product.
        /// </summary>
        internal static string OtherInstallation(string name)
        {
            string mainProductCode = Globals.Properties.GetProperty("MAINPRODUCTCODE") ?? string.Empty;
            string ownPrefix = mainProductCode.Length > 2 ? mainProductCode.Substring(0, mainProductCode.Length - 2) : mainProductCode;
            using (RegistryKey uninstall = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall"))
            {
                foreach (string key in uninstall == null ? new string[0] : uninstall.GetSubKeyNames())
                {
                    using (RegistryKey entry = uninstall.OpenSubKey(key))
                    {
                        string displayName = entry == null ? null : entry.GetValue("DisplayName") as string;
                        if (displayName != null && displayName.StartsWith(name, StringComparison.OrdinalIgnoreCase)
                            && !(ownPrefix.Length > 0 && key.StartsWith(ownPrefix, StringComparison.OrdinalIgnoreCase)))
                        {
                            return displayName;
                        }
                    }
                }
            }
            return null;
        }
    }

    public static class TargetLinkFunctions
    {
        public static void CheckOldTL()
        {
            string found = ModelCompareFunctions.OtherInstallation("TargetLink");
            if (found != null)
            {
                throw new TargetLinkFunctionsException("An older TargetLink is installed: " + found + ". Uninstall it first.");
            }
        }
    }
}
