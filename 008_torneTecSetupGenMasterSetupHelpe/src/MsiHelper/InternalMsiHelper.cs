/*
 * Looks up the version string of an installed Windows Installer product through MsiGetProductInfo.
 * A product that is not installed gives null. An empty GUID, any other error code or an empty
 * version throws InternalMsiHelperException after logging. As a result, a non-null return is never
 * empty.
 */
using System;
using torneTec.SetupGen.Helpers;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.MasterSetup.Helper.MsiHelper
{
    public class InternalMsiHelper
    {
        public static string GetInstalledProductVersion(Guid msiProductCode)
        {
            if (msiProductCode == Guid.Empty)
            {
                Logger.Instance.LogErrorMessage("ProductCode is Guid.Empty!");
                throw new InternalMsiHelperException("ProductCode is Guid.Empty.");
            }

            // The braced uppercase form, e.g. "{12345678-ABCD-...}", which is the form the Windows
            // Installer expects.
            string productCodeCurlBrakets = msiProductCode.ToString("B").ToUpper();
            string installedVersion;

            var error = Helpers.MsInstallerInterface.MsInstallerComInterop.MsiGetProductInfo(
              productCodeCurlBrakets, Helpers.MsInstallerInterface.MsInstallerComInterop.INSTALLPROPERTY_VERSIONSTRING, out installedVersion);

            // Treated as not installed, so this is the only way to get null back, and callers must
            // check for it.
            if (1605 == error)
            {
                Logger.Instance.LogTraceMessage("The setup \"{0}\" is not installed.", productCodeCurlBrakets);
                return null;
            }

            // Any other non-zero code throws, with the code in the message.
            if (0 != error)
            {
                Logger.Instance.LogErrorMessage(string.Format("Can't get MSI version of setup \"{0}\". Error \"{1}\".", productCodeCurlBrakets, error));
                throw new InternalMsiHelperException(string.Format("Can't get MSI version of setup \"{0}\". Error \"{1}\".", productCodeCurlBrakets, error));
            }

            // Success with no text still throws, so callers never receive an empty string.
            if (string.IsNullOrEmpty(installedVersion))
            {
                Logger.Instance.LogErrorMessage("The MSI version of setup \"" + productCodeCurlBrakets + "\" is null or empty.");
                throw new InternalMsiHelperException("The MSI version of setup \"" + productCodeCurlBrakets + "\" is null or empty.");
            }

            return installedVersion;
        }
    }

    /// <summary>
    /// Raised for every failure in this helper, with the reason in the message.
    /// </summary>
    public class InternalMsiHelperException : Exception
    {
        public InternalMsiHelperException() { }

        public InternalMsiHelperException(string msg) : base(msg) { }
    }
}
