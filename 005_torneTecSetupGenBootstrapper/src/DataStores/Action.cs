/*
 * Runs one configured external helper program for a bootstrapper action and turns its standard
 * output into property, feature and error commands. Execute resolves the executable name, picks
 * the true or false argument set from the action's condition, finds the file on the --searchpath
 * option and hands it to ExecuteCommand. ExecuteCommand starts the process with a rebuilt
 * environment and collects both output streams. ActionIO.InterpretCommandOutput then parses the
 * collected standard output. Failures set the shared execute error level to -1000, and vital
 * actions stop the install by throwing ActionExecutionException.
 */
namespace torneTec.SetupGen.Bootstrapper.DataStores {

  using System;
  using System.Diagnostics;
  using System.Text;
  using System.IO;
  using Tornetec.SetupGen.Logging;
  using DataStores.Exceptions;
  using torneTec.SetupGen.Bootstrapper.ErrorStates;
  using torneTec.SetupGen.Bootstrapper.CommandLineOptions;
  using Resources = UserInterface.Forms.Resources;
  using torneTec.SetupGen.Helpers;

  using torneTec.SetupGen.Helpers.Communication;
  using torneTec.SetupGen.Helpers.Progress;
  using System.Collections;
  using Interfaces;
  
  /// <summary>
  /// Adds execution to the configured action data of SetupGenDB.BSAction; Name, Executable,
  /// QueryValue, IsUI, IsVital and the argument strings come from that base.
  /// </summary>
  public class Action : SetupGenDB.BSAction, IAction {

    /// <summary>
    /// Returns true when the action ran or was skipped without an error command, and false when the
    /// helper printed an Error line; validActionResultString holds the recognised command lines up
    /// to the first unrecognised one.
    /// </summary>
    public bool Execute(out string validActionResultString) {

      // UI actions cannot run here, so the error level is set and the exception is thrown before
      // anything is started.
      if (IsUI) {
        ErrorState.ExecuteErrorLevel_4 = -1000;
        Logger.Instance.LogErrorMessage(string.Format(Resources.Resources.Msg_ErrorUIAction, Name));
        throw new ActionExecutionException(string.Format(Resources.Resources.Msg_ErrorUIAction, this.Name));
      }

      Logger.Instance.LogTraceMessage("........................................................................................................");
      Logger.Instance.LogTraceMessage("Processing bootstrapper action (external) name: \"{0}\", executable: \"{1}\" .", Name, Executable);
      Logger.Instance.LogTraceMessage("........................................................................................................");

      // The progress message is the overall progress plus 10, a hash and the text; at an overall
      // progress of 40 this is "50#Processing <name> ...".
      PipeCommunication.Instance.SendMessage(string.Format("{0}{1}Processing {2} ...", Progress.CurrentOverAllProgress + 10, "#", base.Name), false, false);
      FileInfo exeFile = null;

      // After variable replacement, the Executable string is the file name searched for below; it
      // is not part of the arguments.
      string originalCmdlineParameters = VariablePattern.ReplaceVariables(this.Executable);
      string cmdlineParameters; //command line parameters with replaced variables

      //solve condition
      if (VariablePattern.EvaluateCondition(this.QueryValue)) {
        // A true condition skips the action only when the true arguments are empty and false
        // arguments exist; if both are empty, the program still runs with no arguments.
        if (this.TrueActionArguments.Length == 0 && this.FalseActionArguments.Length != 0) {
          Logger.Instance.LogTraceMessage("Condition evaluated true and no true arguments: \"{0}\", but false arguments supplied: will not be executed.",this.Name);
          validActionResultString = string.Empty;
          return true;
        }
        //true arguments
        cmdlineParameters = VariablePattern.ReplaceVariables(this.TrueActionArguments);
        Logger.Instance.LogTraceMessage("Condition evaluated true: \"{0}\". Arguments = \"{1}\"",this.Name,cmdlineParameters);
      } else {
        // A false condition needs false arguments to run; a skip counts as success and returns no
        // result lines.
        if (this.FalseActionArguments.Length == 0) {
          Logger.Instance.LogTraceMessage("Condition evaluated false: \"{0}\", but no arguments supplied: will not be executed.", this.Name);
          validActionResultString = string.Empty;
          return true;
        }
        //false arguments
        cmdlineParameters = VariablePattern.ReplaceVariables(this.FalseActionArguments);
        Logger.Instance.LogTraceMessage("Condition evaluated false: \"{0}\". Arguments = \"{1}\"",this.Name, cmdlineParameters);
      }

      //find the file
      exeFile = Filesystem.FindFile(originalCmdlineParameters, MsCmdLineArgs.CmdParams["--searchpath"]);
      // Not finding the executable on the search path is fatal for every action, vital or not.
      if (exeFile == null) {
        ErrorState.ExecuteErrorLevel_4 = -1000;
        Logger.Instance.LogErrorMessage("Can't find executable {0} ({1}).", this.Executable, originalCmdlineParameters);
        throw new ActionExecutionException("Executable "+this.Executable+ " (" + originalCmdlineParameters+ ") could not be found.");
      }

      //Execute the file
      string output;
      // A vital non-zero exit leaves this call through ActionExecutionException; otherwise the
      // captured standard output is parsed, whatever the exit code was.
      ExecuteCommand(exeFile, cmdlineParameters, out output);

      //interpret the output.
      string shortError, longError;
      // Empty output yields no result lines and no error.
      if (!string.IsNullOrEmpty(output)) {
        ActionIO.InterpretCommandOutput(output, out validActionResultString, out shortError, out longError);
      } else {
        validActionResultString = string.Empty;
        shortError = string.Empty;
        longError = string.Empty;
      }
      // Only the short error decides failure, and the long one is just logged with it; non-vital
      // actions also return false here but leave the error level unchanged.
      if (!string.IsNullOrEmpty(shortError)) {
        Logger.Instance.LogTraceMessage("Command raised the following error: \"{0}\"",shortError);
        if (!string.IsNullOrEmpty(longError)) {
          Logger.Instance.LogTraceMessage("Command returned the long error message: \"{0}\"", longError);
        }
        if (this.IsVital) {
          ErrorState.ExecuteErrorLevel_4 = -1000;
          Logger.Instance.LogErrorMessage("Command is marked as vital. Can't continue.");
        }
        
        return false;
      }

      Logger.Instance.LogTraceMessage("Finished processing bootstrapper action name: \"{0}\", executable: \"{1}\" .", Name, Executable);
      return true;
    }

    /// <summary>
    /// Used to start an external bootstrapper action call
    /// </summary>
    private bool ExecuteCommand(FileInfo execFile, string cmdlineParameters, out string output) {
      Logger.Instance.LogTraceMessage("Executing BootstrapperAction \"{0}\": command \"{1}\" with parameters \"{2}\".",this.Name,execFile.FullName,cmdlineParameters);

      // The path extension registry value is set for the run and removed again in the finally
      // block, even when starting or waiting for the process fails.
      Helpers.SetPathExtensionRegistryValue();

      StringBuilder collectedOutput = new StringBuilder();
      StringBuilder collectedErrorOutput = new StringBuilder();

      // Snapshot of the current process environment, written back variable by variable in the
      // finally block.
      IDictionary oldEnvironment = Environment.GetEnvironmentVariables();

      // Starts at 0 so that a normal exit overwrites it; exceptions and a successful kill set it
      // to -1.
      int exitCode = 0;

      Process process = null;
      try {
        process = new Process();
        process.StartInfo.FileName = execFile.FullName;
        process.StartInfo.Arguments = cmdlineParameters;

        Logger.Instance.LogTraceMessage("Original environment:");
        foreach (DictionaryEntry e in process.StartInfo.EnvironmentVariables) {
          Logger.Instance.LogTraceMessage("Name: \"{0}\", Value: \"{1}\"", e.Key, e.Value);
        }

        // The inherited environment is replaced: machine variables are copied first, then process
        // variables are added or overwrite them, so when PATH is in both the process value wins.
        process.StartInfo.EnvironmentVariables.Clear();

        var m = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.Machine);
        var p = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.Process);
        foreach (DictionaryEntry e in m) {
          process.StartInfo.EnvironmentVariables.Add((string)e.Key, (string)e.Value);
        }
        foreach (DictionaryEntry e in p) {
          if (!process.StartInfo.EnvironmentVariables.ContainsKey((string)e.Key)) {
            process.StartInfo.EnvironmentVariables.Add((string)e.Key, (string)e.Value);
          } else {
            process.StartInfo.EnvironmentVariables[(string)e.Key] = (string)e.Value;
          }
        }

        Logger.Instance.LogTraceMessage("New environment:");
        foreach (DictionaryEntry e in process.StartInfo.EnvironmentVariables) {
          Logger.Instance.LogTraceMessage("Name: \"{0}\", Value: \"{1}\"", e.Key, e.Value);
        }


        // Redirection requires shell execution to be off, and both streams are read asynchronously
        // so neither pipe fills up and stalls the child.
        process.StartInfo.CreateNoWindow = true;
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.RedirectStandardOutput = true;
        process.StartInfo.RedirectStandardError = true;

        process.EnableRaisingEvents = true;
        // Empty lines and the null that marks the end of the stream are dropped, and each kept
        // line gets a newline, so the collected output never holds blank lines.
        process.OutputDataReceived += new DataReceivedEventHandler((ob, args) => {
          if (null != args.Data && 0 < args.Data.Length) {
            collectedOutput.Append(args.Data + Environment.NewLine);
          }
        });
        process.ErrorDataReceived += new DataReceivedEventHandler((ob, args) => {
          if (null != args.Data && 0 < args.Data.Length) {
            collectedErrorOutput.Append(args.Data + Environment.NewLine);
          }
        });

        // Asynchronous reading can only begin after Start; from then on the handlers fill the
        // builders on other threads while this thread waits.
        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();

        Logger.Instance.LogTraceMessage("Waiting for the command to end");

        // Wait for the process to exit, unfortunately it won't exit right now.
        // It may take some time to really exit.
        bool finished = false;
        // Polls every 10 seconds with no overall time limit, for as long as the process keeps
        // running.
        while (!finished) {
          finished = process.WaitForExit(10000);
          Logger.Instance.LogTraceMessage("WaitForExit returned {0}: {1}.", finished, finished ? "the command exited normally" : "the command did not finish yet");
          if (finished) {
            Logger.Instance.LogTraceMessage("Final WaitForExit ...");
            // Once exit has been seen, the wait without a time-out also waits until the redirected
            // output and error streams have been read to their end, before ExitCode is read.
            process.WaitForExit();
            exitCode = process.ExitCode;
            break;
          } else if (process.HasExited) {
            Logger.Instance.LogTraceMessage("Final WaitForExit ...");
            process.WaitForExit(300000);
            Logger.Instance.LogWarningMessage("The process for the command is no longer running. To make sure that the command is no longer active, try to kill it.");
            exitCode = process.ExitCode;
            try {
              process.Kill();
              Logger.Instance.LogWarningMessage("Killing the command succeeded.");
              exitCode = -1;
              break;

            } catch (Exception ex) {
              Logger.Instance.LogWarningMessage("Killing the command failed. Exception: \"{0}\".", ex.Message);
              break;
            }
          }
        }
      } catch (Exception ex) {
        // Any failure to start or wait marks the execute phase and becomes exit code -1, which the
        // vital check below then handles.
        ErrorState.ExecuteErrorLevel_4 = -1000;
        Logger.Instance.LogErrorMessage("Error executing command \"{0}\" with parameters \"{1}\", exception: \"{2}\"", execFile, cmdlineParameters, ex.Message);
        Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
        exitCode = -1;
      } finally {
        // Runs on every path: it writes back the saved variables, releases the process handle and
        // removes the registry value.
        foreach (DictionaryEntry e in oldEnvironment) {
          Environment.SetEnvironmentVariable((string)e.Key, (string)e.Value);
        }
        if (null != process) {
          process.Close();
        }
        Helpers.RemovePathExtensionRegistryValue();
      }

      // Only standard output is returned for parsing; the error stream is logged below and then
      // discarded.
      output = collectedOutput.ToString();

      // Any non-zero code is logged in decimal and as eight hex digits, so -1 appears as -1
      // (0xffffffff).
      if (exitCode != 0) {
        // A vital action logs both streams and throws, so Execute leaves before any output is
        // parsed.
        if (this.IsVital) {
          ErrorState.ExecuteErrorLevel_4 = -1000;
          Logger.Instance.LogErrorMessage("Executing command \"{0}\" with parameters \"{1}\" exited with non-zero error code {2} (0x{2:x8}).", execFile, cmdlineParameters, exitCode);
          if (0 < collectedOutput.Length) {
            Logger.Instance.LogErrorMessage("Command returned the following output:");
            Logger.Instance.LogErrorMessage("--------------------------------------");
            Logger.Instance.LogErrorMessage(collectedOutput.ToString());
            Logger.Instance.LogErrorMessage("--------------------------------------");
          } else {
            Logger.Instance.LogTraceMessage("No collectedOutput");
          }
          if (0 < collectedErrorOutput.Length) {
            Logger.Instance.LogErrorMessage("Command returned the following error output:");
            Logger.Instance.LogErrorMessage("--------------------------------------");
            Logger.Instance.LogErrorMessage(collectedErrorOutput.ToString());
            Logger.Instance.LogErrorMessage("--------------------------------------");
          } else {
            Logger.Instance.LogTraceMessage("No collectedErrorOutput");
          }

          Logger.Instance.LogErrorMessage("Command is marked as vital. Can't continue.");
          throw new ActionExecutionException("Command exited with non-zero error code and is marked as vital");
        } else {
          // The non-vital branch also sets the execute error level to -1000, but it returns false
          // instead of throwing.
          ErrorState.ExecuteErrorLevel_4 = -1000;
          Logger.Instance.LogErrorMessage("Executing command \"{0}\" with parameters \"{1}\" exited with non-zero error code {2} (0x{2:x8}).", execFile, cmdlineParameters, exitCode);
          if (0 < collectedOutput.Length) {
            Logger.Instance.LogErrorMessage("Command returned the following output:");
            Logger.Instance.LogErrorMessage("--------------------------------------");
            Logger.Instance.LogErrorMessage(collectedOutput.ToString());
            Logger.Instance.LogErrorMessage("--------------------------------------");
          } else {
            Logger.Instance.LogTraceMessage("No collectedOutput");
          }
          if (0 < collectedErrorOutput.Length) {
            Logger.Instance.LogErrorMessage("Command returned the following error output:");
            Logger.Instance.LogErrorMessage("--------------------------------------");
            Logger.Instance.LogErrorMessage(collectedErrorOutput.ToString());
            Logger.Instance.LogErrorMessage("--------------------------------------");
          } else {
            Logger.Instance.LogTraceMessage("No collectedErrorOutput");
          }

          Logger.Instance.LogWarningMessage("Command is not marked as vital. Continuing.");
          return false;
        }
      } else {
        // After a zero exit, both streams are logged at trace level only.
        Logger.Instance.LogTraceMessage("Executing command \"{0}\" with parameters \"{1}\" exited with zero error code.", execFile, cmdlineParameters, exitCode);
        if (0 < collectedOutput.Length) {
          Logger.Instance.LogTraceMessage("Command returned the following output:");
          Logger.Instance.LogTraceMessage("--------------------------------------");
          Logger.Instance.LogTraceMessage(collectedOutput.ToString());
          Logger.Instance.LogTraceMessage("--------------------------------------");
        } else {
          Logger.Instance.LogTraceMessage("No collectedOutput");
        }
        if (0 < collectedErrorOutput.Length) {
          Logger.Instance.LogTraceMessage("Command returned the following error output:");
          Logger.Instance.LogTraceMessage("--------------------------------------");
          Logger.Instance.LogTraceMessage(collectedErrorOutput.ToString());
          Logger.Instance.LogTraceMessage("--------------------------------------");
        } else {
          Logger.Instance.LogTraceMessage("No collectedErrorOutput");
        }
      }
      return true;
    }
  }

  
}
