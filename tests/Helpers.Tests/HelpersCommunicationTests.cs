using System;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using torneTec.SetupGen.Helpers.Communication;
using torneTec.SetupGen.Helpers.Progress;
using Xunit;

namespace Helpers.Tests
{
    [Collection("Logger")]
    public class HelpersCommunicationTests
    {
        /// <summary>
        /// The test is the parent: it creates the two pipes as torneTec.MasterSetup does and reads
        /// the lines its MsProgress.ProgressMsgConverter (008) splits at '#' into value, setup name
        /// and action text.
        /// </summary>
        [Fact]
        public async Task ProgressMessagesReachTheParentWithValueSetupNameAndText()
        {
            string name = "helperstest_" + Guid.NewGuid().ToString("N");
            using (var fromChild = new NamedPipeServerStream(name + "_1", PipeDirection.In))
            using (var toChild = new NamedPipeServerStream(name + "_2", PipeDirection.Out))
            {
                Task connected = Task.WhenAll(fromChild.WaitForConnectionAsync(), toChild.WaitForConnectionAsync());
                PipeCommunication.Instance.ConnectToPipes(name + "_1", name + "_2");
                await connected;
                var reader = new StreamReader(fromChild);
                Progress.ProgressSetupName = "Setup A";

                PipeCommunication.Instance.SendMessage("500#Copying files");
                Assert.Equal("500#Setup A#Copying files", reader.ReadLine());

                // A leading 0 keeps the current value.
                PipeCommunication.Instance.SendMessage("0#Processing MSI file 1 ...", false, false);
                Assert.Equal("500#Setup A#Processing MSI file 1 ...", reader.ReadLine());

                // The value is sent as given, while the overall progress never moves back.
                PipeCommunication.Instance.SendMessage("400#Finalizing ...", true, true);
                Assert.Equal("400#Setup A#Finalizing ...", reader.ReadLine());
                Assert.Equal(500, Progress.CurrentOverAllProgress);
            }
        }
    }
}
