/*
 * Example for Tornetec.Regfree.Utilities: collects the manifests of the DLLs around a main
 * assembly into the main assembly's manifest (ManifestCollector), then checks the manifest set
 * (ManifestChecker), printing every result.
 *
 * Usage: Tornetec.Regfree.Example.exe [--external] [--merge] <main .exe/.dll, or a folder with one .exe>
 *   --external  write the main manifest as <main>.manifest instead of the internal resource
 *   --merge     merge the DLLs' COM entries into the main manifest instead of adding dependencies
 * Exit code: 0 without errors, 1 when an error was reported, 2 for a wrong command line.
 */
using System;
using System.IO;
using System.Linq;
using Tornetec.Regfree.Utilities;

namespace Tornetec.Regfree.Example
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var main = args.LastOrDefault(a => !a.StartsWith("--", StringComparison.Ordinal));
            if (main != null && Directory.Exists(main))
            {
                main = Directory.GetFiles(main, "*.exe").OrderBy(f => f).FirstOrDefault();
            }

            if (main == null || !File.Exists(main))
            {
                Console.Error.WriteLine("usage: Tornetec.Regfree.Example.exe [--external] [--merge] <main assembly or folder>");
                return 2;
            }

            main = Path.GetFullPath(main);
            var errors = 0;
            ResultHandler print = (message, type) =>
            {
                if (type == ResultType.Error)
                {
                    errors++;
                }

                Console.WriteLine("{0,-8}{1}", type, message);
            };

            Console.WriteLine("== collect " + main);
            var collector = new ManifestCollector(main)
            {
                ExternalManifestEnabled = args.Contains("--external"),
                ManifestMerge = args.Contains("--merge"),
                NewManifestBehavior = ManifestCreationType.External,
                ResultCallback = print
            };
            collector.Collect();

            Console.WriteLine("== check " + main);
            var checker = new ManifestChecker(main) { ResultCallback = print };
            checker.Check();

            return errors == 0 ? 0 : 1;
        }
    }
}
