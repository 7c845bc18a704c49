using System;
using System.Diagnostics;
using System.Text;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace Tornetec.SetupGen.Logging
{
    /// <summary>
    /// This class provides a thread-safe singleton log specifically for SetupGen
    /// </summary>
    public class Logger : IDisposable
    {
        /// <summary>
        /// MessageId property
        /// </summary>
        const string MessageId = "MessageId";

        /// <summary>
        /// Param filename
        /// </summary>
        const string ParameterFilename = "filename";

        /// <summary>
        /// Param FilenameXml
        /// </summary>
        const string ParameterXmlFilename = "xmlfilename";

        /// <summary>
        /// The single instance of the Logger.
        /// </summary>
        private static Logger instance = null;

        /// <summary>
        /// Object used for locking.
        /// </summary>
        private static readonly Object LockObject = new Object();

        /// <summary>
        /// The NLog configuration.
        /// </summary>
        private readonly LoggingConfiguration logConfig;

        /// <summary>
        /// The console target.
        /// </summary>
        private ColoredConsoleTarget targetConsole;

        /// <summary>
        /// The log file target.
        /// </summary>
        private FileTarget targetFile;

        /// <summary>
        /// The xml log file target.
        /// </summary>
        private FileTarget targetXmlFile;

        /// <summary>
        /// The logging rule of the console target.
        /// </summary>
        private LoggingRule logRuleConsole;

        /// <summary>
        /// The logging rule of the log file target.
        /// </summary>
        private LoggingRule logRuleFile;

        /// <summary>
        /// The logging rule of the xml log file target.
        /// </summary>
        private LoggingRule logRuleXml;

        /// <summary>
        /// The NLog logger.
        /// </summary>
        private NLog.Logger logger;

        /// <summary>
        /// Constructor for creating the NLog.Config.
        /// </summary>
        private Logger()
        {
            // Every Enable* method reads MinimumLevel when it builds its rule, so the level must
            // be set before any target is enabled; the level-taking Init overload sets it first
            // for that reason, and later changes only take effect through SetLoglevel.
            this.logConfig = new LoggingConfiguration();
            MinimumLevel = LogLevel.Info;
        }

        /// <summary>
        /// Gets the singleton file logger.
        /// </summary>
        public static Logger Instance
        {
            // Creation and return happen under one lock, so concurrent first calls still produce
            // only one instance. Each later access also takes the lock.
            get
            {
                lock (LockObject)
                {
                    if (instance == null)
                    {
                        instance = new Logger();
                    }

                    return instance;
                }
            }
        }

        /// <summary>
        /// The name of the log file
        /// </summary>
        public string LogFile { get; set; }

        /// <summary>
        /// The name of the xmllog file
        /// </summary>
        public string LogFileXml { get; set; }

        /// <summary>
        /// The minimum log level of preoduced log entries.
        /// Entries below this level will net be logged.
        /// Changing the value will have no effect if the logger has
        /// been intialized.
        /// </summary>
        private LogLevel MinimumLevel { get; set; }

        /// <summary>
        /// Disposes of the logger.
        /// </summary>
        public void Dispose()
        {
            // Only the console target is disposed. The file targets and the NLog configuration
            // stay in place, and the singleton instance is kept.
            if (this.targetConsole != null)
            {
                this.targetConsole.Dispose();
                this.targetConsole = null;
            }
        }

        /// <summary>
        /// Initializes the logger.
        /// Method MUST be called before any other method.
        /// </summary>
        /// <param name="logMode">The global log mode.</param>
        /// <param name="fileName">The absolute name of the log file.</param>
        /// <param name="className">The class name.</param>
        /// <param name="xmlFileName">The file name of the file loaded in exchange format.</param>
        /// <param name="encoding">The encoding of the log file.</param>
        /// <param name="fileLayout">The optional custom layout of the log file.</param>
        /// <param name="consoleLayout">The optional custom layout of the console output.</param>
        public void Init(Modes logMode, string fileName, string className, string xmlFileName, Encoding encoding, string fileLayout = "", string consoleLayout = "")
        {
            // Validation, target creation and the first configuration assignment all happen in
            // this call. If it throws, none of the overrides below are applied.
            Init(logMode, fileName, className, xmlFileName);

            // These overrides run after the base Init has already applied the configuration, so
            // they change targets that are live. The Reload calls act on whatever
            // LogManager.Configuration currently holds. If the matching mode bit is not set,
            // targetFile or targetConsole may still be null here, which is why each block is
            // guarded by the mode.
            if ((logMode & Modes.File) == Modes.File)
            {
                // reset the file layout of the log file
                if (!string.IsNullOrEmpty(fileLayout))
                {
                    this.targetFile.Layout = fileLayout;
                }

                // overwrite the encoding of the logfile
                if (encoding != null)
                {
                    this.targetFile.Encoding = encoding;
                    NLog.LogManager.Configuration.Reload();
                }
            }

            if ((logMode & Modes.Console) == Modes.Console)
            {
                if (!string.IsNullOrEmpty(consoleLayout))
                {
                    this.targetConsole.Layout = consoleLayout;
                    NLog.LogManager.Configuration.Reload();
                }
            }

            // The configuration is assigned again so that layout and encoding changes made after
            // the base Init are picked up, and the logger is fetched again for the same class
            // name.
            NLog.LogManager.Configuration = this.logConfig;
            this.logger = NLog.LogManager.GetLogger(className);
        }

        /// <summary>
        /// Initializes the logger.
        /// Method MUST be called before any other method.
        /// </summary>
        /// <param name="logMode">The global log mode.</param>
        /// <param name="fileName">The absolute name of the log file.</param>
        /// <param name="className">The class name.</param>
        /// <param name="xmlFileName">The file name of the file loaded in exchange format.</param>
        public void Init(Modes logMode, string fileName, string className, string xmlFileName)
        {
            // Modes.All is checked first and as a whole mask. Both file names are validated before
            // either file target is built, so a bad XML name fails before the text file target is
            // added to the configuration. The console target, though, is already added by then.
            if ((logMode & Modes.All) == Modes.All)
            {
                this.EnableConsoleLogging();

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

                this.EnableFileLogging(fileName, false);
                this.EnableXmlLogging(xmlFileName);
            }
            else
            {
                if ((logMode & Modes.Console) == Modes.Console)
                {
                    this.EnableConsoleLogging();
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

                    // The file rule turns final only when no XML rule follows it in the same call.
                    var stopProcessing = !((logMode & Modes.XmlFile) == Modes.XmlFile);
                    this.EnableFileLogging(fileName, stopProcessing);
                }

                if ((logMode & Modes.XmlFile) == Modes.XmlFile)
                {
                    if (xmlFileName == null)
                    {
                        throw new ArgumentNullException(ParameterXmlFilename, "The parameter xmlFileName must not be null.");
                    }

                    if (string.Empty == xmlFileName)
                    {
                        throw new ArgumentException("The parameter xmlFileName must not be empty.", ParameterXmlFilename);
                    }

                    this.EnableXmlLogging(xmlFileName);
                }
            }

            NLog.LogManager.Configuration = this.logConfig;
            this.logger = NLog.LogManager.GetLogger(className);
        }

        /// <summary>
        /// Initializes the logger.
        /// Method MUST be called before any other method.
        /// </summary>
        /// <param name="logMode">The global log mode.</param>
        /// <param name="fileName">The absolute name of the log file.</param>
        /// <param name="className">The class name.</param>
        /// <param name="xmlFileName">The file name of the file loaded in exchange format.</param>
        /// <param name="level">The minimum log level of preoduced log entries.</param>
        public void Init(Modes logMode, string fileName, string className, string xmlFileName, LogLevel level)
        {
            // This is set before any Enable* call, because each new rule copies MinimumLevel when
            // it is built.
            MinimumLevel = level;

            if ((logMode & Modes.All) == Modes.All)
            {
                this.EnableConsoleLogging();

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

                this.EnableFileLogging(fileName, false);
                this.EnableXmlLogging(xmlFileName);
            }
            else
            {
                if ((logMode & Modes.Console) == Modes.Console)
                {
                    this.EnableConsoleLogging();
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

                    var stopProcessing = !((logMode & Modes.XmlFile) == Modes.XmlFile);
                    this.EnableFileLogging(fileName, stopProcessing);
                }

                if ((logMode & Modes.XmlFile) == Modes.XmlFile)
                {
                    if (xmlFileName == null)
                    {
                        throw new ArgumentNullException(ParameterXmlFilename, "The parameter xmlFileName must not be null.");
                    }

                    if (string.Empty == xmlFileName)
                    {
                        throw new ArgumentException("The parameter xmlFileName must not be empty.", ParameterXmlFilename);
                    }

                    this.EnableXmlLogging(xmlFileName);
                }
            }

            NLog.LogManager.Configuration = this.logConfig;
            this.logger = NLog.LogManager.GetLogger(className);
        }

        /// <summary>
        /// Initializes the logger.
        /// Method MUST be called before any other method.
        /// </summary>
        /// <param name="filename">The absolute name of the log file.</param>
        /// <param name="className">The class name.</param>
        public void InitXml(string filename, string className)
        {
            // Console and XML are enabled unconditionally, and no level is passed, so the default
            // Info minimum applies.
            this.EnableConsoleLogging();
            this.EnableXmlLogging(filename);
            NLog.LogManager.Configuration = this.logConfig;
            this.logger = NLog.LogManager.GetLogger(className);
        }

        /// <summary>
        /// Set the name of the logfile.
        /// </summary>
        /// <param name="fileName">The name of the logfile.</param>
        public void SetNewLoggingFile(string fileName)
        {
            var success = false;
            string oldLog = null;

            // The lock covers only the swap of the target file name and LogFile. The trace message
            // below is written outside the lock, and only when the swap succeeded.
            lock (LockObject)
            {
                try
                {
                    // The old name is captured before anything is changed, so the trace message
                    // can report both the old and the new location.
                    oldLog = this.LogFile;
                    this.targetFile.FileName = fileName;
                    this.LogFile = fileName;
                    success = true;
                }
                catch (Exception ex)
                {
                    // Failures are logged through the same logger, still on the old target, and
                    // are not rethrown to the caller.
                    this.LogErrorMessage("Redirecting the log file location to <{0}> failed. Exception: {1}.", fileName, ex.Message);
                    StackTrace stackTrace = new StackTrace();
                    this.LogErrorMessage(stackTrace.ToString());
                    success = false;
                }
            }

            if (!success)
            {
                return;
            }

            // This is written at Trace level, so it is dropped unless the rule for the file target
            // admits Trace.
            this.LogTraceMessage("Logging was redirected from file <{0}> to <{1}>.", oldLog, fileName);
        }

        /// <summary>
        /// Sets the loglevel of a certain Mode.
        /// </summary>
        /// <param name="logmode">The Mode to modifiy.</param>
        /// <param name="logLevel">The desired Loglevel</param>
        public void SetLoglevel(Modes logmode, LogLevel logLevel)
        {
            // Each selected mode replaces its own rule: the old rule is removed and a new one is
            // inserted at its place with the same target, so a final rule behind it still comes
            // after it. The new rule is not marked final, so any final flag the file or XML rule
            // had is dropped. A mode whose target was never enabled gets a rule with a null
            // target at the end of the rule list.
            if ((logmode & Modes.Console) == Modes.Console)
            {
                var position = this.logConfig.LoggingRules.IndexOf(this.logRuleConsole);
                this.logConfig.LoggingRules.Remove(this.logRuleConsole);
                this.logRuleConsole = new LoggingRule("*", logLevel, this.targetConsole);
                this.logConfig.LoggingRules.Insert(position < 0 ? this.logConfig.LoggingRules.Count : position, this.logRuleConsole);
                // The configuration is reassigned and reloaded after every change, so NLog
                // re-evaluates which rules apply to already created loggers.
                NLog.LogManager.Configuration = this.logConfig;
                NLog.LogManager.Configuration.Reload();
            }

            if ((logmode & Modes.File) == Modes.File)
            {
                var position = this.logConfig.LoggingRules.IndexOf(this.logRuleFile);
                this.logConfig.LoggingRules.Remove(this.logRuleFile);
                this.logRuleFile = new LoggingRule("*", logLevel, this.targetFile);
                this.logConfig.LoggingRules.Insert(position < 0 ? this.logConfig.LoggingRules.Count : position, this.logRuleFile);
                NLog.LogManager.Configuration = this.logConfig;
                NLog.LogManager.Configuration.Reload();
            }

            if ((logmode & Modes.XmlFile) == Modes.XmlFile)
            {
                var position = this.logConfig.LoggingRules.IndexOf(this.logRuleXml);
                this.logConfig.LoggingRules.Remove(this.logRuleXml);
                this.logRuleXml = new LoggingRule("*", logLevel, this.targetXmlFile);
                this.logConfig.LoggingRules.Insert(position < 0 ? this.logConfig.LoggingRules.Count : position, this.logRuleXml);
                NLog.LogManager.Configuration = this.logConfig;
                NLog.LogManager.Configuration.Reload();
            }
        }

        /// <summary>
        /// Logs an info message.
        /// </summary>
        /// <param name="mytext">The message to log.</param>
        public void LogInfoMessage(string mytext)
        {
            // A null or empty text is silently ignored, and no empty line is written; LogEmptyLine
            // exists for that.
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            // Each event is logged with typeof(Logger) as the wrapper type, so NLog skips this
            // class's frames when it works out caller information.
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Info, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs an info message.
        /// </summary>
        /// <param name="id">The id of the message that is to log.</param>
        /// <param name="mytext">The message to log.</param>
        public void LogInfoMessage(int id, string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            LogEventInfo theEvent = new LogEventInfo(LogLevel.Info, this.logger.Name, mytext);
            // The id is stored as a boxed int.
            theEvent.Properties.Add(MessageId, id);
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs an info message with category.
        /// </summary>
        /// <param name="mytext">The message to log.</param>
        /// <param name="category">The message category to log.</param>
        public void LogInfoMessageWithCategory(string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            LogEventInfo theEvent = new LogEventInfo(LogLevel.Info, this.logger.Name, mytext);
            // The category is added even when it is null or empty. Other WithCategory overloads
            // skip it in that case.
            theEvent.Properties.Add("DsCategory", category);
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs an info message with category.
        /// </summary>
        /// <param name="id">The message Id log.</param>
        /// <param name="mytext">The message to log.</param>
        /// <param name="category">The message category to log.</param>
        public void LogInfoMessageWithCategory(int id, string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            LogEventInfo theEvent = new LogEventInfo(LogLevel.Info, this.logger.Name, mytext);
            // The id is stored as a string here, but the two-argument overload stores it as a
            // boxed int. Both render the same through ${event-context:item=MessageId}.
            theEvent.Properties.Add(MessageId, id.ToString("G"));

            if (!string.IsNullOrEmpty(category))
            {
                theEvent.Properties.Add("DsCategory", category);
            }

            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs an informational message.
        /// </summary>
        /// <param name="format">A string with format data.</param>
        /// <param name="arg0">An object that contains zero or more objects to format.</param>
        public void LogInfoMessage(string format, object arg0)
        {
            // A null single argument drops the whole message without any output. So
            // LogInfoMessage("x={0}", null) writes nothing at all, and does not print an empty
            // value.
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            // Braces in the text that do not match the arguments make string.Format throw
            // FormatException to the caller.
            string formattedMessage = string.Format(format, arg0);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Info, this.logger.Name, formattedMessage);
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs an informational message.
        /// </summary>
        /// <param name="id">The message id to log.</param>
        /// <param name="format">A string with format data.</param>
        /// <param name="arg0">An object that contains zero or more objects to format.</param>
        public void LogInfoMessage(int id, string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            string formattedMessage = string.Format(format, arg0);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Info, this.logger.Name, formattedMessage);
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs an info message.
        /// </summary>
        /// <param name="format">A string with format data.</param>
        /// <param name="args">An object that contains zero or more objects to format.</param>
        public void LogInfoMessage(string format, params object[] args)
        {
            // An empty args array still formats, so a format string without placeholders is logged
            // as it is.
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            string formattedMessage = string.Format(format, args);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Info, this.logger.Name, formattedMessage);
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs an info message.
        /// </summary>
        /// <param name="id">The message id to log.</param>
        /// <param name="format">A string with format data.</param>
        /// <param name="args">An object that contains zero or more objects to format.</param>
        public void LogInfoMessage(int id, string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            string formattedMessage = string.Format(format, args);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Info, this.logger.Name, formattedMessage);
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs an error message.
        /// </summary>
        /// <param name="mytext">The message to log.</param>
        public void LogErrorMessage(string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            LogEventInfo theEvent = new LogEventInfo(LogLevel.Error, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs an error message.
        /// </summary>
        /// <param name="id">The message id to log.</param>
        /// <param name="mytext">The message to log.</param>
        public void LogErrorMessage(int id, string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            LogEventInfo theEvent = new LogEventInfo(LogLevel.Error, this.logger.Name, mytext);
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs an error message.
        /// </summary>
        /// <param name="format">A string with format data.</param>
        /// <param name="arg0">An object that contains zero or more objects to format.</param>
        public void LogErrorMessage(string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            string formattedMessage = string.Format(format, arg0);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Error, this.logger.Name, formattedMessage);
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs an error message.
        /// </summary>
        /// <param name="id">The message id to log.</param>
        /// <param name="format">A string with format data.</param>
        /// <param name="arg0">An object that contains zero or more objects to format.</param>
        public void LogErrorMessage(int id, string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            string formattedMessage = string.Format(format, arg0);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Error, this.logger.Name, formattedMessage);
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs an error message.
        /// </summary>
        /// <param name="format">A string with format data.</param>
        /// <param name="args">An object that contains zero or more objects to format.</param>
        public void LogErrorMessage(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            string formattedMessage = string.Format(format, args);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Error, this.logger.Name, formattedMessage);
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs an error message.
        /// </summary>
        /// <param name="id">The message id to log.</param>
        /// <param name="format">A string with format data.</param>
        /// <param name="args">An object that contains zero or more objects to format.</param>
        public void LogErrorMessage(int id, string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            string formattedMessage = string.Format(format, args);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Error, this.logger.Name, formattedMessage);
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs an error message with category.
        /// </summary>
        /// <param name="mytext">The message to log.</param>
        /// <param name="category">The message category to log.</param>
        public void LogErrorMessageWithCategory(string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            LogEventInfo theEvent = new LogEventInfo(LogLevel.Error, this.logger.Name, mytext);

            if (!string.IsNullOrEmpty(category))
            {
                theEvent.Properties.Add("DsCategory", category);
            }

            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs an error message with category.
        /// </summary>
        /// <param name="id">The message id to log.</param>
        /// <param name="mytext">The message to log.</param>
        /// <param name="category">The message category to log.</param>
        public void LogErrorMessageWithCategory(int id, string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            LogEventInfo theEvent = new LogEventInfo(LogLevel.Error, this.logger.Name, mytext);
            theEvent.Properties.Add(MessageId, id.ToString("G"));

            if (!string.IsNullOrEmpty(category))
            {
                theEvent.Properties.Add("DsCategory", category);
            }
 
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs a warning message.
        /// </summary>
        /// <param name="mytext">The message to log.</param>
        public void LogWarningMessage(string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            LogEventInfo theEvent = new LogEventInfo(LogLevel.Warn, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs a warning message.
        /// </summary>
        /// <param name="id">The message Id log.</param>
        /// <param name="mytext">The message to log.</param>
        public void LogWarningMessage(int id, string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            LogEventInfo theEvent = new LogEventInfo(LogLevel.Warn, this.logger.Name, mytext);
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs a warning message with category.
        /// </summary>
        /// <param name="mytext">The message to log.</param>
        /// <param name="category">The message category to log.</param>
        public void LogWarnMessageWithCategory(string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            LogEventInfo theEvent = new LogEventInfo(LogLevel.Warn, this.logger.Name, mytext);

            if (!string.IsNullOrEmpty(category))
            {
                theEvent.Properties.Add("DsCategory", category);
            }

            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs a warning message with category.
        /// </summary>
        /// <param name="id">The message Id log.</param>
        /// <param name="mytext">The message to log.</param>
        /// <param name="category">The message category to log.</param>
        public void LogWarnMessageWithCategory(int id, string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            LogEventInfo theEvent = new LogEventInfo(LogLevel.Warn, this.logger.Name, mytext);
            theEvent.Properties.Add(MessageId, id.ToString("G"));

            if (!string.IsNullOrEmpty(category))
            {
                theEvent.Properties.Add("DsCategory", category);
            }

            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs a warning message.
        /// </summary>
        /// <param name="format">A string with format data.</param>
        /// <param name="arg0">An object that contains zero or more objects to format.</param>
        public void LogWarningMessage(string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            string formattedMessage = string.Format(format, arg0);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Warn, this.logger.Name, formattedMessage);
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs a warning message.
        /// </summary>
        /// <param name="id">The message id to log.</param>
        /// <param name="format">A string with format data.</param>
        /// <param name="args">An object that contains zero or more objects to format.</param>
        public void LogWarningMessage(int id, string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            string formattedMessage = string.Format(format, args);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Warn, this.logger.Name, formattedMessage);
            // "D" and "G" give the same digits for an int; for example, -42 becomes "-42" either
            // way.
            theEvent.Properties.Add(MessageId, id.ToString("D"));
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs a warning message.
        /// </summary>
        /// <param name="format">A string with format data.</param>
        /// <param name="args">An object that contains zero or more objects to format.</param>
        public void LogWarningMessage(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            string formattedMessage = string.Format(format, args);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Warn, this.logger.Name, formattedMessage);
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs a trace message.
        /// </summary>
        /// <param name="mytext">The message to log.</param>
        public void LogTraceMessage(string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            LogEventInfo theEvent = new LogEventInfo(LogLevel.Trace, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs a trace message.
        /// </summary>
        /// <param name="id">The message id to log.</param>
        /// <param name="mytext">The message to log.</param>
        public void LogTraceMessage(int id, string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            LogEventInfo theEvent = new LogEventInfo(LogLevel.Trace, this.logger.Name, mytext);
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs a trace message.
        /// </summary>
        /// <param name="format">A string with format data.</param>
        /// <param name="arg0">An object that contains zero or more objects to format.</param>
        public void LogTraceMessage(string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            string formattedMessage = string.Format(format, arg0);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Trace, this.logger.Name, formattedMessage);
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs a trace message.
        /// </summary>
        /// <param name="id">The message id to log.</param>
        /// <param name="format">A string with format data.</param>
        /// <param name="arg0">An object that contains zero or more objects to format.</param>
        public void LogTraceMessage(int id, string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            string formattedMessage = string.Format(format, arg0);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Trace, this.logger.Name, formattedMessage);
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs a trace message.
        /// </summary>
        /// <param name="format">A string with format data.</param>
        /// <param name="args">An object that contains zero or more objects to format.</param>
        public void LogTraceMessage(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            string formattedMessage = string.Format(format, args);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Trace, this.logger.Name, formattedMessage);
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs a trace message.
        /// </summary>
        /// <param name="id">The message id to log.</param>
        /// <param name="format">A string with format data.</param>
        /// <param name="args">An object that contains zero or more objects to format.</param>
        public void LogTraceMessage(int id, string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            string formattedMessage = string.Format(format, args);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Trace, this.logger.Name, formattedMessage);
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs a trace message with category.
        /// </summary>
        /// <param name="mytext">The message to log.</param>
        /// <param name="category">The message category to log.</param>
        public void LogTraceMessageWithCategory(string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            LogEventInfo theEvent = new LogEventInfo(LogLevel.Trace, this.logger.Name, mytext);

            if (!string.IsNullOrEmpty(category))
            {
                theEvent.Properties.Add("DsCategory", category);
            }

            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs a trace message with category.
        /// </summary>
        /// <param name="id">The message id to log.</param>
        /// <param name="mytext">The message to log.</param>
        /// <param name="category">The message category to log.</param>
        public void LogTraceMessageWithCategory(int id, string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            LogEventInfo theEvent = new LogEventInfo(LogLevel.Trace, this.logger.Name, mytext);
            theEvent.Properties.Add(MessageId, id.ToString("G"));

            if (!string.IsNullOrEmpty(category))
            {
                theEvent.Properties.Add("DsCategory", category);
            }

            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs an empty line.
        /// </summary>
        public void LogEmptyLine()
        {
            // This bypasses the empty-text guard that the other methods use, and writes a blank
            // Info entry.
            this.logger.Info(string.Empty);
        }

        /// <summary>
        /// Logs a debug message.
        /// </summary>
        /// <param name="mytext">The message to log.</param>
        public void LogDebugMessage(string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            LogEventInfo theEvent = new LogEventInfo(LogLevel.Debug, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs a debug message.
        /// </summary>
        /// <param name="format">A string with format data.</param>
        /// <param name="arg0">An object that contains zero or more objects to format.</param>
        public void LogDebugMessage(string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            string formattedMessage = string.Format(format, arg0);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Debug, this.logger.Name, formattedMessage);
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs a debug message.
        /// </summary>
        /// <param name="format">A string with format data.</param>
        /// <param name="args">An object that contains zero or more objects to format.</param>
        public void LogDebugMessage(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            string formattedMessage = string.Format(format, args);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Debug, this.logger.Name, formattedMessage);
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs a debug message.
        /// </summary>
        /// <param name="id">The id of the message to log.</param>
        /// <param name="mytext">The message to log.</param>
        public void LogDebugMessage(int id, string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            LogEventInfo theEvent = new LogEventInfo(LogLevel.Debug, this.logger.Name, mytext);
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs a debug message.
        /// </summary>
        /// <param name="id">The id of the message to log.</param>
        /// <param name="format">A string with format data.</param>
        /// <param name="arg0">An object that contains zero or more objects to format.</param>
        public void LogDebugMessage(int id, string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            string formattedMessage = string.Format(format, arg0);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Debug, this.logger.Name, formattedMessage);
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs a debug message.
        /// </summary>
        /// <param name="id">The id of the message to log.</param>
        /// <param name="format">A string with format data.</param>
        /// <param name="args">An object that contains zero or more objects to format.</param>
        public void LogDebugMessage(int id, string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            string formattedMessage = string.Format(format, args);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Debug, this.logger.Name, formattedMessage);
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs a debug message with category.
        /// </summary>
        /// <param name="mytext">The message to log.</param>
        /// <param name="category">The message category to log.</param>
        public void LogDebugMessageWithCategory(string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            LogEventInfo theEvent = new LogEventInfo(LogLevel.Debug, this.logger.Name, mytext);

            if (!string.IsNullOrEmpty(category))
            {
                theEvent.Properties.Add("DsCategory", category);
            }

            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs a debug message with category.
        /// </summary>
        /// <param name="id">The message id to log.</param>
        /// <param name="mytext">The message to log.</param>
        /// <param name="category">The message category to log.</param>
        public void LogDebugMessageWithCategory(int id, string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            LogEventInfo theEvent = new LogEventInfo(LogLevel.Debug, this.logger.Name, mytext);
            theEvent.Properties.Add(MessageId, id.ToString("G"));

            if (!string.IsNullOrEmpty(category))
            {
                theEvent.Properties.Add("DsCategory", category);
            }

            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs a fatal message.
        /// </summary>
        /// <param name="mytext">The message to log.</param>
        public void LogFatalMessage(string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            LogEventInfo theEvent = new LogEventInfo(LogLevel.Fatal, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs a fatal message.
        /// </summary>
        /// <param name="id">The message id to log.</param>
        /// <param name="mytext">The message to log.</param>
        public void LogFatalMessage(int id, string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            LogEventInfo theEvent = new LogEventInfo(LogLevel.Fatal, this.logger.Name, mytext);
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs a fatal message.
        /// </summary>
        /// <param name="format">A string with format data.</param>
        /// <param name="arg0">An object that contains zero or more objects to format.</param>
        public void LogFatalMessage(string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            string formattedMessage = string.Format(format, arg0);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Fatal, this.logger.Name, formattedMessage);
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs a fatal message.
        /// </summary>
        /// <param name="id">The message id to log.</param>
        /// <param name="format">A string with format data.</param>
        /// <param name="arg0">An object that contains zero or more objects to format.</param>
        public void LogFatalMessage(int id, string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            string formattedMessage = string.Format(format, arg0);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Fatal, this.logger.Name, formattedMessage);
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs a fatal message.
        /// </summary>
        /// <param name="format">A string with format data.</param>
        /// <param name="args">An object that contains zero or more objects to format.</param>
        public void LogFatalMessage(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            string formattedMessage = string.Format(format, args);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Fatal, this.logger.Name, formattedMessage);
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs a fatal message.
        /// </summary>
        /// <param name="id">The message id to log.</param>
        /// <param name="format">A string with format data.</param>
        /// <param name="args">An object that contains zero or more objects to format.</param>
        public void LogFatalMessage(int id, string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            string formattedMessage = string.Format(format, args);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Fatal, this.logger.Name, formattedMessage);
            theEvent.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs a fatal message with category.
        /// </summary>
        /// <param name="mytext">The message to log.</param>
        /// <param name="category">The message category to log.</param>
        public void LogFatalMessageWithCategory(string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            LogEventInfo theEvent = new LogEventInfo(LogLevel.Fatal, this.logger.Name, mytext);

            if (!string.IsNullOrEmpty(category))
            {
                theEvent.Properties.Add("DsCategory", category);
            }

            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Logs a fatal message with category.
        /// </summary>
        /// <param name="id">The message id to log.</param>
        /// <param name="mytext">The message to log.</param>
        /// <param name="category">The message category to log.</param>
        public void LogFatalMessageWithCategory(int id, string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            LogEventInfo theEvent = new LogEventInfo(LogLevel.Fatal, this.logger.Name, mytext);
            theEvent.Properties.Add(MessageId, id.ToString("G"));

            if (!string.IsNullOrEmpty(category))
            {
                theEvent.Properties.Add("DsCategory", category);
            }

            this.logger.Log(typeof(Logger), theEvent);
        }

        /// <summary>
        /// Prints the full stack trace of an exception.
        /// </summary>
        /// <param name="ex">The exception for which to print the trace.</param>
        /// <returns>The built-up exception stack trace or an error message.</returns>
        public string GetFullStackTrace(Exception ex)
        {
            // A null argument returns this text in place of a trace, and no exception is thrown.
            if (ex == null)
            {
                return "Error calling FullStackTrace: parameter must not be null.";
            }

            // Each inner exception is inserted at the front, so the deepest exception ends up
            // first and the outer exception's own stack trace ends up last. For a chain outer → A
            // → B, the result reads: newline, " [" + B.Message + "]", newline, B trace, then
            // newline, " [" + A.Message + "]", newline, A trace, then the outer trace. The outer
            // message itself is never included.
            var innerExceptionCount = 0;
            var innerException = ex.InnerException;

            // If StackTrace is null because the exception was never thrown, the builder starts out
            // empty.
            StringBuilder newStackTrace = new StringBuilder(ex.StackTrace);
            lock (LockObject)
            {
                // At most 50 inner exceptions are walked, which bounds the work on very long
                // chains.
                while ((innerException != null) && (50 > innerExceptionCount))
                {
                    newStackTrace.Insert(0, innerException.StackTrace);
                    newStackTrace.Insert(0, Environment.NewLine);
                    newStackTrace.Insert(0, "]");
                    newStackTrace.Insert(0, innerException.Message);
                    newStackTrace.Insert(0, " [");
                    newStackTrace.Insert(0, Environment.NewLine);
                    innerException = innerException.InnerException;
                    innerExceptionCount++;
                }
            }

            return newStackTrace.ToString();
        }

        /// <summary>
        /// Log an exception with a full stacktrace.
        /// </summary>
        /// <param name="ex">The exception to log.</param>
        public void LogErrorException(Exception ex)
        {
            // The exception is passed to NLog, so the ${exception} part of the console and file
            // layouts renders it. A null ex throws here, because ex.Message is read.
            this.logger.Log(LogLevel.Error, ex, ex.Message);
        }

        /// <summary>
        /// Enable console logging.
        /// </summary>
        private void EnableConsoleLogging()
        {
            try
            {
                // A new target and rule are added each time this runs. Calling Init twice gives a
                // duplicate console rule, and each message is printed twice.
                this.targetConsole = new ColoredConsoleTarget();
                this.logConfig.AddTarget("console", this.targetConsole);
                // The console shows time, logger name, message id, message and exception,
                // separated by spaces. A message logged without an id leaves an empty gap in its
                // place.
                this.targetConsole.Layout = "${date:format=HH\\:mm\\:ss} ${logger} ${event-context:item=MessageId} ${message} ${exception}";
                this.logRuleConsole = new LoggingRule("*", MinimumLevel, this.targetConsole);
                this.logConfig.LoggingRules.Add(this.logRuleConsole);
            }
            catch (TypeInitializationException typeException)
            {
                // The type-load message, and the inner message if there is one, are written to the
                // console directly, because no logging target exists yet. Then the exception is
                // rethrown.
                Console.WriteLine(typeException.Message);

                if (typeException.InnerException != null)
                {
                    Console.WriteLine("Inner exception:");
                    Console.WriteLine(typeException.InnerException.Message);
                }

                throw;
            }
        }

        /// <summary>
        /// Enable file logging.
        /// </summary>
        /// <param name="fileName">The name of the logfile.</param>
        /// <param name="stop">If set to <c>true</c> processing stops after the first successful match.</param>
        private void EnableFileLogging(string fileName, bool stop)
        {
            // A null or empty file name is rejected here as well. This only matters for callers
            // that have not already checked it.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("Log file name must not be empty.");
            }

            try
            {
                // LogFile is set before the target is built, so it holds the new name even if
                // building the target throws.
                this.LogFile = fileName;
                this.targetFile = new FileTarget();
                // The columns are tab-separated in this order: time, message id, level, message,
                // exception. Each column is present even when it is empty, so the column positions
                // stay fixed.
                this.targetFile.Layout = "${date:format=HH\\:mm\\:ss}\t${event-context:item=MessageId}\t${level}\t${message}\t${exception}";
                this.targetFile.FileName = fileName;
                this.logConfig.AddTarget("file", this.targetFile);
                this.logRuleFile = new LoggingRule("*", MinimumLevel, this.targetFile);

                if (stop)
                {
                    // Without an XML target this rule is marked final. When the XML target is also
                    // enabled, this argument is false, so the same event goes to both files.
                    this.logRuleFile.Final = true;
                }

                this.logConfig.LoggingRules.Add(this.logRuleFile);
            }
            catch (TypeInitializationException typeException)
            {
                Console.WriteLine(typeException);
                throw;
            }
        }

        /// <summary>
        /// Enable log4j xml file logging.
        /// </summary>
        /// <param name="filename">The filename.</param>
        private void EnableXmlLogging(string filename)
        {
            // Unlike the text file, an empty XML name is silently skipped, and no target or rule
            // is added. InitXml relies on this for a null file name.
            if (string.IsNullOrEmpty(filename))
            {
                return;
            }

            // Both registrations run before the layout is created, so NLog can resolve the custom
            // layout and renderer types by name when the configuration is applied or reloaded.
            SetupGenLog4JXmlEventLayoutRenderer.Register();
            SetupGenLog4JXmlEventLayout.Register();

            this.targetXmlFile = new FileTarget();
            this.targetXmlFile.FileName = filename;
            this.LogFileXml = filename;
            this.logConfig.AddTarget("xml", this.targetXmlFile);

            // The layout is set after the target is added to the configuration. That works because
            // NLog reads the layout when it writes, not when the target is added.
            this.targetXmlFile.Layout = new SetupGenLog4JXmlEventLayout();

            this.logRuleXml = new LoggingRule("*", MinimumLevel, this.targetXmlFile);
            // This rule is final, so an event it matches is not passed on to any rule added after
            // it.
            this.logRuleXml.Final = true;
            this.logConfig.LoggingRules.Add(this.logRuleXml);
        }
    }
}
