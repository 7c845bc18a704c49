/*
 * Finds running processes whose names appear in a configured list of conflicting executables, and
 * can end the ones listed as having no GUI. One lazily created instance holds three name lists.
 * The GUI and GUI-less lists are filled from an XML file by ReadListOfExecutables. The whitelist
 * is fixed by SetWhiteList in the constructor. The conflict properties take a new process snapshot
 * on every read and match names case-insensitively, dropping whitelisted ones. The lists start
 * empty, so nothing counts as conflicting until ReadListOfExecutables has run; calling it again
 * appends, so names can repeat.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.MasterSetup.Helper.RunningPrograms
{
    public class RunningProgramsManager
    {
        private static RunningProgramsManager instance;

        public static RunningProgramsManager Instance
        {
            // Created on first read without any locking; every later read returns the same object.
            get { return instance ?? (instance = new RunningProgramsManager()); }
        }

        public List<string> ExecutablesWithoutGui { get; private set; }
        public List<string> ExecutablesWithGui { get; private set; }
        public List<string> ExecutablesOfWhiteList { get; private set; }

        public bool ConflictingProgramsRunning
        {
            get
            {
                // Each read builds the combined list, which walks the process table twice.
                return ConflictingPrograms.Count != 0;
            }
        }

        internal List<string> ConflictingPrograms
        {
            get
            {
                // Returns a new list on each read, with GUI names first and then GUI-less names;
                // later process changes are not reflected in it.
                List<string> conflicting = new List<string>();
                conflicting.AddRange(ConflictingGuiPrograms);
                conflicting.AddRange(ConflictingGuiLessPrograms);
                return conflicting;
            }
        }

        public List<string> ConflictingGuiPrograms
        {
            get
            {
                List<string> conflicting = new List<string>();
                // ProcessName carries no ".exe" suffix, which is why config names are stored
                // without it. Each running instance adds its own entry, so two copies of one
                // program give the same name twice.
                foreach (var currentProcess in Process.GetProcesses())
                {
                    // The whitelist wins: a name in both lists is never reported.
                    if (ExecutablesWithGui.Contains(currentProcess.ProcessName, StringComparer.OrdinalIgnoreCase)
                      && !ExecutablesOfWhiteList.Contains(currentProcess.ProcessName, StringComparer.OrdinalIgnoreCase))
                    {
                        conflicting.Add(currentProcess.ProcessName);
                    }
                }
                return conflicting;
            }
        }

        public List<string> ConflictingGuiLessPrograms
        {
            get
            {
                List<string> conflicting = new List<string>();
                foreach (var currentProcess in Process.GetProcesses())
                {
                    // Same matching as the GUI list, but against the GUI-less names.
                    if (ExecutablesWithoutGui.Contains(currentProcess.ProcessName, StringComparer.OrdinalIgnoreCase)
                      && !ExecutablesOfWhiteList.Contains(currentProcess.ProcessName, StringComparer.OrdinalIgnoreCase))
                    {
                        conflicting.Add(currentProcess.ProcessName);
                    }
                }
                return conflicting;
            }
        }

        private RunningProgramsManager()
        {
            ExecutablesOfWhiteList = new List<string>();
            ExecutablesWithGui = new List<string>();
            ExecutablesWithoutGui = new List<string>();

            // The whitelist is set here, so it is in place before any list is read or any process
            // is ended.
            SetWhiteList();
        }

        /// <summary>
        /// Expects a root element whose Executable children carry Name and Kind attributes. Kind
        /// must be exactly "GUI" or "GUIless", and any other value is skipped. A missing attribute
        /// throws a NullReferenceException, which the general handler logs and rethrows.
        /// </summary>
        public void ReadListOfExecutables(string configFile)
        {
            try
            {
                // Checked up front so a missing file reaches its own catch block with its own log
                // text.
                if (!File.Exists(configFile))
                {
                    throw new FileNotFoundException(
                      "File not found: <" + configFile + ">");
                }

                XElement root = XElement.Load(configFile);

                foreach (XElement item in root.Elements("Executable"))
                {
                    // Removes every lowercase ".exe" anywhere in the name, e.g. "Tool.exe" becomes
                    // "Tool"; other casings are left as they are.
                    string executableName = item.Attribute("Name").Value.Replace(".exe", string.Empty);

                    if (item.Attribute("Kind").Value == "GUI")
                    {
                        ExecutablesWithGui.Add(executableName);
                    }
                    else if (item.Attribute("Kind").Value == "GUIless")
                    {
                        ExecutablesWithoutGui.Add(executableName);
                    }
                }
            }
            catch (FileNotFoundException fileNotFoundException)
            {
                Logger.Instance.LogErrorMessage("File not found. Reason: {0}", fileNotFoundException.Message);
                throw;
            }
            catch (Exception ex)
            {
                Logger.Instance.LogErrorMessage("Could not execute method. Reason: {0}", ex.Message);
                Logger.Instance.LogErrorMessage(Logger.Instance.GetFullStackTrace(ex));
                Logger.Instance.LogErrorMessage("Check content and encoding");
                throw;
            }
        }

        internal void SetWhiteList()
        {
            // Replaces the list instead of adding to it, so repeated calls never duplicate the
            // entry.
            ExecutablesOfWhiteList = new List<string>();

            ExecutablesOfWhiteList.Add("torneTec.MasterSetup");
        }

        /// <summary>
        /// The flag starts true and turns false as soon as one kill throws, so true means that no
        /// attempt failed, including when nothing was running.
        /// </summary>
        private bool KillRunningPrograms(IEnumerable<string> programs)
        {
            bool errorOccured = true;

            foreach (string executableName in programs)
            {
                // Whitelisted names are skipped even if they are in the list being killed.
                if ((ExecutablesOfWhiteList == null) || (!ExecutablesOfWhiteList.Contains(executableName, StringComparer.OrdinalIgnoreCase)))
                {
                    // Matches all instances of the name, each ended separately.
                    foreach (Process process in Process.GetProcessesByName(executableName))
                    {
                        try
                        {
                            Logger.Instance.LogWarningMessage(string.Format("Terminating GUI less process: {0} (ID: {1})",
                              process.ProcessName, process.Id));

                            // Kill does not wait for the process to exit, so it may still be
                            // shutting down when this returns.
                            process.Kill();
                        }
                        catch (Exception ex)
                        {
                            Logger.Instance.LogWarningMessage("Could not terminate GUI less process. Reason: {0}", ex.Message);
                            Logger.Instance.LogWarningMessage("The process must be terminated before running torneTec Setup.");
                            // The loop goes on with the remaining processes after a failure.
                            errorOccured = false;
                        }
                        finally
                        {
                            process.Dispose();
                        }
                    }
                }
            }
            return errorOccured;
        }

        /// <summary>
        /// Only the GUI-less list is used; processes from the GUI list are never ended here.
        /// </summary>
        public bool KillConflictingGuilessPrograms()
        {
            return KillRunningPrograms(ExecutablesWithoutGui);
        }
    }
}
