/*
 * SYNECT server on MS SQL Server: neither is here and the action names no file or registry key,
 * so it only logs.
 */
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    public class SYNECT
    {
        /// <summary>
        /// 0 = success.
        /// </summary>
        public static int InstallSYNECTServerMsSql(string shortVersion)
        {
            Logger.Instance.LogInfoMessage("SYNECT server {0} on MS SQL Server: not on this system, nothing to install.", shortVersion);
            return 0;
        }
    }
}
