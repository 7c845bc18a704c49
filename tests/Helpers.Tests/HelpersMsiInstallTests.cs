/*
 * Drives the installer interop calls in the bootstrapper's order: enable logging, set the UI
 * level, begin a transaction, install, reconfigure, commit, set a source. It then queries product
 * info and checks the log and products.txt in the folder named by MsiPackageBuilder.StandInDir. A
 * second test holds the named mutex Global\_MSIExecute on its own thread. It checks what
 * PollIsNoMsiInProgress reports before, during and after that hold.
 */
using System;
using System.IO;
using System.Threading;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.MsInstallerInterface;
using Xunit;
using Interop = torneTec.SetupGen.Helpers.MsInstallerInterface.MsInstallerComInterop;

namespace Helpers.Tests
{
    /// <summary>
    /// Install, configure and query calls as the bootstrapper makes them, answered by the msi.dll
    /// stand-in from its record in MSI_STANDIN_DIR; and the wait for a running MSI operation.
    /// </summary>
    public class HelpersMsiInstallTests
    {
        private static readonly string StandInDir = MsiPackageBuilder.StandInDir;

        private static string Package(string productCode, string version)
        {
            return new MsiPackageBuilder().Properties("ProductCode", productCode, "ProductVersion", version, "ProductName", "Product").Features("Main").Build();
        }

        [Fact]
        public void TransactionWithInstallAndConfigureIsRecorded()
        {
            // A new product code each run keeps records from earlier runs from answering the
            // queries.
            string code = "{" + Guid.NewGuid().ToString().ToUpper() + "}";
            string msi = Package(code, "7.1.2");
            string log = Path.Combine(StandInDir, "MSI.log");
            uint transaction;
            IntPtr ownerEvent, window = IntPtr.Zero;

            // A return of 0 is ERROR_SUCCESS for each of these calls.
            Assert.Equal(0u, Interop.MsiEnableLog(Interop.MsiEnableLogMode.Reduced, log, Interop.LogAttributes.Flush | Interop.LogAttributes.Off));
            Interop.MsiSetInternalUI(Interop.INSTALLUILEVEL.INSTALLUILEVEL_NONE | Interop.INSTALLUILEVEL.INSTALLUILEVEL_SOURCERESONLY, ref window);
            Assert.Equal(0u, Interop.MsiBeginTransaction("torneTec Setup Install", Interop.MsiTransactionAttributes.Default, out transaction, out ownerEvent));
            Assert.Equal(0u, Interop.MsiInstallProduct(msi, "MEDIAPACKAGEPATH=\"\\pkgs\" ALLUSERS=1 DSBOOTSTRAP=1 Addlocal=\"Main\""));
            // The log line checked below shows level=0 and state=5, the numeric values these two
            // Default members are passed as.
            Assert.Equal(0u, Interop.MsiConfigureProductEx(code, Interop.InstallLevel.Default, Interop.MsiInstallState.Default, "REINSTALL=ALL REINSTALLMODE=emusv"));
            Assert.Equal(0u, Interop.MsiEndTransaction(Interop.MsiTransactionState.Commit));
            // Sets LastUsedSource, which the third query below reads back.
            Assert.Equal(0u, Msi.MsiSourceListSetInfo(code, null, 4, 1u, "LastUsedSource", "/media/"));

            string value;
            Assert.Equal(0u, Interop.MsiGetProductInfo(code, Interop.INSTALLPROPERTY_VERSIONSTRING, out value));
            Assert.Equal("7.1.2", value);
            Assert.Equal(0u, Interop.MsiGetProductInfo(code, "LocalPackage", out value));
            // LocalPackage names a cached copy whose bytes equal the installed package.
            Assert.Equal(File.ReadAllBytes(msi), File.ReadAllBytes(value));
            Assert.Equal(0u, Interop.MsiGetProductInfo(code, "LastUsedSource", out value));
            Assert.Equal("/media/", value);
            Assert.Contains("MsiInstallProduct package=\"" + msi + "\" commandline=\"MEDIAPACKAGEPATH=\"\\pkgs\" ALLUSERS=1", File.ReadAllText(log));
            Assert.Contains("MsiConfigureProductEx product=" + code + " level=0 state=5 commandline=\"REINSTALL=ALL", File.ReadAllText(log));
            // "Addlocal" from the command line is recorded upper-cased as the ADDLOCAL property.
            Assert.Contains("\tProperty.ADDLOCAL\tMain", File.ReadAllText(Path.Combine(StandInDir, "products.txt")));
        }

        [Fact]
        public void PollIsNoMsiInProgressIsTrueWhileAnMsiOperationRuns()
        {
            // "taken" signals that the thread owns the mutex; "release" lets it give the mutex up.
            using (var taken = new ManualResetEventSlim())
            using (var release = new ManualResetEventSlim())
            {
                var installer = new Thread(() =>
                {
                    // A mutex can only be released by the thread that owns it, so it is created
                    // and released on the same worker thread.
                    using (var mutex = new Mutex(true, @"Global\_MSIExecute"))
                    {
                        taken.Set();
                        release.Wait();
                        mutex.ReleaseMutex();
                    }
                });
                // With the mutex free, the poll returns false.
                Assert.False(MsiInProgress.PollIsNoMsiInProgress(0, 1));
                installer.Start();
                taken.Wait();

                // While the worker holds the mutex, the poll returns true.
                Assert.True(MsiInProgress.PollIsNoMsiInProgress(0, 2));

                release.Set();
                installer.Join();
                // Once the worker has released the mutex and ended, the poll returns false again.
                Assert.False(MsiInProgress.PollIsNoMsiInProgress(0, 1));
            }
        }
    }
}
