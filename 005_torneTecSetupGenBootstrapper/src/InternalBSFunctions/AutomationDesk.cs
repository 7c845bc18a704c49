/*
 * AutomationDesk finds its installations under HKLM\SOFTWARE\torneTec\AutomationDesk\<product>
 * (InstallDir); "install" writes this product's entry, "remove" deletes it.
 */
using Microsoft.Win32;
using torneTec.SetupGen.Bootstrapper.DataStores;

namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    public class AutomationDesk
    {
        public static void ConfigureAutomationDesk(string mode)
        {
            string key = @"SOFTWARE\torneTec\AutomationDesk\" + Globals.Properties.GetProperty("CLEANMAINPRODUCTCODE");
            if ("install" == mode)
            {
                using (RegistryKey entry = Registry.LocalMachine.CreateSubKey(key))
                {
                    entry.SetValue("InstallDir", Globals.Properties.GetProperty("DSTARGETDIR"), RegistryValueKind.String);
                }
            }
            else
            {
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            }
        }
    }
}
