using Microsoft.Win32;

namespace torneTec.SetupGen.Helpers.Arp
{
    /// <summary>
    /// A typed registry value, written with an ARP entry.
    /// </summary>
    public class RegistryData
    {
        /// <summary>
        /// Creates a value.
        /// </summary>
        /// <param name="kind">The registry type, e.g. DWord or String.</param>
        /// <param name="value">The value, matching the type.</param>
        public RegistryData(RegistryValueKind kind, object value)
        {
            this.Kind = kind;
            this.Value = value;
        }

        /// <summary>
        /// The registry type.
        /// </summary>
        public RegistryValueKind Kind { get; private set; }

        /// <summary>
        /// The value.
        /// </summary>
        public object Value { get; private set; }
    }
}
