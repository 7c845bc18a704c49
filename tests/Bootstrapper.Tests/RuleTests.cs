/*
 * Checks the rules the jobs rest on in two ways. Command-line, exit-code and instance rules are
 * checked by running Bootstrapper.exe through Sandbox.Run and reading its log. Variable, condition
 * and output parsing is checked in this process through VariablePattern, ActionIO and the global
 * PropertyStore. The in-process tests leave properties, an environment variable and a registry key
 * behind for the rest of the run, so their names carry test-specific prefixes.
 */
using System;
using System.IO;
using torneTec.SetupGen.Bootstrapper.DataStores;
using Xunit;

namespace Bootstrapper.Tests
{
    /// <summary>
    /// The rules the jobs rest on: command line, error levels, instance choice, the action
    /// variables and conditions, and the output lines of external actions.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void CommandLineIsVerifiedBeforeAnythingRuns()
        {
            Media media = Sandbox.MakeMedia();
            // With null media only the temp-folder log is read. A slash-style option is a syntax
            // error.
            string log = Sandbox.Run(null, "/install --test");
            Sandbox.AssertReturn(-1, log);
            Assert.Contains("Syntax error: /install", log);

            // --all is rejected unless --cascaded is also given.
            log = Sandbox.Run(null, "--install --all --test --msisearchpath=" + media.MediaPath);
            Sandbox.AssertReturn(-1, log);
            Assert.Contains("The --all option can only be used together with the --cascaded option.", log);

            log = Sandbox.Run(null, "--install --test --msisearchpath=" + media.MediaPath);
            // Only the message is checked here, not the return value.
            Assert.Contains("At least one of the parameter is required: --load or --all", log);

            log = Sandbox.Run(null, "--repair 1234 --test");
            // The code is wrapped in braces before it is checked, as the message shows.
            Assert.Contains("Invalid GUID in command line: {1234}", log);

            // A product code given without braces gets them, like the repair code.
            log = Sandbox.Run(media, "--modify " + media.ProductCode.Trim('{', '}') + " --test --ignorependingreboot --msisearchpath=" + media.MediaPath + " --load=" + media.Config);
            // The brace-less code is accepted and wrapped, but this product has not been installed
            // yet, so modify returns -10.
            Sandbox.AssertReturn(-10, log);
            Assert.Contains("(product code " + media.ProductCode + ") is not the active installation", log);
        }

        [Fact]
        public void ExitCodeSumsTheLevelsOfFailedActions()
        {
            // There are two failing actions: a General DeleteFolder with no folder, and an
            // external program that does not exist.
            Media media = Sandbox.MakeMedia(extraActions: "NoFolder|1|0|General|DeleteFolder|||0|0|20|1\nNoProgram|1|0|NotThere.exe|x|||0|0|30|0");
            string log = media.Install();

            // internal action (-10000) + external action (-1000); the install itself succeeds.
            Sandbox.AssertReturn(-11000, log);
            // The product is recorded as installed despite the non-zero exit code.
            Assert.Contains("ProductName\ttorneTec " + media.Name, Sandbox.StandIn("products.txt"));
        }

        [Fact]
        public void FailedVitalPostMsiActionUninstallsAgain()
        {
            // Broken fails after the MSI step, and the log shows the first product code being
            // uninstalled again.
            Media media = Sandbox.MakeMedia(extraActions: "Broken|1|0|General|DeleteFolder|||1|1|120|1");
            string log = media.Install();

            Assert.Contains("Uninstall firstproductcode: MsiConfigureProductEx", log);
            Assert.Null(Sandbox.Registry(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + media.ProductCode));
            Assert.DoesNotContain("torneTec " + media.Name, Sandbox.StandIn("products.txt"));
        }

        [Fact]
        public void VitalInternalActionThatThrowsStopsTheSetup()
        {
            // NoSuchFunction is not an internal action, so running it throws and the product is
            // never recorded.
            Media media = Sandbox.MakeMedia(extraActions: "Unknown|1|0|NoSuchFunction|x|||1|0|20|1");
            string log = media.Install();

            Assert.Contains("Error while executing internal action \"Unknown\"", log);
            Assert.DoesNotContain("torneTec " + media.Name, Sandbox.StandIn("products.txt"));
        }

        [Fact]
        public void AnotherInstanceNeedsTransformations()
        {
            // With transformations off, a second install of the same media is refused with -10.
            Media single = Sandbox.MakeMedia(transformations: "0");
            Sandbox.AssertReturn(0, single.Install());
            string log = single.Install();
            Sandbox.AssertReturn(-10, log);
            Assert.Contains("the installation of product transformations is not enabled", log);

            Media multi = Sandbox.MakeMedia();
            multi.Install();
            // With the default setting, the second install notes the existing instance and goes
            // on.
            log = multi.Install();
            Assert.Contains("The product is already installed 1 times.", log);
            Assert.Contains("Starting install", log);
        }

        [Fact]
        public void VariablesAndConditionsResolve()
        {
            // VP_A holds the name of VP_B. [[VP_A]] resolves the inner part first, giving [VP_B]
            // and then deep.
            InProcess.Property("VP_A", "VP_B");
            InProcess.Property("VP_B", "deep");
            InProcess.Property("VP_ONE", "1");
            Environment.SetEnvironmentVariable("VP_ENV", "fromenv");
            string file = Path.Combine(Sandbox.Root, "exists.txt");
            File.WriteAllText(file, "x");
            Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\VpTest").SetValue("Here", "1");

            // [%name] reads the environment, and [#path] gives 1 or 0 depending on whether the
            // file exists.
            Assert.Equal("deep|fromenv|1|0", VariablePattern.ReplaceVariables("[[VP_A]]|[%VP_ENV]|[#" + file + "]|[#" + file + ".no]"));
            // [$HKLM\key\value] gives 1 when the value exists and 0 otherwise. An unset property
            // resolves to empty.
            Assert.Equal("1|0|", VariablePattern.ReplaceVariables(@"[$HKLM\SOFTWARE\VpTest\Here]|[$HKLM\SOFTWARE\VpTest\Gone]|[VP_UNSET]"));
            // Newlines around a variable are kept.
            Assert.Equal("first\ndeep\nlast", VariablePattern.ReplaceVariables("first\n[VP_B]\nlast"));
            // && joins the comparisons. A bare property is true for 1 and false when unset.
            Assert.True(VariablePattern.EvaluateCondition("[VP_ONE]==1 && [VP_B]!=x"));
            Assert.False(VariablePattern.EvaluateCondition("[VP_ONE]==1 && [VP_B]==x"));
            Assert.False(VariablePattern.EvaluateCondition("[VP_UNSET]"));
            Assert.True(VariablePattern.EvaluateCondition("[VP_ONE]"));
        }

        [Fact]
        public void ActionOutputLinesSetPropertiesAndReportErrors()
        {
            // AIO_GONE is set first so that an empty SetProperty can be seen removing it.
            InProcess.Property("AIO_GONE", "x");
            string valid, shortError, longError;

            // The SetFeature line counts as a valid command alongside the SetProperty lines.
            Assert.True(ActionIO.InterpretCommandOutput("SetProperty AIO_NEW=\"v 1\"\nSetProperty AIO_GONE=\"\"\nSetFeature \"Main\" (visible selected forced)", out valid, out shortError, out longError));
            Assert.Equal("v 1", InProcess.Properties.GetProperty("AIO_NEW"));
            Assert.Null(InProcess.Properties.GetProperty("AIO_GONE"));

            // An Error line stays an error when valid lines follow it.
            Assert.False(ActionIO.InterpretCommandOutput("Error \"Disk full\" (\"Free 1 GB\")\nSetProperty AIO_AFTER=\"1\"", out valid, out shortError, out longError));
            // shortError and longError are the two quoted parts of the Error line.
            Assert.Equal("Disk full", shortError);
            Assert.Equal("Free 1 GB", longError);

            // The first line that is no command ends the output.
            Assert.True(ActionIO.InterpretCommandOutput("SetProperty AIO_X=\"1\"\nhello\nSetProperty AIO_Y=\"1\"", out valid, out shortError, out longError));
            // Parsing stopped at hello, so AIO_Y stays unset and valid holds only the line before
            // it.
            Assert.Null(InProcess.Properties.GetProperty("AIO_Y"));
            Assert.Equal("SetProperty AIO_X=\"1\"", valid.Trim());
        }
    }
}
