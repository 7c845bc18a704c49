using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace Tornetec.SetupGen.Logging
{
    /// <summary>
    /// This class is necessary for the NLog adapter.
    /// </summary>
    public class LoggerNonSingleton : IDisposable
    {
        /// <summary>
        /// Shared by every instance, so SetNewLoggingFile and GetFullStackTrace calls on different
        /// loggers also exclude each other.
        /// </summary>
        private static readonly object LockObject = new object();
        /// <summary>
        /// Property key for the message id. The console and file layouts read it through
        /// ${event-context:item=MessageId}, so this text and the layouts must match.
        /// </summary>
        private const string MessageId = "MessageId";
        private const string ParameterFilename = "filename";
        private const string ParameterXmlFilename = "xmlFileName";

        #region Fields

        private readonly LoggingConfiguration logConfig;
        private ColoredConsoleTarget targetConsole;
        private FileTarget targetFile;
        private FileTarget targetXmlFile;
        private LoggingRule logRuleConsole;
        private LoggingRule logRuleFile;
        private LoggingRule logRuleXml;
        private NLog.Logger logger;

        #endregion

        #region Constructors

        /// <summary>
        /// Starts at Info level with no targets. Nothing is written until one of the Init methods
        /// builds targets and installs the configuration.
        /// </summary>
        public LoggerNonSingleton()
        {
            // Registration runs here, before any Init call builds the XML layout in
            // EnableXmlLogging.
            SetupGenLog4JXmlEventLayoutRenderer.Register();
            SetupGenLog4JXmlEventLayout.Register();

            logConfig = new LoggingConfiguration();

            // Default minimum level for every rule built later. Only the Init overload that takes
            // a LogLevel changes it.
            MinimumLevel = LogLevel.Info;
        }

        #endregion

        #region Properties

        public string LogFile { get; set; }

        public string LogFileXml { get; set; }

        /// <summary>
        /// Read only when a rule is created, so it must be set before the Enable methods run.
        /// </summary>
        private LogLevel MinimumLevel { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Shut down the logger.
        /// </summary>
        public void Dispose()
        {
            if (targetConsole != null)
            {
                targetConsole.Dispose();
                targetConsole = null;
            }
        }

        /// <summary>
        /// Initializes the logger.
        /// </summary>
        /// <param name="logMode">Logging mode.</param>
        /// <param name="fileName">
        /// The path and name of the log file. Must not be null or empty if <paramref name="logMode"/> is
        /// <see cref="Modes.File"/> (or <see cref="Modes.Console"/> ored with <see cref="Modes.File"/>).
        /// </param>
        /// <param name="className">Logger name.</param>
        /// <param name="xmlFileName">
        /// The path and name of the log file with XML format. Must not be null or empty if <paramref name="logMode"/> is
        /// <see cref="Modes.XmlFile"/> (or <see cref="Modes.Console"/> ored with <see cref="Modes.XmlFile"/>).
        /// </param>
        /// <param name="fileLayout">Layout string of file output (optional).</param>
        /// <param name="encoding"><see cref="T:System.Text.Encoding" /> used for file output (optional).</param>
        public void Init(Modes logMode, string fileName, string className, string xmlFileName, string fileLayout,
            Encoding encoding)
        {
            // The base Init creates targetFile, so the layout and encoding overrides below can
            // only run after it.
            Init(logMode, fileName, className, xmlFileName);

            // targetFile exists only when the File bit was set, which is why the overrides are
            // guarded by the same test.
            if ((logMode & Modes.File) == Modes.File)
            {
                // A null or empty layout keeps the tab-separated default from EnableFileLogging.
                if (!string.IsNullOrEmpty(fileLayout))
                {
                    targetFile.Layout = fileLayout;
                }

                if (encoding != null)
                {
                    targetFile.Encoding = encoding;
                }
            }
        }

        /// <summary>
        /// Initializes the logger.
        /// </summary>
        /// <param name="logMode">Logging mode.</param>
        /// <param name="fileName">
        /// The path and name of the log file. Must not be null or empty if <paramref name="logMode"/> is
        /// <see cref="Modes.File"/> (or <see cref="Modes.Console"/> ored with <see cref="Modes.File"/>).
        /// </param>
        /// <param name="className">Logger name.</param>
        /// <param name="xmlFileName">
        /// The path and name of the log file with XML format. Must not be null or empty if <paramref name="logMode"/> is
        /// <see cref="Modes.XmlFile"/> (or <see cref="Modes.Console"/> ored with <see cref="Modes.XmlFile"/>).
        /// </param>
        public void Init(Modes logMode, string fileName, string className, string xmlFileName)
        {
            // True only when all three bits are set (Console | File | XmlFile = 7). Any other
            // combination goes through the per-bit branch below.
            if ((logMode & Modes.All) == Modes.All)
            {
                // The console target is added before the file names are checked. If a check
                // throws, logConfig already holds the console rule, but no logger uses it yet.
                EnableConsoleLogging();
                if (fileName == null)
                {
                    throw new ArgumentNullException(ParameterFilename, "The parameter fileName must not be null.");
                }

                if (xmlFileName == null)
                {
                    throw new ArgumentNullException(ParameterXmlFilename, "The parameter xmlFileName must not be null.");
                }

                if (string.Empty == fileName)
                {
                    throw new ArgumentException("The parameter fileName must not be empty.", ParameterFilename);
                }

                if (string.Empty == xmlFileName)
                {
                    throw new ArgumentException("The parameter xmlFileName must not be empty.", ParameterXmlFilename);
                }

                // No stop flag here, so the file rule stays non-final and events continue on to
                // the XML rule added next.
                EnableFileLogging(fileName);
                EnableXmlLogging(xmlFileName);
            }
            else
            {
                if ((logMode & Modes.Console) == Modes.Console)
                {
                    EnableConsoleLogging();
                }

                if ((logMode & Modes.File) == Modes.File)
                {
                    if (fileName == null)
                    {
                        throw new ArgumentNullException(ParameterFilename, "The parameter fileName must not be null.");
                    }

                    if (string.Empty == fileName)
                    {
                        throw new ArgumentException("The parameter fileName must not be empty.", ParameterFilename);
                    }

                    // Rules are evaluated in the order they were added. The file rule is marked
                    // final only when no XML rule follows it; otherwise the XML rule would never
                    // see any event.
                    var stopLoggingRuleProcessing = !((logMode & Modes.XmlFile) == Modes.XmlFile);
                    EnableFileLogging(fileName, stopLoggingRuleProcessing);
                }

                if ((logMode & Modes.XmlFile) == Modes.XmlFile)
                {
                    if (xmlFileName == null)
                    {
                        throw new ArgumentNullException(ParameterXmlFilename,
                            "The parameter xmlFileName must not be null.");
                    }

                    if (string.Empty == xmlFileName)
                    {
                        throw new ArgumentException("The parameter xmlFileName must not be empty.", ParameterXmlFilename);
                    }

                    // EnableXmlLogging assigns the same value again.
                    LogFileXml = xmlFileName;
                    EnableXmlLogging(xmlFileName);
                }
            }

            // A factory of this instance's own activates every target and rule collected so far, so
            // another instance's Init does not replace them.
            // className is used only as the logger name. It shows up in the console output through
            // ${logger}.
            logger = new LogFactory(logConfig).GetLogger(className);
        }

        /// <summary>
        /// Same mode handling as the Init overload above, except that the level is set first so
        /// every rule built below uses it.
        /// </summary>
        public void Init(Modes logMode, string fileName, string className, string xmlFileName, LogLevel level)
        {
            // Must come before the Enable methods run, because each rule copies MinimumLevel when
            // it is created.
            MinimumLevel = level;

            if ((logMode & Modes.All) == Modes.All)
            {
                EnableConsoleLogging();
                if (fileName == null)
                {
                    throw new ArgumentNullException(ParameterFilename, "The parameter fileName must not be null.");
                }

                if (xmlFileName == null)
                {
                    throw new ArgumentNullException(ParameterXmlFilename, "The parameter xmlFileName must not be null.");
                }

                if (string.Empty == fileName)
                {
                    throw new ArgumentException("The parameter fileName must not be empty.", ParameterFilename);
                }

                if (string.Empty == xmlFileName)
                {
                    throw new ArgumentException("The parameter xmlFileName must not be empty.", ParameterXmlFilename);
                }

                EnableFileLogging(fileName);
                EnableXmlLogging(xmlFileName);
            }
            else
            {
                if ((logMode & Modes.Console) == Modes.Console)
                {
                    EnableConsoleLogging();
                }

                if ((logMode & Modes.File) == Modes.File)
                {
                    if (fileName == null)
                    {
                        throw new ArgumentNullException(ParameterFilename, "The parameter fileName must not be null.");
                    }

                    if (string.Empty == fileName)
                    {
                        throw new ArgumentException("The parameter fileName must not be empty.", ParameterFilename);
                    }

                    // Unlike the overload without a level, the file rule is never marked final
                    // here, even when no XML rule follows.
                    EnableFileLogging(fileName);
                }

                if ((logMode & Modes.XmlFile) == Modes.XmlFile)
                {
                    if (xmlFileName == null)
                    {
                        throw new ArgumentNullException(ParameterXmlFilename,
                            "The parameter xmlFileName must not be null.");
                    }

                    if (string.Empty == xmlFileName)
                    {
                        throw new ArgumentException("The parameter xmlFileName must not be empty.", ParameterXmlFilename);
                    }

                    EnableXmlLogging(xmlFileName);
                }
            }

            logger = new LogFactory(logConfig).GetLogger(className);
        }

        /// <summary>
        /// Console plus XML only. EnableXmlLogging returns without adding anything for a null or
        /// empty filename, so the result is then console only.
        /// </summary>
        public void InitXml(string filename, string className)
        {
            EnableConsoleLogging();
            EnableXmlLogging(filename);

            logger = new LogFactory(logConfig).GetLogger(className);
        }

        #region Logging methods

        #region Info

        /// <summary>
        /// Invokes the logger with the specified info for the following level: INFO.
        /// </summary>
        /// <param name="myText">The message.</param>
        public void LogInfoMessage(string myText)
        {
            // Null or empty text is dropped silently; nothing is logged.
            if (string.IsNullOrEmpty(myText))
            {
                return; // NOSONAR: Invoked with nulls
            }

            // Used when Init was never called. The fallback logger is named after this class and
            // writes through whatever configuration LogManager currently holds.
            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            // Writes the text directly to standard output only if NLog did not return a logger.
            if (logger == null)
            {
                Console.WriteLine(myText);
                return; // NOSONAR: Just a log message
            }

            // The event's logger name comes from the logger itself, so ${logger} in the console
            // layout shows the Init className.
            var theEvent = new LogEventInfo(LogLevel.Info, logger.Name, myText);
            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: INFO.
        /// </summary>
        /// <param name="id">The message id.</param>
        /// <param name="myText">The message.</param>
        public void LogInfoMessage(int id, string myText)
        {
            if (string.IsNullOrEmpty(myText))
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            if (logger == null)
            {
                Console.WriteLine(myText);
                return; // NOSONAR: Just a log message
            }

            var theEvent = new LogEventInfo(LogLevel.Info, logger.Name, myText);
            // Stores the id as a boxed int. The other id overloads store it as a string; layouts
            // render both the same way.
            theEvent.Properties.Add(MessageId, id);
            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: INFO.
        /// </summary>
        /// <param name="myText">The message.</param>
        /// <param name="category">The category.</param>
        public void LogInfoMessageWithCategory(string myText, string category)
        {
            if (string.IsNullOrEmpty(myText))
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            if (logger == null)
            {
                Console.WriteLine(myText);
                return; // NOSONAR: Just a log message
            }

            var theEvent = new LogEventInfo(LogLevel.Info, logger.Name, myText);
            // The category is added even when it is null. The other category overloads skip a null
            // or empty category.
            theEvent.Properties.Add("DsCategory", category);
            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: INFO.
        /// </summary>
        /// <param name="id">The message id.</param>
        /// <param name="myText">The message.</param>
        /// <param name="category">The category.</param>
        public void LogInfoMessageWithCategory(int id, string myText, string category)
        {
            if (string.IsNullOrEmpty(myText))
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            if (logger == null)
            {
                Console.WriteLine(myText);
                return; // NOSONAR: Just a log message
            }

            var theEvent = new LogEventInfo(LogLevel.Info, logger.Name, myText);
            // "G" on an int gives plain decimal digits, for example 42 becomes "42".
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            if (!string.IsNullOrEmpty(category))
            {
                theEvent.Properties.Add("DsCategory", category);
            }

            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: INFO.
        /// </summary>
        /// <param name="format">A format string.</param>
        /// <param name="arg0">An object to be inserted into <paramref name="format"/>.</param>
        public void LogInfoMessage(string format, object arg0)
        {
            // A single null argument lands in this overload and is dropped. Beware: string.Format
            // throws FormatException if format references an index beyond arg0, such as "{1}".
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return; // NOSONAR: Invoked with nulls
            }

            // Formatting happens before the logger check, so the fallback console output also gets
            // the formatted text.
            var myText = string.Format(format, arg0);

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            if (logger == null)
            {
                Console.WriteLine(myText);
                return; // NOSONAR: Just a log message
            }

            var theEvent = new LogEventInfo(LogLevel.Info, logger.Name, myText);
            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: INFO.
        /// </summary>
        /// <param name="id">The message id.</param>
        /// <param name="format">A format string.</param>
        /// <param name="arg0">An object to be inserted into <paramref name="format"/>.</param>
        public void LogInfoMessage(int id, string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return; // NOSONAR: Invoked with nulls
            }

            var myText = string.Format(format, arg0);

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            if (logger == null)
            {
                Console.WriteLine(myText);
                return; // NOSONAR: Just a log message
            }

            var theEvent = new LogEventInfo(LogLevel.Info, logger.Name, myText);
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: INFO.
        /// </summary>
        /// <param name="format">A format string.</param>
        /// <param name="args">One ore more objects to be inserted into <paramref name="format"/>.</param>
        public void LogInfoMessage(string format, params object[] args)
        {
            // A params call with no extra arguments passes an empty array, not null, so it is
            // still logged. A format without placeholders then formats unchanged.
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return; // NOSONAR: Invoked with nulls
            }

            var myText = string.Format(format, args);

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            if (logger == null)
            {
                Console.WriteLine(myText);
                return; // NOSONAR: Just a log message
            }

            var theEvent = new LogEventInfo(LogLevel.Info, logger.Name, myText);
            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: INFO.
        /// </summary>
        /// <param name="id">The message id.</param>
        /// <param name="format">A format string.</param>
        /// <param name="args">One ore more objects to be inserted into <paramref name="format"/>.</param>
        public void LogInfoMessage(int id, string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return; // NOSONAR: Invoked with nulls
            }

            var myText = string.Format(format, args);

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            if (logger == null)
            {
                Console.WriteLine(myText);
                return; // NOSONAR: Just a log message
            }

            var theEvent = new LogEventInfo(LogLevel.Info, logger.Name, myText);
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            logger.Log(theEvent);
        }

        #endregion

        #region Error

        /// <summary>
        /// Invokes the logger with the specified info for the following level: ERROR.
        /// </summary>
        /// <param name="myText">The message.</param>
        public void LogErrorMessage(string myText)
        {
            if (string.IsNullOrEmpty(myText))
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var theEvent = new LogEventInfo(LogLevel.Error, logger.Name, myText);
            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: ERROR.
        /// </summary>
        /// <param name="id">The message id.</param>
        /// <param name="myText">The message.</param>
        public void LogErrorMessage(int id, string myText)
        {
            if (string.IsNullOrEmpty(myText))
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var theEvent = new LogEventInfo(LogLevel.Error, logger.Name, myText);
            if (logger == null)
            {
                // Error-level fallback writes to standard error, not standard output.
                Console.Error.WriteLine(myText);
            }

            theEvent.Properties.Add(MessageId, id.ToString("G"));
            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: ERROR.
        /// </summary>
        /// <param name="format">A format string.</param>
        /// <param name="arg0">An object to be inserted into <paramref name="format"/>.</param>
        public void LogErrorMessage(string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return; // NOSONAR: Invoked with nulls
            }

            var myText = string.Format(format, arg0);

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            if (logger == null)
            {
                Console.Error.WriteLine(myText);
                return; // NOSONAR: Just a log message
            }

            // logger is known to be non-null at this point; the null-conditional operator has no
            // effect here.
            var theEvent = new LogEventInfo(LogLevel.Error, logger?.Name, myText);
            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: ERROR.
        /// </summary>
        /// <param name="id">The message id.</param>
        /// <param name="format">A format string.</param>
        /// <param name="arg0">An object to be inserted into <paramref name="format"/>.</param>
        public void LogErrorMessage(int id, string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return; // NOSONAR: Invoked with nulls
            }

            var myText = string.Format(format, arg0);

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            if (logger == null)
            {
                // Unlike the overload above, this path does not return. It writes to standard
                // error and then skips the NLog call through logger?.
                Console.Error.WriteLine(myText);
            }

            var theEvent = new LogEventInfo(LogLevel.Error, logger?.Name, myText);
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            logger?.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: ERROR.
        /// </summary>
        /// <param name="format">A format string.</param>
        /// <param name="args">One ore more objects to be inserted into <paramref name="format"/>.</param>
        public void LogErrorMessage(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return; // NOSONAR: Invoked with nulls
            }

            var myText = string.Format(format, args);

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            if (logger == null)
            {
                Console.Error.WriteLine(myText);
            }

            var theEvent = new LogEventInfo(LogLevel.Error, logger?.Name, myText);
            logger?.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: ERROR.
        /// </summary>
        /// <param name="id">The message id.</param>
        /// <param name="format">A format string.</param>
        /// <param name="args">One ore more objects to be inserted into <paramref name="format"/>.</param>
        public void LogErrorMessage(int id, string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return; // NOSONAR: Invoked with nulls
            }

            var myText = string.Format(format, args);

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var theEvent = new LogEventInfo(LogLevel.Error, logger.Name, myText);
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: ERROR.
        /// </summary>
        /// <param name="myText">The message.</param>
        /// <param name="category">The category.</param>
        public void LogErrorMessageWithCategory(string myText, string category)
        {
            if (string.IsNullOrEmpty(myText))
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            if (logger == null)
            {
                Console.Error.WriteLine(myText);
                return; // NOSONAR: Just a log message
            }

            var theEvent = new LogEventInfo(LogLevel.Error, logger?.Name, myText);
            if (!string.IsNullOrEmpty(category))
            {
                theEvent.Properties.Add("DsCategory", category);
            }

            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: ERROR.
        /// </summary>
        /// <param name="id">The message id.</param>
        /// <param name="myText">The message.</param>
        /// <param name="category">The category.</param>
        public void LogErrorMessageWithCategory(int id, string myText, string category)
        {
            if (string.IsNullOrEmpty(myText))
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var theEvent = new LogEventInfo(LogLevel.Error, logger.Name, myText);
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            if (!string.IsNullOrEmpty(category))
            {
                theEvent.Properties.Add("DsCategory", category);
            }

            logger.Log(theEvent);
        }

        #endregion

        #region Warn

        /// <summary>
        /// Invokes the logger with the specified info for the following level: WARN.
        /// </summary>
        /// <param name="myText">The message.</param>
        public void LogWarningMessage(string myText)
        {
            if (string.IsNullOrEmpty(myText))
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var theEvent = new LogEventInfo(LogLevel.Warn, logger?.Name, myText);
            logger?.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: WARN.
        /// </summary>
        /// <param name="id">The message id.</param>
        /// <param name="myText">The message.</param>
        public void LogWarningMessage(int id, string myText)
        {
            if (string.IsNullOrEmpty(myText))
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var theEvent = new LogEventInfo(LogLevel.Warn, logger.Name, myText);
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: WARN.
        /// </summary>
        /// <param name="myText">The message.</param>
        /// <param name="category">The category.</param>
        public void LogWarnMessageWithCategory(string myText, string category)
        {
            if (string.IsNullOrEmpty(myText))
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var theEvent = new LogEventInfo(LogLevel.Warn, logger.Name, myText);
            if (!string.IsNullOrEmpty(category))
            {
                theEvent.Properties.Add("DsCategory", category);
            }

            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: WARN.
        /// </summary>
        /// <param name="id">The message id.</param>
        /// <param name="myText">The message.</param>
        /// <param name="category">The category.</param>
        public void LogWarnMessageWithCategory(int id, string myText, string category)
        {
            if (string.IsNullOrEmpty(myText))
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var theEvent = new LogEventInfo(LogLevel.Warn, logger.Name, myText);
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            if (!string.IsNullOrEmpty(category))
            {
                theEvent.Properties.Add("DsCategory", category);
            }

            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: WARN.
        /// </summary>
        /// <param name="format">A format string.</param>
        /// <param name="arg0">An object to be inserted into <paramref name="format"/>.</param>
        public void LogWarningMessage(string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var myText = string.Format(format, arg0);
            var theEvent = new LogEventInfo(LogLevel.Warn, logger.Name, myText);
            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: WARN.
        /// </summary>
        /// <param name="id">The message id.</param>
        /// <param name="format">A format string.</param>
        /// <param name="args">One ore more objects to be inserted into <paramref name="format"/>.</param>
        public void LogWarningMessage(int id, string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var myText = string.Format(format, args);
            var theEvent = new LogEventInfo(LogLevel.Warn, logger.Name, myText);
            // For an int, "D" and "G" both give plain decimal digits, for example 42 becomes "42".
            theEvent.Properties.Add(MessageId, id.ToString("D")); // as number, not hex value
            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: WARN.
        /// </summary>
        /// <param name="format">A format string.</param>
        /// <param name="args">One ore more objects to be inserted into <paramref name="format"/>.</param>
        public void LogWarningMessage(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var myText = string.Format(format, args);
            var theEvent = new LogEventInfo(LogLevel.Warn, logger.Name, myText);
            logger.Log(theEvent);
        }

        #endregion

        #region Tracing

        /// <summary>
        /// Invokes the logger with the specified info for the following level: TRACE.
        /// </summary>
        /// <param name="myText">The message.</param>
        public void LogTraceMessage(string myText)
        {
            if (string.IsNullOrEmpty(myText))
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var theEvent = new LogEventInfo(LogLevel.Trace, logger.Name, myText);
            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: TRACE.
        /// </summary>
        /// <param name="id">The message id.</param>
        /// <param name="myText">The message.</param>
        public void LogTraceMessage(int id, string myText)
        {
            if (string.IsNullOrEmpty(myText))
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var theEvent = new LogEventInfo(LogLevel.Trace, logger.Name, myText);
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: TRACE.
        /// </summary>
        /// <param name="format">A format string.</param>
        /// <param name="arg0">An object to be inserted into <paramref name="format"/>.</param>
        public void LogTraceMessage(string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var myText = string.Format(format, arg0);
            var theEvent = new LogEventInfo(LogLevel.Trace, logger.Name, myText);
            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: TRACE.
        /// </summary>
        /// <param name="id">The message id.</param>
        /// <param name="format">A format string.</param>
        /// <param name="arg0">An object to be inserted into <paramref name="format"/>.</param>
        public void LogTraceMessage(int id, string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var myText = string.Format(format, arg0);
            var theEvent = new LogEventInfo(LogLevel.Trace, logger.Name, myText);
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: TRACE.
        /// </summary>
        /// <param name="format">A format string.</param>
        /// <param name="args">One ore more objects to be inserted into <paramref name="format"/>.</param>
        public void LogTraceMessage(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var myText = string.Format(format, args);
            var theEvent = new LogEventInfo(LogLevel.Trace, logger.Name, myText);
            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: TRACE.
        /// </summary>
        /// <param name="id">The message id.</param>
        /// <param name="format">A format string.</param>
        /// <param name="args">One ore more objects to be inserted into <paramref name="format"/>.</param>
        public void LogTraceMessage(int id, string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var myText = string.Format(format, args);
            var theEvent = new LogEventInfo(LogLevel.Trace, logger.Name, myText);
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: TRACE.
        /// </summary>
        /// <param name="myText">The message.</param>
        /// <param name="category">The category.</param>
        public void LogTraceMessageWithCategory(string myText, string category)
        {
            if (string.IsNullOrEmpty(myText))
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var theEvent = new LogEventInfo(LogLevel.Trace, logger.Name, myText);
            if (!string.IsNullOrEmpty(category))
            {
                theEvent.Properties.Add("DsCategory", category);
            }

            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: TRACE.
        /// </summary>
        /// <param name="id">The message id.</param>
        /// <param name="myText">The message.</param>
        /// <param name="category">The category.</param>
        public void LogTraceMessageWithCategory(int id, string myText, string category)
        {
            if (string.IsNullOrEmpty(myText))
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var theEvent = new LogEventInfo(LogLevel.Trace, logger.Name, myText);
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            if (!string.IsNullOrEmpty(category))
            {
                theEvent.Properties.Add("DsCategory", category);
            }

            logger.Log(theEvent);
        }

        #endregion

        /// <summary>
        /// Log an empty line.
        /// </summary>
        public void LogEmptyLine()
        {
            // Uses the logger directly, so Init must have been called first. Unlike the other
            // methods, it logs even though the text is empty.
            logger.Info(string.Empty);
        }

        #region Debugging

        /// <summary>
        /// Invokes the logger with the specified info for the following level: DEBUG.
        /// </summary>
        /// <param name="myText">The message.</param>
        public void LogDebugMessage(string myText)
        {
            if (string.IsNullOrEmpty(myText))
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var theEvent = new LogEventInfo(LogLevel.Debug, logger.Name, myText);
            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: DEBUG.
        /// </summary>
        /// <param name="format">A format string.</param>
        /// <param name="arg0">An object to be inserted into <paramref name="format"/>.</param>
        public void LogDebugMessage(string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var myText = string.Format(format, arg0);
            var theEvent = new LogEventInfo(LogLevel.Debug, logger.Name, myText);
            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: DEBUG.
        /// </summary>
        /// <param name="format">A format string.</param>
        /// <param name="args">One ore more objects to be inserted into <paramref name="format"/>.</param>
        public void LogDebugMessage(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var myText = string.Format(format, args);
            var theEvent = new LogEventInfo(LogLevel.Debug, logger.Name, myText);
            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: DEBUG.
        /// </summary>
        /// <param name="id">The message id.</param>
        /// <param name="myText">The message.</param>
        public void LogDebugMessage(int id, string myText)
        {
            if (string.IsNullOrEmpty(myText))
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var theEvent = new LogEventInfo(LogLevel.Debug, logger.Name, myText);
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: DEBUG.
        /// </summary>
        /// <param name="id">The message id.</param>
        /// <param name="format">A format string.</param>
        /// <param name="arg0">An object to be inserted into <paramref name="format"/>.</param>
        public void LogDebugMessage(int id, string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var myText = string.Format(format, arg0);
            var theEvent = new LogEventInfo(LogLevel.Debug, logger.Name, myText);
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: DEBUG.
        /// </summary>
        /// <param name="id">The message id.</param>
        /// <param name="format">A format string.</param>
        /// <param name="args">One ore more objects to be inserted into <paramref name="format"/>.</param>
        public void LogDebugMessage(int id, string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var myText = string.Format(format, args);
            var theEvent = new LogEventInfo(LogLevel.Debug, logger.Name, myText);
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: DEBUG.
        /// </summary>
        /// <param name="myText">The message.</param>
        /// <param name="category">The category.</param>
        public void LogDebugMessageWithCategory(string myText, string category)
        {
            if (string.IsNullOrEmpty(myText))
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var theEvent = new LogEventInfo(LogLevel.Debug, logger.Name, myText);
            if (!string.IsNullOrEmpty(category))
            {
                theEvent.Properties.Add("DsCategory", category);
            }

            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: DEBUG.
        /// </summary>
        /// <param name="id">The message id.</param>
        /// <param name="myText">The message.</param>
        /// <param name="category">The category.</param>
        public void LogDebugMessageWithCategory(int id, string myText, string category)
        {
            if (string.IsNullOrEmpty(myText))
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var theEvent = new LogEventInfo(LogLevel.Debug, logger.Name, myText);
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            if (!string.IsNullOrEmpty(category))
            {
                theEvent.Properties.Add("DsCategory", category);
            }

            logger.Log(theEvent);
        }

        #endregion

        #region Fatal

        /// <summary>
        /// Invokes the logger with the specified info for the following level: FATAL.
        /// </summary>
        /// <param name="myText">The message.</param>
        public void LogFatalMessage(string myText)
        {
            if (string.IsNullOrEmpty(myText))
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var theEvent = new LogEventInfo(LogLevel.Fatal, logger.Name, myText);
            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: FATAL.
        /// </summary>
        /// <param name="id">The message id.</param>
        /// <param name="myText">The message.</param>
        public void LogFatalMessage(int id, string myText)
        {
            if (string.IsNullOrEmpty(myText))
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var theEvent = new LogEventInfo(LogLevel.Fatal, logger.Name, myText);
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: FATAL.
        /// </summary>
        /// <param name="format">A format string.</param>
        /// <param name="arg0">An object to be inserted into <paramref name="format"/>.</param>
        public void LogFatalMessage(string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var myText = string.Format(format, arg0);
            var theEvent = new LogEventInfo(LogLevel.Fatal, logger.Name, myText);
            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: FATAL.
        /// </summary>
        /// <param name="id">The message id.</param>
        /// <param name="format">A format string.</param>
        /// <param name="arg0">An object to be inserted into <paramref name="format"/>.</param>
        public void LogFatalMessage(int id, string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var myText = string.Format(format, arg0);
            var theEvent = new LogEventInfo(LogLevel.Fatal, logger.Name, myText);
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: FATAL.
        /// </summary>
        /// <param name="format">A format string.</param>
        /// <param name="args">One ore more objects to be inserted into <paramref name="format"/>.</param>
        public void LogFatalMessage(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var myText = string.Format(format, args);
            var theEvent = new LogEventInfo(LogLevel.Fatal, logger.Name, myText);
            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: FATAL.
        /// </summary>
        /// <param name="id">The message id.</param>
        /// <param name="format">A format string.</param>
        /// <param name="args">One ore more objects to be inserted into <paramref name="format"/>.</param>
        public void LogFatalMessage(int id, string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var myText = string.Format(format, args);
            var theEvent = new LogEventInfo(LogLevel.Fatal, logger.Name, myText);
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: FATAL.
        /// </summary>
        /// <param name="myText">The message.</param>
        /// <param name="category">The category.</param>
        public void LogFatalMessageWithCategory(string myText, string category)
        {
            if (string.IsNullOrEmpty(myText))
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var theEvent = new LogEventInfo(LogLevel.Fatal, logger.Name, myText);
            if (!string.IsNullOrEmpty(category))
            {
                theEvent.Properties.Add("DsCategory", category);
            }

            logger.Log(theEvent);
        }

        /// <summary>
        /// Invokes the logger with the specified info for the following level: FATAL.
        /// </summary>
        /// <param name="id">The message id.</param>
        /// <param name="myText">The message.</param>
        /// <param name="category">The category.</param>
        public void LogFatalMessageWithCategory(int id, string myText, string category)
        {
            if (string.IsNullOrEmpty(myText))
            {
                return; // NOSONAR: Invoked with nulls
            }

            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            var theEvent = new LogEventInfo(LogLevel.Fatal, logger.Name, myText);
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            if (!string.IsNullOrEmpty(category))
            {
                theEvent.Properties.Add("DsCategory", category);
            }

            logger.Log(theEvent);
        }

        #endregion

        #endregion

        /// <summary>
        /// Replaces LogFile and logs the old and new names at Trace level. The trace message is
        /// written outside the lock.
        /// </summary>
        public void SetNewLoggingFile(string fileName)
        {
            var okay = false;
            string oldFilename = null;

            // Uses the static lock, so concurrent calls from any instance are serialized.
            lock (LockObject)
            {
                try
                {
                    oldFilename = LogFile;
                    targetFile.FileName = fileName;
                    LogFile = fileName;
                    okay = true;
                }
                catch (Exception e)
                {
                    // Two arguments bind to the params overload, so both values are formatted into
                    // the message.
                    LogErrorMessage("Redirecting the log file location to <{0}> failed. Exception: {1}.", fileName,
                        e.Message);
                    var trace = new StackTrace();
                    LogErrorMessage(trace.ToString());
                }
            }

            // okay stays false only when the block above threw. That case was already reported at
            // Error level.
            if (!okay)
            {
                return; // NOSONAR: The exception message was already logged.
            }

            // With the default Info minimum level this Trace message is filtered out, unless Init
            // was given a lower level.
            LogTraceMessage("Logging was redirected from file <{0}> to <{1}>.", oldFilename, fileName);
        }

        /// <summary>
        /// Return the full stack trace of an exception.
        /// Contrary to the default StackTrace property which simply returns the name of the exception of the most
        /// deeply embedded exception, this variant looks at all inner exceptions.
        /// </summary>
        /// <param name="ex">Exception object.</param>
        /// <returns>The stack trace of all exceptions, including inner ones (if there are any).</returns>
        public string GetFullStackTrace(Exception ex)
        {
            // Returns an explanatory text instead of throwing, so callers can pass the result
            // straight into a log call.
            if (ex == null)
            {
                return "Error calling FullStackTrace: parameter must not be null.";
            }

            // Counts inner levels processed. The loop stops at 50, which bounds very deep or
            // circular InnerException chains.
            var levelCounter = 0;
            var first = ex.InnerException;
            // The outer exception's stack trace forms the tail of the result. Its message is not
            // included.
            var stackTrace = new StringBuilder(ex.StackTrace);

            lock (LockObject)
            {
                // Each inner exception is prepended, so the deepest one ends up first. Example:
                // with ex -> A -> B the result is NL " [B-msg]" NL B-stack NL " [A-msg]" NL
                // A-stack ex-stack.
                while ((first != null) && (50 > levelCounter))
                {
                    // The inserts run in reverse order because each one goes to position 0. Read
                    // forward, the block is: newline, " [", message, "]", newline, stack trace.
                    stackTrace.Insert(0, first.StackTrace);
                    stackTrace.Insert(0, Environment.NewLine);
                    stackTrace.Insert(0, "]");
                    stackTrace.Insert(0, first.Message);
                    stackTrace.Insert(0, " [");
                    stackTrace.Insert(0, Environment.NewLine);
                    first = first.InnerException;
                    levelCounter++;
                }
            } // lock

            return stackTrace.ToString();
        }


        public void LogErrorException(Exception ex)
        {
            if (logger == null)
            {
                logger = LogManager.GetCurrentClassLogger();
            }

            // The exception object goes to ${exception} in the layouts; its Message becomes the
            // log text.
            logger.Log(LogLevel.Error, ex, ex.Message);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Each call adds another console target and rule to logConfig. Targets and rules from
        /// earlier calls are kept.
        /// </summary>
        private void EnableConsoleLogging()
        {
            targetConsole = new ColoredConsoleTarget();
            logConfig.AddTarget("console", targetConsole);
            // "\\:" in C# becomes "\:" in the layout, which escapes the colon inside the date
            // format. Output looks like "14:05:09".
            targetConsole.Layout = "${date:format=HH\\:mm\\:ss} ${logger} ${event-context:item=MessageId} ${message} ${exception}";

            // Non-final and added before any file rule, so events also reach the file and XML
            // targets after the console.
            logRuleConsole = new LoggingRule("*", MinimumLevel, targetConsole);
            logConfig.LoggingRules.Add(logRuleConsole);
        }

        /// <summary>
        /// stop makes this rule final, so no rule added after it sees the events it matches.
        /// </summary>
        private void EnableFileLogging(string fileName, bool stop = false)
        {
            // Callers already reject null and empty names with parameter-specific exceptions. This
            // check covers any other caller.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("Log file name must not be empty.");
            }

            // LogFile records the file name in use; SetNewLoggingFile reads it as the old name.
            LogFile = fileName;
            // Fields are tab-separated: time, message id, level, message, exception. The second
            // Init overload can replace this layout.
            targetFile = new FileTarget
            {
                Layout =
                    "${date:format=HH\\:mm\\:ss}\t${event-context:item=MessageId}\t${level}\t${message}\t${exception}",
                FileName = fileName
            };
            logConfig.AddTarget("file", targetFile);

            logRuleFile = new LoggingRule("*", MinimumLevel, targetFile);

            if (stop)
            {
                logRuleFile.Final = true;
            }

            logConfig.LoggingRules.Add(logRuleFile);
        }

        private void EnableXmlLogging(string filename)
        {
            // Returns without adding a target for a null or empty name, so XML output is simply
            // omitted.
            if (string.IsNullOrEmpty(filename))
            {
                return;
            }

            LogFileXml = filename;
            targetXmlFile = new FileTarget
            {
                FileName = filename
            };

            logConfig.AddTarget("xml", targetXmlFile);
            // The layout is set after the target is added to the configuration; it is in place
            // before Init hands the configuration to the logger's factory.
            targetXmlFile.Layout = new SetupGenLog4JXmlEventLayout();

            // Always final and always added last among the rules this class builds, so it ends
            // rule processing for matching events.
            logRuleXml = new LoggingRule("*", MinimumLevel, targetXmlFile)
            {
                Final = true
            };

            logConfig.LoggingRules.Add(logRuleXml);
        }

        #endregion

    }

    #region Enum Modes

    /// <summary>
    /// Logging modes.
    /// </summary>
    [Serializable]
    public enum Modes
    {
        /// <summary>
        /// With Null, Init adds no targets, so events logged afterwards go nowhere.
        /// </summary>
        Null = 0,
        /// <summary>
        /// Flag values. Modes can be combined with |, and Init tests each bit separately.
        /// </summary>
        Console = 1,
        File = 2,
        XmlFile = 4,
        /// <summary>
        /// Value 7. Init has a dedicated path for it, which requires both file names.
        /// </summary>
        All = Console | File | XmlFile
    }

    #endregion
}
