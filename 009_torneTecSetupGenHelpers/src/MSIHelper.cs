using torneTec.SetupGen.Helpers.MsiFileAccess;
using torneTec.SetupGen.Helpers.MsInstallerInterface;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// Reads single values from MSI packages.
    /// </summary>
    public static class MSIHelper
    {
        /// <summary>
        /// The ProductCode property of a package; a package without one throws MsiAccessException.
        /// </summary>
        public static string GetMsiProductCodeProperty(string msiFile)
        {
            using (var connector = new MsInstallerConnector(msiFile))
            {
                string productCode;
                if (!new MsiPropertyStore(connector).Properties.TryGetValue("ProductCode", out productCode))
                {
                    throw new MsiAccessException("There is no property \"ProductCode\" in the MSI file \"" + msiFile + "\".");
                }
                return productCode;
            }
        }
    }
}
