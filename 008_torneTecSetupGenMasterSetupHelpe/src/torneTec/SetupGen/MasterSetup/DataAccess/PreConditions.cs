/*
 * Checks that the setup is not started under a legacy Windows compatibility layer and that the
 * user belongs to Administrators or System Operators, logging each failure as an error.
 * CheckAllPreconditions combines these two checks. The reboot queries pass straight through to
 * RebootRequired and are not part of that combined result.
 */
using System;
using System.Security.Principal;
using torneTec.SetupGen.Helpers;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.MasterSetup.DataAccess
{
    public static class PreConditions
    {
        /// <summary>
        /// Check all preconditions.
        /// </summary>
        /// <returns>True if all preconditions were fulfilled.</returns>
        public static bool CheckAllPreconditions()
        {
            // Both checks always run, without short-circuiting, so a user who fails both sees both
            // error messages in the log.
            bool result = true;

            if (CheckCompatLayer())
            {
                result = false;
            }

            if (!HasAdminRights())
            {
                result = false;
            }

            return result;
        }

        public static bool HasAdminRights()
        {
            bool result = true;
            var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

            // administrators are allowed to perform the play
            SecurityIdentifier administrators = new SecurityIdentifier(
                   WellKnownSidType.BuiltinAdministratorsSid, null);

            // systemoperators are allowed to perform the play
            SecurityIdentifier systemOperators = new SecurityIdentifier(
                   WellKnownSidType.BuiltinSystemOperatorsSid, null);

            // Membership in either built-in group is enough; only when the principal is in neither
            // is the error logged and false returned.
            if (!principal.IsInRole(administrators)
                && !principal.IsInRole(systemOperators))
            {
                Logger.Instance.LogErrorMessage("Admin rights required. Log in as a member of the Administrators group and start torneTec Setup again.");
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Returns true when a problem is found, the opposite sense of HasAdminRights. A missing
        /// variable, or one naming none of the listed layers, gives false. Example: __COMPAT_LAYER
        /// set to "WinXPSP3 RunAsAdmin" upper-cases to a string containing WINXP, so the check logs
        /// and returns true.
        /// </summary>
        public static bool CheckCompatLayer()
        {
            bool hasError = false;
            var compatLayer = Environment.GetEnvironmentVariable("__COMPAT_LAYER");
            if (compatLayer != null)
            {
                if (compatLayer.ToUpper().Contains("Win95".ToUpper()) ||
                    compatLayer.ToUpper().Contains("Win98".ToUpper()) ||
                    compatLayer.ToUpper().Contains("NT4".ToUpper()) ||
                    compatLayer.ToUpper().Contains("Win2000".ToUpper()) ||
                    compatLayer.ToUpper().Contains("WinXP".ToUpper()) ||
                    compatLayer.ToUpper().Contains("WinSRV".ToUpper()) ||
                    compatLayer.ToUpper().Contains("Vista".ToUpper()) ||
                    compatLayer.ToUpper().Contains("Win7RTM".ToUpper()) ||
                    compatLayer.ToUpper().Contains("Win8RTM".ToUpper()) ||
                    compatLayer.ToUpper().Contains("Win81RTM".ToUpper()))
                {
                    Logger.Instance.LogErrorMessage("Running torneTec Setup in compatibility mode is not supported.");
                    hasError = true;
                }
            }
            return hasError;
        }

        /// <summary>
        /// Check for pending reboot.
        /// </summary>
        public static int PendingRebootByDs()
        {
            return RebootRequired.CheckIsPreviousRebootRequiredEx();
        }

        public static bool CanIgnorePermanentRebootEntry()
        {
            return !RebootRequired.CheckPendingFileRenameOperationsKeyValue();
        }
    }
}
