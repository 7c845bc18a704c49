/*
 * Holds the master setup's command-line options as process-wide static properties and checks
 * whether their combination is allowed. Callers set the properties and then call VerifyCmdLine,
 * which reads them all. Unattended is not stored: it is derived from the four mode flags, and many
 * rules depend on it. VerifyCmdLine checks its rules in a fixed order, logs the first rule that is
 * broken and returns false at once, so each call reports at most one problem.
 */
using System;
using System.IO;
using System.Text;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.MasterSetup.Core.CommandParameters
{
  public static class MsCmdLineStates
  {
    /// <summary>
    /// Runs once, before the first access to any member. Dvdroot and NoReboot are not set here, so
    /// they keep their defaults of null and false; the later checks treat a null Dvdroot the same
    /// as an empty one.
    /// </summary>
    static MsCmdLineStates()
    {
      // verbose
      VerboseCmd = false;

      // Load target file name
      LoadFileName = string.Empty;

      // Allow installation <id>.<guid>-x64|-x86.<ver> with same major, minor and build numbers
      Multiinstance = false;

      Ignorependingreboot = false;

      // modules
      Uninstall = false;
      Repair = false;
      Modify = false;
      Install = false;
      Configonly = false;

      // log to
      Logfolder = string.Empty;

      // Test frame work tests only (no installation)
      Test = false;

      ShowProgress = false;

      // Log file with information about progress for installation process.
      ProgressFile = string.Empty;
    }

    public static bool VerboseCmd { get; set; }

    public static string LoadFileName { get; set; }

    /// <summary>
    /// True when any of Install, Modify, Repair or Uninstall is set. Configonly, Test and
    /// ShowProgress do not count; for example, passing only --configonly leaves Unattended false.
    /// </summary>
    public static bool Unattended
    {
      get
      {
        return Install || Modify || Repair|| Uninstall;
      }
    }

    public static bool Configonly { get; set; }

    public static bool Install { get; set; }

    public static bool Modify { get; set; }

    public static bool Repair { get; set; }

    public static bool Ignorependingreboot { get; set; }

    public static bool NoReboot { get; set; }

    public static bool Uninstall { get; set; }

    public static bool Multiinstance { get; set; }

    public static string Dvdroot { get; set; }

    public static string Logfolder { get; set; }

    public static string ProgressFile { get; set; }

    public static bool ShowProgress { get; set; }

    public static bool Test { get; set; }

    /// <summary>
    /// Returns true only if every rule passes. As a side effect, when a progress file path is
    /// given, it creates that file to test access and then deletes it.
    /// </summary>
    public static bool VerifyCmdLine()
    {
      if (Install)
      {
        // The mode flags are checked in both directions, once in each mode's block. Because the
        // Install block already rejects Install together with Modify, the same check in the Modify
        // block only matters when Install is false.
        if (Modify || Repair || Uninstall)
        {
          Logger.Instance.LogErrorMessage("Error parsing commandline! Forbidden combination --install cannot be combined with --modify, --repair or --uninstall.");
          return false;
        }

        if (Multiinstance)
        {
          Logger.Instance.LogErrorMessage("Error parsing commandline! Forbidden combination --install cannot be combined with --multiinstance.");
          return false;
        }

        if (Configonly)
        {
          Logger.Instance.LogErrorMessage("Error parsing commandline! Forbidden combination --install cannot be combined with --configonly.");
          return false;
        }

        // Install rejects any non-empty dvdroot, while Modify and Repair require one further down.
        if (!string.IsNullOrEmpty(Dvdroot))
        {
          Logger.Instance.LogErrorMessage("Error parsing commandline! Forbidden combination --install cannot be combined with --dvdroot.");
          return false;
        }
      }

      if (Modify)
      {
        if (Install || Repair || Uninstall)
        {
          Logger.Instance.LogErrorMessage("Error parsing commandline! Forbidden combination --modify cannot be combined with --install, --repair or --uninstall.");
          return false;
        }

        if (Multiinstance)
        {
          Logger.Instance.LogErrorMessage("Error parsing commandline! Forbidden combination --modify cannot be combined with --multiinstance.");
          return false;
        }

        if (Configonly)
        {
          Logger.Instance.LogErrorMessage("Error parsing commandline! Forbidden combination --modify cannot be combined with --configonly.");
          return false;
        }
      }

      if (Multiinstance)
      {
        if (Unattended)
        {
          Logger.Instance.LogErrorMessage("Error parsing commandline! Forbidden combination --multiinstance is not available for unattended installation.");
          return false;
        }

        if (Configonly)
        {
          Logger.Instance.LogErrorMessage("Error parsing commandline! Forbidden combination --multiinstance cannot be combined with --configonly.");
          return false;
        }

        // Multiinstance and Uninstall both reject --load, while Install, Modify and Repair accept
        // it.
        if (!string.IsNullOrEmpty(LoadFileName))
        {
          Logger.Instance.LogErrorMessage("Error parsing commandline! Forbidden combination --multiinstance cannot be combined with --load.");
          return false;
        }
      }

      if (Repair)
      {
        if (Install || Modify || Uninstall)
        {
          Logger.Instance.LogErrorMessage("Error parsing commandline! Forbidden combination --repair cannot be combined with --install, --modify or --uninstall.");
          return false;
        }

        if (Multiinstance)
        {
          Logger.Instance.LogErrorMessage("Error parsing commandline! Forbidden combination --repair cannot be combined with --multiinstance.");
          return false;
        }

        if (Configonly)
        {
          Logger.Instance.LogErrorMessage("Error parsing commandline! Forbidden combination --repair cannot be combined with --configonly.");
          return false;
        }
      }

      if (Uninstall)
      {
        if (Install || Modify || Repair)
        {
          Logger.Instance.LogErrorMessage("Error parsing commandline! Forbidden combination --uninstall cannot be combined with --install, --modify or --repair.");
          return false;
        }

        if (Multiinstance)
        {
          Logger.Instance.LogErrorMessage("Error parsing commandline! Forbidden combination --uninstall cannot be combined with --multiinstance.");
          return false;
        }

        if (Configonly)
        {
          Logger.Instance.LogErrorMessage("Error parsing commandline! Forbidden combination --uninstall cannot be combined with --configonly.");
          return false;
        }

        if (!string.IsNullOrEmpty(LoadFileName))
        {
          Logger.Instance.LogErrorMessage("Error parsing commandline! Forbidden combination --uninstall cannot be combined with --load.");
          return false;
        }
      }

      // ShowProgress is allowed only when a mode flag is set. A ProgressFile given without
      // ShowProgress is not tied to unattended mode here.
      if (!Unattended)
      {
        if (ShowProgress)
        {
          Logger.Instance.LogErrorMessage("Error parsing commandline! Forbidden combination --showprogress can only be used in unattended mode.");
          return false;
        }
      }

      // Test only passes when no mode flag is set.
      if(Test)
      {
        if(Unattended)
        {
          Logger.Instance.LogErrorMessage("Error parsing commandline! Forbidden combination --test cannot be used in unattended mode.");
          return false;
        }
      }

      // A non-blank path must not exist yet and must be writable. Writing a probe text makes a bad
      // folder or missing rights fail now rather than later. A path made only of whitespace skips
      // the probe altogether.
      if (!string.IsNullOrWhiteSpace(ProgressFile))
      {
        try
        {
          if (File.Exists(ProgressFile))
          {
            Logger.Instance.LogErrorMessage("Progress logfile '" + ProgressFile + "' already exists");
            return false;
          }
          else
          {
            try
            {
              using (TextWriter textWriter = new StreamWriter(ProgressFile, false, Encoding.UTF8))
              {
                textWriter.Write("torneTec Setup: Test file access to logfile");
                textWriter.Close();
              }

              // Removing the probe file leaves the path free, so a second call does not fail the
              // "already exists" check on its own leftover file.
              File.Delete(ProgressFile);
            }
            catch (Exception e)
            {
              Logger.Instance.LogErrorMessage("Could not create Progress logfile '" + ProgressFile + "'. Reason: " + e.Message);
              return false;
            }
          }
        }
        catch (Exception e)
        {
          Logger.Instance.LogErrorMessage(e.Message);
          return false;
        }
      }

      // This check uses IsNullOrWhiteSpace, while the Install check uses IsNullOrEmpty. As a
      // result, a whitespace-only --dvdroot counts as given for Install, which rejects it, but
      // counts as missing for Modify and Repair.
      if (string.IsNullOrWhiteSpace(Dvdroot))
      {
        // no dvdroot required for unattended installation - implicit for modules --install or --uninstall
        // for unattended maintenance installations (--modify or --repair) dvdroot is a must
        if (Modify || Repair)
        {
          //missing argument value for --dvdroot in unattended maintenance mode
          Logger.Instance.LogErrorMessage("Error parsing commandline! Missing value for --dvdroot in unattended maintenance mode.");
          return false;
        }
      }

      // NoReboot needs unattended mode, just as ShowProgress does.
      if (!Unattended)
      {
        if(NoReboot)
        {
          Logger.Instance.LogErrorMessage("Error parsing commandline! Option --noreboot is only allowed in unattended mode.");
          return false;
        }
      }

      return true;
    }
  }
}
