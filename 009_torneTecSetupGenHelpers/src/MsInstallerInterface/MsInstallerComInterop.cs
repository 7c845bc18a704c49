using System;
using System.Runtime.InteropServices;
using System.Text;

namespace torneTec.SetupGen.Helpers.MsInstallerInterface
{
    /// <summary>
    /// The Windows Installer (msi.dll) functions that install, change and query products. Values
    /// of the enums are those of msi.h.
    /// </summary>
    public static class MsInstallerComInterop
    {
        /// <summary>
        /// MsiGetProductInfo property: the installed product's version.
        /// </summary>
        public const string INSTALLPROPERTY_VERSIONSTRING = "VersionString";

        private const uint ERROR_MORE_DATA = 234;

        [Flags]
        public enum INSTALLUILEVEL
        {
            INSTALLUILEVEL_NONE = 2,
            INSTALLUILEVEL_SOURCERESONLY = 0x100
        }

        public enum MsiTransactionAttributes
        {
            Default = 0
        }

        public enum MsiTransactionState
        {
            Rollback = 0,
            Commit = 1
        }

        public enum InstallLevel
        {
            Default = 0
        }

        public enum MsiInstallState
        {
            Absent = 2,
            Default = 5
        }

        /// <summary>
        /// INSTALLLOGMODE combinations: Reduced is msiexec's "iwearmo" (status, warnings, errors,
        /// action starts and data, fatal exits, out of disk space), All is "*vx".
        /// </summary>
        [Flags]
        public enum MsiEnableLogMode : uint
        {
            Reduced = 0x397,
            All = 0x3FDF
        }

        /// <summary>
        /// INSTALLLOGATTRIBUTES: Flush writes each line at once; Off adds no attribute.
        /// </summary>
        [Flags]
        public enum LogAttributes : uint
        {
            Off = 0,
            Flush = 2
        }

        /// <summary>
        /// A property of an installed product ("LocalPackage", "VersionString" ...). Returns 0, 1605
        /// (ERROR_UNKNOWN_PRODUCT) for a product that is not installed, or another error code.
        /// </summary>
        public static uint MsiGetProductInfo(string product, string property, out string value)
        {
            var buffer = new StringBuilder(256);
            uint length = (uint)buffer.Capacity;
            uint result = NativeMsiGetProductInfo(product, property, buffer, ref length);
            if (result == ERROR_MORE_DATA)
            {
                buffer = new StringBuilder((int)++length);
                result = NativeMsiGetProductInfo(product, property, buffer, ref length);
            }
            value = result == 0 ? buffer.ToString() : null;
            return result;
        }

        [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiGetProductInfoW")]
        private static extern uint NativeMsiGetProductInfo(string product, string property, StringBuilder value, ref uint valueLength);

        [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiBeginTransactionW")]
        public static extern uint MsiBeginTransaction(string name, MsiTransactionAttributes attributes, out uint transactionHandle, out IntPtr changeOfOwnerEvent);

        [DllImport("msi.dll")]
        public static extern uint MsiEndTransaction(MsiTransactionState state);

        [DllImport("msi.dll")]
        public static extern INSTALLUILEVEL MsiSetInternalUI(INSTALLUILEVEL level, ref IntPtr hWnd);

        [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiInstallProductW")]
        public static extern uint MsiInstallProduct(string packagePath, string commandLine);

        [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiConfigureProductExW")]
        public static extern uint MsiConfigureProductEx(string product, InstallLevel level, MsiInstallState state, string commandLine);

        [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiEnableLogW")]
        public static extern uint MsiEnableLog(MsiEnableLogMode mode, string logFile, LogAttributes attributes);
    }
}
