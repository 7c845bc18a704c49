using System.ComponentModel;
using System.Runtime.InteropServices;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// Windows Installer helpers: result texts and the product source list.
    /// </summary>
    public static class Msi
    {
        /// <summary>
        /// The system's text for a Windows Installer or Win32 result code (1603, 1618, 3010 ...).
        /// </summary>
        public static string MsiErrorMessage(uint errorCode)
        {
            return new Win32Exception((int)errorCode).Message;
        }

        /// <summary>
        /// Sets a source-list property (e.g. "LastUsedSource") of an installed product, so that a
        /// repair finds its media. Context 4 is the machine, option 1 a network source.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiSourceListSetInfoW")]
        public static extern uint MsiSourceListSetInfo(string productCode, string userSid, int context, uint options, string property, string value);
    }
}
