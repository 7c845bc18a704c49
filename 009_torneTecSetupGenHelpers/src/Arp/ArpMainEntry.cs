using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace torneTec.SetupGen.Helpers.Arp
{
    /// <summary>
    /// The ARP entry of one installed product instance, named after its main product code with
    /// the instance digit. Besides the usual ARP values it records the installed MSI product
    /// codes, the reference counts of the features ("RefCount#&lt;feature path&gt;", DWORD) and the
    /// releases that refer to the instance ("ReferencedReleases", names separated by ';').
    /// </summary>
    public class ArpMainEntry : ArpEntry
    {
        private const string MsiProductCodesValueName = "MsiProductCodes";
        private const string ReferencedReleasesValueName = "ReferencedReleases";
        private const string RefCountPrefix = "RefCount#";

        /// <summary>
        /// ARP values that Windows reads as DWORD.
        /// </summary>
        private static readonly string[] DWordValueNames = { "EstimatedSize", "NoModify", "NoRepair", "SystemComponent" };

        private readonly IDictionary<string, string> info;
        private readonly List<string> msiProductCodes;

        /// <summary>
        /// Binds to the entry of an instance, whether it exists or not (see RegKeyExists).
        /// </summary>
        /// <param name="productCode">The main product code of the instance ("{...}").</param>
        public ArpMainEntry(string productCode)
            : base(productCode)
        {
        }

        /// <summary>
        /// Creates a new entry in memory; WriteArpEntryToRegistry writes it.
        /// </summary>
        /// <param name="mainProductCode">The main product code of the instance ("{...}").</param>
        /// <param name="info">The ARP values (DisplayName, DisplayVersion, Publisher, InstallLocation ...).</param>
        /// <param name="msiProductCodes">The product codes of the installed MSI packages, in install order.</param>
        public ArpMainEntry(string mainProductCode, IDictionary<string, string> info, List<string> msiProductCodes)
            : base(mainProductCode)
        {
            this.info = info;
            this.msiProductCodes = msiProductCodes;
        }

        /// <summary>
        /// Whether the entry exists, i.e. the instance is installed.
        /// </summary>
        public bool RegKeyExists
        {
            get
            {
                using (RegistryKey key = this.OpenKey(false))
                {
                    return key != null;
                }
            }
        }

        /// <summary>
        /// Whether the product code names an installed instance that maintenance may work on: its
        /// entry is registered.
        /// </summary>
        public bool IsActiveInstance
        {
            get { return this.RegKeyExists; }
        }

        /// <summary>
        /// The installation folder; empty if not recorded.
        /// </summary>
        public string InstallLocation
        {
            get { return this.ReadValue("InstallLocation") as string ?? string.Empty; }
        }

        /// <summary>
        /// The installed version (DisplayVersion); null if not recorded.
        /// </summary>
        public MsiVersion Version
        {
            get
            {
                string displayVersion = this.ReadValue("DisplayVersion") as string;
                return displayVersion == null ? null : new MsiVersion(displayVersion);
            }
        }

        /// <summary>
        /// The product codes of the installed MSI packages, in install order; empty if none are
        /// recorded. Each call returns a new list.
        /// </summary>
        public List<string> InstalledMsiProductCodes
        {
            get { return new List<string>(this.ReadValue(MsiProductCodesValueName) as string[] ?? new string[0]); }
        }

        /// <summary>
        /// Gets the entries of all installed instances (instance digit 0 to F) of a product.
        /// </summary>
        /// <param name="mainProductCode">The main product code, any instance digit.</param>
        /// <returns>The existing entries, by instance digit.</returns>
        public static List<ArpMainEntry> GetAllInstalledInstances(string mainProductCode)
        {
            List<ArpMainEntry> entries = new List<ArpMainEntry>();
            foreach (Guid instanceCode in InstanceGuids.CreateInstanceProductCodeGuids(new Guid(mainProductCode)))
            {
                ArpMainEntry entry = new ArpMainEntry(instanceCode.ToString("B").ToUpper());
                if (entry.RegKeyExists)
                {
                    entries.Add(entry);
                }
            }

            return entries;
        }

        /// <summary>
        /// Creates the key or writes over its values: the ARP values, the uninstall and modify
        /// commands of the bootstrapper, the MSI product codes and Values. Values already in the
        /// key (e.g. reference counts) stay unless written again.
        /// </summary>
        /// <param name="bootstrapperPathName">The installed bootstrapper executable.</param>
        /// <returns>The registry path of the entry.</returns>
        public string WriteArpEntryToRegistry(string bootstrapperPathName)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(this.KeyPath))
            {
                if (this.info != null)
                {
                    foreach (KeyValuePair<string, string> value in this.info)
                    {
                        int number;
                        if (Array.IndexOf(DWordValueNames, value.Key) >= 0 && int.TryParse(value.Value, out number))
                        {
                            key.SetValue(value.Key, number, RegistryValueKind.DWord);
                        }
                        else
                        {
                            key.SetValue(value.Key, value.Value ?? string.Empty, RegistryValueKind.String);
                        }
                    }
                }

                key.SetValue("UninstallString", "\"" + bootstrapperPathName + "\" --uninstall " + this.ProductCode, RegistryValueKind.String);
                key.SetValue("ModifyPath", "\"" + bootstrapperPathName + "\" --modify " + this.ProductCode, RegistryValueKind.String);

                if (this.msiProductCodes != null)
                {
                    key.SetValue(MsiProductCodesValueName, this.msiProductCodes.ToArray(), RegistryValueKind.MultiString);
                }

                this.WriteValues(key);
                return key.Name;
            }
        }

        /// <summary>
        /// Deletes the entry with all its values; a missing entry is ignored.
        /// </summary>
        public void RemoveArpEntryFromRegistry()
        {
            Registry.LocalMachine.DeleteSubKeyTree(this.KeyPath, false);
        }

        /// <summary>
        /// Gets the names of the releases that refer to the instance.
        /// </summary>
        /// <returns>The release names; empty if none (or no entry).</returns>
        public List<string> GetReferencedRelasesFromRegistry()
        {
            List<string> releases = new List<string>();
            string value = this.ReadValue(ReferencedReleasesValueName) as string;
            if (value != null)
            {
                foreach (string release in value.Split(';'))
                {
                    if (release.Trim().Length != 0)
                    {
                        releases.Add(release.Trim());
                    }
                }
            }

            return releases;
        }

        /// <summary>
        /// Adds a release name to the referenced releases, if not there yet.
        /// </summary>
        /// <param name="releaseName">The release name.</param>
        public void SetReferencedReleaseToRegistry(string releaseName)
        {
            List<string> releases = this.GetReferencedRelasesFromRegistry();
            if (!releases.Contains(releaseName))
            {
                releases.Add(releaseName);
                this.WriteReferencedReleases(releases);
            }
        }

        /// <summary>
        /// Removes a release name from the referenced releases.
        /// </summary>
        /// <param name="releaseName">The release name.</param>
        public void ClearReferencedReleaseFromRegistry(string releaseName)
        {
            List<string> releases = this.GetReferencedRelasesFromRegistry();
            if (releases.RemoveAll(release => release == releaseName) != 0)
            {
                this.WriteReferencedReleases(releases);
            }
        }

        /// <summary>
        /// Gets the reference counts of all features recorded in the entry.
        /// </summary>
        /// <returns>The counts by feature path; empty if none (or no entry).</returns>
        public Dictionary<string, int> GetAllFeatureRefCountsFromRegistry()
        {
            Dictionary<string, int> refCounts = new Dictionary<string, int>();
            using (RegistryKey key = this.OpenKey(false))
            {
                if (key != null)
                {
                    foreach (string valueName in key.GetValueNames())
                    {
                        if (valueName.StartsWith(RefCountPrefix, StringComparison.Ordinal) && key.GetValue(valueName) is int)
                        {
                            refCounts[valueName.Substring(RefCountPrefix.Length)] = (int)key.GetValue(valueName);
                        }
                    }
                }
            }

            return refCounts;
        }

        /// <summary>
        /// Adds 1 to the reference count of a feature (a missing count starts at 0).
        /// </summary>
        /// <param name="featurePath">The feature path.</param>
        public void IncrementFeatureRefCountRegistry(string featurePath)
        {
            this.ChangeFeatureRefCount(featurePath, 1);
        }

        /// <summary>
        /// Subtracts 1 from the reference count of a feature; a count that reaches 0 is removed.
        /// </summary>
        /// <param name="featurePath">The feature path.</param>
        public void DecrementFeatureRefCountRegistry(string featurePath)
        {
            this.ChangeFeatureRefCount(featurePath, -1);
        }

        private void ChangeFeatureRefCount(string featurePath, int change)
        {
            using (RegistryKey key = this.OpenKey(true))
            {
                if (key == null)
                {
                    return;
                }

                string valueName = RefCountPrefix + featurePath;
                object current = key.GetValue(valueName);
                int refCount = (current is int ? (int)current : 0) + change;
                if (refCount > 0)
                {
                    key.SetValue(valueName, refCount, RegistryValueKind.DWord);
                }
                else
                {
                    key.DeleteValue(valueName, false);
                }
            }
        }

        private void WriteReferencedReleases(List<string> releases)
        {
            using (RegistryKey key = this.OpenKey(true))
            {
                if (key != null)
                {
                    key.SetValue(ReferencedReleasesValueName, string.Join(";", releases), RegistryValueKind.String);
                }
            }
        }

        private object ReadValue(string valueName)
        {
            using (RegistryKey key = this.OpenKey(false))
            {
                return key == null ? null : key.GetValue(valueName);
            }
        }
    }
}
