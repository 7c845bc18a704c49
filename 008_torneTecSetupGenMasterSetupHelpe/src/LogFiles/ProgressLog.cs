/*
 * Writes a one-line status such as "Running: 55%" or "Finished: 100%" to a file, replacing its
 * contents. It writes only when the text differs from the last text written. That last text is
 * static, so the check is shared across all callers and all target files.
 */
using System;
using System.IO;
using System.Text;
using torneTec.SetupGen.MasterSetup.Helper.ProgressHelper;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.MasterSetup.Helper.LogFiles
{
    public static class ProgressLog
    {
        private static string oldMessage;

        static ProgressLog()
        {
            oldMessage = string.Empty;
        }

        public static void WriteProgressLogFile(string progressLogfile, ProgressState progress)
        {
            try
            {
                string progessText = "Running:";
                // "Finished:" appears only when the value is exactly 1000.
                if (progress.StatusProgressValue == MsProgress.PROGRESS_MAX)
                {
                    progessText = "Finished:";
                }

                string progressMessage = progessText + " " + progress.StatusPercentText + MsProgress.PROGRESS_PERCENTAGE_TEXT_POSTFIX;

                // Ordinal comparison. Because the remembered text is not tied to a path, the same
                // text sent for a different file is not written.
                if (!progressMessage.Equals(oldMessage, StringComparison.Ordinal))
                {
                    using (var tw = new StreamWriter(progressLogfile, false, Encoding.UTF8))
                    {
                        // Stored before writing, so if the write fails, the same text will not be
                        // tried again.
                        oldMessage = progressMessage;
                        tw.Write(progressMessage);
                        tw.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged as warnings and never thrown; a null progress also ends
                // up here.
                Logger.Instance.LogWarningMessage("Could not write progress logfile '" + progressLogfile + "'. Reason " + ex.Message);
            }
        }
    }
}
