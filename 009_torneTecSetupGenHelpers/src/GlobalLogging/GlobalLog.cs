using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.Helpers.GlobalLogging
{
    /// <summary>
    /// Writes the machine-wide installation history of torneTec setups, one CSV line per setup
    /// run, to %ProgramData%\torneTec\torneTec_InstallationHistoryLog.csv.
    /// </summary>
    public class GlobalLog
    {
        /// <summary>
        /// First line of a new history file.
        /// </summary>
        private const string HeaderLine = "Date,Name,Category,Event,LogDir";

        /// <summary>
        /// How often a write is tried while another setup holds the file.
        /// </summary>
        private const int WriteAttempts = 20;

        /// <summary>
        /// Gets the path of the installation history file.
        /// </summary>
        private static string GlobalLogFilePath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                    "torneTec", "torneTec_InstallationHistoryLog.csv");
            }
        }

        /// <summary>
        /// Appends one entry to the installation history. The folder and the file (with its header
        /// line) are created when missing. A failure is logged as a warning and not thrown, as the
        /// history must not fail a setup.
        /// </summary>
        /// <param name="name">Display name of the product or master setup.</param>
        /// <param name="category">Category, e.g. "Setup" for a bootstrapper.</param>
        /// <param name="eventName">Install, Modify, Repair or Uninstall.</param>
        /// <param name="logDir">Folder of the detailed log files of this run.</param>
        public void CreateGlobalLogEntry(string name, string category, string eventName, string logDir)
        {
            string line = string.Join(",",
                                      DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                                      CsvField(name), CsvField(category), CsvField(eventName), CsvField(logDir));
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(GlobalLogFilePath));
                for (int attempt = 1; ; attempt++)
                {
                    try
                    {
                        // Opened unshared, so concurrent setups append whole lines one after the other.
                        using (var stream = new FileStream(GlobalLogFilePath, FileMode.Append, FileAccess.Write, FileShare.None))
                        using (var writer = new StreamWriter(stream, Encoding.UTF8))
                        {
                            if (stream.Length == 0)
                            {
                                writer.WriteLine(HeaderLine);
                            }

                            writer.WriteLine(line);
                        }

                        break;
                    }
                    catch (IOException) when (attempt < WriteAttempts)
                    {
                        // Held by another setup: try again.
                        Thread.Sleep(100);
                    }
                }

                Logger.Instance.LogTraceMessage("Installation history entry written: " + line);
            }
            catch (Exception ex)
            {
                Logger.Instance.LogWarningMessage("Could not write the installation history \"" + GlobalLogFilePath + "\": " + ex.Message);
            }
        }

        /// <summary>
        /// Quotes a CSV field that holds a comma, a quote or a line break.
        /// </summary>
        /// <param name="value">The field value; null gives an empty field.</param>
        /// <returns>The field as written to the file.</returns>
        private static string CsvField(string value)
        {
            value = value ?? string.Empty;
            if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
            {
                return value;
            }

            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}
