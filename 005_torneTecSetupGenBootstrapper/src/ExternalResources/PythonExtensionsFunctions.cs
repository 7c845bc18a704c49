/*
 * The Python search path of the product: a .pth file, torneTec_<CLEANMAINPRODUCTCODE>.pth, in the
 * site-packages folder of the Python installation names DSTARGETDIR, so Python finds the modules
 * there. ConfigurePythonExtensions only logs (it names no file or registry key).
 */
using System.IO;
using torneTec.SetupGen.Bootstrapper.DataStores;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.Bootstrapper.ExternalResources
{
    public class PythonExtensionsFunctions
    {
        private static string PthFile(string sitePackagesRoot)
        {
            return Path.Combine(sitePackagesRoot, "torneTec_" + Globals.Properties.GetProperty("CLEANMAINPRODUCTCODE") + ".pth");
        }

        public void ConfigurePythonSearchPath(string sitePackagesRoot)
        {
            Directory.CreateDirectory(sitePackagesRoot);
            string pth = PthFile(sitePackagesRoot);
            string targetDir = Globals.Properties.GetProperty("DSTARGETDIR");
            File.WriteAllText(pth, targetDir + "\n");
            Logger.Instance.LogInfoMessage("Python search path <{0}>: <{1}>", pth, targetDir);
        }

        public void CleanUpPythonSearchPath(string sitePackagesRoot)
        {
            string pth = PthFile(sitePackagesRoot);
            if (File.Exists(pth))
            {
                File.Delete(pth);
                Logger.Instance.LogInfoMessage("Removed Python search path <{0}>.", pth);
            }
        }

        public static void ConfigurePythonExtensions()
        {
            Logger.Instance.LogInfoMessage("Python extensions configuration: the Python extensions are not on this system, nothing to configure.");
        }
    }
}
