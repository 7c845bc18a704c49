using System.Collections.Generic;

using torneTec.SetupGen.Helpers.Arp;

namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    /// <summary>
    /// Holds one process-wide list shared by every user of this class.
    /// </summary>
    internal class InstanceStore
    {
        // -------------------------------------------------------------------------
        // List containing all installed instances of this product
        // -------------------------------------------------------------------------
        private static List<ArpMainEntry> m_installedInstances = new List<ArpMainEntry>();
        public static List<ArpMainEntry> InstalledInstances
        {
            get
            {
                return m_installedInstances;
            }
            set
            {
                // Clear runs on the old list before the swap, so anyone still holding the old
                // reference sees it emptied. If value is the current list itself, it is kept as is.
                if (!ReferenceEquals(m_installedInstances, value))
                    m_installedInstances.Clear();
                m_installedInstances = value;
            }
        }
    }
}
