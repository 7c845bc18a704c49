namespace torneTec.SetupGen.Bootstrapper;

using torneTec.SetupGen.Bootstrapper.CommandLineOptions;
using torneTec.SetupGen.Bootstrapper.DataStores;
using torneTec.SetupGen.Bootstrapper.DataStores.Interfaces;
using torneTec.SetupGen.Bootstrapper.ErrorStates;
using torneTec.SetupGen.Bootstrapper.Exceptions;
using torneTec.SetupGen.Bootstrapper.InternalBSFunctions;
using torneTec.SetupGen.Bootstrapper.UserInterface;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.Arp;
using torneTec.SetupGen.Helpers.Communication;
using torneTec.SetupGen.Helpers.GlobalLogging;
using torneTec.SetupGen.Helpers.Logging;
using torneTec.SetupGen.Helpers.Processes;
using torneTec.SetupGen.Helpers.Progress;

using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;

using Forms = torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources;
using Logger = Tornetec.SetupGen.Logging.Logger;

internal class Bootstrapper
{
  /// <summary>
  /// BootStrap the UI Installer.
  /// </summary>
  /// <param name="args">
  /// Install(default): Use --load to set the FeatureStore
  /// </param>
  /// <returns>Success? If not, != 0.</returns>
  [STAThread]
  static int Main(string[] args)
  {
    
    // The handler is registered before anything else, so an exception outside every try block
    // below still reaches BsExceptions.HandleUnknownException, including one thrown by the Mutex
    // constructor or from inside a catch handler.
    System.AppDomain.CurrentDomain.UnhandledException += BsExceptions.HandleUnknownException;

    // Set by the Mutex constructor below. It is true only when this call was granted initial
    // ownership of the named mutex, and false when another process already holds that name.
    bool msiBootstrapperSingleInstanceCondition = false;

    // The mutex lives for the whole of Main. Every return, the early ones included, leaves the
    // using block and disposes it, so a later root run can acquire the name again.
    using (System.Threading.Mutex msiBootstrapperSingleInstanceMutex = new System.Threading.Mutex(true, "nameMutex", out msiBootstrapperSingleInstanceCondition))
    {
      try
      {
        // Both cultures are fixed to en-US for this thread. Culture-sensitive formatting, and the
        // lookup of localized resource strings such as those in Forms, therefore do not follow the
        // machine's regional settings.
        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US", false);
        System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US", false);

        int bootstrapperMainResult = 0;
        int innerBootsrapperResult = 0;

        try
        {
          Application.EnableVisualStyles();
          Application.SetCompatibleTextRenderingDefault(false);

          bool cmdArgumentCascaded = false;
          // Builds a readable argument line for the log and scans for --cascaded, which must match
          // exactly and case-sensitively. For args {"--install", "--cascaded"} the builder ends as
          // "<--install> <--cascaded> ", and the trailing space is removed below.
          StringBuilder argumentsBuilder = new System.Text.StringBuilder();
          foreach (string argument in args)
          {
            argumentsBuilder.Append("<");
            argumentsBuilder.Append(argument);
            argumentsBuilder.Append("> ");
            if (("--cascaded") == argument)
            {
              cmdArgumentCascaded = true;
            }
          }
          // The trim runs only when at least one argument was appended. With no arguments the
          // builder is empty, and Remove at index -1 would throw.
          if (1 <= args.Length)
          {
            argumentsBuilder.Remove(argumentsBuilder.Length - 1, 1);
          }

          // A second root instance exits with -1 at once, before any log folder exists, so nothing
          // is logged for it. A run with --cascaded is let through even when the mutex is already
          // held.
          if (!msiBootstrapperSingleInstanceCondition && !cmdArgumentCascaded) // only single instance is allowed only in root level
          {
            return -1;
          }
          if (cmdArgumentCascaded)
          {
            // Cascaded runs log to their own timestamped subfolder, down to hundredths of a
            // second, for example "torneTecInstaller_cascaded\2024-01-31_13-05-07-42". This keeps
            // nested bootstrappers from writing into the root's log folder.
            string timestamp = String.Format("{0:yyyy-MM-dd_HH-mm-ss-ff}", DateTime.Now);
            string dirInsertion = "_cascaded\\" + timestamp;
            Helpers.LoggingDirFullName = Path.Combine(Path.GetTempPath(), "torneTecInstaller" + dirInsertion);
          }
          else
          {
            // Root runs share one fixed folder under the user's temp path, while each cascaded run
            // gets the timestamped subfolder above.
            Helpers.LoggingDirFullName = Path.Combine(Path.GetTempPath(), "torneTecInstaller");
          }

          // Logging starts only here, after the folder has been chosen for this run's mode. Every
          // exit before this line returns without writing a log entry.
          Helpers.InitLogfile();

          Logger.Instance.LogInfoMessage($"Temporary logging dir is: <{Helpers.LoggingDirFullName}>");
          Logger.Instance.LogTraceMessage($"Temporary Logfile is: \"{Logger.Instance.LogFile}\"");

          torneTec.SetupGen.Helpers.SystemInfo.OsInformation osInfo = new torneTec.SetupGen.Helpers.SystemInfo.OsInformation();
          Logger.Instance.LogInfoMessage($"Operating System is: \"{OsInfo.GetOSString()}\" - \"{osInfo.Caption}\" ({osInfo.Version})");
          Logger.Instance.LogTraceMessage($"Argument line has {args.Length} parameter(s): \"{argumentsBuilder.ToString()}\"");
        
          bool parseCommandLineResult = true;
          try
          {
            // Parsing fills MsCmdLineArgs.CmdParams, which the rest of this file reads. An
            // exception and a false result both end the run with -1.
            parseCommandLineResult = MsCmdLineArgs.ParseCommandLine(args, false);
          }
          catch (Exception ex)
          {
            bootstrapperMainResult = -1;
            Logger.Instance.LogErrorMessage(String.Format(Forms.Msg_Error_ParseCmdLine, ex.Message));
            Logger.Instance.LogErrorMessage($"Stack trace: {Logger.Instance.GetFullStackTrace(ex)}");
            parseCommandLineResult = false;

            Logger.Instance.LogErrorMessage("An error occurred while processing command line parameters.");
            // Most exits write these two lines with the final code, so a log normally ends by
            // stating the exit value.
            Logger.Instance.LogInfoMessage("Collected Errorcodes: -1");
            Logger.Instance.LogInfoMessage("BOOTSTRAPPER_GLOBALRETURN: -1");
            return bootstrapperMainResult;
          }

          if (!parseCommandLineResult)
          {
            Logger.Instance.LogErrorMessage("An error occurred while processing command line parameters.");

            Logger.Instance.LogInfoMessage("Collected Errorcodes: -1");
            Logger.Instance.LogInfoMessage("BOOTSTRAPPER_GLOBALRETURN: -1");
            bootstrapperMainResult = -1;
            return bootstrapperMainResult;
          }
          
          if (!cmdArgumentCascaded)
          {
            // Pipes are connected only in root runs, and only when both pipe names are non-blank.
            // A run with one name or none skips the connection entirely.
            if (!string.IsNullOrWhiteSpace(MsCmdLineArgs.CmdParams["--pipe1"]) && !string.IsNullOrWhiteSpace(MsCmdLineArgs.CmdParams["--pipe2"]))
            {
              Logger.Instance.LogTraceMessage($"Connecting to pipes: {MsCmdLineArgs.CmdParams["--pipe1"]}, {MsCmdLineArgs.CmdParams["--pipe2"]}");
              PipeCommunication.Instance.ConnectToPipes(MsCmdLineArgs.CmdParams["--pipe1"], MsCmdLineArgs.CmdParams["--pipe2"]);
            }
          }

          // Logs details of the starting process. The check below treats a null
          // DsParentProcess.CurrentParentProcess the same as a disallowed parent.
          DsParentProcess.LogParentProcessInfos();

          // Only torneTec.MasterSetup or another Bootstrapper may start this process directly. Any
          // other parent, or none, is rejected unless --force (for uninstall) or --test
          // (otherwise) is given.
          if (DsParentProcess.CurrentParentProcess == null ||
              !(DsParentProcess.CurrentParentProcess.ProcessName.Equals("torneTec.MasterSetup", StringComparison.OrdinalIgnoreCase) || DsParentProcess.CurrentParentProcess.ProcessName.Equals("Bootstrapper", StringComparison.OrdinalIgnoreCase)))
          {
            if (!String.IsNullOrEmpty(MsCmdLineArgs.CmdParams["--uninstall"]))
            {
              // Switch options in CmdParams are compared against the string "false" as their unset
              // state, so any other value of --force lets a direct uninstall continue. --test
              // plays the same role for every other mode.
              if (MsCmdLineArgs.CmdParams["--force"] == "false")
              {
                Logger.Instance.LogErrorMessage($"Direct calls of BootStrapper are not allowed for uninstall. Use torneTec Setup");

                Logger.Instance.LogInfoMessage("Collected Errorcodes: -1");
                Logger.Instance.LogInfoMessage("BOOTSTRAPPER_GLOBALRETURN: -1");
                bootstrapperMainResult = -1;
                return bootstrapperMainResult;
              }
            }
            else
            {
              if (MsCmdLineArgs.CmdParams["--test"] == "false")
              {
                Logger.Instance.LogErrorMessage("Direct calls of BootStrapper are not allowed. Use torneTec Setup");

                Logger.Instance.LogInfoMessage("Collected Errorcodes: -1");
                Logger.Instance.LogInfoMessage("BOOTSTRAPPER_GLOBALRETURN: -1");
                bootstrapperMainResult = -1;
                return bootstrapperMainResult;
              }
            }
          }

          // A --load file must exist and open for reading before anything else runs. A missing
          // file, or any exception while opening it, ends the run with -1 and logs the file's
          // path.
          if (!string.IsNullOrEmpty(MsCmdLineArgs.CmdParams["--load"]))
          {
            try
            {
              if (!File.Exists(MsCmdLineArgs.CmdParams["--load"]))
              {
                Logger.Instance.LogErrorMessage(Forms.Msg_Error_LoadConfigFile, MsCmdLineArgs.CmdParams["--load"], "File not found!");
                Logger.Instance.LogInfoMessage("Collected Errorcodes: -1");
                Logger.Instance.LogInfoMessage("BOOTSTRAPPER_GLOBALRETURN: -1");
                bootstrapperMainResult = -1;
                return bootstrapperMainResult;
              }

              FileInfo fileInfo = new FileInfo(MsCmdLineArgs.CmdParams["--load"]);
              fileInfo.OpenRead();
            }
            catch (Exception ex)
            {
              Logger.Instance.LogErrorMessage(Forms.Msg_Error_LoadConfigFile, MsCmdLineArgs.CmdParams["--load"], ex.Message);
              Logger.Instance.LogInfoMessage("Collected Errorcodes: -1");
              Logger.Instance.LogInfoMessage("BOOTSTRAPPER_GLOBALRETURN: -1");
              bootstrapperMainResult = -1;
              return bootstrapperMainResult;
            }
          }

          //Set logging path for current BootStrapper
          if (!string.IsNullOrEmpty(MsCmdLineArgs.CmdParams["--logfolder"]))
          {
            // Set only when --logfolder is non-empty; otherwise
            // Helpers.AdditionalLoggingDirFullName keeps whatever value it already had.
            Helpers.AdditionalLoggingDirFullName = MsCmdLineArgs.CmdParams["--logfolder"];
          }
      
          //Search for SetupInfo.xml
          string filePathSetupInfo = "";
          // SetupInfo.xml is taken from --msisearchpath when that option is set and the file
          // exists there. Otherwise the path falls back to the RunningBootstrapperPath property.
          // If that gives nothing either, filePathSetupInfo stays empty.
          if (String.IsNullOrEmpty(MsCmdLineArgs.CmdParams["--msisearchpath"]) ||
              !File.Exists(Path.Combine(MsCmdLineArgs.CmdParams["--msisearchpath"], "SetupInfo.xml")))
          {
            if (!String.IsNullOrEmpty(Path.Combine(new[] { Globals.Properties.GetProperty("RunningBootstrapperPath") })))
            {
              filePathSetupInfo = Path.Combine(Globals.Properties.GetProperty("RunningBootstrapperPath"), "SetupInfo.xml");
            }
          }
          else
          {
            filePathSetupInfo = Path.Combine(MsCmdLineArgs.CmdParams["--msisearchpath"], "SetupInfo.xml");
          }

          string displayName = string.Empty;
          string displaySubtitle = string.Empty;
          try
          {
            // These reads feed a log banner and keep two values for later: displayName, and
            // displaySubtitle, which actually holds InstallationSetVersion. Any exception is
            // swallowed, which leaves both values empty and the banner partial.
            displayName = Helpers.GetAttributeInfoFromXML(filePathSetupInfo, "DisplayName");
            Logger.Instance.LogTraceMessage("======================================================================================================================================");
            Logger.Instance.LogTraceMessage(string.Format("DisplayName:    \"{0}\".", displayName));

            displaySubtitle = Helpers.GetAttributeInfoFromXML(filePathSetupInfo, "InstallationSetVersion");
            string displayNameSubtitle = Helpers.GetAttributeInfoFromXML(filePathSetupInfo, "Subtitle");
            if (displayNameSubtitle != null && !displayNameSubtitle.Equals(String.Empty))
            {
              Logger.Instance.LogTraceMessage(string.Format("Subtitle:       \"{0}\".", Helpers.GetAttributeInfoFromXML(filePathSetupInfo, "Subtitle")));
            }
            Logger.Instance.LogTraceMessage(string.Format("ReleaseVersion: \"{0}\".", Helpers.GetAttributeInfoFromXML(filePathSetupInfo, "ReleaseVersion")));
            Logger.Instance.LogTraceMessage(string.Format("MsiPlatform:    \"{0}\".", Helpers.GetAttributeInfoFromXML(filePathSetupInfo, "MsiPlatform")));

            string displayPRERELEASE = Helpers.GetAttributeInfoFromXML(filePathSetupInfo, "PreRelease");
            if (displayPRERELEASE != null && !displayPRERELEASE.Equals(String.Empty))
            {
              Logger.Instance.LogTraceMessage("PreRelease");
            }

            Logger.Instance.LogTraceMessage("======================================================================================================================================");
          }
          catch { /* ignore exception, as this is only needed here for an additional info in the logfiles */}

          //Show Info in Title
          Progress.ProgressSetupName = displayName;
          // Messages to the parent use the form "<number>#<text>". The finalizing paths in this
          // file send numbers from 990 to 1000, and most late exits finish with 1000.
          PipeCommunication.Instance.SendMessage("1#Initializing ...");

          // The switch counts as on for any value other than "false"; the same test enables the
          // verbose MSI log further down.
          if (MsCmdLineArgs.CmdParams["--verbose"] != "false")
          {
            Logger.Instance.LogTraceMessage("Connecting to parent console ...");
            torneTec.SetupGen.Helpers.Console.ConnectToParentConsole();
          }

          // Windows sets __COMPAT_LAYER when the program runs in a compatibility mode. Both sides
          // of the match go through ToUpper, so it ignores case: a value such as "WinXPSp3"
          // contains "WINXP" and aborts with -1, while other layer values pass.
          string shimEnvVariable = Environment.GetEnvironmentVariable("__COMPAT_LAYER");
          if (shimEnvVariable != null)
          {
            if (shimEnvVariable.ToUpper().Contains("Win95".ToUpper()) ||
                shimEnvVariable.ToUpper().Contains("Win98".ToUpper()) ||
                shimEnvVariable.ToUpper().Contains("NT4".ToUpper()) ||
                shimEnvVariable.ToUpper().Contains("Win2000".ToUpper()) ||
                shimEnvVariable.ToUpper().Contains("WinXP".ToUpper()) ||
                shimEnvVariable.ToUpper().Contains("WinSRV".ToUpper()) ||
                shimEnvVariable.ToUpper().Contains("Vista".ToUpper()) ||
                shimEnvVariable.ToUpper().Contains("Win7RTM".ToUpper()) ||
                shimEnvVariable.ToUpper().Contains("Win8RTM".ToUpper()) ||
                shimEnvVariable.ToUpper().Contains("Win81RTM".ToUpper()))
            {
              Logger.Instance.LogWarningMessage(Forms.Msg_NoCompatLayer);
              Logger.Instance.LogErrorMessage("ERROR: Aborting: Exit code: -1");
              bootstrapperMainResult = -1;
              return bootstrapperMainResult;
            }
          }

          // Later relative paths then resolve against the executable's folder. A failure to change
          // the directory ends the run with -1.
          try
          {
            // Set current dir to startup dir of executable
            Directory.SetCurrentDirectory(Application.StartupPath);
          }
          catch (Exception ex)
          {
            Logger.Instance.LogErrorMessage($"ERROR: Can't set the current directory to the path of the bootstrapper. Exception: {ex.Message}");
            Logger.Instance.LogErrorMessage($"Stack trace: {Logger.Instance.GetFullStackTrace(ex)}");
            bootstrapperMainResult = -1;
            return bootstrapperMainResult;
          }

          Logger.Instance.LogTraceMessage(String.Format("Number of command line parameters: {0}", args.Length));
          foreach (string arg in args)
          {
            Logger.Instance.LogTraceMessage("    <{0}>", arg);
          }
          if (!parseCommandLineResult)
          {
            Logger.Instance.LogErrorMessage("ERROR: Aborting: Exit code: -1");

            Logger.Instance.LogInfoMessage("Collected Errorcodes: -1");
            Logger.Instance.LogInfoMessage("BOOTSTRAPPER_GLOBALRETURN: -1");

            // Remove temporary global settings if there are some.
            Helpers.ClearUpZipCache();
            Helpers.CopyLogFiles();

            bootstrapperMainResult = -1;
            return bootstrapperMainResult;
          }

          //GLOBALS: Set Displayname in properties
          Globals.Properties.AddProperty("DISPLAYNAME", displayName);
          // INSTALLATIONSETVERSION receives displaySubtitle, which was read from the
          // InstallationSetVersion attribute, not from Subtitle.
          Globals.Properties.AddProperty("INSTALLATIONSETVERSION", displaySubtitle);
          // _BsSkipSetupByUser starts as "1". DoInstall and DoModifyRepairOrUninstall call
          // AddDefaultProperty with "0" on entry, and again with "1" when actions are cancelled or
          // fail. Main writes the history log only when the value is not "1".
          Globals.Properties.AddDefaultProperty("_BsSkipSetupByUser", "1");
          Globals.Properties.AddProperty("_BsNoGui", "1");
          // Holds "1" unless the --cascaded switch is "false". BootstrapperMain reads it and
          // installs again even when instances already exist.
          Globals.Properties.AddProperty("_BsCascadedBootStrapper", (MsCmdLineArgs.CmdParams["--cascaded"] != "false" ? "1" : "0"));

          string defaultTargetBaseDir = Helpers.GetAttributeInfoFromXML(filePathSetupInfo, "DefaultTargetBaseDir");
          // Nested setups cannot continue without a DefaultTargetBaseDir attribute. The error is
          // shown as a message box, and logs are copied before returning -1.
          if (MsCmdLineArgs.CmdParams["--cascaded"] != "false" && string.IsNullOrEmpty(defaultTargetBaseDir))
          {
            MessageBox.Show("Attribute DefaultTargetBaseDir must not be null or empty in cascaded setups!", "SetupInfo Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            Helpers.CopyLogFiles();

            bootstrapperMainResult = -1;
            return bootstrapperMainResult;
          }

          Logger.Instance.LogTraceMessage("Creating the global background window.");
          try
          {
            // The hidden background window is created before the SetupInfo reads. Every exception
            // in this try, the CreationTimestamp check included, exits through the catch below
            // with -1.
            BackgroundWindow.InitBackgroundWindow();
            BackgroundWindow.HideForm();

            //SetupInfo.xml: get PreRelease flag from SetupInfo.xml
            if (MsCmdLineArgs.CmdParams["--install"] != "false" ||
                !string.IsNullOrEmpty(MsCmdLineArgs.CmdParams["--modify"]) ||
                !string.IsNullOrEmpty(MsCmdLineArgs.CmdParams["--repair"]))
            {
              filePathSetupInfo = Path.Combine(MsCmdLineArgs.CmdParams["--msisearchpath"], "SetupInfo.xml");
            }
            else
            {
              filePathSetupInfo = Path.Combine(Application.StartupPath, "SetupInfo.xml");
            }

            // PRERELEASE is set on both branches, to the attribute's text or to "0"; only the text
            // "1" additionally logs the flag.
            string displayPreRelease = Helpers.GetAttributeInfoFromXML(filePathSetupInfo, "PreRelease");
            if (!string.IsNullOrEmpty(displayPreRelease))
            {
              Globals.Properties.AddProperty("PRERELEASE", displayPreRelease);
              if (displayPreRelease.Equals("1", StringComparison.OrdinalIgnoreCase))
              {
                Logger.Instance.LogTraceMessage("PreRelease flag found.");
              }
            }
            else
            {
              Globals.Properties.AddProperty("PRERELEASE", "0");
            }

            string displaySubtitleSetup = Helpers.GetAttributeInfoFromXML(filePathSetupInfo, "Subtitle");
            if (!string.IsNullOrEmpty(displaySubtitleSetup))
            {
              Globals.Properties.AddProperty("Subtitle", displaySubtitleSetup);
              Logger.Instance.LogTraceMessage("Subtitle found: \"" + displaySubtitleSetup + "\"");
            }

            // A missing or empty CreationTimestamp is fatal for every mode except uninstall: the
            // thrown exception lands in the catch below, and the run ends with -1. An uninstall
            // only logs the error.
            string today = Helpers.GetAttributeInfoFromXML(filePathSetupInfo, "CreationTimestamp");
            if (!string.IsNullOrEmpty(today))
            {
              Logger.Instance.LogTraceMessage("CreationTimestamp of SetupInfo.xml: \"" + today + "\"");
            }
            else
            {
              String msg = "Missing or empty attribute <CreationTimestamp> in SetupInfo.xml";
              Logger.Instance.LogErrorMessage(msg);
              if (String.IsNullOrEmpty(MsCmdLineArgs.CmdParams["--uninstall"]))
              {
                throw new Exception(msg);
              }
            }

            // For installs, _BsSetupKind defaults to "Product" and is replaced by SetupKind when
            // that attribute is present. BootstrapperMain later compares this value with "GR".
            if (MsCmdLineArgs.CmdParams["--install"] != "false")
            {
              Helpers.GetAttributeInfoFromXML(filePathSetupInfo, "DisplayName");
              Helpers.GetAttributeInfoFromXML(filePathSetupInfo, "Subtitle");
              Globals.Properties.AddProperty("_BsSetupKind", "Product");
              string setupKind = string.Empty;
              setupKind = Helpers.GetAttributeInfoFromXML(filePathSetupInfo, "SetupKind");
              if (!string.IsNullOrEmpty(setupKind))
              {
                Globals.Properties.AddProperty("_BsSetupKind", setupKind);
              }

              // Extract UniqueMsiSetupName from SetupInfo.xml for fall back, in case the MSI file can't not be read
              string uniqueMsiSetupName = Helpers.GetAttributeInfoFromXML(filePathSetupInfo, "UniqueMsiSetupName");
              if (!string.IsNullOrEmpty(uniqueMsiSetupName))
              {
                Globals.Properties.AddProperty("_BsUniqueMsiSetupName", uniqueMsiSetupName);
              }
            }
          }
          catch (Exception ex)
          {
            // Any failure in the SetupInfo reads above ends here: the zip cache is cleared and the
            // final 1000 message is sent before returning -1.
            Logger.Instance.LogErrorMessage($"Error: \"{ex.Message}\"");
            Logger.Instance.LogErrorMessage($"Stack trace: {Logger.Instance.GetFullStackTrace(ex)}");
            bootstrapperMainResult =- 1;
            Logger.Instance.LogErrorMessage("Initialization error!");

            Logger.Instance.LogErrorMessage("Aborting: Exit code: -1");

            Logger.Instance.LogInfoMessage("Collected Errorcodes: -1");
            Logger.Instance.LogInfoMessage("BOOTSTRAPPER_GLOBALRETURN: -1");

            Helpers.ClearUpZipCache();
            PipeCommunication.Instance.SendMessage("1000#Finalizing ...", true, true);
            return bootstrapperMainResult;
          }
          //Check preconditions
          if (!CheckPreconditions())
          {
            // Failed preconditions return -2 instead of -1. This path also clears the zip cache,
            // copies logs and sends the final 1000 message.
            Logger.Instance.LogErrorMessage("ERROR: Aborting: preconditions not met!");
            Logger.Instance.LogErrorMessage("ERROR: Aborting: Exit code: -2");

            Logger.Instance.LogInfoMessage("Collected Errorcodes: -2");
            Logger.Instance.LogInfoMessage("BOOTSTRAPPER_GLOBALRETURN: -2");

            // Remove temporary global settings if there are some.
            Helpers.ClearUpZipCache();
            Helpers.CopyLogFiles();

            bootstrapperMainResult = -2;
            PipeCommunication.Instance.SendMessage("1000#Finalizing ...", true, true);
            return bootstrapperMainResult;
          }

          Logger.Instance.LogTraceMessage(Forms.BackgroundWindow_Activity_WaitMSI);

          // A true result from PollIsNoMsiInProgress is handled as an external MSI operation still
          // running, and ends the run with -2. Every call of it in this file reads the result the
          // same way.
          if (MsiInProgress.PollIsNoMsiInProgress(1, 10))
          {
            Logger.Instance.LogErrorMessage("An external MSI operation is still in progress. torneTec Setup can't continue.");

            Logger.Instance.LogInfoMessage("Collected Errorcodes: -2");
            Logger.Instance.LogInfoMessage("BOOTSTRAPPER_GLOBALRETURN: -2");

            Helpers.CopyLogFiles();

            bootstrapperMainResult = -2;
            PipeCommunication.Instance.SendMessage("1000#Finalizing ...", true, true);
            return bootstrapperMainResult;
          }

          // Get verboseMSILog command line flag
          if (MsCmdLineArgs.CmdParams["--verbose"] != "false")
          {
            // The property is set before InstallerFileStore.SetMSILogMode runs; without the
            // verbose switch it is left unset.
            Globals.Properties.AddProperty("BsVerboseMsiLog", "1");
          }

          // Set MSI Installer LogMode (global for all installed MSIs)
          InstallerFileStore.SetMSILogMode();

          bool rebootRequired = false;

          // The stored flag from an earlier run is checked first; the pending file-rename key is
          // consulted only when that flag is false. Either one stops the run with -1, unless
          // --ignorependingreboot is given, in which case both the log and the console only get a
          // warning.
          rebootRequired = RebootRequired.CheckIsPreviousRebootRequired();

          if (!rebootRequired)
          {
            rebootRequired = RebootRequired.CheckPendingFileRenameOperationsKeyValue();
          }

          if (rebootRequired)
          {
            if (MsCmdLineArgs.CmdParams["--ignorependingreboot"] != "false")
            {
              Logger.Instance.LogWarningMessage("Pending restart was detected!");
              Logger.Instance.LogWarningMessage("torneTec Setup will ignore required restart before or after installing torneTec products.");
              System.Console.WriteLine("WARN: Pending restart was detected!");
              System.Console.WriteLine("torneTec Setup will ignore required restart before or after installing torneTec products.");
            }
            else
            {
              Logger.Instance.LogErrorMessage(Forms.Msg_Error_PreviousRebootRequired ?? "");
              bootstrapperMainResult = -1;

              Logger.Instance.LogInfoMessage($"Collected Errorcodes: {bootstrapperMainResult}");
              Logger.Instance.LogInfoMessage($"BOOTSTRAPPER_GLOBALRETURN: {bootstrapperMainResult}");

              return bootstrapperMainResult;
            }
          }

          // Polls again before the registry and install steps. The result is not acted on here;
          // DoInstall and DoModifyRepairOrUninstall each poll again before their MSI step.
          MsiInProgress.PollIsNoMsiInProgress(1, 60);

          //Backup old Logging Path
          var oldLogPath = LogInfoForRegistry.GetRegistryInfoForLog();

          //Set New Logging Path
          LogInfoForRegistry.SetRegistryInfoForLog(Helpers.LoggingDirFullName);

          // Returns only 0 or -10. Failures deeper in DoInstall or DoModifyRepairOrUninstall are
          // recorded in ErrorState or surface as exceptions, which the catch below turns into a
          // code starting at -9.
          innerBootsrapperResult = BootstrapperMain(args);

          // The registry log path points at this run's log folder only while BootstrapperMain
          // runs. Afterwards a root run removes the entry, while a cascaded run writes back
          // oldLogPath, so the parent bootstrapper's value survives the nested run.
          if (MsCmdLineArgs.CmdParams["--cascaded"] == "false")
          {
            Logger.Instance.LogTraceMessage("Not Cascaded: Remove the registry info of the temporary BootStrapper logging dir");
            LogInfoForRegistry.RemoveRegistryInfoForLog();
          }
          else
          {
            Logger.Instance.LogTraceMessage("Cascaded: Restore the saved value of parent BootStrapper Logging dir");
            LogInfoForRegistry.SetRegistryInfoForLog(oldLogPath);
          }

          // The returned bool is ignored; the call matters for its side effect of writing the
          // stored reboot flag for the next run.
          AskAndMarkForReboot();
          
          var logDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
          var globaLogPath = Path.Combine(logDir, "torneTec\\torneTec_InstallationHistoryLog.csv");
          Logger.Instance.LogInfoMessage("The torneTec History Logging can be found here: <" + globaLogPath +">");

          // The final code sums the local result, BootstrapperMain's result and
          // ErrorState.ErrorLevelCollected. For example, -10 from BootstrapperMain with a
          // collected level of 0 gives -10, and any non-zero sum also logs the global error
          // message.
          bootstrapperMainResult += innerBootsrapperResult + ErrorState.ErrorLevelCollected;

          if (0 != bootstrapperMainResult)
          {
            Logger.Instance.LogErrorMessage(Forms.Msg_Error_GlobalErrors);
          }

          string myLogDir = Helpers.GetLoggingDir();

          if ("1" != Globals.Properties.GetProperty("_BsSkipSetupByUser"))
          {
            WriteHistoryLog(myLogDir);
          }

          Logger.Instance.LogInfoMessage("Collected Errorcodes: " + bootstrapperMainResult.ToString());
          Logger.Instance.LogInfoMessage("BOOTSTRAPPER_GLOBALRETURN: " + bootstrapperMainResult.ToString());

          // The finalizing steps run in a fixed order while sending 996 to 1000: clear the zip
          // cache, copy the logs, and then, only for an uninstall with _BSDeleteBootstrapper set
          // to "1", remove the bootstrapper. That removal therefore happens after the logs are
          // copied.
          PipeCommunication.Instance.SendMessage("996#Finalizing ...", true, true);
          // ZipCache
          Helpers.ClearUpZipCache();

          // BootStrapperLogging
          PipeCommunication.Instance.SendMessage("997#Finalizing ...", true, true);
          Helpers.CopyLogFiles();
          PipeCommunication.Instance.SendMessage("998#Finalizing ...", true, true);

          if (Globals.Properties.GetProperty("_BsUninstall") == "1" &&
            Globals.Properties.GetProperty("_BSDeleteBootstrapper") == "1")
          {
            PipeCommunication.Instance.SendMessage("999#Finalizing ...", true, true);
            Helpers.ClearUpBootStrapper();
          }

          PipeCommunication.Instance.SendMessage("1000#Finalizing ...", true, true);

          // The int returned on the next line becomes the process exit code.
          System.Windows.Forms.Application.Exit();
          return bootstrapperMainResult;
        }
        catch (Exception ex)
        {
          Logger.Instance.LogErrorMessage($"Error occurred in BootStrapper!");
          Logger.Instance.LogErrorMessage($"Reason: \"{ex.Message}\"");
          Logger.Instance.LogErrorMessage($"Stack trace: {Logger.Instance.GetFullStackTrace(ex)}");

          // Unexpected exceptions start at -9 and add whatever BootstrapperMain and ErrorState
          // already collected. An exception thrown before BootstrapperMain returns leaves
          // innerBootsrapperResult at 0, so with nothing collected the code is -9.
          bootstrapperMainResult = -9;
          bootstrapperMainResult += innerBootsrapperResult + ErrorState.ErrorLevelCollected;

          Logger.Instance.LogErrorMessage($"ERROR: Aborting: Exit code: {bootstrapperMainResult.ToString()}");

          Logger.Instance.LogInfoMessage($"Collected Errorcodes: {bootstrapperMainResult.ToString()}");
          Logger.Instance.LogInfoMessage($"BOOTSTRAPPER_GLOBALRETURN: {bootstrapperMainResult.ToString()}");

          Helpers.ClearUpZipCache();
          Helpers.CopyLogFiles();
          PipeCommunication.Instance.SendMessage("1000#Finalizing ...", true, true);
          return bootstrapperMainResult;
        }
      }
      catch (Exception ex)
      {
      // The outermost guard catches failures from the culture setup and exceptions thrown inside
      // the inner catch handler. It returns -1 without copying logs.
      Logger.Instance.LogErrorMessage($"Error: {ex.Message}");
      Logger.Instance.LogErrorMessage(ex.StackTrace);

      PipeCommunication.Instance.SendMessage("1000#Finalizing ...", true, true);

      return -1;
      }
    }
  }

  /// <summary>
  /// Builds one history entry from the DisplayName in Globals.InfoStore.Info and from the first
  /// mode flag set to "1", checked in the order install, modify, repair, uninstall; setupType stays
  /// empty when none is set. For a pre-release, the subtitle and creation time are appended in
  /// parentheses, giving for example "Tool (PreRelease Beta T)", and each part is left out when
  /// empty. A missing DisplayName leaves the name empty, but the entry is still created.
  /// </summary>
  private static void WriteHistoryLog(string myLogDir)
  {
    //Historylog
    string displayname = String.Empty;
    string tmp = String.Empty;
    if (Globals.InfoStore.Info.TryGetValue("DisplayName", out tmp) && tmp != null)
    {
      displayname = tmp.Trim();
      // GetProperty("PRERELEASE") on PropertyStore.GlobalProperties must return a non-null value
      // here, because Equals is called on the result directly.
      if (PropertyStore.GlobalProperties.GetProperty("PRERELEASE").Equals("1"))
      {
        displayname += " (PreRelease";
        string productSubTitle = PropertyStore.GlobalProperties.GetProperty("Subtitle");
        if (productSubTitle != null && !productSubTitle.Equals(string.Empty))
        {
          displayname = displayname + " " + productSubTitle;
        }

        string productCreationstring = PropertyStore.GlobalProperties.GetProperty("CreationTimestamp");
        if (productCreationstring != null && !productCreationstring.Equals(string.Empty))
        {
          displayname = displayname + " " + productCreationstring;
        }

        displayname += ")";
      }
    }

    string setupType = string.Empty;
    if ("1" == Globals.Properties.GetProperty("_BsInstall"))
    {
      setupType = "Install";
    }
    else if ("1" == Globals.Properties.GetProperty("_BsModify"))
    {
      setupType = "Modify";
    }
    else if ("1" == Globals.Properties.GetProperty("_BsRepair"))
    {
      setupType = "Repair";
    }
    else if ("1" == Globals.Properties.GetProperty("_BsUninstall"))
    {
      setupType = "Uninstall";
    }


    string objectType = "Setup";
    new GlobalLog().CreateGlobalLogEntry(displayname, objectType, setupType, myLogDir);
  }

  /// <summary>
  /// Bootstrapper core function, refactored to allow big try-catch and cleanup code.
  /// </summary>
  /// <returns>Success? If not, != 0.</returns>
  private static int BootstrapperMain(string[] args)
  {
    // Returns 0, or -10 for blocking programs, a failed instance check, too many instances,
    // missing transformations or an inactive maintenance instance. Modes are tried in the order
    // install, repair, modify, uninstall, and only the first one given is run.
    int bootstrapperMainReturn = 0;

    IList<string> procList = new List<string>();

    string filePathPrograms = string.Empty;

    // programs.txt is read beside the MSI files for an install and beside the running executable
    // otherwise, matching where SetupInfo.xml is read.
    if (MsCmdLineArgs.CmdParams["--install"] != "false")
    {
      filePathPrograms = Path.Combine(MsCmdLineArgs.CmdParams["--msisearchpath"], "programs.txt");
    }
    else
    {
      filePathPrograms = Path.Combine(System.Windows.Forms.Application.StartupPath, "programs.txt");
    }

    //Check for running programs/GuIs which block the installer. 

    if (new FileInfo(filePathPrograms).Exists)
    {
      Logger.Instance.LogInfoMessage("Checking running processes start:");
      procList.Clear();
      // Programs in the "GUI" category block the setup. If any remain after BootStrapper.exe is
      // removed, every name is logged and the method returns -10. The removal matches only that
      // exact string: the list {"BootStrapper.exe", "App.exe"} still blocks on App.exe.
      if (RunningPrograms.CheckRunningPrograms(filePathPrograms, "GUI", out procList))
      {
        if (procList != null && procList.Count > 0)
        {
          procList.Remove("BootStrapper.exe");
        }

        if (procList != null && procList.Count > 0)
        {
          Logger.Instance.LogErrorMessage("Running programs found:");
          foreach (string proc in procList)
          {
            Logger.Instance.LogErrorMessage("Close the following programs first: {0}", proc);
          }

          Logger.Instance.LogErrorMessage("and restart torneTec Setup.");
          Logger.Instance.LogErrorMessage("torneTec Setup aborts.");
          bootstrapperMainReturn = -10;
          return bootstrapperMainReturn;
        }
      }

      IList<string> procListMaster = new List<string>();
      // Programs in the "GUIless" category are not reported but ended with
      // RunningPrograms.KillProceses; BootStrapper.exe is again left out of the list.
      if (RunningPrograms.CheckRunningPrograms(filePathPrograms, "GUIless", out procListMaster))
      {
        if (procListMaster != null && procListMaster.Count > 0)
        {
          procListMaster.Remove("BootStrapper.exe");
        }
        if (procListMaster != null && procListMaster.Count > 0)
        {
          RunningPrograms.KillProceses(procListMaster);
        }
      }

      Logger.Instance.LogInfoMessage("Checking running processes finished.");
    }

    Logger.Instance.LogInfoMessage("Checking for valid command line parameters.");

    #region --INSTALL / Current and other already installed instances

    if (MsCmdLineArgs.CmdParams["--install"] != "false")
    {
      // installWanted chooses between a plain DoInstall and the multi-instance rules further down.
      bool installWanted = false;

      Logger.Instance.LogTraceMessage("--install command line parameter found. Check, if the product is already installed.");

      List<ArpMainEntry> mainArpEntries;
      try
      {
        // Also loads the MSI information into Globals as a side effect, and DoInstall repeats that
        // load. Any exception turns into a null list and -10 at the check below.
        mainArpEntries = CheckIfProductIsAlreadyInstalled();
        //Intial mark every install as new install
        Globals.Properties.AddProperty("NOTLASTINSTANCE", "0");
      }
      catch (Exception ex)
      {
        Logger.Instance.LogErrorMessage("Error while checking for installed instances. Exception: \"{0}\".", ex.Message);
        Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
        mainArpEntries = null;
        bootstrapperMainReturn = -10;
      }

      if (mainArpEntries == null)
      {
        installWanted = false;
        Logger.Instance.LogErrorMessage("Error while checking for installed instances. Error message box already shown.");
        bootstrapperMainReturn = -10;
        return bootstrapperMainReturn;
      }
      else if (mainArpEntries.Count == 0)
      {
        installWanted = true;
      }
      else if (0 < mainArpEntries.Count)
      {
        // When entries already exist, a cascaded run always installs. A setup of kind "GR"
        // installs only when the first MSI in MsiSearchPath has a higher ProductVersion than the
        // first installed entry: installed 1.2.0 against MSI 1.3.0 gives CompareTo < 0. Other
        // kinds fall through to the instance rules below.
        if (Globals.Properties.GetProperty("_BsCascadedBootStrapper") == "1")
        {
          // If this was a cascaded call of the BootStrapper, then install works already.
          installWanted = true;
        }
        else if ("GR" == Globals.Properties.GetProperty("_BsSetupKind"))
        {
          MsiVersion installedVersion = mainArpEntries[0].Version;

          Logger.Instance.LogTraceMessage("installedVersion: {0}", installedVersion.ToString());

          MsiVersion currentVersion = null;
          string[] msiFiles = null;
          // Only the first *.msi file returned by Directory.GetFiles is used. With none found,
          // currentVersion stays null and no install is wanted.
          msiFiles = Directory.GetFiles(Globals.Properties.GetProperty("MsiSearchPath"), "*.msi");
          if (msiFiles.Length != 0)
          {
            Logger.Instance.LogInfoMessage("Found MSI file: {0}", msiFiles[0]);
            FileInfo fileInfo = null;
            string msiFilename = msiFiles[0];
            try
            {
              fileInfo = new FileInfo(msiFilename);
            }
            catch (Exception ex)
            {
              string logtext = "Can't get FileInfo for MSI file \"" + msiFilename + "\". Exception: \"" + ex.Message + "\".";
              Logger.Instance.LogErrorMessage(logtext);
            }

            if (fileInfo == null || !fileInfo.Exists)
            {
              string logtext = "File \"" + msiFilename + "\" does not exist.";
              Logger.Instance.LogErrorMessage(logtext);
            }

            Filesystem.EndWithPathSeperator(fileInfo.Directory.FullName);
            try
            {
              string msiProductVersionProperty = InternalMSIHelper.GetMsiProductVersionProperty(fileInfo.FullName);
              // A version that cannot be read is only logged; currentVersion then stays null, and
              // the comparison below does not request an install.
              currentVersion = new MsiVersion(msiProductVersionProperty);
              Logger.Instance.LogInfoMessage("ProductVersion: {0}", msiProductVersionProperty);
            }
            catch (Exception ex)
            {
              string logtext = "Can't get product code and/or version from MSI file \"" + fileInfo.FullName + "\". Exception: \"" + ex.Message + "\".";
              Logger.Instance.LogErrorMessage(logtext);
            }
          }

          if (currentVersion != null && installedVersion.CompareTo(currentVersion) < 0)
          {
            installWanted = true;
          }
        }
      }

      // Do the install?
      if (installWanted)
      {
        DoInstall();
        PipeCommunication.Instance.SendMessage("995#Finalizing ...");
      }
      else
      {
        // Reached with at least one existing instance. A further instance needs Transformations
        // set to "1" and fewer than 15 existing entries: 14 instances install a 15th, while 15 set
        // -10 and the method continues to its end.
        if (mainArpEntries != null)
        {
          Logger.Instance.LogInfoMessage("The product is already installed {0} times.", mainArpEntries.Count);
          // Another instance may only be added when the packages enable Transformations (the
          // property is then "1").
          if ("1" != Globals.Properties.GetProperty("Transformations"))
          {
            Logger.Instance.LogErrorMessage("The product is already {0} times installed, but the installation of product transformations is not enabled.", mainArpEntries.Count);
            bootstrapperMainReturn = -10;
          }
          else
          {
            if (15 <= mainArpEntries.Count)
            {
              Logger.Instance.LogErrorMessage("Maximum supported number of instance installations ({0}) reached. Cannot install more instances of this product.", 15);
              bootstrapperMainReturn = -10;
            }
            else
            {
              DoInstall();
              PipeCommunication.Instance.SendMessage("995#Finalizing ...");
            }
          }
        }
      }
    } // --INSTALL 
    #endregion

    #region --REPAIR
    // Repair
    else if (!string.IsNullOrEmpty(MsCmdLineArgs.CmdParams["--repair"]))
    {
      Logger.Instance.LogInfoMessage("--repair command line parameter found. Doing repair for product \"" + MsCmdLineArgs.CmdParams["--repair"] + "\".");

      // Each maintenance mode builds an ArpMainEntry from the code on the command line and refuses
      // with -10 when it is not the active instance. The error text names its InstallLocation, or
      // "Unknown" when that is empty.
      ArpMainEntry maintSet = new ArpMainEntry(MsCmdLineArgs.CmdParams["--repair"]);

      if (!maintSet.IsActiveInstance)
      {
        string setInstDir = "Unknown";
        string entryInstDir = maintSet.InstallLocation;
        if (!string.IsNullOrEmpty(entryInstDir))
        {
          setInstDir = entryInstDir;
        }
        string errMmsg = String.Format(Forms.Msg_Maint_Set_Not_Active, setInstDir, MsCmdLineArgs.CmdParams["--repair"]);
        Logger.Instance.LogErrorMessage(errMmsg);

        bootstrapperMainReturn = -10;
        return bootstrapperMainReturn;
      }

      // is not modify or uninstall
      Globals.Properties.DeleteProperty("_BsInstall");
      // Exactly one of the four mode flags holds "1" before DoModifyRepairOrUninstall runs,
      // because that method branches on them. The modify and uninstall branches below follow the
      // same pattern.
      Globals.Properties.DeleteProperty("_BsModify");
      Globals.Properties.AddProperty("_BsRepair", "1");

      Globals.Properties.DeleteProperty("_BsUninstall");
      DoModifyRepairOrUninstall(MsCmdLineArgs.CmdParams["--repair"]);
      PipeCommunication.Instance.SendMessage("995#Finalizing ...");
    }
    #endregion
    #region --MODIFY / --UNINSTALL
    // Modify / Uninstall  
    else if (!string.IsNullOrEmpty(MsCmdLineArgs.CmdParams["--modify"]) || !string.IsNullOrEmpty(MsCmdLineArgs.CmdParams["--uninstall"]))
    {
      // When both --modify and --uninstall are given, only modify runs.
      if (!String.IsNullOrEmpty(MsCmdLineArgs.CmdParams["--modify"]))
      {
        Logger.Instance.LogInfoMessage("--modify command line parameter found. Doing modify for product \"" + MsCmdLineArgs.CmdParams["--modify"] + "\".");

        ArpMainEntry maintSet = new ArpMainEntry(MsCmdLineArgs.CmdParams["--modify"]);

        if (!maintSet.IsActiveInstance)
        {
          string setInstDir = "Unknown";
          string entryInstDir = maintSet.InstallLocation;
          if (!string.IsNullOrEmpty(entryInstDir))
          {
            setInstDir = entryInstDir;
          }
          string errMmsg = String.Format(Forms.Msg_Maint_Set_Not_Active, setInstDir, MsCmdLineArgs.CmdParams["--modify"]);
          Logger.Instance.LogErrorMessage(errMmsg);

          bootstrapperMainReturn = -10;
          return bootstrapperMainReturn;
        }

        Globals.Properties.DeleteProperty("_BsInstall");
        Globals.Properties.AddProperty("_BsModify", "1");
        Globals.Properties.DeleteProperty("_BsRepair");

        Globals.Properties.DeleteProperty("_BsUninstall");
        DoModifyRepairOrUninstall(MsCmdLineArgs.CmdParams["--modify"]);
        PipeCommunication.Instance.SendMessage("995#Finalizing ...");
      }
      else if (!string.IsNullOrEmpty(MsCmdLineArgs.CmdParams["--uninstall"]))
      {
        Logger.Instance.LogInfoMessage("--uninstall command line parameter found. Doing uninstall for product \"" + MsCmdLineArgs.CmdParams["--uninstall"] + "\".");

        ArpMainEntry maintSet = new ArpMainEntry(MsCmdLineArgs.CmdParams["--uninstall"]);

        if (!maintSet.IsActiveInstance)
        {
          string setInstDir = "Unknown";
          string entryInstDir = maintSet.InstallLocation;
          if (!string.IsNullOrEmpty(entryInstDir))
          {
            setInstDir = entryInstDir;
          }
          string errMmsg = String.Format(Forms.Msg_Maint_Set_Not_Active, setInstDir, MsCmdLineArgs.CmdParams["--uninstall"]);
          Logger.Instance.LogErrorMessage(errMmsg);

          bootstrapperMainReturn = -10;
          return bootstrapperMainReturn;
        }

        Globals.Properties.DeleteProperty("_BsInstall");
        Globals.Properties.DeleteProperty("_BsModify");
        Globals.Properties.DeleteProperty("_BsRepair");
        Globals.Properties.AddProperty("_BsUninstall", "1");

        DoModifyRepairOrUninstall(MsCmdLineArgs.CmdParams["--uninstall"]);
        PipeCommunication.Instance.SendMessage("995#Finalizing ...");
      }
    }
    #endregion

    // Reached after every mode, and also when no mode switch is given, but not after the early -10
    // returns above.
    Helpers.RemovePathExtensionRegistryValue();

    Logger.Instance.LogInfoMessage("Reached end of BootstrapperMain. Exiting with {0}.", bootstrapperMainReturn.ToString());
    return bootstrapperMainReturn;
  }

  /// <summary>
  /// Mark setup for reboot after done with Maintenance, action determines by the return property on a uninstall. Reboot will come after success
  /// </summary>
  private static bool AskAndMarkForReboot()
  {
    // Combines four reboot sources. The first is the stored flag from an earlier run. Pending file
    // renames are checked only when that flag is clear. The last two are the _BsMsiRebootNeeded
    // and _BsActionRebootNeeded properties, each counting as set when non-empty and not "0". The
    // method returns false on every path.
    bool isRebootOkay = false; //line unneccesary, only to better to comprehend code. Default will be false

    // check the registry if the previous rebootRequired flag was set
    bool tornetecRebootRequired = false;
    bool winPendingFileRenameOperations = false;

    tornetecRebootRequired = RebootRequired.CheckIsPreviousRebootRequired();

    if (!tornetecRebootRequired)
    {
      winPendingFileRenameOperations = RebootRequired.FindPendingFileRenameOperationsKeyValue();
    }

    bool msiFileRebootRequired = false;
    string bsMsiRebootNeeded = Globals.Properties.GetProperty("_BsMsiRebootNeeded");
    if (!string.IsNullOrEmpty(bsMsiRebootNeeded) &&
        !bsMsiRebootNeeded.Equals("0", StringComparison.OrdinalIgnoreCase))
    {
      msiFileRebootRequired = true;
    }

    bool bsActionRebootRequired = false;
    string bsActionRebootNeeded = Globals.Properties.GetProperty("_BsActionRebootNeeded");
    if (!string.IsNullOrEmpty(bsActionRebootNeeded) &&
        !bsActionRebootNeeded.Equals("0", StringComparison.OrdinalIgnoreCase))
    {
      bsActionRebootRequired = true;
    }

    // The _BsActionAdminRebootNeeded property uses the same non-empty, not "0" rule. It alone
    // decides what value is stored, not whether a reboot is needed.
    bool msiFileAdminRebootRequired = false;
    string bsActionAdminRebootNeeded = Globals.Properties.GetProperty("_BsActionAdminRebootNeeded");
    if (!string.IsNullOrEmpty(bsActionAdminRebootNeeded) &&
        !bsActionAdminRebootNeeded.Equals("0", StringComparison.OrdinalIgnoreCase))
    {
      msiFileAdminRebootRequired = true;
    }


    //Logging
    if (tornetecRebootRequired)
    {
      Logger.Instance.LogWarningMessage("tornetecRebootRequired == true");
    }
    else
    {
      Logger.Instance.LogInfoMessage("tornetecRebootRequired == false");
    }

    if (winPendingFileRenameOperations)
    {
      Logger.Instance.LogWarningMessage("pendingFileRenameOperations == true");
    }
    else
    {
      Logger.Instance.LogInfoMessage("pendingFileRenameOperations == false");
    }

    if (msiFileRebootRequired)
    {
      Logger.Instance.LogWarningMessage("msiFileRebootRequired == true");
    }
    else
    {
      Logger.Instance.LogInfoMessage("msiFileRebootRequired == false");
    }

    if (msiFileAdminRebootRequired)
    {
      Logger.Instance.LogInfoMessage("msiFileAdminRebootRequired == true");
    }
    else
    {
      Logger.Instance.LogInfoMessage("msiFileAdminRebootRequired == false");
    }

    if (bsActionRebootRequired)
    {
      Logger.Instance.LogWarningMessage("bsActionReboootRequired == true");
    }
    else
    {
      Logger.Instance.LogInfoMessage("bsActionReboootRequired == false");
    }


    // When any source requires a reboot, the stored flag for the next run becomes true only if the
    // admin property is set; otherwise it is written as false, even if it was true on entry. With
    // no source set, the stored flag is left untouched. --ignorependingreboot only adds a log
    // line, since both paths return false.
    if (winPendingFileRenameOperations || tornetecRebootRequired || msiFileRebootRequired || bsActionRebootRequired)
    {
      if (msiFileAdminRebootRequired)
      {
        RebootRequired.SetIsPrevRebootRequired(true);
      }
      else
      {
        RebootRequired.SetIsPrevRebootRequired(false);
      }
      
      Logger.Instance.LogTraceMessage("The \"_BsMsiRebootNeeded\" or \"_BsActionRebootNeeded\" property is set.");

      if (MsCmdLineArgs.CmdParams["--ignorependingreboot"] != "false")
      {
        Logger.Instance.LogInfoMessage("Restart cancelled by commandline option --ignorependingreboot.");
        return isRebootOkay;
      }
    }
    else
    {
      Logger.Instance.LogInfoMessage("No restart required");
    }

    return isRebootOkay;
  }

  /// <summary>
  /// Reads the MSI files into Globals, takes MAINPRODUCTCODE from there, and caches the instances
  /// found for it in InstanceStore.InstalledInstances. NotImplementedException passes through
  /// unchanged. Any other failure, including a missing code, sets PreMsiErrorLevel_3 to -100 and
  /// throws InvalidOperationException, which BootstrapperMain turns into -10.
  /// </summary>
  internal static List<ArpMainEntry> CheckIfProductIsAlreadyInstalled()
  {
    Logger.Instance.LogInfoMessage("Read the MSI files to get the MainProduct code and check if the product is already installed.");

    string mainProductCode;

    try
    {
      ExtractMsiFileInfoToGlobals();
    }
    catch (NotImplementedException)
    {
      throw;
    }
    catch (Exception ex)
    {
      Logger.Instance.LogErrorMessage("The info from the MSI files could no be read. Exception: \"{0}\".", ex.Message);
      Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
      ErrorState.PreMsiErrorLevel_3 = -100;
      throw new InvalidOperationException("The info from the MSI files could no be read.", ex);
    }

    mainProductCode = Globals.Properties.GetProperty("MAINPRODUCTCODE");
    if (string.IsNullOrEmpty(mainProductCode))
    {
      ErrorState.PreMsiErrorLevel_3 = -100;
      Logger.Instance.LogErrorMessage(Forms.Msg_Error_ReadInstallationData1);
      Logger.Instance.LogErrorMessage("MainProductCode property not found or invalid.");
      throw new InvalidOperationException("MainProductCode property not found or invalid.");
    }

    // InstanceStore.InstalledInstances is overwritten on each call, by this method and by
    // CheckIfProductIsAlreadyInstalledEx alike, so the most recent call decides its content.
    InstanceStore.InstalledInstances = ArpMainEntry.GetAllInstalledInstances(mainProductCode);

    return InstanceStore.InstalledInstances;
  }

  /// <summary>
  /// Follows the same flow as CheckIfProductIsAlreadyInstalled, but the product code comes from the
  /// caller and is rewritten before the lookup, so instances are searched for under the rewritten
  /// code.
  /// </summary>
  internal static List<ArpMainEntry> CheckIfProductIsAlreadyInstalledEx(string paramMainProductCode)
  {
    Logger.Instance.LogInfoMessage("Read the MSI files to get the MainProduct code and check if the product is already installed.");

    string mainProductCode;

    try
    {
      ExtractMsiFileInfoToGlobals();
    }
    catch (NotImplementedException)
    {
      throw;
    }
    catch (Exception ex)
    {
      Logger.Instance.LogErrorMessage("The info from the MSI files could no be read. Exception: \"{0}\".", ex.Message);
      Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
      ErrorState.PreMsiErrorLevel_3 = -100;
      throw new InvalidOperationException("The info from the MSI files could no be read.", ex);
    }

    mainProductCode = paramMainProductCode;
    //Delete the last 2 chars and end the code with "0}"
    mainProductCode = mainProductCode.Substring(0, mainProductCode.Length-2);

    mainProductCode += "0}";
    if (string.IsNullOrEmpty(mainProductCode))
    {
      ErrorState.PreMsiErrorLevel_3 = -100;
      Logger.Instance.LogErrorMessage(Forms.Msg_Error_ReadInstallationData1);
      Logger.Instance.LogErrorMessage("MainProductCode property not found or invalid.");
      throw new InvalidOperationException("MainProductCode property not found or invalid.");
    }

    InstanceStore.InstalledInstances = ArpMainEntry.GetAllInstalledInstances(mainProductCode);
    // DoModifyRepairOrUninstall uses the returned count to decide NOTLASTINSTANCE.
    Logger.Instance.LogTraceMessage("InstalledInstances: {0}", InstanceStore.InstalledInstances.Count);
    return InstanceStore.InstalledInstances;
  }

  /// <summary>
  /// Wraps Globals.InitFromMsiFiles for the path from ConstructMsiSearchPath. On failure it sets
  /// PreMsiErrorLevel_3 to -100, logs, and rethrows the original exception; its callers then log
  /// again and wrap it in InvalidOperationException. NotImplementedException is rethrown untouched.
  /// </summary>
  internal static void ExtractMsiFileInfoToGlobals()
  {
    try
    {
      Globals.InitFromMsiFiles(ConstructMsiSearchPath());
    }
    catch (NotImplementedException)
    {
      throw;
    }
    catch (Exception ex)
    {
      ErrorState.PreMsiErrorLevel_3 = -100;
      Logger.Instance.LogErrorMessage("Reading information from the MSI files failed: exception \"{0}\"", ex.Message);
      Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
      throw;
    }
  }

  /// <summary>
  /// Sends a pipe message, then requires an administrator or system operator role and Windows
  /// Installer 4.5 or newer. Either failure makes Main return -2.
  /// </summary>
  private static bool CheckPreconditions()
  {
    PipeCommunication.Instance.SendMessage("1#Checking preconditions ...");

    // Administrator check
    WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
    // Members of either Administrators or System Operators pass. The built-in roles name the same
    // groups as their SIDs (BUILTIN\Administrators, BUILTIN\System Operators); Mono implements
    // only this form of IsInRole.
    if (!principal.IsInRole(WindowsBuiltInRole.Administrator) && !principal.IsInRole(WindowsBuiltInRole.SystemOperator))
    {
      Logger.Instance.LogErrorMessage("Missing administrator privileges!");
      return false;
    }

    // MSI version check: >= 4.5
    MsiVersion msiVersion = Msi.GetMsiVersion();
    // A major version below 4, or 4 with a minor version below 5, is rejected: 3.1 and 4.0 fail,
    // while 4.5 and 5.0 pass.
    if (msiVersion.MajorVersion < 4 || (msiVersion.MajorVersion == 4 && msiVersion.MinorVersion < 5))
    {
      Logger.Instance.LogErrorMessage("Found MSI version \"{0}\". At least version 4.5 is required.", msiVersion.ToString());
      return false;
    }

    return true;
  }

  /// <summary>
  /// The --msisearchpath option wins and is used exactly as given. Otherwise an existing
  /// MsiSearchPath property is reused after Filesystem.EndWithPathSeperator, and with neither the
  /// path is empty. The result is written back to MsiSearchPath, which the GR version check reads.
  /// Exceptions during the lookup are swallowed and keep the value reached so far.
  /// </summary>
  private static string ConstructMsiSearchPath()
  {
    Logger.Instance.LogTraceMessage("Determining the msi search path:");

    string msiSearchPath = string.Empty;

    try
    {
      if (!String.IsNullOrEmpty(MsCmdLineArgs.CmdParams["--msisearchpath"]))
      {
        msiSearchPath = MsCmdLineArgs.CmdParams["--msisearchpath"];
        Logger.Instance.LogTraceMessage("Using MsiSearchPath from the command line: \"{0}\".", msiSearchPath);
      }
      else
      {
        if (Globals.Properties.Contains("MsiSearchPath"))
        {
          msiSearchPath = Globals.Properties.GetProperty("MsiSearchPath");
          msiSearchPath = Filesystem.EndWithPathSeperator(msiSearchPath);
          Logger.Instance.LogTraceMessage("Using search path from the global property \"{0}\": \"{1}\".", "MsiSearchPath", msiSearchPath);
        }
      }
    }
    catch (Exception)
    {}

    Globals.Properties.AddProperty("MsiSearchPath", msiSearchPath);

    Globals.Properties.AddProperty("MsiSearchPath", msiSearchPath);

    Logger.Instance.LogTraceMessage("Final msi search path: \"{0}\".", msiSearchPath);

    return msiSearchPath;
  }



  /// <summary>
  /// Drives one maintenance run for a product code. It restores the saved settings, optionally
  /// activates the installation set, and runs pre-MSI actions. It then calls InstallerFileStore for
  /// modify, repair or uninstall according to the mode flag, runs post-MSI actions, and finally
  /// saves settings or cleans up. Hard failures set PreMsiErrorLevel_3 and throw, while cancels and
  /// failed vital actions set _BsSkipSetupByUser to "1" and return.
  /// </summary>
  private static void DoModifyRepairOrUninstall(string mainProductCode)
  {
    Globals.Properties.AddDefaultProperty("_BsSkipSetupByUser", "0");

    Logger.Instance.LogInfoMessage("Starting maintenance setup \"{0}\".", mainProductCode);
    PipeCommunication.Instance.SendMessage("10#Running maintenance setup ...");

    #region Init/Restore global settings
    try
    {
      // GlobalsInitialized is cleared before the saved settings for this code are loaded. The
      // command-line values below are then laid over them, so they take precedence over the saved
      // ones.
      Globals.GlobalsInitialized = false;
      Globals.LoadGlobalSettings(mainProductCode);

      // override with new entries
      Logger.Instance.LogTraceMessage("MAINTENANCE: Overriding Properties with the CommandLine Properties:");

      // add msi search path if not empty
      string msiSearchPath = MsCmdLineArgs.CmdParams["--msisearchpath"];
      if (!string.IsNullOrEmpty(msiSearchPath))
      {
        Globals.Properties.AddProperty("MsiSearchPath", msiSearchPath);
      }

      string searchPath = MsCmdLineArgs.CmdParams["--searchpath"];
      if (!string.IsNullOrEmpty(searchPath))
      {
        Globals.Properties.AddProperty("SearchPath", searchPath);
      }

      // RunningBootstrapperPath always becomes the current executable's folder, replacing any
      // saved value.
      Globals.Properties.AddProperty("RunningBootstrapperPath", System.Windows.Forms.Application.StartupPath);
    }
    catch (Exception ex)
    {
      // A failure to load or override the saved settings is fatal. The error level is set, and the
      // exception propagates to Main, which reports -9 plus the collected levels.
      ErrorState.PreMsiErrorLevel_3 = -100;
      Logger.Instance.LogErrorMessage("Error reading the saved setup status for product \"{0}\": exception \"{1}\"", mainProductCode, ex.Message);
      throw;
    }
    #endregion

    #region Setup Info
    string setupInfoFile = string.Empty;
    // Install, modify and repair read SetupInfo.xml from --msisearchpath, and uninstall reads it
    // from RunningBootstrapperPath, just set to the executable's folder.
    if (("1" == Globals.Properties.GetProperty("_BsInstall")) || 
        ("1" == Globals.Properties.GetProperty("_BsModify")) || 
        ("1" == Globals.Properties.GetProperty("_BsRepair")))
    {
      setupInfoFile = Path.Combine(MsCmdLineArgs.CmdParams["--msisearchpath"], "SetupInfo.xml");
    }
    else
    {
      setupInfoFile = Path.Combine(Globals.Properties.GetProperty("RunningBootstrapperPath"), "SetupInfo.xml");
    }

    try
    {
      string displayName = Helpers.GetAttributeInfoFromXML(setupInfoFile, "DisplayName");
    }
    catch (Exception ex)
    {
      Logger.Instance.LogWarningMessage("Failed to get DisplayName from SetupInfo.xml. Exception: \"{0}\".", ex.Message);
    }

    // Get SetupKind (Product, Runtime, ...)
    Globals.Properties.AddProperty("_BsSetupKind", "Product");
    // _BsSetupKind is reset to "Product" and replaced by SetupKind when that attribute is present.
    // A read failure only logs a warning and keeps "Product".
    string setupKind = string.Empty;
    try
    {
      setupKind = Helpers.GetAttributeInfoFromXML(setupInfoFile, "SetupKind");
      if (!string.IsNullOrEmpty(setupKind))
      {
        Globals.Properties.AddProperty("_BsSetupKind", setupKind);
      }

    }
    catch (Exception ex)
    {
      Logger.Instance.LogWarningMessage("Failed to get SetupKind from SetupInfo.xml. Exception: \"{0}\".", ex.Message);
    }

    Helpers.GetAttributeInfoFromXML(setupInfoFile, "Subtitle");
    #endregion

    // NOTLASTINSTANCE becomes "1" only when more than one instance exists under the code rewritten
    // by CheckIfProductIsAlreadyInstalledEx.
    Globals.Properties.AddProperty("NOTLASTINSTANCE", "0");
    if (CheckIfProductIsAlreadyInstalledEx(mainProductCode).Count > 1)
    {
      Globals.Properties.AddProperty("NOTLASTINSTANCE", "1");
    }

    if ("1" == Globals.Properties.GetProperty("_BsUninstall"))
    {
      Logger.Instance.LogTraceMessage("PropertyDefaultNames.BsUninstall");

      // For uninstall, the feature selection is changed to uninstall before any action runs.
      Globals.Features.changeNewSelectionStateToUninstall();
    }

    if ("1" == Globals.Properties.GetProperty("_BsModify"))
    {
      Logger.Instance.LogTraceMessage("PropertyDefaultNames.BsModify");

      if (!string.IsNullOrEmpty(MsCmdLineArgs.CmdParams["--load"]))
      {
        Logger.Instance.LogTraceMessage("Processing the configuration file supplied features to be installed.");
        PipeCommunication.Instance.SendMessage("0#Reading configuration file ...");
        // For modify with --load, the file supplies the new feature selection. An invalid file
        // sets -100 and returns before any action runs.
        if (!Globals.Actions.LoadBootStrapperInput(MsCmdLineArgs.CmdParams["--load"]))
        {
          ErrorState.PreMsiErrorLevel_3 = -100;
          Logger.Instance.LogErrorMessage("Configuration file not valid: <{0}>", MsCmdLineArgs.CmdParams["--load"]);
          return;
        }
      }
    }
      

    // Activation runs unless CP_NOACTIVATE is exactly "1". For repair, the
    // Cascaded_InstallationManager resource is installed again first. Every failure in this block
    // is only a warning, so maintenance continues when the installation manager object cannot be
    // created.
    if (Globals.Properties.GetProperty("CP_NOACTIVATE") == null || !Globals.Properties.GetProperty("CP_NOACTIVATE").Equals("1"))
    {
      if ("1" == Globals.Properties.GetProperty("_BsRepair"))
      {
        try
        {
          Logger.Instance.LogTraceMessage("Repairing torneTec Installation Manager");
          string[] globalComponent = { "Cascaded_InstallationManager", "2" };
          GlobalResourcesSetups.InstallGlobalResources(new string[][] { globalComponent }, false);
        }
        catch (Exception ex)
        {
          Logger.Instance.LogWarningMessage("Could not repair torneTec Installation Manager. Reason: {0}", ex.Message);
          Logger.Instance.LogWarningMessage("No torneTec Installation Manager installed?");
          Logger.Instance.LogWarningMessage(ex.StackTrace);
        }
      }

      Logger.Instance.LogTraceMessage("Activating installation.");
      InstallationSetHandler instSetHandler = null;
      try
      {
        instSetHandler = new InstallationSetHandler();
      }
      catch (Exception ex)
      {
        Logger.Instance.LogWarningMessage("Could not create torneTec Installation Manager object. Reason: {0}", ex.Message);
        Logger.Instance.LogWarningMessage("No torneTec Installation Manager installed?");
        Logger.Instance.LogWarningMessage(ex.StackTrace);
      }

      if (instSetHandler != null)
      {
        try
        {
          if (!instSetHandler.ActivateInstallationSet(Globals.Properties.GetProperty("DSTARGETDIR")))
          {
            Logger.Instance.LogWarningMessage("Error while activating setup: <{0}>", Globals.Properties.GetProperty("DSTARGETDIR"));
          }
        }
        catch (Exception ex)
        {
          Logger.Instance.LogWarningMessage("Could not activate set. Reason: {0}", ex.Message);
          Logger.Instance.LogWarningMessage(ex.StackTrace);
        }
      }
    }

    // PreMSI Actions
    Logger.Instance.LogTraceMessage("Start PreMsi Actions");

    PipeCommunication.Instance.SendMessage("1#Running pre msi actions ...");

    // Pre-MSI actions run before any MSI step. A false result, from a cancel or a failed vital
    // action, marks the run as skipped and returns without touching the product.
    bool isActionsSuccessful = Globals.Actions.Execute(ActionExecutePoint.PreMsi);
    Logger.Instance.LogTraceMessage("Finished PreMsi Actions");
    if (!isActionsSuccessful)
    {
      Logger.Instance.LogTraceMessage("The user has canceled the modify setup or an action flagged as vital failed.");
      Globals.Properties.AddDefaultProperty("_BsSkipSetupByUser", "1");
      return;
    }

    if ("1" == Globals.Properties.GetProperty("_BsUninstall"))
    {
      Logger.Instance.LogTraceMessage("PropertyDefaultNames.BsUninstall");
      // For uninstall, the global settings are copied to a temporary location before the MSI
      // uninstall runs.
      Globals.CopyGlobalSettingsToTemp();
    }

    // Need to wait for MSI installer to finish
    if (MsiInProgress.PollIsNoMsiInProgress(1, 60))
    {
      // While an external MSI operation is still running, the method returns after logging,
      // without setting an error level.
      Logger.Instance.LogWarningMessage("An external MSI operation is still in progress. torneTec Setup has timed out.");
      Logger.Instance.LogErrorMessage("An external MSI operation is still in progress. torneTec Setup can't continue.");
      return;
    }

    if ("1" == Globals.Properties.GetProperty("_BsModify"))
    {
      Logger.Instance.LogTraceMessage("PropertyDefaultNames.BsModify");
      try
      {
        // Modify passes an empty bootstrapper path and ignores the returned string, so only an
        // exception counts as failure here, whereas DoInstall also checks the result.
        InstallSelectedFeatures(string.Empty, "torneTec Setup Maintenance");
      }
      catch (Exception ex)
      {
        ErrorState.PreMsiErrorLevel_3 = -100;
        Logger.Instance.LogErrorMessage("Error modify the msi files, exception: \"{0}\".", ex.Message);
        Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
        throw new BootstrapperException("Error modify the msi files!");
      }
    }
    else if ("1" == Globals.Properties.GetProperty("_BsRepair"))
    {
      Logger.Instance.LogTraceMessage("PropertyDefaultNames.BsRepair");

      // Globals Reset
      Globals.Properties.AddProperty("NOTLASTINSTANCE", "0");

      // Repair resets NOTLASTINSTANCE to "0" and restores the connection for MsiSearchPath before
      // repairing.
      string msiSearchPath = Globals.Properties.GetProperty("MsiSearchPath");
      if (!string.IsNullOrEmpty(msiSearchPath))
      {
        Helpers.RestoreConnectionForPath(msiSearchPath);
      }

      try
      {
        InstallerFileStore.RepairInstalledFeatures(mainProductCode, "torneTec Setup Repair");
      }
      catch (Exception ex)
      {
        ErrorState.PreMsiErrorLevel_3 = -100;
        Logger.Instance.LogErrorMessage("Error repairing the installed product, exception: \"{0}\".", ex.Message);
        Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
        throw new BootstrapperException("Error repairing the installed product!");
      }

    }
    else if ("1" == Globals.Properties.GetProperty("_BsUninstall"))
    {
      Logger.Instance.LogTraceMessage("PropertyDefaultNames.BsUninstall");
      // The patch-installer folders are collected before the uninstall runs, and any that still
      // exist are removed afterwards.
      IList<string> patchInstallerDirToDelete = Helpers.GetPatchInstallerUninstallDirectories();
      try
      {
        InstallerFileStore.Uninstall(mainProductCode, "torneTec Setup Uninstall");
      }

      catch (Exception ex)
      {
        ErrorState.PreMsiErrorLevel_3 = -100;
        Logger.Instance.LogErrorMessage("Error uninstalling the msi files. Exception: \"{0}\".", ex.Message);
        Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
        throw new BootstrapperException("Error uninstalling the msi files.");
      }

      //Fallback : Replace PatchInstaller Directory if still exists
      Helpers.RemovePathInstallerFiles(patchInstallerDirToDelete);
    }

    string commonAppDataFolder = Globals.Properties.GetProperty("CommonAppDataFolder");
    // The folder path is built by plain concatenation, so CommonAppDataFolder must end with a
    // separator. For "C:\ProgramData\" and the clean code X, the result is
    // "C:\ProgramData\torneTec\X".
    string commonAppDataDsTargetDir = commonAppDataFolder + "torneTec\\" + Globals.Properties.GetProperty("CLEANMAINPRODUCTCODE");

    Logger.Instance.LogTraceMessage("Start Post MSI Actions");
    PipeCommunication.Instance.SendMessage("0#Running post msi actions ...");
    bool postMsiResult = Globals.Actions.Execute(ActionExecutePoint.PostMsi);
    Logger.Instance.LogTraceMessage("Finished Post MSI Actions");
    
    int extractInstanceDirectory = 990;
    // The 990 message is sent whatever the post-MSI result. A false result marks the run as
    // skipped and returns before saving settings or cleaning up.
    PipeCommunication.Instance.SendMessage(extractInstanceDirectory + "#Post processing setup ...", false, true);
    if (!postMsiResult)
    {
      Logger.Instance.LogTraceMessage("The user has cancelled the maintenance setup or an action flagged as vital failed.");
      Globals.Properties.AddDefaultProperty("_BsSkipSetupByUser", "1");
      return;
    }

    // This expands to the installed bootstrapper folder for MAINPRODUCTCODE under the common
    // program files; only the uninstall branch removes it.
    string setupBootstrapperInTargetDir = VariablePattern.ReplaceVariables("[%CommonProgramFiles]\\torneTec\\Setup\\[MAINPRODUCTCODE]\\Bootstrapper\\");

    if ("1" != Globals.Properties.GetProperty("_BsUninstall"))
    {
      // Modify and repair save their settings here. When license.dsp exists in the product's
      // common data folder, local license storage is also created, and only registry errors are
      // logged.
      Globals.SaveGlobalSettings();
      if (File.Exists(commonAppDataDsTargetDir + "\\license.dsp"))
      {
        try
        {
          RegistryManipulator.CreateLocalLicenseStorage();
        }
        catch (RegistryManipulatorException ex)
        {
          Logger.Instance.LogErrorMessage(ex.Message);
        }
      }
    }
    else if ("1" == Globals.Properties.GetProperty("_BsUninstall"))
    {
      try
      {
        // Uninstall clears the license map and the installation-set registry data. A
        // RegistryManipulatorException sets PostMsiErrorLevel_7 to -1000000, and the cleanup
        // continues.
        RegistryManipulator.RemoveLicenseMap();
        //Cleanup Registry info if no Installation set available anymore
        RegistryManipulator.RemoveInstallationSetRegistryInfo();

      }
      catch (RegistryManipulatorException ex)
      {
        Logger.Instance.LogErrorMessage("Error during cleaning up: {0}", ex.Message);
        ErrorState.PostMsiErrorLevel_7 = -1000000;
      }

      Globals.DeleteTemporaryGlobalSettings();

      // Remove DSTOOLSDIR, but only if it contains the product code
      string toolsDir = Globals.Properties.GetProperty("DSTOOLSDIR");
      // DSTOOLSDIR is deleted only when it expands to an existing folder whose path contains the
      // product code: "C:\Tools\{code}" is removed, while "C:\Tools" is kept. A failed delete only
      // logs a warning.
      if (!string.IsNullOrEmpty(toolsDir))
      {
        string expToolsDir = VariablePattern.ReplaceVariables(toolsDir);
        if (Directory.Exists(expToolsDir)
            && expToolsDir.Contains(mainProductCode))
        {
          DirectoryInfo dsToolsDirInfo = new DirectoryInfo(expToolsDir);
          Logger.Instance.LogTraceMessage("Deleting directory <{0}>", expToolsDir);
          try
          {
            Filesystem.DeleteDirectory(dsToolsDirInfo);
          }
          catch (Exception ex)
          {
            Logger.Instance.LogWarningMessage("Deleting directory <" + expToolsDir + "> failed! Reason: " + ex.Message);
          }
        }
      }

      if (Directory.Exists(setupBootstrapperInTargetDir))
      {
        Helpers.ClearUpBootStrapperDir(setupBootstrapperInTargetDir);
      }

      if (Directory.Exists(commonAppDataDsTargetDir))
      {
        Helpers.ClearUpInitialConfigDir(commonAppDataDsTargetDir);
      }
    }

    if ("1" == Globals.Properties.GetProperty("_BsModify"))
    {
      Globals.SaveGlobalSettings();
    }

    if ("1" == Globals.Properties.GetProperty("_BsUninstall"))
    {
      // After uninstall, the target folder is handled unless CP_KEEPTARGETDIR is "true". A folder
      // with no files at any depth is deleted, with one retry. A folder that still holds files is
      // zipped into a backup folder and then removed.
      if (Globals.Properties.GetProperty("CP_KEEPTARGETDIR") == null || !Globals.Properties.GetProperty("CP_KEEPTARGETDIR").Equals("true"))
      {
        string installationDir = Globals.Properties.GetProperty("DSTARGETDIR");
        Logger.Instance.LogTraceMessage("Check if installation directory still exists after uninstall.");
        if (Directory.Exists(installationDir))
        {
          if (Directory.GetFiles(installationDir, "*", SearchOption.AllDirectories).Length == 0)
          {
            Logger.Instance.LogTraceMessage("Installation directory still exists after uninstall, but contains no files: <" + installationDir + ">");
            Logger.Instance.LogTraceMessage("Delete installation directory: <" + installationDir + ">");
            try
            {
              Directory.Delete(installationDir, true);
            }
            catch (Exception)
            {
              Logger.Instance.LogTraceMessage("Could not delete installation directory.");
            }

            try
            {
              if (Directory.Exists(installationDir))
              {
                Directory.Delete(installationDir, true);
              }
            }
            catch (Exception ex)
            {
              Logger.Instance.LogWarningMessage("Still could not delete installation directory. Reason: " + ex.Message);
              Logger.Instance.LogWarningMessage(ex.StackTrace ?? "");
            }
          }
          else
          {
            Logger.Instance.LogTraceMessage("Installation directory still exists after uninstall: <" + installationDir + ">");
            // For "C:\App" the backup goes to
            // "C:\App_UninstalledButNotEmpty\App_<yyyy-MM-dd_HH-mm-ss>.zip". Repeated uninstalls
            // add further zip files to the same folder.
            string backupDirectory = installationDir + "_UninstalledButNotEmpty";
            string fileName = string.Empty;
            try
            {
              PipeCommunication.Instance.SendMessage((Progress.CurrentOverAllProgress + 10) + "#Backing up installation directory ...");
              DirectoryInfo dir = new DirectoryInfo(installationDir);
              string dateStamp = String.Format("{0:yyyy-MM-dd_HH-mm-ss}", System.DateTime.Now);
              fileName = Path.Combine(backupDirectory, dir.Name + "_" + dateStamp + ".zip");
              
              if (!Directory.Exists(backupDirectory))
              {
                Directory.CreateDirectory(backupDirectory);
              }

              //dll needed! "System.IO.Compression" for running in GUI mode == NET_Framework 4.5+
              Logger.Instance.LogTraceMessage("Compressing files to: <" + fileName + ">");
              // CreateFromDirectory throws when the zip already exists or a file cannot be read.
              // Any failure skips the info file, the record and the deletion, so the installation
              // folder stays in place.
              System.IO.Compression.ZipFile.CreateFromDirectory(installationDir, fileName);

              string userInfoFile = Path.Combine(backupDirectory, "Info.txt");
              try
              {
                // Info.txt is written only once per backup folder, and only after a zip exists;
                // failures here only warn.
                if (System.IO.File.Exists(fileName) && !System.IO.File.Exists(userInfoFile))
                {
                  StringBuilder sb = new StringBuilder();
                  sb.AppendLine(String.Format(Properties.Resources.Bootstrapper_DoModifyRepairOrUninstall_Information_file____0__, userInfoFile));
                  sb.AppendLine();
                  sb.AppendLine(Properties.Resources.Bootstrapper_DoModifyRepairOrUninstall_Information_file____2);
                  sb.AppendLine(String.Format(Properties.Resources.Bootstrapper_DoModifyRepairOrUninstall_Information_file____3, backupDirectory));
                  sb.AppendLine(Properties.Resources.Bootstrapper_DoModifyRepairOrUninstall_Information_file____4);
                  sb.AppendLine(Properties.Resources.Bootstrapper_DoModifyRepairOrUninstall_Information_file____5);
                  System.IO.File.AppendAllText(userInfoFile, sb.ToString() + Environment.NewLine, Encoding.UTF8);
                }
              }
              catch (Exception ex)
              {
                Logger.Instance.LogWarningMessage(@"Could not write user info file: " + userInfoFile + ". Reason: " + ex.Message);
              }

              try
              {
                DirectoryInfo tempDirInfo = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "torneTecMasterSetup"));
                if (!tempDirInfo.Exists)
                {
                  tempDirInfo.Create();
                }
                // Each backup folder is appended as a new line to BackupFolder.txt in the temp
                // folder torneTecMasterSetup, which is created if missing.
                File.AppendAllText(Path.Combine(tempDirInfo.FullName, "BackupFolder.txt"), backupDirectory + Environment.NewLine, Encoding.UTF8);
              }
              catch (Exception ex)
              {
                Logger.Instance.LogWarningMessage("Could not write BackupFolder.txt after uninstall. Reason: " + ex.Message);
                Logger.Instance.LogWarningMessage(ex.StackTrace ?? "");
              }

              try
              {
                Logger.Instance.LogTraceMessage("Clearing up installation directory: <" + dir.FullName + ">");
                // The installation folder is removed only after the zip, info file and record
                // steps. A failure here only warns, leaving both the backup and the original.
                Filesystem.DeleteDirectoryRecursive(dir);
              }
              catch (Exception ex)
              {
                Logger.Instance.LogWarningMessage("Could not remove old installation directory after uninstall. Reason: " + ex.Message);
                Logger.Instance.LogWarningMessage(ex.StackTrace ?? "");
              }
            }
            catch (Exception ex)
            {
              Logger.Instance.LogErrorMessage("Could not backup old installation directory <" + installationDir + "> after uninstall. Reason: " + ex.Message);
              Logger.Instance.LogErrorMessage(ex.StackTrace ?? "");
              // A failed backup sets PostMsiErrorLevel_7 to -1000000 and deletes a partial zip.
              // The non-recursive Delete then removes the backup folder only if it is empty;
              // otherwise it throws and is ignored.
              ErrorState.PostMsiErrorLevel_7 = -1000000;

              if (!string.IsNullOrEmpty(fileName))
              {
                try
                {
                  if (File.Exists(fileName))
                  {
                    Logger.Instance.LogErrorMessage("Deleting backup file <" + fileName + "> because backup was incomplete!");
                    Logger.Instance.LogErrorMessage("Please create a backup of <" + installationDir + "> manually if you need data from this installation directory later!");
                    File.Delete(fileName);
                    // Delete directory ignoring not empty exception...
                    try
                    {
                      Directory.Delete(backupDirectory, false);
                    }
                    catch (Exception)
                    {
                      // ignore
                    }
                  }
                }
                catch (Exception ex1)
                {
                  Logger.Instance.LogErrorMessage("Could delete incomplete backup file. Reason: " + ex1.Message);
                }
              }
            }
          }
        }
      }
    }

    // Copy new SetupInfo.xml. We have to overwrite the SetupInfo.xml of the already installed tool!
    if ("1" != Globals.Properties.GetProperty("_BsUninstall"))
    {
      // For modify and repair, SetupInfo.xml and programs.txt from MsiSearchPath replace the
      // copies in InstalledBootstrapperPath. A read-only old file is made writable before it is
      // deleted, and every failure is ignored without logging.
      string installedSetupInfoPathName = Path.Combine(Globals.Properties.GetProperty("InstalledBootstrapperPath"), "SetupInfo.xml");
      string newSetupInfoPathName = Globals.Properties.GetProperty("MsiSearchPath");
      newSetupInfoPathName = Path.Combine(newSetupInfoPathName, "SetupInfo.xml");
      if (File.Exists(newSetupInfoPathName))
      {
        Logger.Instance.LogInfoMessage("Prepare to copy \"{0}\" to \"{1}\"", newSetupInfoPathName, installedSetupInfoPathName);

        FileInfo previousFile = new FileInfo(installedSetupInfoPathName);
        if (previousFile.Exists)
        {
          try
          {
            Logger.Instance.LogInfoMessage("Remove previous \"{0}\"", installedSetupInfoPathName);
            previousFile.IsReadOnly = false;
            previousFile.Delete();
            previousFile.Refresh();
          }
          catch (Exception)
          {}
        }

        try
        {
          FileInfo newFile = new FileInfo(newSetupInfoPathName);
          Logger.Instance.LogInfoMessage("Copy new \"{0}\" to \"{1}\"", newSetupInfoPathName, installedSetupInfoPathName);
          newFile.CopyTo(installedSetupInfoPathName, true);
        }
        catch (Exception)
        {}
      }
    }

    // Copy new programs.txt. We have to overwrite the programs.txt of the already installed tool!
    if ("1" != Globals.Properties.GetProperty("_BsUninstall"))
    {
      string installedProgramsFilePathName = Path.Combine(Globals.Properties.GetProperty("InstalledBootstrapperPath"), "programs.txt");
      string newProgramsFilePathName = Globals.Properties.GetProperty("MsiSearchPath");
      newProgramsFilePathName = Path.Combine(newProgramsFilePathName, "programs.txt");
      if (File.Exists(newProgramsFilePathName))
      {
        Logger.Instance.LogInfoMessage("Prepare to copy \"{0}\" to \"{1}\"", newProgramsFilePathName, installedProgramsFilePathName);

        FileInfo previousFile = new FileInfo(installedProgramsFilePathName);
        if (previousFile.Exists)
        {
          try
          {
            Logger.Instance.LogInfoMessage("Remove previous \"{0}\"", installedProgramsFilePathName);
            previousFile.IsReadOnly = false;
            previousFile.Delete();
            previousFile.Refresh();
          }
          catch (Exception)
          {
          }
        }

        try
        {
          FileInfo newFile = new FileInfo(newProgramsFilePathName);
          Logger.Instance.LogInfoMessage("Copy new \"{0}\" to \"{1}\"", newProgramsFilePathName, installedProgramsFilePathName);
          newFile.CopyTo(installedProgramsFilePathName, true);
        }
        catch (Exception)
        {
        }
      }
    }

    Logger.Instance.LogTraceMessage("Finished maintenance setup.");
  }

  /// <summary>
  /// Installs a new instance: it loads the MSI info, sets the install flags, picks features from
  /// --load or selects all, runs pre-MSI actions, prepares the common data folder, installs, saves
  /// settings and runs post-MSI actions. When post-MSI actions fail, it rolls back by running
  /// DoModifyRepairOrUninstall as an uninstall. Success ends with the HelpDesk shortcut and fresh
  /// copies of SetupInfo.xml and programs.txt.
  /// </summary>
  private static void DoInstall()
  {
    Globals.Properties.AddDefaultProperty("_BsSkipSetupByUser", "0");

    Logger.Instance.LogTraceMessage("Starting install");
    PipeCommunication.Instance.SendMessage("10#Starting installation ...");

    Logger.Instance.LogTraceMessage("Read the MSI files:");
    try
    {
      ExtractMsiFileInfoToGlobals();
    }
    catch (NotImplementedException)
    {
      throw;
    }
    catch (Exception ex)
    {
      ErrorState.PreMsiErrorLevel_3 = -100;
      Logger.Instance.LogErrorMessage("The info from the MSI files could no be read. Exception: \"{0}\".", ex.Message);
      Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
      throw new InvalidOperationException("The info from the MSI files could no be read.", ex);
    }

    // The mode flags are set so that later code, including the history log, sees an install.
    Globals.Properties.AddProperty("_BsInstall", "1");
    Globals.Properties.DeleteProperty("_BsModify");
    Globals.Properties.DeleteProperty("_BsRepair");
    Globals.Properties.DeleteProperty("_BsUninstall");
    Globals.Properties.AddProperty("_BsSavedTreeState", "0");
    Globals.Properties.AddProperty("_BsTreeStateAll", "0");
    Globals.Properties.AddProperty("_BsTreeStateCustom", "1");
    Globals.Properties.AddProperty("_BsSavedTreeState", "0");

    // InstalledBootstrapperPath expands to a Bootstrapper folder named after MAINPRODUCTCODE under
    // the common program files, so it depends on the MSI read above having set that property.
    Globals.Properties.AddProperty("InstalledBootstrapperPath", VariablePattern.ReplaceVariables("[%CommonProgramFiles]\\torneTec\\Setup\\[MAINPRODUCTCODE]\\Bootstrapper\\"));
    Globals.Properties.AddProperty("INSTANCE", Helpers.GetDSActualInstanceName());

    if (!string.IsNullOrEmpty(MsCmdLineArgs.CmdParams["--load"]))
    {
      Logger.Instance.LogTraceMessage("Processing the configuration file supplied features to be installed.");
      PipeCommunication.Instance.SendMessage("0#Reading configuration file ...");
      // An invalid --load file sets -100 and returns before pre-MSI actions. Without --load, every
      // feature is preselected.
      if (!Globals.Actions.LoadBootStrapperInput(MsCmdLineArgs.CmdParams["--load"]))
      {
        ErrorState.PreMsiErrorLevel_3 = -100;
        Logger.Instance.LogErrorMessage("Configuration file not valid: <" + MsCmdLineArgs.CmdParams["--load"] + ">");
        return;
      }
    }
    else
    {
      Logger.Instance.LogTraceMessage("No specific features requested, pre selecting all.");
      Datastores.KeyStore2.SelectAllFeatures();
    }

    Logger.Instance.LogTraceMessage("Finished processing the command line supplied features to be installed in the global feature store:");
    
    string setupInfoFilePath;
    if (("1" == Globals.Properties.GetProperty("_BsInstall")) ||
        ("1" == Globals.Properties.GetProperty("_BsModify")) ||
        ("1" == Globals.Properties.GetProperty("_BsRepair")))
    {
      setupInfoFilePath = Path.Combine(MsCmdLineArgs.CmdParams["--msisearchpath"], "SetupInfo.xml");
    }
    else
    {
      setupInfoFilePath = Path.Combine(Globals.Properties.GetProperty("RunningBootstrapperPath"), "SetupInfo.xml");
    }

    try
    {
      Helpers.GetAttributeInfoFromXML(setupInfoFilePath, "DisplayName");

      // MsiPlatform defaults to "x86" when the attribute is empty. If SetupInfo.xml cannot be read
      // at all, the exception is only a warning, and MsiPlatform is not set here.
      string msiPlatform = Helpers.GetAttributeInfoFromXML(setupInfoFilePath, "MsiPlatform");
      if (string.IsNullOrEmpty(msiPlatform))
      {
        msiPlatform = "x86";
      }
      Globals.Properties.AddProperty("MsiPlatform", msiPlatform);
    }
    catch (Exception ex)
    {
      Logger.Instance.LogWarningMessage("Cannot get information from SetupInfo.xml. Exception: \"{0}\".", ex.Message);
    }

    // Run PreMSI Actions
    PipeCommunication.Instance.SendMessage("1#Running pre msi actions ...");
    // A cancelled or failed pre-MSI stage leaves the product untouched and marks the run as
    // skipped.
    if (!Globals.Actions.Execute(ActionExecutePoint.PreMsi))
    {
      Logger.Instance.LogTraceMessage("The user has canceled the installation or an action flagged as vital failed.");
      Globals.Properties.AddDefaultProperty("_BsSkipSetupByUser", "1");
      return;
    }

    string commonAppDataFolder = Globals.Properties.GetProperty("CommonAppDataFolder");
    string commonAppDataDsTargetDir = commonAppDataFolder + "torneTec\\" + Globals.Properties.GetProperty("CLEANMAINPRODUCTCODE");

    // The per-product common data folder is created when missing, and in both cases it gets modify
    // permission for everyone.
    DirectoryInfo dirInfo = new DirectoryInfo(commonAppDataDsTargetDir);
    if (!dirInfo.Exists)
    {
      Logger.Instance.LogTraceMessage("Creating Directory: {0}", commonAppDataDsTargetDir);
      dirInfo.Create();
    }
    else
    {
      Logger.Instance.LogTraceMessage("Directory: {0} already exists.", commonAppDataDsTargetDir);
    }

    //Hack, InitialConfig directory always! has to be writeable by low right user: Pivotal 97265132
    Filesystem.SetFolderPermissionsEveryoneModify(dirInfo.FullName);

    // Install
    if (MsiInProgress.PollIsNoMsiInProgress(1, 60))
    {
      Logger.Instance.LogWarningMessage("An external MSI operation is still in progress. torneTec Setup has timed out.");
      Logger.Instance.LogErrorMessage("An external MSI operation is still in progress. torneTec Setup can't continue.");
      return; //no rollback, pre-installation
    }

    // Pivotal 96997562: Overall Process aborts during Installation: processing msi files: process a valid setup! and (not rolled back): Ändern/ Reparieren
    string installResult = null;
    try
    {
      // Install passes Globals.InstalledBootstrapperPathName as the bootstrapper path. An
      // exception is only logged here; the empty result then takes the failure branch below.
      installResult = InstallSelectedFeatures(Globals.InstalledBootstrapperPathName, "torneTec Setup Install");
    }
    catch (Exception ex)
    {
      ErrorState.PreMsiErrorLevel_3 = -100;
      Logger.Instance.LogErrorMessage("Error installing the msi files. Exception: \"{0}\".", ex.Message);
      Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
    }
    // A null or empty result counts as failure, including after a caught exception; it sets the
    // PreMsi error level (-100).
    if (string.IsNullOrEmpty(installResult))
    {
      ErrorState.PreMsiErrorLevel_3 = -100;
      Logger.Instance.LogErrorMessage("Error installing the msi files. Can't continue.");
      return;
    }

    // Settings are saved before the post-MSI actions run. The rollback path below begins with
    // Globals.LoadGlobalSettings for the product code.
    Globals.SaveGlobalSettings();

    PipeCommunication.Instance.SendMessage("0#Running post msi actions ...");
    bool postMsiResult = Globals.Actions.Execute(ActionExecutePoint.PostMsi);

    Logger.Instance.LogTraceMessage("Finished Post MSI Actions");

    int test = 990;
    PipeCommunication.Instance.SendMessage(test + "#Post processing setup ...");

    if (!postMsiResult)
    {
      Logger.Instance.LogTraceMessage("The user has canceled the installation or an action flagged as vital failed.");
      Globals.Properties.AddDefaultProperty("_BsSkipSetupByUser", "1");

      // Rollback sets _BsRollback, switches the mode from install to uninstall and runs the full
      // uninstall path for MAINPRODUCTCODE. Without that property, a BootstrapperException is
      // thrown instead.
      string productCode = Globals.Properties.GetProperty("MAINPRODUCTCODE");
      if (productCode == null)
      {
        ErrorState.PreMsiErrorLevel_3 = -100;
        Logger.Instance.LogErrorMessage("No {0} property found. Can't rollback/uninstall.", "MAINPRODUCTCODE");
        throw new BootstrapperException("No MAINPRODUCTCODE property found. Can't rollback/uninstall.");
      }

      Globals.Properties.AddProperty("_BsRollback", "1");
      Globals.Properties.DeleteProperty("_BsInstall");
      Globals.Properties.AddProperty("_BsUninstall", "1");
      DoModifyRepairOrUninstall(productCode);
      return;
    }

    //If Everything went fine, Helpdesk icon in Startmenue needs to be created and default files in application data and ProgramData should be copied:
    Globals.SaveGlobalSettings();

    // The HelpDesk shortcut is only created when the executable was installed.
    string exeTargetName = Path.Combine(Globals.Properties.GetProperty("DSDOKUTARGET"), "torneTecHelpDesk.exe");
    // The shortcut carries the release version in its description and is saved as
    // torneTecHelpDesk.lnk in HELPDESKPROGRAMFOLDER.
    if (new FileInfo(exeTargetName).Exists)
    {
      ShellLink myShellLink = new ShellLink();
      myShellLink.Target = exeTargetName;
      myShellLink.Description = "torneTec HelpDesk " + Globals.Properties.GetProperty("RELEASEVERSION");
      myShellLink.DisplayMode = ShellLink.LinkDisplayMode.edmNormal;
      string linkFileName = Path.Combine(Globals.Properties.GetProperty("HELPDESKPROGRAMFOLDER"), "torneTecHelpDesk.lnk");
      myShellLink.Save(linkFileName);
    }

    // Copy new SetupInfo.xml. We have to overwrite the SetupInfo.xml of the already installed tool!
    string installedSetupInfoPathName = Path.Combine(Globals.Properties.GetProperty("InstalledBootstrapperPath"), "SetupInfo.xml");
    // These are the same copy steps as at the end of DoModifyRepairOrUninstall, run here after
    // every successful install; failures are ignored without logging.
    string newSetupInfoPathName = Globals.Properties.GetProperty("MsiSearchPath");
    newSetupInfoPathName = Path.Combine(newSetupInfoPathName, "SetupInfo.xml");
    if (File.Exists(newSetupInfoPathName))
    {
      Logger.Instance.LogInfoMessage("Prepare to copy \"{0}\" to \"{1}\"", newSetupInfoPathName, installedSetupInfoPathName);

      FileInfo previousFile = new FileInfo(installedSetupInfoPathName);
      if (previousFile.Exists)
      {
        try
        {
          Logger.Instance.LogInfoMessage("Remove previous \"{0}\"", installedSetupInfoPathName);
          previousFile.IsReadOnly = false;
          previousFile.Delete();
          previousFile.Refresh();
        }
        catch (Exception)
        {
        }
      }

      try
      {
        FileInfo newFile = new FileInfo(newSetupInfoPathName);
        Logger.Instance.LogInfoMessage("Copy new \"{0}\" to \"{1}\"", newSetupInfoPathName, installedSetupInfoPathName);
        newFile.CopyTo(installedSetupInfoPathName, true);
      }
      catch (Exception)
      {
      }
    }

    // Copy new programs.txt. We have to overwrite the programs.txt of the already installed tool!
    string installedProgramsFilePathName = Path.Combine(Globals.Properties.GetProperty("InstalledBootstrapperPath"), "programs.txt");
    string newProgramsFilePathName = Globals.Properties.GetProperty("MsiSearchPath");
    newProgramsFilePathName = Path.Combine(newProgramsFilePathName, "programs.txt");
    if (File.Exists(newProgramsFilePathName))
    {
      Logger.Instance.LogInfoMessage("Prepare to copy \"{0}\" to \"{1}\"", newProgramsFilePathName, installedProgramsFilePathName);

      FileInfo previousFile = new FileInfo(installedProgramsFilePathName);
      if (previousFile.Exists)
      {
        try
        {
          Logger.Instance.LogInfoMessage("Remove previous \"{0}\"", installedProgramsFilePathName);
          previousFile.IsReadOnly = false;
          previousFile.Delete();
          previousFile.Refresh();
        }
        catch (Exception)
        {
        }
      }

      try
      {
        FileInfo newFile = new FileInfo(newProgramsFilePathName);
        Logger.Instance.LogInfoMessage("Copy new \"{0}\" to \"{1}\"", newProgramsFilePathName, installedProgramsFilePathName);
        newFile.CopyTo(installedProgramsFilePathName, true);
      }
      catch (Exception)
      {
      }
    }

    Logger.Instance.LogTraceMessage("Finished install");
  }

  /// <summary>
  /// Normalizes MAINPRODUCTCODE to an upper-case braced GUID, then calls InstallerFileStore.Install
  /// with the non-bootstrapper properties and the selected package GUIDs and returns its result
  /// string unchanged. A code that is missing or not a GUID sets PreMsiErrorLevel_3 to -100 and
  /// throws InvalidOperationException.
  /// </summary>
  private static string InstallSelectedFeatures(string bootstrapperPathName, string msiTransactionName)
  {
    Logger.Instance.LogTraceMessage("Install selected features...");
    PipeCommunication.Instance.SendMessage("0#Installing selected features ...");

    string mainProductCode = Globals.Properties.GetProperty("MAINPRODUCTCODE");

    Logger.Instance.LogTraceMessage("Original main product code: \"{0}\".", mainProductCode);
    Guid mainProductCodeReadAsGuid = Guid.Empty;
    try
    {
      mainProductCodeReadAsGuid = new Guid(mainProductCode);
      // Format "B" adds braces and hyphens, and ToUpper raises the case:
      // "0f8fad5b-d9cb-469f-a165-70867728950e" becomes "{0F8FAD5B-D9CB-469F-A165-70867728950E}". A
      // null or malformed code throws in the Guid constructor and ends in the catch.
      mainProductCode = mainProductCodeReadAsGuid.ToString("B").ToUpper();
      Logger.Instance.LogTraceMessage("Normalized main product code: \"{0}\".", mainProductCode);
    }
    catch (Exception ex)
    {
      ErrorState.PreMsiErrorLevel_3 = -100;
      Logger.Instance.LogErrorMessage("The main product code property is not a valid Guid. Exception: \"{0}\".", ex.Message);
      Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
      mainProductCode = String.Empty;
    }

    if (string.IsNullOrEmpty(mainProductCode))
    {
      ErrorState.PreMsiErrorLevel_3 = -100;
      Logger.Instance.LogErrorMessage("Missing valid main product code in the global properties.");
      throw new InvalidOperationException("Missing main product code in the global properties.");
    }

    PipeCommunication.Instance.SendMessage("0#Processing MSI file ...");
    string guidsInstallationResult = InstallerFileStore.Install(mainProductCode, msiTransactionName,
                                                                Globals.Properties.NonBootstrapperProperties, Globals.Features.SelectedPackageGuids, bootstrapperPathName);

    // Package names are logged only after InstallerFileStore.Install has returned, and
    // GetPackageByGuid must find every selected GUID in the package tree.
    ICollection<Guid> gov = Globals.Features.SelectedPackageGuids;
    Logger.Instance.LogTraceMessage("Packages to be installed start");
    foreach (Guid g in gov)
    {
      Logger.Instance.LogTraceMessage(Globals.Features.PackageTree.GetPackageByGuid(g).Name);
    }
    Logger.Instance.LogTraceMessage("Packages to be installed end");
 
    Logger.Instance.LogTraceMessage("Finished: Install selected features.");
    return guidsInstallationResult;
  }
}
