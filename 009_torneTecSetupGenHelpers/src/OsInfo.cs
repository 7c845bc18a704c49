using System;
using Microsoft.Win32;
using torneTec.SetupGen.Helpers.SystemInfo;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// Short facts about the operating system.
    /// </summary>
    public static class OsInfo
    {
        /// <summary>
        /// Gets a short name of the operating system as SetupInfo.xml names it in &lt;OSName name="..."&gt;:
        /// "WindowsXP", "WindowsVista", "Windows7", "Windows8", "Windows81", "Windows10", "Windows11",
        /// "WindowsServer2003" ... "WindowsServer2022"; other Windows versions give
        /// "Windows&lt;major&gt;.&lt;minor&gt;", other systems their platform name (e.g. "Unix").
        /// </summary>
        /// <returns>The OS name.</returns>
        public static string GetOSString()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return Environment.OSVersion.Platform.ToString();
            }

            MsiVersion version = new MsiVersion(new OsInformation().Version);
            bool server = IsServer();
            int build = version.BuildNumber;

            switch (version.MajorVersion * 10 + version.MinorVersion)
            {
                case 51:
                    return "WindowsXP";
                case 52:
                    return server ? "WindowsServer2003" : "WindowsXP";
                case 60:
                    return server ? "WindowsServer2008" : "WindowsVista";
                case 61:
                    return server ? "WindowsServer2008R2" : "Windows7";
                case 62:
                    return server ? "WindowsServer2012" : "Windows8";
                case 63:
                    return server ? "WindowsServer2012R2" : "Windows81";
                case 100:
                    if (server)
                    {
                        return build >= 20348 ? "WindowsServer2022" : build >= 17763 ? "WindowsServer2019" : "WindowsServer2016";
                    }
                    return build >= 22000 ? "Windows11" : "Windows10";
                default:
                    return "Windows" + version.MajorVersion + "." + version.MinorVersion;
            }
        }

        /// <summary>
        /// Gets the bit size of the operating system.
        /// </summary>
        /// <returns>64 or 32.</returns>
        public static int GetOsBitSize()
        {
            return Environment.Is64BitOperatingSystem ? 64 : 32;
        }

        /// <summary>
        /// A server system has a ProductType other than "WinNT" (workstation).
        /// </summary>
        private static bool IsServer()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\ProductOptions"))
            {
                string productType = key == null ? null : key.GetValue("ProductType") as string;
                return productType != null && !productType.Equals("WinNT", StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
