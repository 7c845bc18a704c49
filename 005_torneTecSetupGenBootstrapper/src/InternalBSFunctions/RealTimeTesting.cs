/*
 * RealTimeTesting configuration: RealTimeTesting is not here and the arguments (version, x64,
 * Python 3.6 or 3.9) name no file, shortcut or registry key, so it only logs.
 */
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    public static class RealTimeTesting
    {
        public static void RemoveMaintenanceShortcut(string version)
        {
            Logger.Instance.LogInfoMessage("RealTimeTesting {0} maintenance shortcut: RealTimeTesting is not on this system, nothing to remove.", version);
        }

        public static void ConfigureRtt(string version, bool x64, bool isPython36)
        {
            Logger.Instance.LogInfoMessage("RealTimeTesting {0} configuration (x64: {1}, Python 3.6: {2}): RealTimeTesting is not on this system, nothing to configure.", version, x64, isPython36);
        }

        public static void CleanupRtt(string version, bool x64, bool isPython36)
        {
            Logger.Instance.LogInfoMessage("RealTimeTesting {0} clean-up (x64: {1}, Python 3.6: {2}): RealTimeTesting is not on this system, nothing to clean up.", version, x64, isPython36);
        }
    }
}
