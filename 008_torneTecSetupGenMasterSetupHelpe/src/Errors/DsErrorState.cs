/*
 * Keeps error and warning counters and a collected message text in static state shared by every
 * caller in the process. Anyone can raise the counters, but they can only be set directly from
 * inside this assembly.
 */
using System.Text;

namespace torneTec.SetupGen.MasterSetup.Helper.Errors
{
    public static class DsErrorState
    {
        public static long ErrorCount { get; internal set; }
        public static long WarnCount { get; internal set; }
        internal static StringBuilder SbMessage { get; set; }

        static DsErrorState()
        {
            SbMessage = new StringBuilder();
            WarnCount = 0;
            ErrorCount = 0;
        }

        public static void IncrementErrorCount()
        {
            ErrorCount = ErrorCount + 1;
        }

        public static void IncrementWarnCount()
        {
            WarnCount = WarnCount + 1;
        }
        
        public static void AddMessage(string msg)
        {
            SbMessage.AppendLine(msg);
        }

        /// <summary>
        /// Clears only the collected text; the counters keep their values.
        /// </summary>
        public static void ClearMessage()
        {
            SbMessage.Clear();
        }

        public static string Message => SbMessage.ToString();
    }
}
