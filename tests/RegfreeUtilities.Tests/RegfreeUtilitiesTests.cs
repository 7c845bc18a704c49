/*
 * Runs the registration-free manifest tools on small PE images built by PeImage, which are written
 * with embedded manifests or beside external .manifest files. Each test gets its own temp folder
 * from NewFolder. Attach routes every result of a collector or checker into a list of "Type:
 * message" strings. The tests assert on those strings, or on the manifests read back with
 * AssemblyConverter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Text;
using System.Xml;
using Microsoft.Manifest;
using Tornetec.Regfree.Utilities;
using Xunit;

namespace RegfreeUtilities.Tests
{
    public class RegfreeUtilitiesTests
    {
        /// <summary>
        /// Clsid1 is reused by Com2 in the consistency check to force a duplicate CLSID;
        /// MissingClsid is referenced but never defined by any file.
        /// </summary>
        private const string Clsid1 = "{11111111-1111-1111-1111-111111111111}";
        private const string Clsid2 = "{22222222-2222-2222-2222-222222222222}";
        private const string Iid = "{44444444-4444-4444-4444-444444444444}";
        private const string MissingClsid = "{99999999-9999-9999-9999-999999999999}";
        /// <summary>
        /// The IID of IDispatch; in merge mode its proxy stub entry is dropped while IThing's is
        /// kept.
        /// </summary>
        private const string IDispatchIid = "{00020400-0000-0000-C000-000000000046}";

        /// <summary>
        /// An asInvoker trustInfo; a main manifest without one is reported as an error by the
        /// checker.
        /// </summary>
        private const string TrustInfo =
            "<trustInfo xmlns=\"urn:schemas-microsoft-com:asm.v3\"><security><requestedPrivileges>" +
            "<requestedExecutionLevel level=\"asInvoker\" uiAccess=\"false\" /></requestedPrivileges></security></trustInfo>";

        private static string Manifest(string body)
        {
            // Wraps a body in an asm.v1 assembly root with manifestVersion 1.0; the validation
            // test removes that attribute to provoke a schema error.
            return "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" +
                   "<assembly xmlns=\"urn:schemas-microsoft-com:asm.v1\" manifestVersion=\"1.0\">" + body + "</assembly>";
        }

        private static string Identity(string name, string architecture = "x86")
        {
            // A null architecture leaves out the processorArchitecture attribute entirely, rather
            // than writing it empty.
            var arch = architecture == null ? string.Empty : " processorArchitecture=\"" + architecture + "\"";
            return "<assemblyIdentity name=\"" + name + "\" version=\"1.0.0.0\" type=\"win32\"" + arch + " />";
        }

        private static string ComFile(string file, string clsid, string more = "")
        {
            // For "Com1.dll" this gives the progid attribute "Com1.dll.Thing.1" and the child
            // progid "Com1.dll.Thing"; any extra content goes inside file, after comClass.
            return "<file name=\"" + file + "\"><comClass clsid=\"" + clsid + "\" progid=\"" + file + ".Thing.1\" threadingModel=\"Apartment\">" +
                   "<progid>" + file + ".Thing</progid></comClass>" + more + "</file>";
        }

        private static string Dependency(string name, string architecture = "x86")
        {
            return "<dependency><dependentAssembly>" + Identity(name, architecture) + "</dependentAssembly></dependency>";
        }

        private static string NewFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "regfree_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Collects every result ("Info: ...", "Warning: ...", "Error: ...").</summary>
        private static List<string> Attach(BaseManifestList list)
        {
            var messages = new List<string>();
            // The callback receives the message and its kind; the kind's text becomes the prefix,
            // such as "Error".
            list.ResultCallback = (message, type) => messages.Add(type + ": " + message);
            return messages;
        }

        private static string[] DependencyNames(assembly manifest)
        {
            // Sorted by name, so assertions do not depend on the order in which dependencies were
            // gathered.
            return manifest.dependency.Select(d => d.dependentAssembly.assemblyIdentity.name).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void CollectAddsTheComDllsToTheMainManifest()
        {
            var dir = NewFolder();
            var app = new PeImage().Write(Path.Combine(dir, "App.exe"));
            File.WriteAllText(app + ".manifest", Manifest(Identity("App") + TrustInfo));
            // Embedded manifests use resource id 2 for DLLs and id 1 for the exe.
            new PeImage().Manifest(Manifest(Identity("Com1") + ComFile("Com1.dll", Clsid1)), 2).Write(Path.Combine(dir, "Com1.dll"));
            // Com2 sits in a subfolder with an external manifest.
            var com2 = new PeImage().Write(Path.Combine(dir, "sub", "Com2.dll"));
            File.WriteAllText(com2 + ".manifest", Manifest(Identity("Com2") + ComFile("Com2.dll", Clsid2)));
            // The remaining three files cover a manifest without COM classes, a PE without any
            // manifest, and a file that is not an executable.
            new PeImage().Manifest(Manifest(Identity("Plain")), 2).Write(Path.Combine(dir, "Plain.dll"));
            new PeImage().Write(Path.Combine(dir, "NoManifest.dll"));
            File.WriteAllText(Path.Combine(dir, "Notes.dll"), "not an executable");

            var collector = new ManifestCollector(app);
            var messages = Attach(collector);
            collector.Collect();

            // The non-PE Notes.dll causes no error; Plain.dll and NoManifest.dll only show up as
            // info lines.
            Assert.DoesNotContain(messages, m => m.StartsWith("Error"));
            var main = AssemblyConverter.FromFile(app + ".manifest");
            // Only the two DLLs with COM classes become dependencies, and the existing trustInfo
            // of the main manifest is kept.
            Assert.Equal(new[] { "Com1", "Com2" }, DependencyNames(main));
            Assert.Equal("asInvoker", main.trustInfo[0].security.requestedPrivileges.requestedExecutionLevel.level);
            // Com2 lives in a subfolder: its manifest is written beside App.exe, naming sub/Com2.dll
            var relative = AssemblyConverter.FromFile(Path.Combine(dir, "Com2.manifest"));
            Assert.Equal(Path.Combine("sub", "Com2.dll"), relative.file[0].name);
            Assert.Contains("Info: \t\t" + Path.Combine(dir, "Plain.dll"), messages);
            Assert.Contains("Info: \tNo COM information in the manifest:", messages);
            Assert.Contains("Info: \t\t" + Path.Combine(dir, "NoManifest.dll"), messages);
        }

        [Fact]
        public void CollectInExternalModeWritesTheCollectedDependencies()
        {
            var dir = NewFolder();
            // The manifest is embedded in the exe here, so external mode has to produce a
            // .manifest file from it.
            var app = new PeImage().Manifest(Manifest(Identity("App") + TrustInfo), 1).Write(Path.Combine(dir, "App.exe"));
            new PeImage().Manifest(Manifest(Identity("Com1") + ComFile("Com1.dll", Clsid1)), 2).Write(Path.Combine(dir, "Com1.dll"));

            var collector = new ManifestCollector(app) { ExternalManifestEnabled = true };
            var messages = Attach(collector);
            collector.Collect();

            Assert.Contains("Info: External manifest " + app + ".manifest written.", messages);
            var written = AssemblyConverter.FromFile(app + ".manifest");
            // The written file carries the collected dependency and keeps the trustInfo taken from
            // the embedded manifest.
            Assert.Equal(new[] { "Com1" }, DependencyNames(written));
            Assert.NotNull(written.trustInfo);
        }

        [Fact]
        public void CollectWithMergeTakesOverTheDllEntriesWithoutStandardInterfaces()
        {
            var dir = NewFolder();
            var app = new PeImage().Manifest(Manifest(Identity("App") + TrustInfo), 1).Write(Path.Combine(dir, "App.exe"));
            var proxies = "<comInterfaceExternalProxyStub iid=\"" + IDispatchIid + "\" name=\"IDispatch\" />" +
                          "<comInterfaceExternalProxyStub iid=\"" + Iid + "\" name=\"IThing\" />";
            new PeImage().Manifest(Manifest(Identity("Com1") + ComFile("Com1.dll", Clsid1) + proxies), 2).Write(Path.Combine(dir, "Com1.dll"));

            // With merge on, the DLL's file and proxy stub entries are copied into the main
            // manifest instead of being referenced as a dependency.
            var collector = new ManifestCollector(app) { ExternalManifestEnabled = true, ManifestMerge = true };
            Attach(collector);
            collector.Collect();

            var written = AssemblyConverter.FromFile(app + ".manifest");
            Assert.Null(written.dependency);
            Assert.Equal(Clsid1, written.file.Single().comClass.Single().clsid);
            // Of the two proxy stubs only IThing remains; the IDispatch entry, a standard
            // interface, is left out.
            Assert.Equal("IThing", written.comInterfaceExternalProxyStub.Single().name);
        }

        [Fact]
        public void CollectIgnoresItsOwnProcessHoldingTheMainFile()
        {
            var dir = NewFolder();
            var app = new PeImage().Manifest(Manifest(Identity("App") + TrustInfo), 1).Write(Path.Combine(dir, "App.exe"));
            new PeImage().Manifest(Manifest(Identity("Com1") + ComFile("Com1.dll", Clsid1)), 2).Write(Path.Combine(dir, "Com1.dll"));
            var collector = new ManifestCollector(app) { ExternalManifestEnabled = true };
            var messages = Attach(collector);

            var watch = Stopwatch.StartNew();
            // The mapped read-only view keeps App.exe open by this same process while Collect
            // runs.
            using (var map = MemoryMappedFile.CreateFromFile(app, FileMode.Open, null, 0, MemoryMappedFileAccess.Read))
            using (map.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read))
            {
                collector.Collect();
            }

            Assert.DoesNotContain(messages, m => m.StartsWith("Error"));
            // Collect must neither fail nor stall on the held file: it finishes within 20 seconds
            // and writes the external manifest.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), watch.Elapsed.ToString());
            Assert.True(File.Exists(app + ".manifest"));
        }

        [Fact]
        public void CheckReportsTheInconsistenciesOfAManifestSet()
        {
            var dir = NewFolder();
            // The checker reports the first Id as Windows 10 compatibility and the second as
            // unknown.
            var compatibility = "<compatibility xmlns=\"urn:schemas-microsoft-com:compatibility.v1\"><application>" +
                                "<supportedOS Id=\"{8e0f7a12-bfb3-4fe8-b9a5-48fd50a15a9a}\" /><supportedOS Id=\"{00000000-0000-0000-0000-000000000001}\" />" +
                                "</application></compatibility>";
            // The App manifest has no trustInfo, depends on Com1 (x86), Com2 (amd64) and Gone,
            // which matches no file.
            var app = new PeImage()
                .Manifest(Manifest(Identity("App") + Dependency("Com1") + Dependency("Com2", "amd64") + Dependency("Gone") + compatibility), 1)
                .Write(Path.Combine(dir, "App.exe"));
            // Com1's proxy stub names MissingClsid as its proxy/stub CLSID, which no manifest
            // defines.
            var proxy = "<comInterfaceProxyStub iid=\"" + Iid + "\" name=\"IThing\" proxyStubClsid32=\"" + MissingClsid + "\" />";
            new PeImage().Manifest(Manifest(Identity("Com1") + ComFile("Com1.dll", Clsid1, proxy)), 2).Write(Path.Combine(dir, "Com1.dll"));
            // Com2 is an amd64 image whose comClass reuses Clsid1, giving both the duplicate CLSID
            // and the mixed-architecture findings.
            new PeImage { Machine = PeImage.Amd64 }.Manifest(Manifest(Identity("Com2", "amd64") + ComFile("Com2.dll", Clsid1)), 2).Write(Path.Combine(dir, "Com2.dll"));

            var checker = new ManifestChecker(app);
            var messages = Attach(checker);
            checker.Check();

            Assert.Contains("Error: Dependency Gone not found.", messages);
            Assert.Contains("Error: The manifest of " + app + " has no trustInfo element.", messages);
            Assert.Contains("Info: " + app + " declares Windows 10 compatibility.", messages);
            Assert.Contains("Error: Unknown supportedOS Id {00000000-0000-0000-0000-000000000001} in " + app + ".", messages);
            Assert.Contains("Error: Duplicate CLSID entries found:", messages);
            Assert.Contains("Error: \tCLSID " + Clsid1 + " is defined in:", messages);
            Assert.Contains("Warning: Missing proxy/stubs:", messages);
            Assert.Contains("Warning: \t" + MissingClsid + " is referenced but not defined by:", messages);
            Assert.Contains("Warning: Com2 needs processor architecture Amd64, but " + app + " is X86.", messages);
            Assert.Contains(messages, m => m.StartsWith("Error: The processor architectures ") && m.EndsWith(" are mixed in " + app + "."));
        }

        [Fact]
        public void CheckAcceptsADependencyWithoutProcessorArchitecture()
        {
            var dir = NewFolder();
            // Neither the dependency nor Com1's identity names an architecture, and the match
            // succeeds with no error.
            var app = new PeImage().Manifest(Manifest(Identity("App") + TrustInfo + Dependency("Com1", null)), 1).Write(Path.Combine(dir, "App.exe"));
            new PeImage().Manifest(Manifest(Identity("Com1", null) + ComFile("Com1.dll", Clsid1)), 2).Write(Path.Combine(dir, "Com1.dll"));

            var checker = new ManifestChecker(app);
            var messages = Attach(checker);
            checker.Check();

            Assert.Contains("Info: Assemblies used by " + app + ":", messages);
            Assert.Contains("Info: \t" + Path.Combine(dir, "Com1.dll"), messages);
            Assert.DoesNotContain(messages, m => m.StartsWith("Error"));
        }

        [Fact]
        public void CheckWarnsAboutManagedAndNativeDefinitionsInOneManifest()
        {
            var dir = NewFolder();
            var app = new PeImage().Manifest(Manifest(Identity("App") + TrustInfo + Dependency("Mixed")), 1).Write(Path.Combine(dir, "App.exe"));
            // One manifest holds both a clrClass and a native comInterfaceExternalProxyStub, which
            // triggers the mixing warning.
            var body = Identity("Mixed") + "<file name=\"Mixed.dll\" />" +
                       "<clrClass clsid=\"" + Clsid2 + "\" name=\"Mixed.Thing\" runtimeVersion=\"v4.0.30319\" />" +
                       "<comInterfaceExternalProxyStub iid=\"" + Iid + "\" name=\"IThing\" />";
            new PeImage().Manifest(Manifest(body), 2).Write(Path.Combine(dir, "Mixed.dll"));

            var checker = new ManifestChecker(app);
            var messages = Attach(checker);
            checker.Check();

            Assert.Contains("Warning: The manifest mixes managed (clrClass/clrSurrogate) and native COM definitions:", messages);
        }

        [Fact]
        public void CheckCountsTheTypelibResourcesOfADll()
        {
            var dir = NewFolder();
            var app = new PeImage().Manifest(Manifest(Identity("App") + TrustInfo + Dependency("Com1")), 1).Write(Path.Combine(dir, "App.exe"));
            // Two resources of the string type "TYPELIB" (this also exercises PeImage's named-type
            // path) while the manifest declares no typelib.
            new PeImage()
                .Manifest(Manifest(Identity("Com1") + ComFile("Com1.dll", Clsid1)), 2)
                .Resource("TYPELIB", 1, "MSFT")
                .Resource("TYPELIB", 2, "MSFT")
                .Write(Path.Combine(dir, "Com1.dll"));

            var checker = new ManifestChecker(app);
            var messages = Attach(checker);
            checker.Check();

            Assert.Contains("Warning: The assembly contains more TYPELIB resources than the manifest declares:", messages);
        }

        [Fact]
        public void ConvertRoundTripsAManifest()
        {
            var xml = Manifest(
                Identity("App") + ComFile("Com1.dll", Clsid1) +
                "<clrClass clsid=\"" + Clsid2 + "\" progid=\"Net.Thing.1\" name=\"Net.Thing\"><progid>Net.Thing</progid></clrClass>" +
                "<trustInfo xmlns=\"urn:schemas-microsoft-com:asm.v2\"><security><requestedPrivileges xmlns=\"urn:schemas-microsoft-com:asm.v3\">" +
                "<requestedExecutionLevel level=\"requireAdministrator\" uiAccess=\"false\" /></requestedPrivileges></security></trustInfo>" +
                "<compatibility xmlns=\"urn:schemas-microsoft-com:compatibility.v1\"><application><supportedOS Id=\"{35138b9a-5d96-4fbd-8e2d-a2440225f93a}\" /></application></compatibility>" +
                "<application xmlns=\"urn:schemas-microsoft-com:asm.v3\"><windowsSettings><dpiAware xmlns=\"http://schemas.microsoft.com/SMI/2005/WindowsSettings\">true</dpiAware></windowsSettings></application>");

            // Parses, serializes and parses again, so every asserted value must survive a full
            // round trip.
            var again = AssemblyConverter.FromString(AssemblyConverter.ToString(AssemblyConverter.FromString(xml)));

            var comClass = again.file[0].comClass[0];
            Assert.Equal("Com1.dll.Thing.1", comClass.progid);
            // Child progid elements come back as raw XmlNode arrays; the progid attribute of
            // clrClass maps to progid1 because progid already names the child list.
            Assert.Equal("Com1.dll.Thing", ((XmlNode[])comClass.versiondependendprogids[0])[0].Value);
            Assert.Equal("Net.Thing.1", again.clrClass[0].progid1);
            Assert.Equal("Net.Thing", ((XmlNode[])again.clrClass[0].progid[0])[0].Value);
            // A requestedPrivileges element in the asm.v3 namespace inside an asm.v2 trustInfo
            // deserializes as requestedPrivilegesV3.
            Assert.IsType<requestedPrivilegesV3>(again.trustInfo[0].security.requestedPrivileges);
            Assert.Equal("requireAdministrator", again.trustInfo[0].security.requestedPrivileges.requestedExecutionLevel.level);
            Assert.Equal("{35138b9a-5d96-4fbd-8e2d-a2440225f93a}", again.compatibility.application.supportedOS.Single().Id);
            Assert.True(again.application.windowsSettings.dpiAware);

            string reason;
            // Truncated XML yields null with a parse reason, while a null assembly yields "No
            // manifest found.".
            Assert.Null(AssemblyConverter.TryFromString("<assembly", out reason));
            Assert.NotEqual("No manifest found.", reason);
            Assert.Null(AssemblyConverter.TryToString(null, out reason));
            Assert.Equal("No manifest found.", reason);
        }

        [Fact]
        public void ValidateReportsWhatTheSchemaRejects()
        {
            string errors;
            var valid = Manifest(Identity("App") + ComFile("Com1.dll", Clsid1) + TrustInfo);
            // Validate returns false when the schema accepts the manifest, leaving errors empty,
            // and true when it reports errors.
            Assert.False(new ManifestValidator().Validate(valid, out errors));
            Assert.Equal(string.Empty, errors);

            // Dropping manifestVersion and corrupting the CLSID each produce an error that names
            // the offending item.
            var invalid = valid.Replace(" manifestVersion=\"1.0\"", string.Empty).Replace(Clsid1, "not-a-guid");
            Assert.True(new ManifestValidator().Validate(invalid, out errors));
            Assert.Contains("manifestVersion", errors);
            Assert.Contains("not-a-guid", errors);
        }

        [Fact]
        public void InspectTellsManifestStateAndIdentityOfABinary()
        {
            var dir = NewFolder();
            var native = new DllAssemblyManifest(new FileInfo(
                new PeImage().Manifest(Manifest(Identity("Com1") + ComFile("Com1.dll", Clsid1)), 2).Write(Path.Combine(dir, "Com1.dll"))));
            var managed = new DllAssemblyManifest(new FileInfo(
                new PeImage { Machine = PeImage.Amd64, ClrFlags = 1 }.Write(Path.Combine(dir, "Net.dll"))));

            Assert.True(native.HasInternalManifest);
            Assert.False(native.HasExternalManifest);
            Assert.True(native.MergeElementsAvailable);
            Assert.False(native.IsManaged);
            Assert.True(native.HasExecutableCode);
            Assert.Equal("Com1", native.AsIdenity.name);

            // the managed header lies at the start of the section after .text
            Assert.True(managed.HasNoManifest);
            Assert.Equal("No manifest found.", managed.ValidationError);
            Assert.True(managed.IsManaged);
            Assert.False(managed.IsSigned);
            Assert.Equal("Net", managed.AsIdenity.name);
            Assert.Equal("0.0.0.0", managed.AsIdenity.version);
            Assert.Equal("amd64", managed.AsIdenity.processorArchitecture);

            // a 32-bit managed image is a win32 assembly for any processor
            var managed32 = new DllAssemblyManifest(new FileInfo(new PeImage { ClrFlags = 1 }.Write(Path.Combine(dir, "Net32.dll"))));
            Assert.Equal("win32", managed32.AsIdenity.type);
            Assert.Equal("msil", managed32.AsIdenity.processorArchitecture);
        }

        [Fact]
        public void AClrDirectoryOutsideAllSectionsIsNoManagedHeader()
        {
            var dir = NewFolder();
            // No section covers RVA 0x7FFF0000; if it were taken as file offset 0, the odd value
            // PeImage writes at DOS offset 16 would read as IL-only flags, so IsManaged being
            // false shows the directory is rejected.
            var file = new PeImage { ClrFlags = 1, ClrDirectoryRva = 0x7FFF0000 }.Write(Path.Combine(dir, "Odd.dll"));

            Assert.False(new DllAssemblyManifest(new FileInfo(file)).IsManaged);
        }

        // with room for a section header the first write adds a section after .reloc and the later
        // ones grow it; a 64-bit managed image has none (as a C# compiler's exe): .reloc moves behind .rsrc
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void WriteStoresTheManifestInTheExeAndKeepsItsOtherResources(bool noRoomForASection)
        {
            var dir = NewFolder();
            // Headers end at 0x200: the 64-bit managed image uses 64 + 24 + 240 + 4 × 40 = 488
            // bytes, below the 528 a fifth section header needs; the 32-bit native one uses 432
            // with three sections, leaving room.
            var image = noRoomForASection ? new PeImage { Machine = PeImage.Amd64, ClrFlags = 1 } : new PeImage();
            // A "TEXT" resource with id 7 checks that rewriting the exe keeps resources other than
            // the manifest.
            var app = image.Manifest(Manifest(Identity("App") + TrustInfo), 1).Resource("TEXT", 7, "kept").Write(Path.Combine(dir, "App.exe"));
            var com1 = new PeImage().Manifest(Manifest(Identity("Com1") + ComFile("Com1.dll", Clsid1)), 2).Write(Path.Combine(dir, "Com1.dll"));
            var main = new MainManifestAssembly(new FileInfo(app)) { ManifestMerge = false };
            main.AddManifestDependency(new DllAssemblyManifest(new FileInfo(com1)));

            string error;
            // Exporting writes only the separate file, leaving the exe untouched, and reports
            // success through the return value.
            Assert.True(main.ExportManifest(Path.Combine(dir, "export.manifest"), ManifestCreationType.None, out error));
            Assert.Equal(new[] { "Com1" }, DependencyNames(AssemblyConverter.FromFile(Path.Combine(dir, "export.manifest"))));

            // The error text serves as the assert message if writing fails.
            Assert.True(main.WriteManifest(out error), error);
            // Reopened from disk, so the assertions read what was actually stored in the exe.
            var written = new MainManifestAssembly(new FileInfo(app));
            Assert.Equal(new[] { "Com1" }, DependencyNames(written.Manifest));
            // the backup of the original manifest (a named type) and the image's own resource stay readable
            Assert.Null(written.OriginalManifest.dependency);
            // ResourceSerializer is not public, so its ReadResource(path, id, type) is called
            // through reflection to read resource 7 of type "TEXT".
            var read = typeof(MainManifestAssembly).Assembly.GetType("Tornetec.Regfree.Utilities.ResourceSerializer")
                .GetMethod("ReadResource", new[] { typeof(string), typeof(uint), typeof(string) });
            Assert.Equal("kept", Encoding.UTF8.GetString((byte[])read.Invoke(null, new object[] { app, 7u, "TEXT" })));
        }
    }
}
