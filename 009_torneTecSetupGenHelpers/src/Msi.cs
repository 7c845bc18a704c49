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
        /// The version of the installed Windows Installer engine (msi.dll).
        /// </summary>
        public static MsiVersion GetMsiVersion()
        {
            // DLLVERSIONINFO: cbSize, major, minor, build, platform
            var info = new uint[5];
            info[0] = (uint)(info.Length * sizeof(uint));
            int result = DllGetVersion(info);
            if (result != 0)
            {
                throw new Win32Exception(result, "Can't get the version of msi.dll.");
            }
            return new MsiVersion(info[1] + "." + info[2] + "." + info[3]);
        }

        [DllImport("msi.dll")]
        private static extern int DllGetVersion([In, Out] uint[] versionInfo);

        /// <summary>
        /// Sets a source-list property (e.g. "LastUsedSource") of an installed product, so that a
        /// repair finds its media. Context 4 is the machine, option 1 a network source.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiSourceListSetInfoW")]
        public static extern uint MsiSourceListSetInfo(string productCode, string userSid, int context, uint options, string property, string value);
    }
}
