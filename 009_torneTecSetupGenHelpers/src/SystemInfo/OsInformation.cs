using System;
using System.Globalization;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace torneTec.SetupGen.Helpers.SystemInfo
{
    /// <summary>
    /// A snapshot of the operating system description (the values of WMI Win32_OperatingSystem),
    /// read where Windows keeps them: the CurrentVersion registry key, the service pack level and
    /// the product type (SKU).
    /// </summary>
    /// <remarks>
    /// The registry holds the true version; Environment.OSVersion reports an older one to
    /// programs without a compatibility manifest. It is used only where the registry has no
    /// version (hosts other than Windows).
    /// </remarks>
    public class OsInformation
    {
        private const string CurrentVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private const string WindowsKey = @"SYSTEM\CurrentControlSet\Control\Windows";

        /// <summary>
        /// Reads the OS description.
        /// </summary>
        public OsInformation()
        {
            Version osVersion = Environment.OSVersion.Version;
            int major = osVersion.Major;
            int minor = osVersion.Minor;
            string build = osVersion.Build.ToString(CultureInfo.InvariantCulture);

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(CurrentVersionKey))
            {
                if (key != null)
                {
                    this.Caption = key.GetValue("ProductName") as string;
                    this.ReleaseId = key.GetValue("ReleaseId") as string;
                    this.BranchInfo = key.GetValue("BuildBranch") as string;
                    build = key.GetValue("CurrentBuildNumber") as string ?? build;

                    // Windows 10 and later keep the version as two numbers; older ones as "6.1".
                    object majorValue = key.GetValue("CurrentMajorVersionNumber");
                    object minorValue = key.GetValue("CurrentMinorVersionNumber");
                    string versionText = key.GetValue("CurrentVersion") as string;
                    if (majorValue is int && minorValue is int)
                    {
                        major = (int)majorValue;
                        minor = (int)minorValue;
                    }
                    else if (versionText != null)
                    {
                        Version registryVersion = new Version(versionText);
                        major = registryVersion.Major;
                        minor = registryVersion.Minor;
                    }
                }
            }

            if (this.Caption == null)
            {
                this.Caption = Environment.OSVersion.VersionString;
            }

            this.Version = string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", major, minor, build);
            this.BuildNumber = build;
            this.OsLanguage = (uint)CultureInfo.InstalledUICulture.LCID;

            // CSDVersion: high byte = service pack major, low byte = minor (0x100 = SP1).
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(WindowsKey))
            {
                object csdVersion = key == null ? null : key.GetValue("CSDVersion");
                if (csdVersion is int)
                {
                    this.ServicePackMajorVersion = (ushort)(((int)csdVersion >> 8) & 0xFF);
                    this.ServicePackMinorVersion = (ushort)((int)csdVersion & 0xFF);
                }
            }

            uint sku;
            if (GetProductInfo(major, minor, this.ServicePackMajorVersion, this.ServicePackMinorVersion, out sku))
            {
                this.OperatingSystemSku = sku;
            }
        }

        /// <summary>
        /// The product name, e.g. "Windows 10 Enterprise".
        /// </summary>
        public string Caption { get; private set; }

        /// <summary>
        /// The version "major.minor.build", e.g. "10.0.19045".
        /// </summary>
        public string Version { get; private set; }

        /// <summary>
        /// The build number, e.g. "19045".
        /// </summary>
        public string BuildNumber { get; private set; }

        /// <summary>
        /// The release id, e.g. "2009"; null if the system has none.
        /// </summary>
        public string ReleaseId { get; private set; }

        /// <summary>
        /// The build branch, e.g. "vb_release"; null if the system has none.
        /// </summary>
        public string BranchInfo { get; private set; }

        /// <summary>
        /// The language (LCID) of the installed system.
        /// </summary>
        public uint OsLanguage { get; private set; }

        /// <summary>
        /// The product type (PRODUCT_* value of GetProductInfo); 0 = undefined.
        /// </summary>
        public uint OperatingSystemSku { get; private set; }

        /// <summary>
        /// The major version of the installed service pack; 0 = none.
        /// </summary>
        public ushort ServicePackMajorVersion { get; private set; }

        /// <summary>
        /// The minor version of the installed service pack.
        /// </summary>
        public ushort ServicePackMinorVersion { get; private set; }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetProductInfo(int dwOSMajorVersion, int dwOSMinorVersion, int dwSpMajorVersion, int dwSpMinorVersion, out uint pdwReturnedProductType);
    }
}
