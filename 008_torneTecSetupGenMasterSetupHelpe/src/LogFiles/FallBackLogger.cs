/*
 * Appends an error banner and the given text to a log file in the user's temp folder, then echoes
 * both to the console. It does not use the Logger, and exceptions from opening or writing the file
 * propagate to the caller.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace torneTec.SetupGen.MasterSetup.Helper.LogFiles
{
    public static class FallBackLogger
    {
        public static void LogPlainText(string text)
        {
            string fallBackLogPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "torneTecMasterSetup", "torneTec_MasterSetup.log");
            // Invariant culture, so the timestamp format does not depend on the user's locale.
            String time = DateTime.Now.ToString(CultureInfo.InvariantCulture);
            String banner = time + " ERROR torneTec.SetupGen.MasterSetup: Execution ended with error";

            // Append mode; the torneTecMasterSetup folder must already exist, because StreamWriter
            // does not create directories.
            using (TextWriter tw = new StreamWriter(fallBackLogPath, true, Encoding.UTF8))
            {
                tw.WriteLine(banner);
                tw.WriteLine(text);
                tw.WriteLine();
                tw.Close();
            }

            Console.WriteLine(banner);
            Console.WriteLine(text);
        }
    }
}
