using System.Threading;
using torneTec.SetupGen.Helpers;
using Xunit;

namespace Helpers.Tests
{
    /// <summary>
    /// The wait for a running MSI operation.
    /// </summary>
    public class HelpersMsiInstallTests
    {
        [Fact]
        public void PollIsNoMsiInProgressIsTrueWhileAnMsiOperationRuns()
        {
            using (var taken = new ManualResetEventSlim())
            using (var release = new ManualResetEventSlim())
            {
                var installer = new Thread(() =>
                {
                    using (var mutex = new Mutex(true, @"Global\_MSIExecute"))
                    {
                        taken.Set();
                        release.Wait();
                        mutex.ReleaseMutex();
                    }
                });
                Assert.False(MsiInProgress.PollIsNoMsiInProgress(0, 1));
                installer.Start();
                taken.Wait();

                Assert.True(MsiInProgress.PollIsNoMsiInProgress(0, 2));

                release.Set();
                installer.Join();
                Assert.False(MsiInProgress.PollIsNoMsiInProgress(0, 1));
            }
        }
    }
}
