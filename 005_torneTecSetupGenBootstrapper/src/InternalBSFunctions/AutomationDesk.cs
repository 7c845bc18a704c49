/*
 * AutomationDesk configuration: AutomationDesk is not here and the action names no file or
 * registry key, so it only logs.
 */
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    public class AutomationDesk
    {
        /// <summary>
        /// mode: "install" or "remove".
        /// </summary>
        public static void ConfigureAutomationDesk(string mode)
        {
            Logger.Instance.LogInfoMessage("AutomationDesk configuration ({0}): AutomationDesk is not on this system, nothing to configure.", mode);
        }
    }
}
