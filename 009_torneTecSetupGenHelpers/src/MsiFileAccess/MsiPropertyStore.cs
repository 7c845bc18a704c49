using System.Collections.Generic;
using System.Linq;
using torneTec.SetupGen.Helpers.MsInstallerInterface;

namespace torneTec.SetupGen.Helpers.MsiFileAccess
{
    /// <summary>
    /// The Property table of an MSI package.
    /// </summary>
    public class MsiPropertyStore
    {
        public MsiPropertyStore(MsInstallerConnector connector)
        {
            Properties = new Dictionary<string, string>();
            connector.ReadTable(MsiContainerConstants.PropertyTableFormat, "SELECT `Property`, `Value` FROM `Property`", null, record =>
            {
                Properties[record[1]] = record[2];
                return true;
            });
        }

        public IDictionary<string, string> Properties { get; private set; }

        /// <summary>
        /// The package's public properties (names without lower-case letters, e.g. DSTARGETDIR),
        /// which the bootstrapper takes over; MAINPRODUCTCODE is left out, the bootstrapper takes
        /// it over itself.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> SpecialProperties
        {
            get { return Properties.Where(p => p.Key != "MAINPRODUCTCODE" && !p.Key.Any(char.IsLower)); }
        }
    }
}
