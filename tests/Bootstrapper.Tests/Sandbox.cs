/*
 * Creates one folder for the whole test run and, in a static constructor, points environment
 * variables into it. This process and every bootstrapper it starts, which inherit the environment,
 * find CommonFiles, ProgramFiles, the msi record folder, Mono's registry and the temp folder
 * there. Init is empty: calling it only makes sure the static constructor has run before
 * in-process code touches these paths. MakeMedia builds product media with a bash script, Run
 * starts Bootstrapper.exe under Mono and returns its log, and the other helpers read what runs
 * leave behind.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bootstrapper.Tests
{
    /// <summary>
    /// A Windows-like place for the runs: CommonFiles, the msi.dll stand-in's record, Mono's
    /// registry and the temp folder live in one new folder; this process and every bootstrapper
    /// it starts use them. Media come from example/make-media.sh.
    /// </summary>
    public static class Sandbox
    {
        /// <summary>
        /// Unique per test run; every test shares it.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "bstests_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Expected next to the test assembly.
        /// </summary>
        public static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Bootstrapper.exe");

        static Sandbox()
        {
            Set("CommonProgramFiles", "CommonFiles");
            Set("CommonProgramW6432", "CommonFiles");
            Set("ProgramW6432", "ProgramFiles");
            Set("MSI_STANDIN_DIR", "msi");
            Set("MONO_REGISTRY_PATH", "registry");
            // The runs' temp folder (their logs until they end).
            Set("TMPDIR", "tmp");
            // Makes Mono accept Windows-style paths: backslashes and names that differ in case.
            Environment.SetEnvironmentVariable("MONO_IOMAP", "all");
            // The test process logs to tests.log inside Root.
            Tornetec.SetupGen.Logging.Logger.Instance.Init(Tornetec.SetupGen.Logging.Modes.File, Path.Combine(Root, "tests.log"), "Bootstrapper.Tests", null);
        }

        public static void Init() { }

        private static void Set(string variable, string folder)
        {
            // The folder is created before the variable points at it, so the first user finds it.
            Directory.CreateDirectory(Path.Combine(Root, folder));
            Environment.SetEnvironmentVariable(variable, Path.Combine(Root, folder));
        }

        /// <summary>Example media of a new product; returns its folder (media, config.xml).</summary>
        public static Media MakeMedia(string extraActions = null, string childMedia = null, string transformations = "1")
        {
            // The name is P plus eight hex characters, and it is also the product name the tests
            // look for.
            string name = "P" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string dir = Path.Combine(Root, name);
            // The script is found five folders above the test binaries' folder.
            string script = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../005_torneTecSetupGenBootstrapper/example/make-media.sh"));
            var start = new ProcessStartInfo("bash", "\"" + script + "\" \"" + dir + "\" 0 " + name) { UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables["EXTRA_ACTIONS"] = extraActions ?? string.Empty;
            start.EnvironmentVariables["CHILD_MEDIA"] = childMedia ?? string.Empty;
            start.EnvironmentVariables["TRANSFORMATIONS"] = transformations;
            using (Process p = Process.Start(start))
            {
                // The script prints three space-separated values: the media path, the config file
                // and the product code.
                string[] output = p.StandardOutput.ReadToEnd().Trim().Split(' ');
                p.WaitForExit();
                // A failing script fails the test at once.
                Assert.Equal(0, p.ExitCode);
                return new Media { Dir = dir, Name = name, MediaPath = output[0], Config = output[1], ProductCode = output[2] };
            }
        }

        /// <summary>Runs the bootstrapper, returns its log.</summary>
        public static string Run(Media media, string args)
        {
            string temp = Path.Combine(Root, "tmp");
            // Logs from earlier runs are deleted so the returned text belongs to this run only;
            // with null media only the temp log folder is cleared.
            foreach (string logDir in new[] { Path.Combine(temp, "torneTecInstaller"), media == null ? null : media.LogDir })
            {
                if (logDir != null && Directory.Exists(logDir))
                {
                    Directory.Delete(logDir, true);
                }
            }
            // Output is read and thrown away; tests inspect the log files instead.
            var start = new ProcessStartInfo("mono", "\"" + Exe + "\" " + args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process p = Process.Start(start))
            {
                p.StandardOutput.ReadToEnd();
                p.StandardError.ReadToEnd();
                // Each run may take up to five minutes.
                Assert.True(p.WaitForExit(300000));
            }
            // A finished run moved its log to the product's ProgramData folder; an early exit left
            // it in the temp folder (where the last progress lines also land).
            return string.Concat(new[] { media == null ? null : Path.Combine(media.LogDir, "torneTecInstaller.log"), Path.Combine(temp, "torneTecInstaller", "torneTecInstaller.log") }
                                 .Where(File.Exists).Select(File.ReadAllText));
        }

        /// <summary>The last BOOTSTRAPPER_GLOBALRETURN of a log (the exit code).</summary>
        public static int GlobalReturn(string log)
        {
            // The last match wins because a log may hold several lines. For example, lines ending
            // in 0 and then -1 give -1. A log with none makes Last throw.
            return int.Parse(Regex.Matches(log, @"BOOTSTRAPPER_GLOBALRETURN: (-?\d+)").Cast<Match>().Last().Groups[1].Value);
        }

        public static void AssertReturn(int expected, string log)
        {
            // On failure the message shows the last 4000 characters of the log.
            Assert.True(expected == GlobalReturn(log), log.Substring(Math.Max(0, log.Length - 4000)));
        }

        public static string Registry(string key)
        {
            // Mono's registry keeps each key as a folder of lower-cased names holding values.xml.
            // For example, Software\Microsoft\...\{GUID} becomes
            // registry/LocalMachine/software/microsoft/.../{guid}/values.xml.
            string file = Path.Combine(Root, "registry", "LocalMachine", key.Replace('\\', '/').ToLowerInvariant(), "values.xml");
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        public static string StandIn(string file)
        {
            string path = Path.Combine(Root, "msi", file);
            // Returns an empty string for a missing file, so Contains and DoesNotContain need no
            // null check.
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }

        public static string History()
        {
            return File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "torneTec", "torneTec_InstallationHistoryLog.csv"));
        }
    }

    public class Media
    {
        /// <summary>
        /// Filled by MakeMedia from the script's output: Dir and Name come from the test, the rest
        /// from the script.
        /// </summary>
        public string Dir, Name, MediaPath, Config, ProductCode;

        public string LogDir
        {
            // The folder is named by the brace-less product code.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "torneTec", ProductCode.Trim('{', '}'), "torneTecInstaller"); }
        }

        public string BootstrapperDir
        {
            // The path lies under Root because CommonProgramFiles was redirected there; the
            // product code keeps its braces here.
            get { return Path.Combine(Sandbox.Root, "CommonFiles", "torneTec", "Setup", ProductCode, "Bootstrapper"); }
        }

        public string Install(string more = "")
        {
            // more is appended after a space; by default it is empty and leaves a trailing space.
            return Sandbox.Run(this, "--install --test --ignorependingreboot --msisearchpath=" + MediaPath + " --load=" + Config + " " + more);
        }
    }
}
