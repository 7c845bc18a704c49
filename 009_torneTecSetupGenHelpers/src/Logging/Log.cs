using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.Helpers.Logging
{
    /// <summary>
    /// Writes the header lines of a setup log file through the Logger of Tornetec.SetupGen.Logging.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Logs the path and the versions of the running executable.
        /// </summary>
        public static void LogExecutableVersionAndPath()
        {
            // No entry assembly when started from unmanaged code: the caller's assembly instead.
            Assembly executable = Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(executable.Location);

            Logger.Instance.LogInfoMessage("Executable: \"" + executable.Location + "\"");
            Logger.Instance.LogInfoMessage("Assembly version: " + executable.GetName().Version
                                           + ", file version: " + versionInfo.FileVersion
                                           + ", product version: " + versionInfo.ProductVersion);
        }

        /// <summary>
        /// Logs all environment variables of the process, sorted by name, as "name=value".
        /// </summary>
        public static void LogEnvars()
        {
            Logger.Instance.LogTraceMessage("Environment variables:");
            foreach (DictionaryEntry envar in Environment.GetEnvironmentVariables().Cast<DictionaryEntry>().OrderBy(e => (string)e.Key, StringComparer.OrdinalIgnoreCase))
            {
                Logger.Instance.LogTraceMessage("  " + envar.Key + "=" + envar.Value);
            }
        }
    }
}
