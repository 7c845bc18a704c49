/*
 * Parses the bootstrapper's command-line arguments into the shared static dictionary CmdParams.
 * The static constructor seeds that dictionary with every recognised option: flags default to
 * "false" and value options default to an empty string. ParseCommandLine is the single entry point
 * and may run only once: it rejects tokens starting with '/' or '=', splits "option=value" pairs,
 * strips quotes and passes the tokens to ParseArguments. ParseArguments fills CmdParams and
 * normalises product codes and search paths. VerifyArguments then checks which combinations of
 * options are allowed. Every failure returns false, and ParseCommandLine's own failures plus the
 * first VerifyArguments checks also set ErrorState.PreMsiErrorLevel_3 to -100.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using Tornetec.SetupGen.Logging;
using torneTec.SetupGen.Bootstrapper.ErrorStates;
using torneTec.SetupGen.Helpers;
using Console = System.Console;
using torneTec.SetupGen.Helpers.MsiGuid;

namespace torneTec.SetupGen.Bootstrapper.CommandLineOptions
{
    /// <summary>
    /// Possible commandline parameters.
    /// </summary>
    public static class MsCmdLineArgs
    {
        /// <summary>
        /// Constant for mandatory command line parameter "--install".
        /// </summary>
        public const string CmdInstall = "--install";

        /// <summary>
        /// Constant for mandatory command line parameter "--uninstall".
        /// </summary>
        public const string CmdUnInstall = "--uninstall";

        /// <summary>
        /// Constant for mandatory command line parameter "--modify".
        /// </summary>
        public const string CmdModify = "--modify";

        /// <summary>
        /// Constant for mandatory command line parameter "--repair".
        /// </summary>
        public const string CmdRepair = "--repair";

        /// <summary>
        /// Constant for mandatory command line parameter "--verbose".
        /// </summary>
        public const string CmdVerbose = "--verbose";

        /// <summary>
        /// Constant for mandatory command line parameter "--msisearchpath".
        /// </summary>
        public const string CmdMsiSearchPath = "--msisearchpath";

        /// <summary>
        /// Constant for mandatory command line parameter "--searchpath".
        /// </summary>
        public const string CmdSearchPath = "--searchpath";

        /// <summary>
        /// Constant for mandatory command line parameter "--load".
        /// </summary>
        public const string CmdLoad = "--load";

        /// <summary>
        /// Constant for mandatory command line parameter "--all".
        /// </summary>
        public const string CmdAll = "--all";

        /// <summary>
        /// Constant for mandatory command line parameter "--nogui".
        /// </summary>
        public const string CmdNoGui = "--nogui";

        /// <summary>
        /// Constant for mandatory command line parameter "--cascaded".
        /// </summary>
        public const string CmdCascaded = "--cascaded";

        /// <summary>
        /// Constant for mandatory command line parameter "--noreboot".
        /// </summary>
        /// <remarks>
        /// Keep in mind: As we are using the commandline version of the MSI we don't need a parameter for this.
        ///  Additionally it is not allowed to use it for MSIEXEC.
        /// </remarks>
        public const string CmdNoReboot = "--noreboot";

        /// <summary>
        /// Constant for the command line parameter "--ignorependingreboot".
        /// </summary>
        public const string CmdIgnorePendingReboot = "--ignorependingreboot";

        /// <summary>
        /// Constant for mandatory command line parameter "--deletefolder".
        /// </summary>
        public const string CmdDeleteFolder = "--deletefolder";

        /// <summary>
        /// Constant for the command line parameter "--logfolder".
        /// </summary>
        public const string CmdLogFolder = "--logfolder";

        /// <summary>
        /// Constant for the command-line parameter "--pipe1".
        /// </summary>
        public const string CmdPipe1 = "--pipe1";

        /// <summary>
        /// Constant for the command-line parameter "--pipe2".
        /// </summary>
        public const string CmdPipe2 = "--pipe2";

        /// <summary>
        /// Constant for the command-line parameter "--test".
        /// </summary>
        public const string CmdTest = "--test";

        /// <summary>
        /// Constant for the command-line parameter "--force".
        /// </summary>
        public const string CmdForce = "--force";

        /// <summary>
        /// Sentinel stored for a flag that was not given. A flag that is present is stored as
        /// "true", and every check compares against this string rather than parsing a bool.
        /// </summary>
        public const string DefaultFalseString = "false";

        /// <summary>
        /// Initialized with the default values of the command-line parameters.
        /// </summary>
        static MsCmdLineArgs()
        {
            IsInitialized = false;
            // The dictionary keys double as the list of accepted options: ParseArguments reports
            // any token that is not a key as unknown, so a new option needs both a constant and an
            // entry here.
            CmdParams = new Dictionary<string, string>();
            // Flags start as "false"; options that take a value start empty, and VerifyArguments
            // tests those with string.IsNullOrEmpty.
            CmdParams[CmdAll] = DefaultFalseString;
            CmdParams[CmdInstall] = DefaultFalseString;
            CmdParams[CmdUnInstall] = string.Empty;
            CmdParams[CmdModify] = string.Empty;
            CmdParams[CmdRepair] = string.Empty;
            CmdParams[CmdVerbose] = DefaultFalseString;
            CmdParams[CmdMsiSearchPath] = string.Empty;
            CmdParams[CmdSearchPath] = string.Empty;
            CmdParams[CmdLoad] = string.Empty;
            CmdParams[CmdNoReboot] = DefaultFalseString;
            CmdParams[CmdIgnorePendingReboot] = DefaultFalseString;
            CmdParams[CmdDeleteFolder] = DefaultFalseString;
            CmdParams[CmdLogFolder] = string.Empty;
            CmdParams[CmdPipe1] = string.Empty;
            CmdParams[CmdPipe2] = string.Empty;
            CmdParams[CmdTest] = DefaultFalseString;
            CmdParams[CmdNoGui] = DefaultFalseString;
            CmdParams[CmdForce] = DefaultFalseString;
            CmdParams[CmdCascaded] = DefaultFalseString;
        }

        /// <summary>
        /// Indicates whether the <see cref="ParseCommandLine"/> function was already executed.
        /// </summary>
        public static bool IsInitialized
        {
            get;

            private set;
        }

        /// <summary>
        /// Contains the commandline values for the Bootstrapper.exe.
        /// </summary>
        /// <remarks>Use this instead of directly accessing System.Environment.CommandLine.</remarks>
        public static Dictionary<string, string> CmdParams
        {
            get;

            // The internal setter lets code in the same assembly swap in another dictionary. The
            // parsing and verifying code index it directly with the option constants, so a
            // replacement must hold every key added in the static constructor, or lookups throw
            // KeyNotFoundException.
            internal set;
        }

        #region Methods

        /// <summary>
        /// Parse the parameters.
        /// </summary>
        /// <remarks>
        /// IMPORTANT:
        /// <para>
        /// It's absolutely mandatory that this function is called at mainentry.cs before any exception is thrown!
        /// </para>
        /// </remarks>
        public static bool ParseCommandLine(string[] args, bool containsExecutable)
        {
            Logger.Instance.LogTraceMessage("Start parsing commandline");

            if (IsInitialized)
            {
                throw new InvalidOperationException("The ParseCommandLine method can't be called twice.");
            }

            Logger.Instance.LogTraceMessage("Commandline argument string is            : <" + string.Join(" ", args) + ">");

            bool commandLineErrors = false;
            // Reject commandline parameters with a leading slash (a typical error) or an equal sign
            // !!!IMPORTANT: It is expected here that .exe does not contain any leading '/' in any case!!!
            string exeName = AppDomain.CurrentDomain.FriendlyName;
            // Only the raw arguments are checked here, before any splitting, so "--load=x" passes
            // while "/install" or "=x" is rejected. Every offending token is logged before the
            // single failure return.
            foreach (string s in args)
            {
                // Any argument whose text contains the executable's friendly name is skipped here
                // and again in ParseArguments, including an option value that happens to contain
                // that name.
                if (s.Contains(exeName))
                {
                    continue;
                }

                if (s.StartsWith("/") || s.StartsWith("="))
                {
                    Logger.Instance.LogErrorMessage("Error while parsing the commandline. Syntax error: " + s);         
                    commandLineErrors = true;
                }
            }
            if (commandLineErrors)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                return false;
            }

            // Remove double-quotes.
            // E.g. when we got C:" -> convert to C:\
            args = string.Join("?", args)
                .Replace('=', '?')
                .Split(new[] { '?' });
            // The join and split above turn each '=' into a token boundary, so
            // "--logfolder=C:\Logs" becomes "--logfolder" and "C:\Logs". This lets ParseArguments
            // treat "option=value" exactly like "option value".
            var tempList = new string[args.Length];
            int index = 0;
            foreach (string paramList in args)
            {
                // Trim removes quotes and spaces only at the ends of a token, so quotes inside a
                // value are kept.
                var processedParam = paramList.Trim(new[] { '\"', ' ' });
                // A quoted root such as "C:\" reaches the program as C:" because the backslash
                // escapes the closing quote. Trimming leaves C: (length 2, ending in ':'), and the
                // backslash is put back to give C:\. Longer values such as C:\Temp are left as
                // they are.
                if (processedParam.Length == 2 && processedParam.EndsWith(":"))
                {
                    processedParam = string.Format(processedParam + "\\");
                }
                tempList[index] = processedParam;
                index++;
            }
            Logger.Instance.LogTraceMessage("Transformed Commandline argument string is: <" + string.Join(" ", tempList) + ">");
            // Set before parsing, so the guard at the top also blocks a second call after a first
            // call that failed or threw.
            IsInitialized = true;
            try
            {
                // ParseArguments returns false for unknown options, a missing or forbidden value,
                // or an invalid product code. Each case is already logged there, so only a summary
                // is added here.
                if (ParseArguments(tempList) == false)
                {
                    Logger.Instance.LogErrorMessage("Commandline error!");
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    return false;
                }
            }
            catch (Exception e)
            {
                // Exceptions from ParseArguments are written to both the log and the console, with
                // the inner exception and full stack trace, and are turned into a false return
                // instead of propagating.
                ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage("Error while parsing the commandline parameters: \"" + e.Message + "\"");   
                if (e.InnerException != null)
                {
                    Logger.Instance.LogErrorMessage($"Error while parsing the commandline parameters: \"{e.InnerException}\"");
                }
                Logger.Instance.LogErrorMessage("Stack trace: " + Logger.Instance.GetFullStackTrace(e));
                Console.WriteLine("Message: " + e.Message);
                if (e.InnerException != null)
                {
                    Console.WriteLine($"Message: {e.InnerException}");
                }
                Console.WriteLine("Stack trace: " + Logger.Instance.GetFullStackTrace(e));
                Console.WriteLine();
                return false;
            }

            // The values are only logged here. The flags below appear only when set, and --nogui,
            // --noreboot and --deletefolder are logged as ignored because nothing in this class
            // acts on them.
            Logger.Instance.LogInfoMessage("ParseCommandLine:");
            Logger.Instance.LogTraceMessage("--install              <" + CmdParams[CmdInstall] + ">");
            Logger.Instance.LogTraceMessage("--modify              <" + CmdParams[CmdModify] + ">");
            Logger.Instance.LogTraceMessage("--repair              <" + CmdParams[CmdRepair] + ">");
            Logger.Instance.LogTraceMessage("--uninstall              <" + CmdParams[CmdUnInstall] + ">");
            Logger.Instance.LogTraceMessage("--searchpath              <" + CmdParams[CmdSearchPath] + ">");
            Logger.Instance.LogTraceMessage("--msisearchpath              <" + CmdParams[CmdMsiSearchPath] + ">");
            Logger.Instance.LogTraceMessage("--verbose              <" + CmdParams[CmdVerbose] + ">");
            Logger.Instance.LogTraceMessage("--cascaded              <" + CmdParams[CmdCascaded] + ">");
            Logger.Instance.LogTraceMessage("--ignorependingreboot              <" + CmdParams[CmdIgnorePendingReboot] + ">");
            Logger.Instance.LogTraceMessage("--load              <" + CmdParams[CmdLoad] + ">");
            Logger.Instance.LogTraceMessage("--logfolder              <" + CmdParams[CmdLogFolder] + ">");
            Logger.Instance.LogTraceMessage("--pipe1              <" + CmdParams[CmdPipe1] + ">");
            Logger.Instance.LogTraceMessage("--pipe2              <" + CmdParams[CmdPipe2] + ">");

            if (CmdParams[CmdNoGui] != DefaultFalseString)
            {
                // No log2file here, because this is only informational
                Logger.Instance.LogInfoMessage("--nogui (will be ignored)    <" + CmdParams[CmdNoGui] + ">");
            }
            if (CmdParams[CmdTest] != DefaultFalseString)
            {
                Logger.Instance.LogTraceMessage("--test              <" + CmdParams[CmdTest] + ">");
            }
            if (CmdParams[CmdForce] != DefaultFalseString)
            {
                Logger.Instance.LogTraceMessage("--force              <" + CmdParams[CmdForce] + ">");
            }

            if (CmdParams[CmdNoReboot] != DefaultFalseString)
            {
                // No log2file here, because this is only informational
                Logger.Instance.LogInfoMessage("--noreboot (will be ignored) <" + CmdParams[CmdNoReboot] + ">");
            }
            if (CmdParams[CmdDeleteFolder] != DefaultFalseString)
            {
                // No log2file here, because this is only informational
                Logger.Instance.LogInfoMessage("--deletefolder  (will be ignored) <" + CmdParams[CmdDeleteFolder] + ">");
            }
            if (CmdParams[CmdAll] != DefaultFalseString)
            {
                Logger.Instance.LogTraceMessage("--all              <" + CmdParams[CmdAll] + ">");
            }

            // Parsing can succeed and the call still fail here, because VerifyArguments checks how
            // the options combine.
            return VerifyArguments();
        }

        /// <summary>
        /// Checks the parsed options in a fixed order and returns false at the first broken rule,
        /// printing the reason to both the console and the log. Only the first three groups (the
        /// --load/--all requirement, --logfolder and the missing command) set
        /// ErrorState.PreMsiErrorLevel_3. The combination checks after them return false without
        /// touching it.
        /// </summary>
        private static bool VerifyArguments()
        {
            bool bResult = true;
            // Passes when --uninstall or --repair has a value, or when --all or --load is given.
            // So "--install" alone fails here, "--install --load x" passes, and "--uninstall
            // {code}" needs neither option.
            if (string.IsNullOrEmpty(CmdParams[CmdUnInstall])
                && string.IsNullOrEmpty(CmdParams[CmdRepair])
                && CmdParams[CmdAll] == DefaultFalseString
                && string.IsNullOrEmpty(CmdParams[CmdLoad]))
            {
                Console.WriteLine("At least one of the parameter is required: --load or --all");
                Logger.Instance.LogErrorMessage("At least one of the parameter is required: --load or --all");
                ErrorState.PreMsiErrorLevel_3 = -100;
                return false;
            }

            if (!string.IsNullOrEmpty(CmdParams[CmdLogFolder]))
            {
                // checking write access is necessary, else we could not write the log file.
                int ret = DataStores.Helpers.ValidateLogFilePath(CmdParams[CmdLogFolder],
                    DataStores.Helpers.PathCheckFlags.CHECK_READWRITEACESS);
                // ValidateLogFilePath is asked to check read/write access as well. Return codes 1
                // to 4 map to the four messages below, and any other value goes on to the
                // existing-file check, so a path naming an existing file is rejected even after
                // validation passes.
                if (1 == ret)
                {
                    Console.WriteLine("The option --logfolder contains an invalid directory name: \"" + CmdParams[CmdLogFolder] + "\"");
                    Logger.Instance.LogErrorMessage("The option --logfolder contains an invalid directory name: \"" + CmdParams[CmdLogFolder] + "\"");
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    return false;
                }
                else if (2 == ret)
                {
                    Console.WriteLine("The option --logfolder contains a path with invalid characters: \"" + CmdParams[CmdLogFolder] + "\"");
                    Logger.Instance.LogErrorMessage("The option --logfolder contains a path with invalid characters: \"" + CmdParams[CmdLogFolder] + "\"");
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    return false;
                }
                else if (3 == ret)
                {
                    Console.WriteLine("The option --logfolder contains a path that is not supported: \"" + CmdParams[CmdLogFolder] + "\"");
                    Logger.Instance.LogErrorMessage("The option --logfolder contains a path that is not supported: \"" + CmdParams[CmdLogFolder] + "\"");
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    return false;
                }
                else if (4 == ret)
                {
                    Console.WriteLine("The option --logfolder contains a path with no write acess: \"" + CmdParams[CmdLogFolder] + "\"");
                    Logger.Instance.LogErrorMessage("The option --logfolder contains a path with no write access: \"" + CmdParams[CmdLogFolder] + "\"");
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    return false;
                }
                else if (File.Exists(CmdParams[CmdLogFolder]))
                {
                    Console.WriteLine("The option --logfolder contains a path with an existing file name: \"" + CmdParams[CmdLogFolder] + "\"");
                    Logger.Instance.LogErrorMessage("The option --logfolder contains a path with an existing file name: \"" + CmdParams[CmdLogFolder] + "\"");
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    return false;
                }
            }


            // This runs after the --load/--all check, so "--load x" with no command passes that
            // check and is rejected here with the missing-command message.
            if (CmdParams[CmdInstall] == DefaultFalseString
                && string.IsNullOrEmpty(CmdParams[CmdUnInstall])
                && string.IsNullOrEmpty(CmdParams[CmdModify])
                && string.IsNullOrEmpty(CmdParams[CmdRepair]))
            {
                Console.WriteLine("You must specify a command (--install, --uninstall, --modify or --repair).");
                Logger.Instance.LogErrorMessage("You must specify a command (--install, --uninstall, --modify or --repair).");
                ErrorState.PreMsiErrorLevel_3 = -100;
                return false;
            }
            // --all needs both --install and --cascaded, and the checks further down also refuse
            // it together with --repair, --uninstall or --load.
            if (CmdParams[CmdAll] != DefaultFalseString && CmdParams[CmdInstall] == DefaultFalseString)
            {
                Console.WriteLine("The --all option can only be used together with the --install option.");
                Logger.Instance.LogErrorMessage("The --all option can only be used together with the --install option.");
                return false;
            }

            if (CmdParams[CmdAll] != DefaultFalseString && CmdParams[CmdCascaded] == DefaultFalseString)
            {
                Console.WriteLine("The --all option can only be used together with the --cascaded option.");
                Logger.Instance.LogErrorMessage("The --all option can only be used together with the --cascaded option.");
                return false;
            }

            // Together with the first check, this means "--modify {code}" by itself is rejected.
            // It passes once --load is added, as in "--modify {code} --load x", which satisfies
            // every later check.
            if (!string.IsNullOrEmpty(CmdParams[CmdLoad]) && CmdParams[CmdInstall] == DefaultFalseString &&
                string.IsNullOrEmpty(CmdParams[CmdModify]))
            {
                Console.WriteLine("The option --load can only be used together with --install or --modify.");
                Logger.Instance.LogErrorMessage("The option --load can only be used together with --install or --modify.");
                return false;
            }

            // --repair and --uninstall are meant to run on their own: each excludes --all and
            // --load, and each already satisfies the first check without them.
            if (!string.IsNullOrEmpty(CmdParams[CmdRepair]))
            {
                if (CmdParams[CmdAll] != DefaultFalseString)
                {
                    Console.WriteLine("The parameter --repair  can not be used with --all");
                    Logger.Instance.LogErrorMessage("The parameter --repair  can not be used with --all");
                    return false;
                }
                if (!string.IsNullOrEmpty(CmdParams[CmdLoad]))
                {
                    Console.WriteLine("The parameter --repair  can not be used with --load");
                    Logger.Instance.LogErrorMessage("The parameter --repair  can not be used with --load");
                    return false;
                }
            }

            if (!string.IsNullOrEmpty(CmdParams[CmdUnInstall]))
            {
                if (CmdParams[CmdAll] != DefaultFalseString)
                {
                    Console.WriteLine("The parameter --uninstall  can not be used with --all");
                    Logger.Instance.LogErrorMessage("The parameter --uninstall  can not be used with --all");
                    return false;
                }
                if (!string.IsNullOrEmpty(CmdParams[CmdLoad]))
                {
                    Console.WriteLine("The parameter --uninstall  can not be used with --load");
                    Logger.Instance.LogErrorMessage("The parameter --uninstall  can not be used with --load");
                    return false;
                }
            }

            // This catches --load combined with --all under --install, such as "--install --all
            // --cascaded --load x", which passes every check above.
            if (!string.IsNullOrEmpty(CmdParams[CmdLoad]) && CmdParams[CmdAll] != DefaultFalseString)
            {
                Console.WriteLine("The parameter --load option can not be used with --all");
                Logger.Instance.LogErrorMessage("The parameter --load option can not be used with --all");
                return false;
            }
            // Only logs a notice; the flag is not acted on anywhere in this class.
            if (CmdParams[CmdIgnorePendingReboot] != DefaultFalseString)
            {
                Logger.Instance.LogInfoMessage("Using --ignorependingreboot disables the torneTec Setup check for pending restart!");
            }
            return bResult;
        }

        /// <summary>
        /// Walks the split and trimmed tokens, matches each lowercased token against the CmdParams
        /// keys, and takes at most one following token as its value. It returns false at once on a
        /// missing or forbidden value or a bad product code. For an unknown token it only logs the
        /// token, sets the result to false and continues, so every unknown token is reported. Being
        /// internal, it can be called directly, which skips ParseCommandLine's once-only guard, the
        /// '/' and '=' checks, the '=' splitting and the quote trimming.
        /// </summary>
        internal static bool ParseArguments(string[] args)
        {
            bool bResult = true;

            // Contains only the name of this executable.
            string exeName = AppDomain.CurrentDomain.FriendlyName;

            // A null array counts as success and leaves the defaults in place.
            if (args == null)
            {
                return true;
            }

            // start counting at 0, because exename is removed
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].Contains(exeName))
                {
                    continue;
                }

                // Only the option name is lowercased for lookup and storage. A value keeps its
                // case, and a repeated option overwrites the earlier value.
                string iCmd = args[i].ToLower();

                // Empty tokens, such as the result of trimming a bare "" argument, are skipped
                // rather than reported as unknown.
                if (String.IsNullOrWhiteSpace(args[i]))
                {
                    continue;
                }

                // Create the value string
                if (CmdParams.ContainsKey(args[i].ToLower()))
                {
                    string sValue = null;
                    // The next token becomes the value unless this is the last token or the next
                    // one starts with "--". So "--load --install" leaves --load without a value,
                    // while "--verbose x" takes x as a value for --verbose.
                    if (i < (args.Length - 1) && args[i + 1].StartsWith("--") != true)
                    {
                        i++;
                        sValue = args[i];
                    }

                    // These options require a value. All other keys are flags that must not have
                    // one and are stored as "true".
                    if (iCmd.Equals(CmdModify) || iCmd.Equals(CmdRepair) || iCmd.Equals(CmdUnInstall)
                        || iCmd.Equals(CmdSearchPath) || iCmd.Equals(CmdMsiSearchPath) || iCmd.Equals(CmdLoad)
                        || iCmd.Equals(CmdLogFolder) || iCmd.Equals(CmdPipe1) || iCmd.Equals(CmdPipe2))
                    {
                        // An empty value counts as missing. For example, "--load=" splits into
                        // "--load" and an empty token; that empty token is taken as the value and
                        // fails here.
                        if (string.IsNullOrEmpty(sValue))
                        {
                            Logger.Instance.LogErrorMessage("Commandline error. Missing value for parameter: " + iCmd);
                            return false;
                        }
                        CmdParams[iCmd] = sValue;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(sValue))
                        {
                            Logger.Instance.LogErrorMessage("Commandline error. Forbidden value for parameter: " + iCmd);
                            return false;
                        }

                        CmdParams[iCmd] = "true";
                    }

                    // This normalisation runs after every option, for each product code option, so
                    // an invalid code fails as soon as it has been set. Adding braces is
                    // idempotent: both "ABC" and "{ABC}" become "{ABC}" before the GUID check.
                    foreach (string cmdProductCode in new[] { CmdRepair, CmdModify, CmdUnInstall })
                    if (!string.IsNullOrEmpty(CmdParams[cmdProductCode]))
                    {
                        if (!(CmdParams[cmdProductCode].StartsWith("{")))
                        {
                            CmdParams[cmdProductCode] = "{" + CmdParams[cmdProductCode];
                        }

                        if (!(CmdParams[cmdProductCode].EndsWith("}")))
                        {
                            CmdParams[cmdProductCode] = CmdParams[cmdProductCode] + "}";
                        }
                        Guid guidResult;
                        // MsiGuid.IsGuid decides what counts as a valid code. The parsed Guid is
                        // not kept; only the braced string stays in CmdParams.
                        if (!(MsiGuid.IsGuid(CmdParams[cmdProductCode], out guidResult)))
                        {
                            Logger.Instance.LogErrorMessage("Invalid GUID in command line: " + CmdParams[cmdProductCode]);
                            return false;
                        }
                    }

                    // Ensure, that all paths end with "\"

                    if (!string.IsNullOrEmpty(CmdParams[CmdSearchPath]))
                    {
                        // Like the product-code loop, this path step runs after every recognised
                        // option, so EndWithPathSeperator may receive the same value several
                        // times.
                        CmdParams[CmdSearchPath] = Filesystem.EndWithPathSeperator(CmdParams[CmdSearchPath]);
                    }

                    if (!string.IsNullOrEmpty(CmdParams[CmdMsiSearchPath]))
                    {
                        CmdParams[CmdMsiSearchPath] = Filesystem.EndWithPathSeperator(CmdParams[CmdMsiSearchPath]);
                    }
                }
                else
                {
                    // The unknown token's neighbour is not consumed as a value, so "--foo bar"
                    // reports both "--foo" and "bar" as unknown.
                    Logger.Instance.LogErrorMessage("Commandline error. Unknown parameter: " + iCmd);
                    bResult = false;
                }
            }

            return bResult;
        }
        #endregion
    }
}
