/*
 * Forwards a request to mark that a reboot is required to the shared helper.
 */
namespace torneTec.SetupGen.MasterSetup.Helper.Registry
{
    public static class MsRebootRequired
    {
        public static void MarkForDsReboot()
        {
            torneTec.SetupGen.Helpers.RebootRequired.SetIsPrevRebootRequired();
        }
    }
}
