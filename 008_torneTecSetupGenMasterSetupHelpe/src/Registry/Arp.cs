/*
 * Builds ArpMainEntry objects for the instance product codes derived from each known main product
 * code, keyed by the instance GUID. The HKLM Uninstall key is opened only to confirm it can be
 * read; arpRegkey is not used after the null check. A code whose derivation throws is logged and
 * skipped without stopping the others. Any outer failure returns an empty dictionary, the same
 * result as when nothing was found.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using torneTec.SetupGen.Helpers.Arp;
using torneTec.SetupGen.Helpers;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.MasterSetup.Helper.Registry
{
    public static class Arp
    {
        /// <summary>
        /// zeroInstance set to true also includes instance codes whose text form ends in '0', which
        /// are skipped by default.
        /// </summary>
        public static Dictionary<Guid, ArpMainEntry> GetTornetecInstallationArpMainEntries
         (List<Guid> knownMainProductCodes, bool zeroInstance = false)
        {
            Dictionary<Guid, ArpMainEntry> keys = new Dictionary<Guid, ArpMainEntry>();

            try
            {
                using (RegistryKey arpRegkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey
                  ("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall", false))
                {
                    if (arpRegkey == null)
                    {
                        Logger.Instance.LogErrorMessage("Could not open ARP Registry!");

                        // An unreadable key gives an empty result, which callers cannot tell apart
                        // from having no entries.
                        return new Dictionary<Guid, ArpMainEntry>();
                    }

                    foreach (Guid currentKey in knownMainProductCodes)
                    {
                        // The try block is per main code, so a failure drops only that code's
                        // instances.
                        try
                        {
                            List<Guid> instanceRelatedProductCodeGuid = InstanceGuids.CreateInstanceProductCodeGuids(currentKey);
                            foreach (Guid instance in instanceRelatedProductCodeGuid)
                            {
                                // ToString() uses the lowercase, unbraced "D" form and tests its
                                // last hex digit, e.g. "...-00000000001a" is kept and
                                // "...-000000000010" is skipped.
                                if ((!instance.ToString().EndsWith("0")) || zeroInstance)
                                {
                                    // Uses the braced uppercase form, e.g. "{1234ABCD-...}", which
                                    // is how Uninstall subkeys are named.
                                    ArpMainEntry arpEntry = new ArpMainEntry(instance.ToString("B").ToUpper());

                                    // Indexer assignment, so an instance code produced by two main
                                    // codes overwrites its entry instead of throwing.
                                    keys[instance] = arpEntry;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Instance.LogErrorMessage("An error occured. Reason: <" + ex.Message + ">");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogErrorMessage("An error occured. Reason: <" + ex.Message + ">");
                return new Dictionary<Guid, ArpMainEntry>();
            }

            return keys;
        }
    }
}
