using System.Runtime.InteropServices;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// Console helpers for the windowed programs.
    /// </summary>
    public static class Console
    {
        /// <summary>
        /// ATTACH_PARENT_PROCESS: the console of the parent process.
        /// </summary>
        private const int AttachParentProcess = -1;

        /// <summary>
        /// Attaches the process to the console of its parent, so that console output of a windowed
        /// program shows up in the console it was started from. Without a parent console nothing
        /// changes.
        /// </summary>
        public static void ConnectToParentConsole()
        {
            AttachConsole(AttachParentProcess);
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AttachConsole(int dwProcessId);
    }
}
