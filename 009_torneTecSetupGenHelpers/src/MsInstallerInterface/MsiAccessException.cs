using System;

namespace torneTec.SetupGen.Helpers.MsInstallerInterface
{
    /// <summary>
    /// Raised when an MSI database cannot be read: the file does not open, a query fails, or the
    /// data read is not what the reader requires.
    /// </summary>
    public class MsiAccessException : Exception
    {
        public MsiAccessException() { }

        public MsiAccessException(string message) : base(message) { }

        public MsiAccessException(string message, Exception innerException) : base(message, innerException) { }
    }
}
