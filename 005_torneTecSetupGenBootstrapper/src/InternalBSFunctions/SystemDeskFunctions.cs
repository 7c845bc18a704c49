/*
 * SystemDesk standard configuration: SystemDesk is not here and the arguments (install or remove,
 * version) name no file or registry key, so it only logs.
 */
using System;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    public class SystemDeskFunctionsException : Exception
    {
        public SystemDeskFunctionsException(string message) : base(message) { }
    }

    public class SystemDeskFunctions
    {
        public void ConfigureSystemDeskStandard(bool install, string version)
        {
            Logger.Instance.LogInfoMessage("SystemDesk {0} standard configuration ({1}): SystemDesk is not on this system, nothing to configure.", version, install ? "install" : "remove");
        }
    }
}
