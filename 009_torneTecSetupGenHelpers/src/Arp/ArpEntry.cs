using System.Collections.Generic;
using Microsoft.Win32;

namespace torneTec.SetupGen.Helpers.Arp
{
    /// <summary>
    /// An Add/Remove Programs (ARP) entry: the key
    /// HKLM\Software\Microsoft\Windows\CurrentVersion\Uninstall\&lt;product code&gt; and its values.
    /// </summary>
    public class ArpEntry
    {
        /// <summary>
        /// The registry path of all ARP entries below HKLM.
        /// </summary>
        public const string UninstallKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// Binds the entry to the key of a product code.
        /// </summary>
        /// <param name="productCode">The product code, as the key is named ("{...}").</param>
        public ArpEntry(string productCode)
        {
            this.ProductCode = productCode;
            this.Values = new Dictionary<string, RegistryData>();
        }

        /// <summary>
        /// Further named values written with the entry.
        /// </summary>
        public Dictionary<string, RegistryData> Values { get; private set; }

        /// <summary>
        /// The product code the key is named after.
        /// </summary>
        protected string ProductCode { get; private set; }

        /// <summary>
        /// The path of the key below HKLM.
        /// </summary>
        protected string KeyPath
        {
            get { return UninstallKeyPath + @"\" + this.ProductCode; }
        }

        /// <summary>
        /// Opens the key of the entry.
        /// </summary>
        /// <param name="writable">Open for writing.</param>
        /// <returns>The key, or null if it does not exist.</returns>
        protected RegistryKey OpenKey(bool writable)
        {
            return Registry.LocalMachine.OpenSubKey(this.KeyPath, writable);
        }

        /// <summary>
        /// Writes Values into the key.
        /// </summary>
        /// <param name="key">The key of the entry, open for writing.</param>
        protected void WriteValues(RegistryKey key)
        {
            foreach (KeyValuePair<string, RegistryData> value in this.Values)
            {
                key.SetValue(value.Key, value.Value.Value, value.Value.Kind);
            }
        }
    }
}
