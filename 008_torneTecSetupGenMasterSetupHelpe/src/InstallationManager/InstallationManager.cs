/*
 * Locates the installation manager executable at a fixed place under the 64-bit Common Files
 * folder. It can start the program at once or register a RunOnce command that starts it after the
 * next restart. Both actions first check that the file exists and only log a warning when it does
 * not.
 */
using torneTec.SetupGen.Helpers.RunOnce;
using Tornetec.SetupGen.Logging;
using System;
using System.Diagnostics;
using System.IO;

namespace torneTec.SetupGen.MasterSetup.Helper.InstallationManager
{
    /// <summary>
    /// Functions for torneTec Installation Manager (InstallationManager.exe).
    /// </summary>
    public static class InstallationManager
    {
        /// <summary>
        /// Gets a path to the torneTec Installation Manager or an empty string.
        /// </summary>
        /// <remarks>
        /// The result value of the InstallationManager Searching rules are based on default InstallationManager installation
        /// and might not be valid if it is installed in a non-default target directory.
        /// </remarks>
        /// <returns>A path to the torneTec Installation Manager or an empty string.</returns>
        internal static string GetInstallationManagerPath()
        {
            string path = string.Empty;

            string imPath = @"torneTec\InstallationManager\bin\InstallationManager.exe";
            // CommonProgramW6432 names the 64-bit Common Files folder, for example C:\Program
            // Files\Common Files, which gives
            // ...\torneTec\InstallationManager\bin\InstallationManager.exe. The result is this
            // combined path even when no file exists there; callers test for existence themselves.
            path = System.IO.Path.Combine(Environment.GetEnvironmentVariable("CommonProgramW6432"), imPath);
            Logger.Instance.LogTraceMessage("Local Installation Manager: <" + path + ">");
            return path;
        }

        /// <summary>
        /// Starts the torneTec Installation Manager.
        /// </summary>
        public static void StartInstallationManagerGui()
        {
            var imPath = GetInstallationManagerPath();
            if (File.Exists(imPath))
            {
                Process.Start(imPath);
            }
            else
            {
                Logger.Instance.LogWarningMessage("Could not start torneTec Installation Manager. Reason: Not installed.");
            }
        }

        /// <summary>
        /// Creates the registry (RunOnce) to start the torneTec Installation Manager after restart.
        /// </summary>
        public static void CreateInstallationManagerRunOnceKey()
        {
            var startCmd = @"cmd /c ""start ";

            var imPath = GetInstallationManagerPath();
            if (File.Exists(imPath))
            {
                // Builds cmd /c "start "InstallationManager.exe" "<full path>"". The start command
                // takes its first quoted argument as the window title, so the executable path has
                // to come second.
                var imCmd = startCmd + @"""InstallationManager.exe"" """ + imPath + @"""""";
                RunOnce.MakeOneRunceEntry("torneTec_MS2_StartIMGui", imCmd);
            }
            else
            {
                Logger.Instance.LogWarningMessage("Could not start torneTec Installation Manager. Reason: Not installed.");
            }
        }
    }
}
