/*
 * Finds the process that started the current one and caches it. The first read of
 * CurrentParentProcess asks ntdll's NtQueryInformationProcess for this process's basic
 * information, takes the inherited parent id from it and opens that process by id. The result, a
 * process or null, stays in static fields, so later reads and LogParentProcessInfos reuse it
 * without searching again.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.Helpers.Processes
{
    /// <summary>
    /// The process that started the current one.
    /// </summary>
    public static class DsParentProcess
    {
        /// <summary>
        /// GetCurrentProcess() pseudo handle.
        /// </summary>
        private static readonly IntPtr CurrentProcessHandle = new IntPtr(-1);

        /// <summary>
        /// Set before the search starts, so a null result, or a search that throws, is not repeated
        /// on later reads.
        /// </summary>
        private static bool parentSearched;
        private static Process parentProcess;

        /// <summary>
        /// PROCESS_BASIC_INFORMATION.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct ProcessBasicInformation
        {
            /// <summary>
            /// The field order and pointer-sized types must stay as they are, because the native
            /// call fills the struct by its sequential layout and Marshal.SizeOf passes its size.
            /// Only InheritedFromUniqueProcessId is read.
            /// </summary>
            public IntPtr ExitStatus;
            public IntPtr PebBaseAddress;
            public IntPtr AffinityMask;
            public IntPtr BasePriority;
            public UIntPtr UniqueProcessId;
            public UIntPtr InheritedFromUniqueProcessId;
        }

        /// <summary>
        /// The parent process, found on first use; null if it has exited or cannot be found.
        /// </summary>
        public static Process CurrentParentProcess
        {
            get
            {
                if (!parentSearched)
                {
                    parentSearched = true;
                    parentProcess = FindParentProcess();
                }

                return parentProcess;
            }
        }

        /// <summary>
        /// Logs name, id and path of the parent process.
        /// </summary>
        public static void LogParentProcessInfos()
        {
            Process parent = CurrentParentProcess;
            if (parent == null)
            {
                Logger.Instance.LogInfoMessage("Parent process: not found (exited or not accessible).");
                return;
            }

            string path;
            try
            {
                // Reading the main module can fail, for example without access rights or for a
                // process of another bitness. The exception message is then logged in place of the
                // path.
                path = parent.MainModule.FileName;
            }
            catch (Exception ex)
            {
                path = "unknown (" + ex.Message + ")";
            }

            Logger.Instance.LogInfoMessage("Parent process: \"{0}\" (ID: {1}), path: \"{2}\"", parent.ProcessName, parent.Id, path);
        }

        private static Process FindParentProcess()
        {
            ProcessBasicInformation information = new ProcessBasicInformation();
            int returnLength;
            // Information class 0 asks for the basic information. Any status other than 0 is an
            // NTSTATUS failure, and the parent then counts as not found.
            int status = NtQueryInformationProcess(CurrentProcessHandle, 0, ref information, Marshal.SizeOf(information), out returnLength);
            if (status != 0)
            {
                Logger.Instance.LogWarningMessage("Can't get the parent process id (status 0x{0:x8}).", status);
                return null;
            }

            try
            {
                // GetProcessById throws ArgumentException when no process with that id runs, which
                // is caught below.
                Process parent = Process.GetProcessById((int)information.InheritedFromUniqueProcessId.ToUInt32());
                // The name is read now, while the process still runs; Process keeps it.
                Logger.Instance.LogTraceMessage("Parent process id: {0}, name: {1}", parent.Id, parent.ProcessName);
                return parent;
            }
            catch (ArgumentException)
            {
                // The parent has exited.
                return null;
            }
            catch (InvalidOperationException)
            {
                // Any other failure to open the parent is also reported as not found.
                return null;
            }
        }

        [DllImport("ntdll.dll")]
        private static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass, ref ProcessBasicInformation processInformation, int processInformationLength, out int returnLength);
    }
}
