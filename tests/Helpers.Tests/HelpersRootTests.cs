/*
 * Tests root Helpers utilities: instance product codes from a Guid's last hex digit, and numeric
 * MsiVersion comparison. Reboot and 8.3 name checks read registry values, and path helpers prefix,
 * complete and find paths. Other tests cover unique temp names, directory removal, shell link
 * layout, and running programs listed in a file. The registry tests write under HKEY_LOCAL_MACHINE
 * and remove the value in finally. They need write rights there and change machine state while
 * they run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.Processes;
using Xunit;

namespace Helpers.Tests
{
    [Collection("Logger")]
    public class HelpersRootTests
    {
        private static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "helperstest_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void InstanceDigitIsTheLastHexDigitOfTheGuid()
        {
            // The final hex digit is returned as written, case kept; null or text without digits
            // gives '\0'.
            Assert.Equal('0', InstanceGuids.GetLastDigit("{12345678-ABCD-EF01-2345-6789ABCDEF00}"));
            Assert.Equal('a', InstanceGuids.GetLastDigit("12345678-abcd-ef01-2345-6789abcdef0a"));
            Assert.Equal('\0', InstanceGuids.GetLastDigit(null));
            Assert.Equal('\0', InstanceGuids.GetLastDigit("{}"));
            // Only the last digit changes; braces and the other digits' case stay.
            Assert.Equal("{12345678-ABCD-EF01-2345-6789ABCDEFA3}", InstanceGuids.ReplaceLastDigit("{12345678-ABCD-EF01-2345-6789ABCDEFA0}", '3'));
            Assert.Equal("12345678-abcd-ef01-2345-6789abcdefaF", InstanceGuids.ReplaceLastDigit("12345678-abcd-ef01-2345-6789abcdefa0", 'F'));

            Guid main = new Guid("12345678-ABCD-EF01-2345-6789ABCDEF07");
            // One Guid per hex digit with index equal to that digit, so the main Guid's own 7 is
            // replaced as well: index 0 ends in 0, index 15 in f.
            var instances = InstanceGuids.CreateInstanceProductCodeGuids(main);
            Assert.Equal(16, instances.Distinct().Count());
            Assert.Equal("12345678-abcd-ef01-2345-6789abcdef00", instances[0].ToString());
            Assert.Equal("12345678-abcd-ef01-2345-6789abcdef0f", instances[15].ToString());
        }

        [Fact]
        public void MsiVersionComparesNumericallyPartByPart()
        {
            // Parts compare as numbers: 5 < 10 even though "5" sorts after "10" as text.
            Assert.True(new MsiVersion("7.5.0").CompareTo(new MsiVersion("7.10.0")) < 0);
            // The first differing part decides: 19045 > 9200, whatever the extra revision part
            // says.
            Assert.True(new MsiVersion("10.0.19045").CompareTo(new MsiVersion("10.0.9200.1")) > 0);
            Assert.Equal(0, new MsiVersion("4.5").CompareTo(new MsiVersion("4.5.0.0")));
            var version = new MsiVersion("10.0.19045.3");
            Assert.Equal(new[] { 10, 0, 19045, 3 }, new[] { version.MajorVersion, version.MinorVersion, version.BuildNumber, version.RevisionNumber });
            Assert.Equal("4.5.0.0", new MsiVersion("4.5").ToString());
            // More than four parts, or a part that is not a number, throws FormatException.
            Assert.Throws<FormatException>(() => new MsiVersion("1.2.3.4.5"));
            Assert.Throws<FormatException>(() => new MsiVersion("1.x"));
        }

        [Fact]
        public void PendingFileRenameOperationsAreFound()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager"))
            {
                try
                {
                    // With an entry, both checks report true. With an empty list, Check gives
                    // false while Find still gives true, so only Check looks at the content.
                    key.SetValue("PendingFileRenameOperations", new[] { @"\??\C:\old.dll", "" }, RegistryValueKind.MultiString);
                    Assert.True(RebootRequired.CheckPendingFileRenameOperationsKeyValue());
                    Assert.True(RebootRequired.FindPendingFileRenameOperationsKeyValue());

                    key.SetValue("PendingFileRenameOperations", new string[0], RegistryValueKind.MultiString);
                    Assert.False(RebootRequired.CheckPendingFileRenameOperationsKeyValue());
                    Assert.True(RebootRequired.FindPendingFileRenameOperationsKeyValue());
                }
                finally
                {
                    key.DeleteValue("PendingFileRenameOperations", false);
                }
            }

            // Once the value is deleted both report false, which holds only if the machine has no
            // pending renames of its own.
            Assert.False(RebootRequired.CheckPendingFileRenameOperationsKeyValue());
            Assert.False(RebootRequired.FindPendingFileRenameOperationsKeyValue());
        }

        [Fact]
        public void EightDotThreePolicyDecidesBeforeTheVolume()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\FileSystem"))
            {
                try
                {
                    key.SetValue("NtfsDisable8dot3NameCreation", 0, RegistryValueKind.DWord);
                    // Value 0 gives true and 1 gives false for the same volume, so the registry
                    // value decides before the volume is asked.
                    Assert.True(DeviceIoControl.Is8dot3Enabled(Path.GetTempPath()));
                    key.SetValue("NtfsDisable8dot3NameCreation", 1, RegistryValueKind.DWord);
                    Assert.False(DeviceIoControl.Is8dot3Enabled(Path.GetTempPath()));
                }
                finally
                {
                    key.DeleteValue("NtfsDisable8dot3NameCreation", false);
                }
            }
        }

        [Fact]
        public void PathStringsAreCompletedAndTransformed()
        {
            char sep = Path.DirectorySeparatorChar;
            // Null and empty come back unchanged; a separator is added only when it is missing.
            Assert.Null(Filesystem.EndWithPathSeperator(null));
            Assert.Equal(string.Empty, Filesystem.EndWithPathSeperator(string.Empty));
            Assert.Equal(@"C:\Temp\", Filesystem.EndWithPathSeperator(@"C:\Temp\"));
            Assert.Equal("/tmp" + sep, Filesystem.EndWithPathSeperator("/tmp"));

            // A local absolute path gets "\\?\" and a UNC path "\\?\UNC\"; a path already
            // prefixed, or a relative one, gives an empty string.
            Assert.Equal(@"\\?\C:\Program Files\x", Filesystem.TransformPathString(@"C:\Program Files\x"));
            Assert.Equal(@"\\?\UNC\server\share\x", Filesystem.TransformPathString(@"\\server\share\x"));
            Assert.Equal(string.Empty, Filesystem.TransformPathString(@"\\?\C:\x"));
            Assert.Equal(string.Empty, Filesystem.TransformPathString(@"relative\x"));
        }

        [Fact]
        public void UniqueFileNamesAndFoundFiles()
        {
            string dir = NewFolder();
            // A null folder means the temp folder. The extension works with or without a dot, no
            // file is created, and repeated calls give different names.
            FileInfo unique = Filesystem.CreateUniqueFileName(null, "dSPACEtemp", "dir");
            Assert.Equal(Path.GetFullPath(Path.GetTempPath()), Path.GetFullPath(unique.DirectoryName + Path.DirectorySeparatorChar));
            Assert.StartsWith("dSPACEtemp", unique.Name);
            Assert.EndsWith(".dir", unique.Name);
            Assert.False(unique.Exists);
            Assert.NotEqual(unique.FullName, Filesystem.CreateUniqueFileName(null, "dSPACEtemp", "dir").FullName);
            Assert.EndsWith(".log", Filesystem.CreateUniqueFileName(dir, "MSI", ".log").Name);

            File.WriteAllText(Path.Combine(dir, "tool.exe"), "");
            // The search list is split at ';'; a folder that does not exist is skipped, and a file
            // found nowhere gives null.
            Assert.Equal(Path.Combine(dir, "tool.exe"), Filesystem.FindFile("tool.exe", "/nonexistent;" + dir).FullName);
            Assert.Null(Filesystem.FindFile("missing_tool.exe", dir));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void FolderTreesAreDeleted()
        {
            string dir = NewFolder();
            Directory.CreateDirectory(Path.Combine(dir, "a", "b"));
            Directory.CreateDirectory(Path.Combine(dir, "c"));
            File.WriteAllText(Path.Combine(dir, "c", "keep.txt"), "x");
            // a and a\b contain no files and are removed; c keeps its file and stays.
            Filesystem.DeleteEmptyDirectoryRecursive(dir);
            Assert.False(Directory.Exists(Path.Combine(dir, "a")));
            Assert.True(File.Exists(Path.Combine(dir, "c", "keep.txt")));

            string readOnly = Path.Combine(dir, "c", "keep.txt");
            Filesystem.SetReadonlyFlagToFile(readOnly);
            Assert.True(new FileInfo(readOnly).IsReadOnly);
            // The rest of the tree goes, including the file just made read-only.
            Filesystem.DeleteDirectoryRecursive(new DirectoryInfo(dir));
            Assert.False(Directory.Exists(dir));
        }

        [Fact]
        public void ShortcutFileNamesTargetDescriptionAndWindow()
        {
            string dir = NewFolder();
            string target = Path.Combine(dir, "torneTecHelpDesk.exe");
            File.WriteAllText(target, "exe");
            string lnk = Path.Combine(dir, "Start Menu", "torneTecHelpDesk.lnk");
            // The "Start Menu" folder does not exist yet, so Save must create it.
            new ShellLink { Target = target, Description = "torneTec HelpDesk 7.5", DisplayMode = ShellLink.LinkDisplayMode.edmMaximized }.Save(lnk);

            byte[] data = File.ReadAllBytes(lnk);
            // The header is 0x4C bytes, followed by the link CLSID at bytes 4 to 19. ShowCommand
            // at offset 60 is 3, the maximized window value.
            Assert.Equal(0x4C, BitConverter.ToInt32(data, 0));
            Assert.Equal(new Guid("00021401-0000-0000-C000-000000000046"), new Guid(data.Skip(4).Take(16).ToArray()));
            Assert.Equal(3, BitConverter.ToInt32(data, 60));
            Assert.Contains(target, System.Text.Encoding.Default.GetString(data));
            // The block at 76 is read as LinkInfo starting with its 4-byte size. Skipping it lands
            // on the description: a 2-byte character count, then UTF-16 text.
            int description = 76 + BitConverter.ToInt32(data, 76);
            Assert.Equal("torneTec HelpDesk 7.5", System.Text.Encoding.Unicode.GetString(data, description + 2, 2 * BitConverter.ToInt16(data, description)));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ProgramsFileNamesTheRunningProgramsOfOneKind()
        {
            string dir = NewFolder();
            string file = Path.Combine(dir, "programs.txt");
            // A real "sleep" process is listed as GUIless so that it can be found and then killed.
            using (Process sleeper = Process.Start(new ProcessStartInfo("sleep", "60") { UseShellExecute = false }))
            {
                string self = Process.GetCurrentProcess().ProcessName + ".exe";
                // Lines are "name;kind". The blank line is skipped, notRunning4711.exe is not
                // running, and BootStrapper.exe has no kind, so it appears in neither result.
                File.WriteAllLines(file, new[] { self + ";GUI", "notRunning4711.exe;GUI", "", "sleep.exe;GUIless", "BootStrapper.exe" });

                Assert.True(RunningPrograms.CheckRunningPrograms(file, "GUI", out var gui));
                Assert.Equal(new[] { self }, gui);
                Assert.True(RunningPrograms.CheckRunningPrograms(file, "GUIless", out var guiLess));
                Assert.Equal(new[] { "sleep.exe" }, guiLess);

                // Killing the listed program ends sleep long before its 60 seconds.
                RunningPrograms.KillProceses(guiLess);
                Assert.True(sleeper.WaitForExit(10000));
            }

            // A missing list file gives false.
            Assert.False(RunningPrograms.CheckRunningPrograms(Path.Combine(dir, "missing.txt"), "GUI", out _));
            Directory.Delete(dir, true);
        }
    }
}
