using System;

namespace torneTec.SetupGen.Helpers.MsInstallerInterface
{
    /// <summary>
    /// Raised when an install, uninstall or the transaction around them cannot be started or
    /// ended.
    /// </summary>
    public class MsiInstallException : Exception
    {
        public MsiInstallException(string message) : base(message) { }

        public MsiInstallException(string message, Exception innerException) : base(message, innerException) { }
    }
}
