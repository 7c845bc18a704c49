/*
 * Reads the AbortedMasterSetup value from the given subkey of the HKLM Uninstall key. It returns 0
 * when the key or the value is missing, and also when the read fails in any way.
 */
using System;
using Microsoft.Win32;

namespace torneTec.SetupGen.MasterSetup.Helper.Registry
{
    public static class AbortedFlags
    {
        public static int GetAbortedFlag(string dvdId)
        {
            // Also serves as the default for GetValue, so a missing value yields 0.
            int abortedFlag = 0;

            try
            {
                using (RegistryKey base_key =
                  Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall", false))
                {
                    if (base_key != null)
                    {
                        // dvdId is the subkey name; a null or invalid name throws, and the catch
                        // turns that into 0.
                        using (RegistryKey release_key = base_key.OpenSubKey(dvdId))
                        {
                            if (release_key != null)
                            {
                                // A value that is not a DWORD, such as a string, fails this cast
                                // and is caught, giving 0.
                                abortedFlag = (int)release_key.GetValue("AbortedMasterSetup", abortedFlag);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                return 0;
            }

            return abortedFlag;
        }
    }
}
