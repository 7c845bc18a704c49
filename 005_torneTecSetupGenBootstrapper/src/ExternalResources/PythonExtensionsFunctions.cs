/*
 * Makes the product's Python extensions (DSTARGETDIR\PythonExtensions) importable: a .pth file in
 * the site-packages folder of the Python installation names that folder, and the folder is recorded
 * under HKLM\SOFTWARE\torneTec\PythonExtensions.
 */
using System.IO;
using Microsoft.Win32;
using torneTec.SetupGen.Bootstrapper.DataStores;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.Bootstrapper.ExternalResources
{
    public class PythonExtensionsFunctions
    {
        internal static string ExtensionsFolder
        {
            get { return Path.Combine(Globals.Properties.GetProperty("DSTARGETDIR") ?? string.Empty, "PythonExtensions"); }
        }

        internal static string PthFile(string sitePackagesRoot, string name)
        {
            return Path.Combine(sitePackagesRoot, name + ".pth");
        }

        public void ConfigurePythonSearchPath(string sitePackagesRoot)
        {
            Directory.CreateDirectory(sitePackagesRoot);
            string pth = PthFile(sitePackagesRoot, "torneTec_" + Globals.Properties.GetProperty("CLEANMAINPRODUCTCODE"));
            File.WriteAllText(pth, ExtensionsFolder + "\n");
            Logger.Instance.LogInfoMessage("Python search path <{0}>: <{1}>", pth, ExtensionsFolder);
        }

        public void CleanUpPythonSearchPath(string sitePackagesRoot)
        {
            string pth = PthFile(sitePackagesRoot, "torneTec_" + Globals.Properties.GetProperty("CLEANMAINPRODUCTCODE"));
            if (File.Exists(pth))
            {
                File.Delete(pth);
                Logger.Instance.LogInfoMessage("Removed Python search path <{0}>.", pth);
            }
        }

        public static void ConfigurePythonExtensions()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\torneTec\PythonExtensions"))
            {
                key.SetValue(Globals.Properties.GetProperty("CLEANMAINPRODUCTCODE"), ExtensionsFolder, RegistryValueKind.String);
            }
        }
    }
}
