using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.Helpers.Processes
{
    /// <summary>
    /// Programs that must not run during a setup, listed in programs.txt.
    /// </summary>
    /// <remarks>
    /// programs.txt holds one program per line: the executable name and its kind, separated by
    /// ';', e.g. "ControlDesk.exe;GUI" or "ModelManagerService.exe;GUIless". Kind "GUI" programs
    /// must be closed by the user, "GUIless" programs are ended by the setup. Empty lines and
    /// lines without a kind are skipped.
    /// </remarks>
    public static class RunningPrograms
    {
        /// <summary>
        /// Finds the listed programs of one kind that are running now.
        /// </summary>
        /// <param name="programsFile">The programs.txt file.</param>
        /// <param name="kind">"GUI" or "GUIless" (exact).</param>
        /// <param name="runningPrograms">The running programs of that kind, as named in the file
        /// (e.g. "ControlDesk.exe"), each once.</param>
        /// <returns>True if the check was done, false if the file could not be read.</returns>
        public static bool CheckRunningPrograms(string programsFile, string kind, out IList<string> runningPrograms)
        {
            runningPrograms = new List<string>();
            string[] lines;
            try
            {
                lines = File.ReadAllLines(programsFile);
            }
            catch (Exception ex)
            {
                Logger.Instance.LogErrorMessage("Can't read the list of programs \"{0}\". Reason: {1}", programsFile, ex.Message);
                return false;
            }

            foreach (string line in lines)
            {
                string[] fields = line.Split(';');
                if (fields.Length < 2 || fields[1].Trim() != kind)
                {
                    continue;
                }

                string program = fields[0].Trim();
                if (program.Length != 0 && !runningPrograms.Contains(program) && GetProcesses(program).Length != 0)
                {
                    Logger.Instance.LogTraceMessage("Running {0} program: {1}", kind, program);
                    runningPrograms.Add(program);
                }
            }

            return true;
        }

        /// <summary>
        /// Ends all processes of the given programs. A process that cannot be ended is logged and
        /// the others are still ended.
        /// </summary>
        /// <param name="processNames">Program names, with or without ".exe".</param>
        public static void KillProceses(IList<string> processNames)
        {
            foreach (string processName in processNames)
            {
                foreach (Process process in GetProcesses(processName))
                {
                    try
                    {
                        Logger.Instance.LogWarningMessage("Terminating GUI less process: {0} (ID: {1})", process.ProcessName, process.Id);
                        process.Kill();
                        process.WaitForExit(10000);
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.LogWarningMessage("Could not terminate process {0}. Reason: {1}", processName, ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// The running processes of a program; the process name has no ".exe".
        /// </summary>
        private static Process[] GetProcesses(string program)
        {
            if (program.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            {
                program = program.Substring(0, program.Length - 4);
            }

            return Process.GetProcessesByName(program);
        }
    }
}
