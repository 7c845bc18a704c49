/*
 * Process-wide static strings for the initial dvd root, the current log path, the x64 and x86
 * global target folders and DvdArpNameConverted; none are initialized here, so each starts as
 * null.
 */
using torneTec.SetupGen.MasterSetup.Core.EntityAttributes;

namespace torneTec.SetupGen.MasterSetup.Core.Entities
{
  public static class DsBasicInformation
  {
    public static string InitialDvdRoot { get; set; }

    public static string CurrentLogPath { get; set; }

    public static string GlobalTargetDirX64 { get; set; }
    public static string GlobalTargetDirX86 { get; set; }

    public static string DvdArpNameConverted { get; set; }
  }
}
