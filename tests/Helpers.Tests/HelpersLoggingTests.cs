/*
 * Sets up the Logger singleton once for the "Logger" test collection, writing at Trace level to a
 * fresh temp file. Tests in that collection share the fixture and do not run in parallel. Here
 * they write header entries through Log and read the file back after a flush. They also append a
 * CSV row with GlobalLog to the history file under the common application data folder.
 */
using System;
using System.IO;
using System.Linq;
using NLog;
using torneTec.SetupGen.Helpers.GlobalLogging;
using torneTec.SetupGen.Helpers.Logging;
using Tornetec.SetupGen.Logging;
using Xunit;
using Logger = Tornetec.SetupGen.Logging.Logger;

namespace Helpers.Tests
{
    /// <summary>
    /// Initializes the Logger singleton once (it must be, before anything logs) to a file of its own.
    /// </summary>
    public class LoggerFixture
    {
        /// <summary>
        /// xUnit builds the fixture before the first test of the collection runs, so Init comes
        /// before any logging; the Guid gives each run its own file.
        /// </summary>
        public LoggerFixture()
        {
            LogFile = Path.Combine(Path.GetTempPath(), "helperstest_" + Guid.NewGuid().ToString("N") + ".log");
            Logger.Instance.Init(Modes.File, LogFile, "torneTec_Setup", null, LogLevel.Trace);
        }

        public string LogFile { get; private set; }
    }

    [CollectionDefinition("Logger")]
    public class LoggerCollection : ICollectionFixture<LoggerFixture>
    {
    }

    [Collection("Logger")]
    public class HelpersLoggingTests
    {
        private readonly LoggerFixture logger;

        public HelpersLoggingTests(LoggerFixture logger)
        {
            this.logger = logger;
        }

        [Fact]
        public void LogHeaderNamesExecutableAndEnvironment()
        {
            // The braces check that the value is written literally, not treated as a format
            // string.
            Environment.SetEnvironmentVariable("HELPERS_TEST_VAR", "x{1}");
            Log.LogExecutableVersionAndPath();
            Log.LogEnvars();
            // Flush so that pending entries reach the file before it is read.
            LogManager.Flush();

            string log = File.ReadAllText(this.logger.LogFile);
            Assert.Contains("Executable: \"", log);
            Assert.Contains("HELPERS_TEST_VAR=x{1}", log);
        }

        [Fact]
        public void HistoryEntryIsOneCsvLineUnderProgramData()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                       "torneTec", "torneTec_InstallationHistoryLog.csv");
            // Remembered so that the history file is deleted only if this test created it.
            bool existed = File.Exists(path);

            new GlobalLog().CreateGlobalLogEntry("Product \"X\", 1.0", "Setup", "Install", "/tmp/logs");

            string[] lines = File.ReadAllLines(path);
            if (!existed)
            {
                File.Delete(path);
            }

            Assert.Equal("Date,Name,Category,Event,LogDir", lines[0]);
            // The name's quotes are doubled and the field is quoted because it contains a comma,
            // as CSV needs. The last line is checked because earlier rows may already be there.
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d,""Product """"X"""", 1\.0"",Setup,Install,/tmp/logs$", lines.Last());
        }
    }
}
