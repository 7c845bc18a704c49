/*
 * Runs Bootstrapper.exe under Mono as a child process, through Media.Install or Sandbox.Run, once
 * per job. It then checks the returned log, Mono's registry under Sandbox.Root, the record files
 * in the msi folder, the files in the media folder and the installation history CSV. Each test
 * builds fresh media with its own name and product code. products.txt and the history file are
 * shared by all tests, so assertions look for this product's name rather than for exact content.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.IO.Pipes;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Bootstrapper.Tests
{
    /// <summary>
    /// Each job as the Master Setup starts it, with --test/--force for the parent.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void InstallWritesArpEntryStateFileHistoryAndRunsActions()
        {
            Media media = Sandbox.MakeMedia();
            string log = media.Install();

            // AssertReturn reads the last BOOTSTRAPPER_GLOBALRETURN line of the log.
            Sandbox.AssertReturn(0, log);
            Assert.Contains("Collected Errorcodes: 0", log);
            // Sandbox.Registry returns the key's whole values.xml text, so Contains finds the
            // product name anywhere in it.
            Assert.Contains("torneTec " + media.Name, Sandbox.Registry(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + media.ProductCode));
            // These files land in BootstrapperDir, which lies under Root because
            // CommonProgramFiles was redirected there.
            Assert.True(File.Exists(Path.Combine(media.BootstrapperDir, "Bootstrapper.data")));
            Assert.True(File.Exists(Path.Combine(media.BootstrapperDir, "SetupInfo.xml")));
            Assert.Contains("ProductName\ttorneTec " + media.Name, Sandbox.StandIn("products.txt"));
            Assert.Contains("Addlocal=", Sandbox.StandIn("msistandin.log"));
            Assert.True(File.Exists(Path.Combine(media.Dir, "target", media.Name, "Readme.txt")));
            // History rows are comma-separated; the commas on both sides keep the match to whole
            // fields.
            Assert.Contains(",torneTec " + media.Name + ",Setup,Install,", Sandbox.History());
        }

        [Fact]
        public void ModifyReconfiguresFromSavedState()
        {
            Media media = Sandbox.MakeMedia();
            media.Install();
            // Modify reuses the saved config through --load, and the log must show that the data
            // saved at install time was read.
            string log = Sandbox.Run(media, "--modify " + media.ProductCode + " --test --ignorependingreboot --msisearchpath=" + media.MediaPath + " --load=" + media.Config);

            Sandbox.AssertReturn(0, log);
            Assert.Contains("Reading saved data from file", log);
            Assert.Contains(",torneTec " + media.Name + ",Setup,Modify,", Sandbox.History());
        }

        [Fact]
        public void RepairReinstallsEveryPackage()
        {
            Media media = Sandbox.MakeMedia();
            media.Install();
            // Repair is given no --load.
            string log = Sandbox.Run(media, "--repair " + media.ProductCode + " --test --ignorependingreboot --msisearchpath=" + media.MediaPath);

            Sandbox.AssertReturn(0, log);
            Assert.Contains("REINSTALL=ALL REINSTALLMODE=emusv", Sandbox.StandIn("msistandin.log"));
            Assert.Contains(",torneTec " + media.Name + ",Setup,Repair,", Sandbox.History());
        }

        [Fact]
        public void UninstallRemovesProductAndZipsLeftovers()
        {
            Media media = Sandbox.MakeMedia();
            media.Install();
            string uninstall = "--uninstall " + media.ProductCode + " --ignorependingreboot";
            // The first run, without --force, must return -1; only the second run is checked for
            // its effects.
            Sandbox.AssertReturn(-1, Sandbox.Run(media, uninstall));

            string log = Sandbox.Run(media, uninstall + " --force");

            Sandbox.AssertReturn(0, log);
            Assert.Null(Sandbox.Registry(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + media.ProductCode));
            Assert.DoesNotContain("torneTec " + media.Name, Sandbox.StandIn("products.txt"));
            // Files left in the target folder (Readme.txt from the install) are zipped into one
            // zip in a sibling folder, and its Info.txt names that folder.
            string backup = Path.Combine(media.Dir, "target", media.Name + "_UninstalledButNotEmpty");
            Assert.False(Directory.Exists(Path.Combine(media.Dir, "target", media.Name)));
            using (ZipArchive zip = ZipFile.OpenRead(Directory.GetFiles(backup, "*.zip").Single()))
            {
                Assert.Contains(zip.Entries, e => e.FullName == "Readme.txt");
            }
            Assert.Contains(backup, File.ReadAllText(Path.Combine(backup, "Info.txt")));
            Assert.Contains(",torneTec " + media.Name + ",Setup,Uninstall,", Sandbox.History());
        }

        [Fact]
        public void CascadedChildSetupIsInstalledByItsParent()
        {
            Media child = Sandbox.MakeMedia();
            // The parent's media carry the child's media folder.
            Media parent = Sandbox.MakeMedia(childMedia: child.MediaPath);
            string log = parent.Install();

            Sandbox.AssertReturn(0, log);
            // The parent's log reports the child's return code.
            Assert.Contains("Cascaded BootStrapper returns: 0", log);
            Assert.Contains("ProductName\ttorneTec " + child.Name, Sandbox.StandIn("products.txt"));
            // The child's target folder comes from its SetupInfo.xml (DefaultTargetBaseDir\DefaultTargetDir).
            Assert.True(File.Exists(Path.Combine(child.Dir, "target", child.Name, "Readme.txt")));
        }

        [Fact]
        public void ExternalActionOutputSetsAPropertyALaterActionUses()
        {
            // greet.sh is found through --searchpath. Its SetProperty output line sets
            // WIDGET_COLOR, which the second action's folder argument then resolves, so the folder
            // is named teal.
            Media media = Sandbox.MakeMedia("Greet|[_BsInstall]|0|greet.sh|[DSTARGETDIR]|||1|0|20|0\n"
                                            + "ColorDir|[_BsInstall]|0|General|CreateFolder;-folder [DSTARGETDIR]/[WIDGET_COLOR]|||1|1|120|1");
            string script = Path.Combine(media.MediaPath, "greet.sh");
            File.WriteAllText(script, "#!/bin/sh\necho 'SetProperty WIDGET_COLOR = \"teal\"'\n");
            // The script is written without execute permission and needs it to run.
            Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
            string log = media.Install("--searchpath=" + media.MediaPath);

            Sandbox.AssertReturn(0, log);
            Assert.True(Directory.Exists(Path.Combine(media.Dir, "target", media.Name, "teal")));
        }

        [Fact]
        public void ProgressGoesToTheParentPipes()
        {
            Media media = Sandbox.MakeMedia();
            // Mono's pipes are sockets in the temp folder unless named by a full path.
            string pipe1 = Path.Combine(media.Dir, "pipe1"), pipe2 = Path.Combine(media.Dir, "pipe2");
            using (var fromChild = new NamedPipeServerStream(pipe1, PipeDirection.In))
            using (var toChild = new NamedPipeServerStream(pipe2, PipeDirection.Out))
            {
                // The bootstrapper connects to both pipes. The task accepts both connections, then
                // reads pipe1 until the child closes it.
                Task<string[]> messages = Task.Run(() =>
                {
                    fromChild.WaitForConnection();
                    toChild.WaitForConnection();
                    return new StreamReader(fromChild).ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                });
                string log = media.Install("--pipe1=" + pipe1 + " --pipe2=" + pipe2);

                Sandbox.AssertReturn(0, log);
                // The wait is capped at one minute, so a child that never connects or never closes
                // fails the test instead of hanging it.
                Assert.True(messages.Wait(60000));
                // Messages have the form number#product name#text. Lines are split on \n, so a
                // trailing \r is trimmed before comparing.
                Assert.Equal("1#torneTec " + media.Name + "#Initializing ...", messages.Result.First().TrimEnd('\r'));
                Assert.Equal("1000#torneTec " + media.Name + "#Finalizing ...", messages.Result.Last().TrimEnd('\r'));
                Assert.Contains(messages.Result, m => m.StartsWith("990#"));
            }
        }

        [Fact]
        public void VerboseTurnsOnTheFullMsiLog()
        {
            Media media = Sandbox.MakeMedia();
            // --verbose sets BsVerboseMsiLog to 1, which turns on MSI logging and leaves MSI*.log
            // files in the product's log folder.
            string log = media.Install("--verbose");

            Sandbox.AssertReturn(0, log);
            Assert.Contains("New property: \"BsVerboseMsiLog\"=\"1\"", log);
            Assert.Contains("MsiEnableLog mode=0x3fdf", Sandbox.StandIn("msistandin.log"));
            Assert.NotEmpty(Directory.GetFiles(media.LogDir, "MSI*.log"));
        }
    }
}
