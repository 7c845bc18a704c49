/*
 * Turns "#"-separated progress messages from setups into ProgressState objects and keeps an
 * overall progress value that is shared as static state. Progress runs from 0 to 1000. The master
 * setup reserves 50 of that (10 before and 40 after the installs), which leaves 950 for the
 * setups. The percentage text is the value divided by progressTextDivider with integer division,
 * so 1000 becomes "100". CurrentOverAllProgress only ever rises: every accepted message value is
 * offered to it, and smaller or equal values are dropped.
 */
using System;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.MasterSetup.Helper.ProgressHelper
{
    public static class MsProgress
    {
        public const int PROGRESS_MAX = 1000;
        public const int PROGRESS_MIN = 0;
        public const int PROGRESS_MASTER_SETUP_RESERVED_PRE_INSTALL = 10;
        public const int PROGRESS_MASTER_SETUP_RESERVED_POST_INSTALL = 40;
        public const string MESSAGE_SPLIT_SYMBOL = "#";
        public const string PROGRESS_PERCENTAGE_TEXT_POSTFIX = "%";

        /// <summary>
        /// Public and writable, set to 10 by the static constructor; dividing 0..1000 by 10 gives
        /// 0..100. If it were set to 0, the division would throw, and the caller would get a
        /// default state.
        /// </summary>
        public static int progressTextDivider;

        public static int ProgressMasterSetupReserved
        {
            // 10 + 40 = 50.
            get { return PROGRESS_MASTER_SETUP_RESERVED_PRE_INSTALL + PROGRESS_MASTER_SETUP_RESERVED_POST_INSTALL; }
        }

        public static int ProgressAllSetupsReserved
        {
            // 1000 - 50 = 950.
            get { return PROGRESS_MAX - ProgressMasterSetupReserved; }
        }

        private static int currentOverAllProgress;

        public static int CurrentOverAllProgress
        {
            get { return currentOverAllProgress; }
            internal set
            {
                // Equal or smaller values are ignored, so the shared progress never moves
                // backward.
                if (value <= CurrentOverAllProgress)
                {
                    return;
                }

                currentOverAllProgress = value;
            }
        }

        static MsProgress()
        {
            progressTextDivider = PROGRESS_MAX / 100;
            // Starts at 1, so a message value of 1 does not change it.
            CurrentOverAllProgress = 1;
        }

        /// <summary>
        /// Expected form: "&lt;value&gt;#&lt;setup name&gt;#&lt;action&gt;". For example,
        /// "500#Setup A#Copying files" gives value 500, percent "50", name "Setup A" and action
        /// "Copying files".
        /// </summary>
        public static ProgressState ProgressMsgConverter(string messageString)
        {
            ProgressState progress = new ProgressState();
            try
            {
                Logger.Instance.LogTraceMessage("Progress Message: " + messageString);
                // RemoveEmptyEntries shifts fields when one is empty, e.g. "#A#B" puts "A" in the
                // value slot, so parsing fails and a default state is returned. A null message
                // throws here and also ends in a default state.
                string[] progressText = messageString.Split(new string[] { MESSAGE_SPLIT_SYMBOL }, StringSplitOptions.RemoveEmptyEntries);
                if (progressText == null || progressText.Length < 2)
                {
                    return progress;
                }

                if (!progressText[1].Equals(string.Empty))
                {
                    progress.StatusSetupNameText = progressText[1];
                }

                if (progressText.Length > 2)
                {
                    progress.StatusActionText = progressText[2];
                }
                else
                {
                    progress.StatusActionText = string.Empty;
                }

                // error handling
                if (progressText[0].Equals(string.Empty) || progressText[1].Equals(string.Empty))
                {
                    return progress;
                }

                // Non-numeric text such as "abc" throws, and the catch returns a new default
                // state, discarding the name and action set above.
                int setupPreProgress = int.Parse(progressText[0]);

                // Accepts 1..1000 only; 0, negative values or values over 1000 keep value 0 and
                // percent "0" but keep the parsed name and action.
                if ((setupPreProgress <= PROGRESS_MAX) && (setupPreProgress > PROGRESS_MIN))
                {
                    // normal Setup progress
                    progress.StatusProgressValue = setupPreProgress;

                    CurrentOverAllProgress = progress.StatusProgressValue;
                    // Integer division truncates, e.g. 555 / 10 = 55, giving "55".
                    progress.StatusPercentText = (progress.StatusProgressValue / progressTextDivider).ToString();
                }
            }
            catch (Exception)
            {
                return new ProgressState();
            }

            return progress;
        }
    }
}
