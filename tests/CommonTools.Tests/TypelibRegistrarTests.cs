/*
 * Drives the type library registrar through its program entry point and through TypelibRegistrar
 * itself. Each test writes a small type library file, runs the registrar with switches, and checks
 * the exit code. Registrations land as record files under a temp folder whose path is passed in
 * TYPELIB_REGISTRY_DIR, and Record builds the file name expected for a given library id and scope.
 */
using System;
using System.IO;
using System.Text;
using Tornetec.Common.Tools;
using Xunit;

namespace CommonTools.Tests
{
    public class TypelibRegistrarTests
    {
        // The oleaut32 stand-in records registrations as files in this folder.
        private static readonly string Registry = Path.Combine(Path.GetTempPath(), "tlbreg_" + Guid.NewGuid().ToString("N"));

        static TypelibRegistrarTests()
        {
            // Set before any test runs, so every registration of this test class lands in one
            // fresh folder.
            Environment.SetEnvironmentVariable("TYPELIB_REGISTRY_DIR", Registry);
        }

        private static int Main(params string[] args)
        {
            // Runs the registrar's Main through reflection and returns its exit code as an int.
            return (int)typeof(TypelibRegistrar).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }

        // A minimal MSFT type library (no type infos) with the given library id, version 2.4, LCID 0x409, win32.
        // Relative path: on this host an absolute path starts with "/" and would be read as a switch.
        private static string MakeTypeLib(Guid libId)
        {
            // The folder is relative, so it is created under the current directory.
            var dir = "tlb_" + Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(dir);
            var file = Path.Combine(dir, "lib.tlb");
            using (var w = new BinaryWriter(File.Create(file)))
            {
                // header: magic, format, libid at 0 in the GUID table, lcid, lcid2, syskind, version, flags, no type infos
                w.Write(Encoding.ASCII.GetBytes("MSFT"));
                foreach (var v in new[] { 0x10002, 0, 0x409, 0x409, 1, 4 << 16 | 2, 0, 0 })
                    w.Write(v);
                for (int i = 0; i < 12; i++)
                    w.Write(-1);
                // segment directory; the GUID table (segment 5) follows it
                for (int i = 0; i < 15; i++)
                {
                    // Segment 5 starts at 0x54, the size of the header written above (4 magic
                    // bytes plus 20 ints), plus 15 directory entries of 16 bytes each: 84 + 240 =
                    // 324. Its length of 24 is the 16-byte GUID plus the two ints after it.
                    w.Write(i == 5 ? 0x54 + 15 * 16 : -1);
                    w.Write(i == 5 ? 24 : 0);
                    w.Write(-1);
                    w.Write(0x0F);
                }
                w.Write(libId.ToByteArray());
                w.Write(-1);
                w.Write(-1);
            }
            return file;
        }

        private static string Record(string scope, Guid libId)
        {
            // The name must match the values written by MakeTypeLib: the library id in uppercase
            // within braces, version 2.4, LCID 409 and win32.
            return Path.Combine(Registry, scope, "{" + libId.ToString().ToUpperInvariant() + "}_2.4_409_win32");
        }

        [Fact]
        public void NoFileShowsHelp()
        {
            var output = new StringWriter();
            var stdout = Console.Out;
            // Captures the help text. The finally block puts the console back even if Main throws.
            Console.SetOut(output);
            try
            {
                Assert.Equal(0, Main());
            }
            finally
            {
                Console.SetOut(stdout);
            }
            Assert.Contains("-n N", output.ToString());
        }

        [Fact]
        public void UnknownSwitchIsInvalidArgument()
        {
            // The help lists a lowercase "-n N". The uppercase "-N" must be rejected as an invalid
            // argument, not taken as the same switch.
            Assert.Equal((int)ExitCodes.InvalidCommandLineArgument, Main("-N", "1", MakeTypeLib(Guid.NewGuid())));
        }

        [Fact]
        public void FileGoneAfterParsing()
        {
            var file = MakeTypeLib(Guid.NewGuid());
            var registrar = new TypelibRegistrar();
            registrar.ParseCommandLine(new[] { file });
            File.Delete(file);

            // Parsing accepts the file. Only Run finds it gone and returns PathNotFound.
            Assert.Equal(ExitCodes.PathNotFound, registrar.Run());
        }

        [Fact]
        public void RegistersForMachine()
        {
            var libId = Guid.NewGuid();
            var file = MakeTypeLib(libId);

            Assert.Equal(0, Main(file));
            // With no switch, the registration is for the machine, and its record's first line is
            // the type library's full path.
            Assert.Equal(Path.GetFullPath(file), File.ReadAllLines(Record("machine", libId))[0]);
        }

        [Fact]
        public void RegistersForUser()
        {
            var libId = Guid.NewGuid();
            var file = MakeTypeLib(libId);

            // With -l, only a user record is written and no machine record.
            Assert.Equal(0, Main("-l", "-q", file));
            Assert.True(File.Exists(Record("user", libId)));
            Assert.False(File.Exists(Record("machine", libId)));
        }

        [Fact]
        public void UnregistersWithAttributesFromTheTypeLib()
        {
            var libId = Guid.NewGuid();
            var file = MakeTypeLib(libId);
            Assert.Equal(0, Main(file));

            // Only the file is passed to -u, so the library id, version and LCID for the removal
            // are read from the type library itself.
            Assert.Equal(0, Main("-u", file));
            Assert.False(File.Exists(Record("machine", libId)));
        }
    }
}
