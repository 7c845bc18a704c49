/*
 * Checks the logging wrapper against the files it writes. Each test makes a fresh temp folder,
 * initialises a logger for chosen modes and logs some messages. It then calls LogManager.Flush so
 * NLog writes out its targets, and reads the files back. The NLog collection runs these tests one
 * after another with any other test in that collection, since NLog's LogManager configuration is
 * process-wide.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NLog;
using Tornetec.SetupGen.Logging;
using Xunit;
using Logger = Tornetec.SetupGen.Logging.Logger;

namespace Logging.Tests
{
    [Collection("NLog")]
    public class LoggerTests
    {
        /// <summary>
        /// Each call returns a new empty folder under the temp path, named with a dashless GUID, so
        /// a test cannot read log lines left by another test or run.
        /// </summary>
        private static string NewFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "logtest_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void NonSingletonLoggerRedirectsItsFile()
        {
            var dir = NewFolder();
            var first = Path.Combine(dir, "first.log");
            var second = Path.Combine(dir, "second.log");
            // Two separate instances with their own files and names; the asserts below expect a
            // message logged on one not to appear in the other's file.
            var log = new LoggerNonSingleton();
            log.Init(Modes.Console | Modes.File, first, "torneTec_Setup", null);
            var other = new LoggerNonSingleton();
            other.Init(Modes.File, Path.Combine(dir, "other.log"), "other", null);

            log.LogInfoMessage("before");
            other.LogInfoMessage("other");
            // Redirecting after 'before' was logged: the old file keeps earlier lines, later lines
            // go only to the new file, and LogFile reports the new path.
            log.SetNewLoggingFile(second);
            log.LogErrorMessage(3, "after {0}", "move");
            LogManager.Flush();

            Assert.Equal(second, log.LogFile);
            Assert.Contains("before", File.ReadAllText(first));
            Assert.DoesNotContain("before", File.ReadAllText(Path.Combine(dir, "other.log")));
            Assert.DoesNotContain("after", File.ReadAllText(first));
            // Lines are id, level and message separated by tabs, with the {0} placeholder filled
            // from the argument: 3, Error, 'after move'.
            Assert.Contains("3\tError\tafter move", File.ReadAllText(second));
        }

        [Fact]
        public void FileAndXmlModeWritesBothFiles()
        {
            var dir = NewFolder();
            var file = Path.Combine(dir, "setup.log");
            var xml = Path.Combine(dir, "setup.xml");
            // Logger.Instance is a shared singleton, so this Init reconfigures it for every later
            // user in the process.
            var log = Logger.Instance;
            // With LogLevel.Info as the minimum, the trace message below is expected in neither
            // the text file nor the XML file.
            log.Init(Modes.File | Modes.XmlFile, file, "torneTec_Setup", xml, LogLevel.Info);
            log.LogTraceMessage("trace dropped");
            log.LogWarnMessageWithCategory(7, "xml entry", "Install");
            LogManager.Flush();

            Assert.Equal(xml, log.LogFileXml);
            Assert.Contains("7\tWarn\txml entry", File.ReadAllText(file));
            Assert.DoesNotContain("trace dropped", File.ReadAllText(file) + File.ReadAllText(xml));
            XNamespace l4j = "http://jakarta.apache.org/log4j/";
            // The XML file holds log4j event elements with a namespace prefix but no single root,
            // so the text is wrapped in a root that declares the prefix before parsing.
            var doc = XDocument.Parse("<r xmlns:log4j='http://jakarta.apache.org/log4j/'>" + File.ReadAllText(xml) + "</r>");
            var ev = doc.Root.Elements(l4j + "event").Single();
            Assert.Equal("WARN", (string)ev.Attribute("level"));
            Assert.Equal("xml entry", (string)ev.Element(l4j + "message"));
            // Each data element is a name/value pair; the message id and the category come out
            // under MessageId and DsCategory.
            var data = ev.Descendants(l4j + "data").ToDictionary(d => (string)d.Attribute("name"), d => (string)d.Attribute("value"));
            Assert.Equal("7", data["MessageId"]);
            Assert.Equal("Install", data["DsCategory"]);

            // A new level keeps the file rule ahead of the final XML rule.
            log.SetLoglevel(Modes.File, LogLevel.Trace);
            log.LogInfoMessage("info kept");
            LogManager.Flush();
            Assert.Contains("info kept", File.ReadAllText(file));
        }
    }
}
