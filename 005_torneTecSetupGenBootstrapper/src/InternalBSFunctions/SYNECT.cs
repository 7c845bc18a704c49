/*
 * SYNECT server: records that the server of the given version keeps its database on MS SQL
 * Server (HKLM\SOFTWARE\torneTec\SYNECT Server\<version>, DatabaseType).
 */
using Microsoft.Win32;

namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    public class SYNECT
    {
        /// <summary>
        /// 0 = success.
        /// </summary>
        public static int InstallSYNECTServerMsSql(string shortVersion)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\torneTec\SYNECT Server\" + shortVersion))
            {
                key.SetValue("DatabaseType", "MsSql", RegistryValueKind.String);
            }
            return 0;
        }
    }
}
