using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// File system state queried from the volume driver.
    /// </summary>
    public static class DeviceIoControl
    {
        private const uint FsctlQueryPersistentVolumeState = 0x0009023C;
        private const uint PersistentVolumeStateShortNameCreationDisabled = 0x00000001;
        private const uint FileShareReadWrite = 0x00000003;
        private const uint OpenExisting = 3;
        private const uint FileFlagBackupSemantics = 0x02000000;
        private static readonly IntPtr InvalidHandleValue = new IntPtr(-1);

        /// <summary>
        /// FILE_FS_PERSISTENT_VOLUME_INFORMATION.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct FileFsPersistentVolumeInformation
        {
            public uint VolumeFlags;
            public uint FlagMask;
            public uint Version;
            public uint Reserved;
        }

        /// <summary>
        /// Checks whether the file system creates 8.3 short names on the volume of the path. The
        /// system policy NtfsDisable8dot3NameCreation decides: 0 = on all volumes, 1 = on none,
        /// 3 = only on the system volume, 2 (the default) = as the volume itself is set, which is
        /// asked with FSCTL_QUERY_PERSISTENT_VOLUME_STATE.
        /// </summary>
        /// <param name="path">A path on the volume.</param>
        /// <returns>True if 8.3 names are created.</returns>
        public static bool Is8dot3Enabled(string path)
        {
            object policy;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\FileSystem"))
            {
                policy = key == null ? null : key.GetValue("NtfsDisable8dot3NameCreation");
            }

            string root = Path.GetPathRoot(Path.GetFullPath(path));
            switch (policy is int ? (int)policy : 2)
            {
                case 0:
                    return true;
                case 1:
                    return false;
                case 3:
                    return string.Equals(root, Path.GetPathRoot(Environment.SystemDirectory), StringComparison.OrdinalIgnoreCase);
                default:
                    return IsShortNameCreationEnabledOnVolume(root);
            }
        }

        /// <summary>
        /// Asks the volume whether short name creation is disabled for it.
        /// </summary>
        /// <param name="root">The root of the volume, e.g. "C:\".</param>
        private static bool IsShortNameCreationEnabledOnVolume(string root)
        {
            // A drive is opened as volume ("\\.\C:"), other roots (shares) as folder.
            string device = root.Length >= 2 && root[1] == ':' ? @"\\.\" + root.Substring(0, 2) : root;
            IntPtr handle = CreateFile(device, 0, FileShareReadWrite, IntPtr.Zero, OpenExisting, FileFlagBackupSemantics, IntPtr.Zero);
            if (handle == InvalidHandleValue)
            {
                throw new IOException("Can't open volume \"" + device + "\" (error " + Marshal.GetLastWin32Error() + ").");
            }

            try
            {
                FileFsPersistentVolumeInformation query = new FileFsPersistentVolumeInformation();
                query.FlagMask = PersistentVolumeStateShortNameCreationDisabled;
                query.Version = 1;
                FileFsPersistentVolumeInformation result;
                uint returned;
                int size = Marshal.SizeOf(typeof(FileFsPersistentVolumeInformation));
                if (!NativeDeviceIoControl(handle, FsctlQueryPersistentVolumeState, ref query, size, out result, size, out returned, IntPtr.Zero))
                {
                    throw new IOException("Can't query the state of volume \"" + device + "\" (error " + Marshal.GetLastWin32Error() + ").");
                }

                return (result.VolumeFlags & PersistentVolumeStateShortNameCreationDisabled) == 0;
            }
            finally
            {
                CloseHandle(handle);
            }
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "CreateFileW")]
        private static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "DeviceIoControl")]
        private static extern bool NativeDeviceIoControl(IntPtr hDevice, uint dwIoControlCode, ref FileFsPersistentVolumeInformation lpInBuffer, int nInBufferSize, out FileFsPersistentVolumeInformation lpOutBuffer, int nOutBufferSize, out uint lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);
    }
}
