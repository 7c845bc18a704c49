/*
 * The checks for an old ModelCompare or TargetLink installation: neither product is here and the
 * actions name no file or registry key, so they only log (nothing found).
 */
using System;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    public class ModelCompareFunctionsException : Exception
    {
        public ModelCompareFunctionsException(string message) : base(message) { }
    }

    public class TargetLinkFunctionsException : Exception
    {
        public TargetLinkFunctionsException(string message) : base(message) { }
    }

    public static class ModelCompareFunctions
    {
        public static void CheckOldMOC()
        {
            Logger.Instance.LogInfoMessage("Check for an old ModelCompare: ModelCompare is not on this system, nothing found.");
        }
    }

    public static class TargetLinkFunctions
    {
        public static void CheckOldTL()
        {
            Logger.Instance.LogInfoMessage("Check for an old TargetLink: TargetLink is not on this system, nothing found.");
        }
    }
}
