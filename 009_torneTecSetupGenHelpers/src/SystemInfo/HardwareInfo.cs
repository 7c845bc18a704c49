using System.Runtime.InteropServices;

namespace torneTec.SetupGen.Helpers.SystemInfo
{
    /// <summary>
    /// Facts about the hardware: disk space.
    /// </summary>
    public static class HardwareInfo
    {
        /// <summary>
        /// Gets the space of the volume that holds the folder (a drive root, any folder on it, or a
        /// share "\\server\share\").
        /// </summary>
        /// <param name="directoryName">A folder on the volume.</param>
        /// <param name="freeBytesAvailable">Free bytes the calling user may use (quotas apply).</param>
        /// <param name="totalNumberOfBytes">Size of the volume for the calling user.</param>
        /// <param name="totalNumberOfFreeBytes">All free bytes of the volume.</param>
        /// <returns>False if the volume could not be queried.</returns>
        public static bool GetDiskFreeSpaceEx(string directoryName, out ulong freeBytesAvailable, out ulong totalNumberOfBytes, out ulong totalNumberOfFreeBytes)
        {
            return NativeGetDiskFreeSpaceEx(directoryName, out freeBytesAvailable, out totalNumberOfBytes, out totalNumberOfFreeBytes);
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "GetDiskFreeSpaceExW")]
        private static extern bool NativeGetDiskFreeSpaceEx(string lpDirectoryName, out ulong lpFreeBytesAvailable, out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);
    }
}
