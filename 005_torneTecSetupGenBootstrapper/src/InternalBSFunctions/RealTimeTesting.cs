/*
 * RealTimeTesting: its Python modules (DSTARGETDIR\RTT) are made importable by the .pth file
 * torneTecRTT<version>.pth in site-packages of the Python installation (DSPYTHON36ROOT or
 * DSPYTHON39ROOT); its maintenance shortcut is in the program menu folder torneTec\RealTimeTesting
 * <version>.
 */
using System;
using System.IO;
using torneTec.SetupGen.Bootstrapper.DataStores;
using torneTec.SetupGen.Bootstrapper.ExternalResources;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    public static class RealTimeTesting
    {
        public static void RemoveMaintenanceShortcut(string version)
        {
            new General().RemoveMaintenanceShortcut("RealTimeTesting " + version + " Maintenance", @"torneTec\RealTimeTesting " + version);
        }

        public static void ConfigureRtt(string version, bool x64, bool isPython36)
        {
            string root = PythonRoot(isPython36);
            if (root == null)
            {
                throw new InvalidOperationException("No Python installation found!");
            }
            string sitePackages = Path.Combine(root, "Lib", "site-packages");
            Directory.CreateDirectory(sitePackages);
            string rtt = Path.Combine(Globals.Properties.GetProperty("DSTARGETDIR"), "RTT");
            File.WriteAllText(PythonExtensionsFunctions.PthFile(sitePackages, "torneTecRTT" + version), rtt + "\n");
            Logger.Instance.LogInfoMessage("RealTimeTesting {0} ({1}): <{2}>", version, x64 ? "x64" : "x86", rtt);
        }

        public static void CleanupRtt(string version, bool x64, bool isPython36)
        {
            string root = PythonRoot(isPython36);
            string pth = root == null ? null : PythonExtensionsFunctions.PthFile(Path.Combine(root, "Lib", "site-packages"), "torneTecRTT" + version);
            if (pth != null && File.Exists(pth))
            {
                File.Delete(pth);
            }
        }

        private static string PythonRoot(bool isPython36)
        {
            return Globals.Properties.GetProperty(isPython36 ? "DSPYTHON36ROOT" : "DSPYTHON39ROOT");
        }
    }
}
