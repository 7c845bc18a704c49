/*
 * Runs a cascaded child setup: this bootstrapper once more, with --cascaded and the given
 * arguments (internal action RunBootstrapperSetup and the global resource setups).
 */
using System.Diagnostics;
using System.Windows.Forms;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    public class BootStrapperCascaded
    {
        /// <summary>
        /// Starts the child and waits for it. Returns its exit code (0 = success).
        /// </summary>
        public int ExecuteBootstrapperSetup(string args)
        {
            using (Process child = new Process())
            {
                child.StartInfo.FileName = Application.ExecutablePath;
                child.StartInfo.Arguments = "--cascaded " + args;
                child.StartInfo.UseShellExecute = false;
                child.StartInfo.CreateNoWindow = true;
                Logger.Instance.LogInfoMessage("Starting cascaded BootStrapper: \"{0}\" {1}", child.StartInfo.FileName, child.StartInfo.Arguments);
                child.Start();
                child.WaitForExit();
                Logger.Instance.LogInfoMessage("Cascaded BootStrapper returns: {0}", child.ExitCode);
                return child.ExitCode;
            }
        }
    }
}
