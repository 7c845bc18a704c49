/*
 * Logs where the installation history CSV is kept, then passes the entry to GlobalLog to write.
 * The path built here is used only in that log message and is not passed on.
 */
using System;
using System.IO;
using Tornetec.SetupGen.Logging;
using torneTec.SetupGen.Helpers.GlobalLogging;

namespace torneTec.SetupGen.MasterSetup.Helper.LogFiles
{
    public static class DsGlobalLog
    {
        public static void CreateGlobalLogEntry(string name, string myCategory, string myEvent, string myLogDir)
        {
            // Under the common application data folder, e.g.
            // C:\ProgramData\torneTec\torneTec_InstallationHistoryLog.csv on a default install.
            string globalLogFilePath = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    @"torneTec", "torneTec_InstallationHistoryLog.csv");

            Logger.Instance.LogInfoMessage("The torneTec History Logging can be found here: <{0}>", globalLogFilePath);

            new GlobalLog().CreateGlobalLogEntry(name, myCategory, myEvent, myLogDir);
        }
    }
}
