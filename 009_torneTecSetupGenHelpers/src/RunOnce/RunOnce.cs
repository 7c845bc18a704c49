using Microsoft.Win32;

namespace torneTec.SetupGen.Helpers.RunOnce
{
    /// <summary>
    /// Commands that Windows runs once at the next logon after a restart.
    /// </summary>
    public static class RunOnce
    {
        private const string RunOnceKeyPath = @"Software\Microsoft\Windows\CurrentVersion\RunOnce";

        /// <summary>
        /// Writes (or replaces) a RunOnce entry of the machine (HKLM), run once at the next logon;
        /// Windows deletes it before running it.
        /// </summary>
        /// <param name="valueName">The name of the entry.</param>
        /// <param name="commandLine">The command line to run.</param>
        public static void MakeOneRunceEntry(string valueName, string commandLine)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RunOnceKeyPath))
            {
                key.SetValue(valueName, commandLine, RegistryValueKind.String);
            }
        }
    }
}
