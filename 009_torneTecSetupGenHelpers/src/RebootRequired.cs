using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// Pending restarts: the setup's own "reboot required" marker and the pending file rename
    /// operations of Windows.
    /// </summary>
    /// <remarks>
    /// The marker is the volatile key HKLM\SOFTWARE\torneTec\Setup\RebootRequired: Windows keeps
    /// volatile keys in memory only, so the marker is gone after the next restart.
    /// </remarks>
    public static class RebootRequired
    {
        private const string MarkerKeyPath = @"SOFTWARE\torneTec\Setup\RebootRequired";
        private const string MarkerValueName = "RebootRequired";
        private const string SessionManagerKeyPath = @"SYSTEM\CurrentControlSet\Control\Session Manager";
        private const string PendingFileRenameOperations = "PendingFileRenameOperations";

        /// <summary>
        /// SECURITY_ATTRIBUTES of the Win32 API, passed by reference (LPSECURITY_ATTRIBUTES) to
        /// registry functions such as RegCreateKeyEx.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class SECURITY_ATTRIBUTES
        {
            /// <summary>
            /// Size of the structure in bytes.
            /// </summary>
            public int nLength = Marshal.SizeOf(typeof(SECURITY_ATTRIBUTES));

            /// <summary>
            /// Security descriptor; IntPtr.Zero for the default one.
            /// </summary>
            public IntPtr lpSecurityDescriptor = IntPtr.Zero;

            /// <summary>
            /// Whether a returned handle is inherited by child processes (0 = no).
            /// </summary>
            public int bInheritHandle;
        }

        /// <summary>
        /// Checks whether a previous setup marked the system for a restart that has not happened
        /// yet.
        /// </summary>
        /// <returns>True if the marker is set.</returns>
        public static bool CheckIsPreviousRebootRequired()
        {
            return CheckIsPreviousRebootRequiredEx() != 0;
        }

        /// <summary>
        /// Reads the marker value.
        /// </summary>
        /// <returns>0 if no restart is pending from a previous setup, else the marker value (1).</returns>
        public static int CheckIsPreviousRebootRequiredEx()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(MarkerKeyPath))
            {
                object value = key == null ? null : key.GetValue(MarkerValueName);
                return value is int ? (int)value : 0;
            }
        }

        /// <summary>
        /// Checks whether Windows has file rename or delete operations queued for the next
        /// restart: the PendingFileRenameOperations value holds at least one entry.
        /// </summary>
        /// <returns>True if operations are pending.</returns>
        public static bool CheckPendingFileRenameOperationsKeyValue()
        {
            string[] operations = ReadPendingFileRenameOperations();
            return operations != null && Array.Exists(operations, operation => !string.IsNullOrEmpty(operation));
        }

        /// <summary>
        /// Checks whether the PendingFileRenameOperations value is present at all, whatever it
        /// holds.
        /// </summary>
        /// <returns>True if the value exists.</returns>
        public static bool FindPendingFileRenameOperationsKeyValue()
        {
            return ReadPendingFileRenameOperations() != null;
        }

        /// <summary>
        /// Sets or clears the marker.
        /// </summary>
        /// <param name="required">True sets the marker (until the next restart), false removes it.</param>
        public static void SetIsPrevRebootRequired(bool required = true)
        {
            if (required)
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(MarkerKeyPath, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryOptions.Volatile))
                {
                    key.SetValue(MarkerValueName, 1, RegistryValueKind.DWord);
                }
            }
            else
            {
                Registry.LocalMachine.DeleteSubKeyTree(MarkerKeyPath, false);
            }
        }

        /// <summary>
        /// The entries of the PendingFileRenameOperations value, or null if it is missing.
        /// </summary>
        private static string[] ReadPendingFileRenameOperations()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SessionManagerKeyPath))
            {
                if (key == null)
                {
                    return null;
                }

                object value = key.GetValue(PendingFileRenameOperations);
                if (value == null)
                {
                    return null;
                }

                return value as string[] ?? new[] { value.ToString() };
            }
        }
    }
}
