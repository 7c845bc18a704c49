/*
 * SystemDesk standard configuration: the files of DSTARGETDIR\SystemDesk\Standard are copied to
 * the product's ProgramData folder, SystemDesk\<version> (install), or that folder is removed.
 */
using System;
using System.IO;
using torneTec.SetupGen.Bootstrapper.DataStores;
using torneTec.SetupGen.Helpers;

namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    public class SystemDeskFunctionsException : Exception
    {
        public SystemDeskFunctionsException(string message, Exception inner) : base(message, inner) { }
    }

    public class SystemDeskFunctions
    {
        public void ConfigureSystemDeskStandard(bool install, string version)
        {
            string target = Path.Combine(Globals.Properties.GetProperty("CommonAppDataFolder"), "torneTec", Globals.Properties.GetProperty("CLEANMAINPRODUCTCODE"), "SystemDesk", version);
            try
            {
                if (install)
                {
                    string source = Path.Combine(Globals.Properties.GetProperty("DSTARGETDIR"), "SystemDesk", "Standard");
                    Directory.CreateDirectory(target);
                    Filesystem.SetFolderPermissionsEveryoneModify(target);
                    foreach (string file in Directory.Exists(source) ? Directory.GetFiles(source) : new string[0])
                    {
                        File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
                    }
                }
                else if (Directory.Exists(target))
                {
                    Directory.Delete(target, true);
                }
            }
            catch (Exception ex)
            {
                throw new SystemDeskFunctionsException("Could not configure SystemDesk " + version + ": " + ex.Message, ex);
            }
        }
    }
}
