using System.Threading;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// Waits for another Windows Installer operation to end.
    /// </summary>
    public static class MsiInProgress
    {
        /// <summary>
        /// The mutex the Windows Installer holds while it executes an installation.
        /// </summary>
        private const string MsiExecuteMutexName = @"Global\_MSIExecute";

        /// <summary>
        /// Checks up to <paramref name="maxPolls"/> times, <paramref name="intervalSeconds"/> apart,
        /// whether an MSI operation is running. Despite the name, returns true if one is STILL
        /// running after the last check (callers then abort), false as soon as none runs.
        /// </summary>
        public static bool PollIsNoMsiInProgress(int intervalSeconds, int maxPolls)
        {
            for (int poll = 1; ; poll++)
            {
                if (!IsMsiExecuting())
                {
                    return false;
                }
                if (poll >= maxPolls)
                {
                    return true;
                }
                Thread.Sleep(intervalSeconds * 1000);
            }
        }

        private static bool IsMsiExecuting()
        {
            Mutex mutex;
            if (!Mutex.TryOpenExisting(MsiExecuteMutexName, out mutex))
            {
                return false;
            }
            using (mutex)
            {
                try
                {
                    if (!mutex.WaitOne(0))
                    {
                        return true;
                    }
                }
                catch (AbandonedMutexException)
                {
                }
                mutex.ReleaseMutex();
                return false;
            }
        }
    }
}
