/*
 * Validates a registration-free COM setup. Starting from one assembly's manifest, it resolves the
 * dependencies next to it, gathers the COM and CLR entries of all their manifests, and reports
 * duplicates, unresolved references, misplaced settings and processor-architecture conflicts
 * through the base class's Report methods. Check is the only public method and drives the rest in
 * order: it fills dependendFiles, runs CheckMergedManifestContent over the collected manifests,
 * runs CheckManifestProcessorArchitecture on the main file, then does the exe-only trust-info and
 * compatibility checks. The merged check feeds every ID into shared DuplicateIdChecker and
 * ReferenceChecker instances and prints them only after all manifests are scanned, so each ID is
 * judged against the whole set. The architecture checks rely on CheckPeHeader, which turns the PE
 * machine type into a small numeric code and asks DllHasComManifestOrTypelibrary whether an
 * embedded XML manifest declares COM classes.
 */
namespace Tornetec.Regfree.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using Tornetec.Regfree.Utilities.Properties;
    using Microsoft.Manifest;

    /// <summary>
    /// Class to ckeck if a manifest is valid and can be used for COM activation.
    /// </summary>
    public class ManifestChecker : BaseManifestList
    {
        /// <summary>
        /// Proxy/stub CLSIDs that CheckMergedManifestContent exempts from the missing-proxy check.
        /// An interface whose proxyStubClsid32 equals either one, ignoring case, is never added as
        /// a reference to missingProxies.
        /// </summary>
        private const string ProxyStubDispatchClsid = "{00020420-0000-0000-C000-000000000046}";
        private const string ProxyStubOleAutomationClsid = "{00020424-0000-0000-C000-000000000046}";
        /// <summary>
        /// supportedOS Id values that CheckForWindowCompatibilityFlags recognizes. Each match
        /// reports its own result line, and any other Id is reported as an error.
        /// </summary>
        private const string SupportedOsVista = "{e2011457-1546-43c5-a5fe-008deee3d3f0}";
        private const string SupportedOsWindows7 = "{35138b9a-5d96-4fbd-8e2d-a2440225f93a}";
        private const string SupportedOsWindows8 = "{4a2f28e3-53b9-4441-ba9c-d69d4a4a6e38}";
        private const string SupportedOsWindows81 = "{1f676c76-80e1-4239-95bb-83d0f6d0da78}";
        private const string SupportedOsWindows10 = "{8e0f7a12-bfb3-4fe8-b9a5-48fd50a15a9a}";

        /// <summary>
        /// Full paths of the dependencies that AssemblyFinder resolved in Check, in manifest order;
        /// ShowUsedAssemblies lists them after the main assembly. Only Check adds to it and nothing
        /// clears it, so a second Check call on the same instance lists the files again.
        /// </summary>
        private readonly List<string> dependendFiles = new List<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ManifestChecker"/> class.
        /// </summary>
        /// <param name="mainAssembly">Main assembly to be checked.</param>
        public ManifestChecker(string mainAssembly)
            : base(mainAssembly)
        {
        }

        /// <summary>
        /// Check the manifest of the selected assembly and all of its dependencies.
        /// </summary>
        public void Check()
        {
            // Each failed precondition ends the run with one message. An empty AssemblyUsed or a
            // file that does not exist goes through ReportError, while a file without a manifest
            // only produces progress text and no checks.
            if (!string.IsNullOrEmpty(AssemblyUsed))
            {
                var assemblyUsedFileInfo = new FileInfo(AssemblyUsed);
                if (assemblyUsedFileInfo.Exists)
                {
                    this.ReportProgress(Resources.CheckAssemblyHeaderInfo, assemblyUsedFileInfo.FullName);
                    // Dependencies are searched relative to the main assembly's own folder, not
                    // the process working directory.
                    string currentDirectory = Path.GetDirectoryName(assemblyUsedFileInfo.FullName);

                    var mainAssembly = new MainManifestAssembly(assemblyUsedFileInfo);
                    // A null Manifest skips every check below, including the architecture check,
                    // which also reads the manifest.
                    if (mainAssembly.Manifest != null)
                    {
                        // we have a manifest
                        var manifestsToCheck = new List<ManifestAssembly> { mainAssembly };
                        // The main manifest is in the list whether or not it has dependencies, so
                        // CheckMergedManifestContent always receives at least one manifest from
                        // here.
                        if (mainAssembly.Manifest.dependency != null)
                        {
                            this.ReportProgress(Resources.CheckerCheckRetrieveInfo);

                            // fill a list of all assemblies to be checked
                            foreach (dependency dependency in mainAssembly.Manifest.dependency)
                            {
                                // Find is given the main assembly's folder. An empty or null
                                // result sends the dependency to the else branch, so its manifest
                                // is neither loaded nor checked.
                                string assemblyFilename = AssemblyFinder.Find(dependency, currentDirectory);

                                if (!string.IsNullOrEmpty(assemblyFilename))
                                {
                                    // the dependency was found and this is an application installed assembly
                                    // i.e. a file, not a series of file entries and it can be retrieved without an error

                                    manifestsToCheck.Add(new DllAssemblyManifest(new FileInfo(assemblyFilename)));
                                    this.ReportProgress(Resources.ManifestCheckerAddDependencyInfo, assemblyFilename);

                                    // Recording the path here is what lets ShowUsedAssemblies list
                                    // it. That method is called from inside
                                    // CheckMergedManifestContent, so this loop has to finish
                                    // before that call.
                                    this.dependendFiles.Add(assemblyFilename);
                                }
                                else
                                {
                                    // An unresolved dependency without a publicKeyToken is an
                                    // error, while one with a token only gets a warning that it
                                    // was ignored. Example: assemblyIdentity name="Foo" with no
                                    // token gives the not-found error; the same name with a token
                                    // gives the ignored warning.
                                    if (string.IsNullOrEmpty(dependency.dependentAssembly.assemblyIdentity.publicKeyToken))
                                    {
                                        this.ReportErrorResult(Resources.ManifestCheckerErrorDependencyNotFound, dependency.dependentAssembly.assemblyIdentity.name);
                                    }
                                    else
                                    {
                                        this.ReportWarningResult(Resources.ManifestCheckerGlobalDependecyIgnored, dependency.dependentAssembly.assemblyIdentity.name);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A manifest with no dependency element is reported as a plain result.
                            // The main manifest is still checked on its own below.
                            this.ReportResult(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ManifestCheckerNoDependenciesFound, assemblyUsedFileInfo.FullName));
                        }

                        // The order matters. The merged check prints the used-assembly list and so
                        // needs dependendFiles to be complete. The architecture check then reloads
                        // the main manifest from AssemblyUsed instead of reusing mainAssembly.
                        this.CheckMergedManifestContent(manifestsToCheck);
                        this.CheckManifestProcessorArchitecture();

                        // Trust info and supportedOS are only examined for an executable. For
                        // anything else a trustInfo element is itself an error. CheckTrustInfo
                        // also flags trustInfo for manifests whose AssemblyType is Dll, so a DLL
                        // main assembly can receive that message from both places.
                        if (mainAssembly.IsExe)
                        {
                            this.CheckForCompleteTrustInfo(mainAssembly.Manifest.trustInfo, assemblyUsedFileInfo.FullName);
                            this.CheckForWindowCompatibilityFlags(mainAssembly.Manifest.compatibility, assemblyUsedFileInfo.FullName);
                        }
                        else
                        {
                            if (mainAssembly.Manifest.trustInfo != null)
                            {
                                this.ReportErrorResult(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ErrorManifestCheckerTrustInfoInDll, assemblyUsedFileInfo.FullName));
                            }
                        }

                        // An assembly that has both an embedded manifest and a separate manifest
                        // file is reported as an error, after all other checks have run.
                        if (mainAssembly.HasExternalManifest && mainAssembly.HasInternalManifest)
                        {
                            this.ReportErrorResult(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ErrorManifestCheckerInternalAndExternalManifestExists, assemblyUsedFileInfo.FullName));
                        }

                        this.ReportProgress(Resources.Done);
                    }
                    else
                    {
                        // The missing manifest is sent as progress text, not through ReportError
                        // or ReportErrorResult, and none of the checks above run.
                        this.ReportProgress(Resources.ErrorNoManifestFound);
                    }
                }
                else
                {
                    // AssemblyUsed is set, but the file does not exist on disk.
                    this.ReportError(Resources.ErrorNoValidManifestFound);
                }
            }
            else
            {
                this.ReportError(Resources.ErrorNoAssemblyFound);
            }
        }

        /// <summary>
        /// Reports each supportedOS Id in the executable's compatibility section. Each of the five
        /// known Ids produces a result line, any other Id produces an error, and a missing
        /// compatibility, application or supportedOS element produces a warning. A supportedOS
        /// array that is present but empty produces no message at all, because the loop does not
        /// run. Example: Ids for Windows 7 and Windows 10 give two result lines; a typo in one of
        /// them gives one result line and one error.
        /// </summary>
        private void CheckForWindowCompatibilityFlags(compatibility currentCompatibility, string assemblyFullName)
        {
            if (currentCompatibility?.application?.supportedOS != null)
            {
                foreach (var currentOs in currentCompatibility.application.supportedOS)
                {
                    // OrdinalIgnoreCase makes the letter case of the GUID in the manifest
                    // irrelevant. The braces must still be present, because the constants include
                    // them.
                    if (string.Compare(currentOs.Id, SupportedOsWindows7, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        this.ReportResult(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ManifestCheckerWindows7CompatibilityDefined, assemblyFullName));
                    }
                    else if (string.Compare(currentOs.Id, SupportedOsVista, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        this.ReportResult(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ManifestCheckerWindowsVistaCompatibilityDefined, assemblyFullName));
                    }
                    else if (string.Compare(currentOs.Id, SupportedOsWindows8, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        this.ReportResult(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ManifestCheckerWindows8CompatibilityDefined, assemblyFullName));
                    }
                    else if (string.Compare(currentOs.Id, SupportedOsWindows81, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        this.ReportResult(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ManifestCheckerWindows81CompatibilityDefined, assemblyFullName));
                    }
                    else if (string.Compare(currentOs.Id, SupportedOsWindows10, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        this.ReportResult(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ManifestCheckerWindows10CompatibilityDefined, assemblyFullName));
                    }
                    else
                    {
                        this.ReportErrorResult(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ErrorManifestCheckerWindowsCompatibilityUnknown, currentOs.Id, assemblyFullName));
                    }
                }
            }
            else
            {
                this.ReportWarningResult(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ManifestCheckerWindowsCompatibilityGuessed, assemblyFullName));
            }
        }

        /// <summary>
        /// Requires exactly one trustInfo element; none, or two or more, give the missing error.
        /// With one element it reports that trust info exists, then checks that
        /// security/requestedPrivileges/requestedExecutionLevel has a non-empty level. A null
        /// anywhere along that chain counts as incomplete. Example: level="asInvoker" yields two
        /// result lines; an empty level yields one result line followed by an error.
        /// </summary>
        private void CheckForCompleteTrustInfo(trustInfo[] currentTrustinfo, string assemblyFullName)
        {
            if (currentTrustinfo != null && currentTrustinfo.Length == 1)
            {
                this.ReportResult(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ManifestCheckerTrustInfoAvailable, assemblyFullName));
                if (!string.IsNullOrEmpty(currentTrustinfo[0].security?.requestedPrivileges?.requestedExecutionLevel?.level))
                {
                    this.ReportResult(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ManifestCheckerCheckTrustinfoComplete, assemblyFullName));
                }
                else
                {
                    this.ReportErrorResult(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ErrorManifestCheckerTrustinfoIncomplete, assemblyFullName));
                }
            }
            else
            {
                this.ReportErrorResult(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ErrorManifestCheckerTrustInfoMissing, assemblyFullName));
            }
        }

        /// <summary>
        /// Scans every valid manifest, collects per-file warnings and errors, and gathers each
        /// CLSID, IID, LIBID, ProgID and class name into shared checkers, then prints everything at
        /// the end. Because the checkers live for the whole scan, duplicates and unresolved
        /// references are found across files. Example: a CLSID declared in the main manifest and
        /// again in a dependency is recorded twice with both locations. The three dictionaries are
        /// keyed by manifest FileName and hold message lists.
        /// </summary>
        private void CheckMergedManifestContent(IEnumerable<ManifestAssembly> collectedManifests)
        {
            if (collectedManifests == null)
            {
                throw new ArgumentNullException(nameof(collectedManifests));
            }

            var assembliesWithErrors = new Dictionary<string, List<string>>();
            var assembliesWithWarnings = new Dictionary<string, List<string>>();
            var excludedAssemblies = new Dictionary<string, List<string>>();

            // Each DuplicateIdChecker collects one kind of ID together with a text saying where it
            // was seen. ShowResult prints them only after the loop.
            var clsids = new DuplicateIdChecker(Resources.ClsidName);
            var iids = new DuplicateIdChecker(Resources.IidName);
            var libids = new DuplicateIdChecker(Resources.LibidName);
            var progids = new DuplicateIdChecker(Resources.ProgidName);
            var versionedProgids = new DuplicateIdChecker(Resources.ProgidAndVersionProgidName);
            var names = new DuplicateIdChecker(Resources.NamesName);
            var versionedCompliantProgids = new DuplicateIdChecker(Resources.VersionedProgIdName);
            // ReferenceChecker pairs defined IDs (AddSource) with used IDs (AddReference). For
            // missingProxies, clrClass and comClass CLSIDs are the sources and proxyStubClsid32
            // values are the references. For missingTypelibraries, typelib tlbids are the sources
            // and proxy-stub tlbids are the references.
            var missingProxies = new ReferenceChecker(Resources.MissingProxiesName, Resources.ProxyStubClsidName, Resources.InterfaceName);
            var missingTypelibraries = new ReferenceChecker(Resources.MissingTypelibrariesName, Resources.TypelibIdName, Resources.InterfaceIdName);

            // check every retrieved manifest for their content
            foreach (ManifestAssembly current in collectedManifests)
            {
                // An invalid manifest takes no part in the ID checks. It is listed as excluded
                // only when it carries a ValidationError text, so an invalid manifest with an
                // empty error is skipped without any message.
                if (!current.IsValid)
                {
                    if (!string.IsNullOrEmpty(current.ValidationError))
                    {
                        AddAssemblyToDictionary(excludedAssemblies, current.FileName, current.ValidationError);
                    }

                    continue;
                }

                var warnings = new List<string>();
                var errors = new List<string>();
                // The per-assembly rule checks run before the ID collection. Their messages are
                // grouped under the manifest's FileName, so two manifests with the same FileName
                // share one list.
                this.CheckSingleAssemblyContent(current, ref warnings, ref errors);
                foreach (string w in warnings)
                {
                    AddAssemblyToDictionary(assembliesWithWarnings, current.FileName, w);
                }

                foreach (string e in errors)
                {
                    AddAssemblyToDictionary(assembliesWithErrors, current.FileName, e);
                }

                // From here on the manifest is known to be valid, and its Manifest is used without
                // a null check.
                this.ReportProgress(Resources.ManifestCheckerCheckDependenciesHeader, current.FileName);

                // do the checks
                var manifest = current.Manifest;
                // clrClass entries sit at the manifest root, so their IDs are attributed to the
                // manifest file itself. progid1 goes to progids with the file name and to
                // versionedProgids with the ProgIdEntry label. As a result, a clash between a
                // plain ProgID and a version-dependent one elsewhere shows up in versionedProgids.
                if (manifest.clrClass != null)
                {
                    foreach (clrClass currentClsid in manifest.clrClass)
                    {
                        missingProxies.AddSource(currentClsid.clsid);
                        clsids.Add(currentClsid.clsid, current.FileName);
                        progids.Add(currentClsid.progid1, current.FileName);
                        versionedProgids.Add(currentClsid.progid1, string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ManifestCheckerProgIdEntry, current.FileName));
                        names.Add(currentClsid.name, current.FileName);

                        // Child progid content arrives as arrays of XmlNode. Each item is cast to
                        // XmlNode[], and the Value of every node in it is treated as one
                        // version-dependent ProgID. An item of any other type throws
                        // InvalidCastException at the cast.
                        if (currentClsid.progid != null)
                        {
                            foreach (object dependentProgidsArray in currentClsid.progid)
                            {
                                foreach (XmlNode dependentProgidsNode in (XmlNode[])dependentProgidsArray)
                                {
                                    versionedCompliantProgids.Add(dependentProgidsNode.Value, current.FileName);
                                    versionedProgids.Add(dependentProgidsNode.Value, string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ManifestCheckerVersionedProgIdEntry, current.FileName));
                                }
                            }
                        }
                    }
                }

                if (manifest.file != null)
                {
                    // A file entry's name is resolved against the manifest's folder; a null
                    // GetDirectoryName result falls back to an empty prefix. An entry without a
                    // name keeps the manifest's own file name, so its classes are attributed to
                    // the manifest. Example: manifest C:\app\a.manifest with file name="x.dll"
                    // attributes its entries to C:\app\x.dll.
                    string filePath = Path.GetDirectoryName(current.FileName) ?? string.Empty;
                    foreach (file currentFileEntry in manifest.file)
                    {
                        var currentFileName = current.FileName;
                        if (!string.IsNullOrEmpty(currentFileEntry.name))
                        {
                            currentFileName = Path.Combine(filePath, currentFileEntry.name);
                        }

                        if (currentFileEntry.comClass != null)
                        {
                            foreach (comClass currentCoclass in currentFileEntry.comClass)
                            {
                                missingProxies.AddSource(currentCoclass.clsid);
                                clsids.Add(currentCoclass.clsid, currentFileName);
                                progids.Add(currentCoclass.progid, currentFileName);
                                versionedProgids.Add(currentCoclass.progid, string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ManifestCheckerProgIdEntry, currentFileName));
                                // versiondependendprogids are treated like clrClass progid
                                // children. Each node Value goes to versionedCompliantProgids and,
                                // with the VersionedProgIdEntry label, to versionedProgids.
                                if (currentCoclass.versiondependendprogids != null)
                                {
                                    foreach (object dependentProgidsArray in currentCoclass.versiondependendprogids)
                                    {
                                        foreach (XmlNode dependentProgidsNode in (XmlNode[])dependentProgidsArray)
                                        {
                                            versionedCompliantProgids.Add(dependentProgidsNode.Value, currentFileName);
                                            versionedProgids.Add(dependentProgidsNode.Value, string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ManifestCheckerVersionedProgIdEntry, currentFileName));
                                        }
                                    }
                                }
                            }
                        }

                        if (currentFileEntry.comInterfaceProxyStub != null)
                        {
                            foreach (comInterfaceProxyStub currentComInterfaceProxyStub in currentFileEntry.comInterfaceProxyStub)
                            {
                                // Every proxy stub's tlbid is added as a reference, to be matched
                                // against typelib sources from any checked manifest. The line
                                // names the interface, its IID and the file, and that text is what
                                // gets stored for the reference.
                                string line = string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ManifestCheckerProxyReferenceLine, currentComInterfaceProxyStub.name, currentComInterfaceProxyStub.iid, Path.GetFileName(currentFileName));
                                missingTypelibraries.AddReference(currentComInterfaceProxyStub.tlbid, line);

                                // A proxyStubClsid32 equal to either exempt constant is not added
                                // as a reference. Any other value is added and has to match a
                                // clrClass or comClass CLSID source. A null proxyStubClsid32
                                // compares unequal to both constants, so it is added as a
                                // reference too.
                                if (string.Compare(currentComInterfaceProxyStub.proxyStubClsid32, ProxyStubDispatchClsid, StringComparison.OrdinalIgnoreCase) != 0
                                    && string.Compare(currentComInterfaceProxyStub.proxyStubClsid32, ProxyStubOleAutomationClsid, StringComparison.OrdinalIgnoreCase) != 0)
                                {
                                    line = string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ManifestCheckerProxyReferenceLine, currentComInterfaceProxyStub.name, currentComInterfaceProxyStub.iid, Path.GetFileName(currentFileName));
                                    missingProxies.AddReference(currentComInterfaceProxyStub.proxyStubClsid32, line);
                                }

                                // IIDs are recorded with the interface name and proxy CLSID
                                // instead of a file name, so a duplicated IID is shown with each
                                // interface that declares it. Internal and external proxy stubs
                                // use different resource texts, so the report shows which kind
                                // declared it.
                                line = string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ManifestCheckerCheckInternalPsLine, currentComInterfaceProxyStub.name, currentComInterfaceProxyStub.proxyStubClsid32);
                                iids.Add(currentComInterfaceProxyStub.iid, line);
                            }
                        }

                        if (currentFileEntry.typelib != null)
                        {
                            foreach (typelib currentTypelib in currentFileEntry.typelib)
                            {
                                // Each typelib tlbid is both a source for proxy-stub references
                                // and a candidate duplicate LIBID.
                                missingTypelibraries.AddSource(currentTypelib.tlbid);
                                libids.Add(currentTypelib.tlbid, currentFileName);
                            }
                        }
                    }
                }

                // External proxy stubs sit at the manifest root and are attributed to the
                // manifest's own file name. Otherwise they feed the same three checkers as
                // comInterfaceProxyStub entries.
                if (manifest.comInterfaceExternalProxyStub != null)
                {
                    foreach (comInterfaceExternalProxyStub currentExternalPs in manifest.comInterfaceExternalProxyStub)
                    {
                        string line = string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ManifestCheckerProxyReferenceLine, currentExternalPs.name, currentExternalPs.iid, Path.GetFileName(current.FileName));
                        missingTypelibraries.AddReference(currentExternalPs.tlbid, line);

                        if (string.Compare(currentExternalPs.proxyStubClsid32, ProxyStubDispatchClsid, StringComparison.OrdinalIgnoreCase) != 0
                            && string.Compare(currentExternalPs.proxyStubClsid32, ProxyStubOleAutomationClsid, StringComparison.OrdinalIgnoreCase) != 0)
                        {
                            line = string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ManifestCheckerProxyReferenceLine, currentExternalPs.name, currentExternalPs.iid, Path.GetFileName(current.FileName));
                            missingProxies.AddReference(currentExternalPs.proxyStubClsid32, line);
                        }

                        line = string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ManifestCheckerCheckExternalPsLine, currentExternalPs.name, currentExternalPs.proxyStubClsid32);
                        iids.Add(currentExternalPs.iid, line);
                    }
                }
            }

            // Output order: excluded manifests, per-file warnings, per-file errors, the
            // used-assembly list, then duplicate ID groups as errors, and last the unresolved
            // references as warnings.
            this.ReportProgress(Resources.ManifestCheckerCheckShowResultInfo);

            // display results
            this.ShowExcludedAssemblies(excludedAssemblies);
            this.ShowAssembliesWarnings(assembliesWithWarnings);
            this.ShowAssembliesErrors(assembliesWithErrors);
            this.ShowUsedAssemblies();

            ShowResult(clsids);
            ShowResult(iids);
            ShowResult(libids);
            ShowResult(progids);
            ShowResult(versionedCompliantProgids);
            ShowResult(versionedProgids);
            ShowResult(names);
            ShowResult(missingProxies);
            ShowResult(missingTypelibraries);
        }

        /// <summary>
        /// Runs the per-manifest rules. Trust info, CLR/COM CLSID conflicts and dpiAware go to
        /// errors; type-library and mixed-definition findings go to warnings. The lists are passed
        /// by ref but only appended to, so the caller's lists receive every message in this call
        /// order.
        /// </summary>
        private void CheckSingleAssemblyContent(ManifestAssembly assemblyToBeChecked, ref List<string> warnings, ref List<string> errors)
        {
            this.CheckTrustInfo(assemblyToBeChecked, ref errors);
            CheckTypelibraryEntries(assemblyToBeChecked, ref warnings);
            CheckMixedModeAssemblies(assemblyToBeChecked, ref warnings);
            this.CheckRegisteredAssemblyAsClr(assemblyToBeChecked, ref errors);
            this.CheckEnableDpiAware(assemblyToBeChecked, ref errors);
        }

        /// <summary>
        /// Adds an error when dpiAware is true in the windowsSettings of a manifest whose
        /// AssemblyType is Dll. A missing application or windowsSettings element, or dpiAware set
        /// to false, adds nothing.
        /// </summary>
        private void CheckEnableDpiAware(ManifestAssembly assemblyToBeChecked, ref List<string> errors)
        {
            if (assemblyToBeChecked == null)
            {
                throw new ArgumentNullException(nameof(assemblyToBeChecked));
            }

            if (assemblyToBeChecked.AssemblyType == AssemblyType.Dll && assemblyToBeChecked.Manifest?.application?.windowsSettings != null)
            {
                if (assemblyToBeChecked.Manifest.application.windowsSettings.dpiAware)
                {
                    errors.Add(Resources.ErrorEnableDpiAwareDefinedinDll);
                }
            }
        }

        /// <summary>
        /// For each comClass in each file entry, asks GetRegisteredRuntimeVersionForClsid about its
        /// CLSID and adds the ClrClassAndComClassConflict error with that CLSID when a non-null
        /// version comes back. Select runs before Where, so the lookup is also called for a
        /// comClass whose clsid is null; that entry is then dropped by the filter.
        /// </summary>
        private void CheckRegisteredAssemblyAsClr(ManifestAssembly assemblyToBeChecked, ref List<string> errors)
        {
            if (assemblyToBeChecked == null)
            {
                throw new ArgumentNullException(nameof(assemblyToBeChecked));
            }

            if (assemblyToBeChecked.Manifest?.file != null)
            {
                foreach (var fileEntry in assemblyToBeChecked.Manifest.file)
                {
                    if (fileEntry.comClass != null)
                    {
                        errors.AddRange(fileEntry.comClass.Select(currentComClass => new { currentComClass, version = GetRegisteredRuntimeVersionForClsid(currentComClass.clsid) })
                            .Where(t => t.version != null && t.currentComClass.clsid != null).Select(t => string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ErrorClrClassAndComClassConflict, t.currentComClass.clsid)));
                    }
                }
            }
        }

        /// <summary>
        /// Warns when one manifest mixes definitions. isManagedClass comes from any root clrClass
        /// or clrSurrogate. isComClass comes from any external proxy stub, or from any file entry
        /// with a typelib, comClass or proxy stub. Both true gives one warning, and a COM
        /// definition in a managed assembly gives another, so one manifest can get both. Example: a
        /// comClass plus a root clrClass in a managed DLL adds two warnings.
        /// </summary>
        private static void CheckMixedModeAssemblies(ManifestAssembly assemblyToBeChecked, ref List<string> warnings)
        {
            if (assemblyToBeChecked.Manifest != null)
            {
                // indentify all mixed mode definitions
                bool isManagedClass = assemblyToBeChecked.Manifest.clrClass != null || assemblyToBeChecked.Manifest.clrSurrogate != null;
                bool isComClass = assemblyToBeChecked.Manifest.comInterfaceExternalProxyStub != null;
                if (assemblyToBeChecked.Manifest.file != null && assemblyToBeChecked.Manifest.file.Length > 0)
                {
                    foreach (var fileEntry in assemblyToBeChecked.Manifest.file)
                    {
                        // The loop stops at the first file entry with a COM definition, because
                        // one is enough to set the flag.
                        isComClass = isComClass || fileEntry.typelib != null || fileEntry.comClass != null || fileEntry.comInterfaceProxyStub != null;
                        if (isComClass)
                        {
                            break;
                        }
                    }
                }

                if (isComClass && isManagedClass)
                {
                    warnings.Add(Resources.ErrorMixedDefinitionsinAssembly);
                }

                if (isComClass && assemblyToBeChecked.IsManaged)
                {
                    // managed dlls, not marked as mixed mode dlls, definining coclasses or defined proxies or typelibraries
                    // force the clr to map the com part to a managed runtime client, which might not work
                    warnings.Add(Resources.ErrorMixedModeAssemblyDefinesComClasses);
                }
            }
        }

        /// <summary>
        /// Compares the typelib elements in the manifest with the TYPELIB resources embedded in the
        /// file itself. Nothing is checked for a manifest without file entries.
        /// </summary>
        private static void CheckTypelibraryEntries(ManifestAssembly assemblyToBeChecked, ref List<string> warnings)
        {
            if (assemblyToBeChecked.Manifest?.file?.Length > 0)
            {
                int numberOfTypelibInManifest = 0;
                foreach (
                    var fileEntry in
                        assemblyToBeChecked.Manifest.file) if (fileEntry.typelib != null)
                    {
                        if (fileEntry.typelib.Length > 1)
                        {
                            warnings.Add(Resources.ErrorMultipleTypeLibsInSingleFile);
                        }

                        numberOfTypelibInManifest += fileEntry.typelib.Length;
                    }
                // TYPELIB resources are counted, and their names are kept so that each one can be
                // matched to a file entry below.
                var manifestResources = new RessourceEnumerator(assemblyToBeChecked.FileName);
                int numberOfTypelibResources = 0;
                var existingTypeLibs = new List<string>();
                foreach (NativeRessource ressource in manifestResources.Resources)
                {
                    if (ressource.RessourceType.Equals("TYPELIB"))
                    {
                        numberOfTypelibResources++;
                        existingTypeLibs.Add(ressource.Name);
                    }
                }

                // Warns and stops when the file has more TYPELIB resources than the manifest has
                // file entries and the typelib counts differ. Example: 1 file entry, 2 TYPELIB
                // resources and 1 typelib element give 1 < 2 and 1 != 2, so the warning is added.
                // With 3 file entries and the same counts, 3 < 2 fails and the name matching below
                // runs instead.
                if (assemblyToBeChecked.Manifest.file.Length < numberOfTypelibResources && numberOfTypelibInManifest != numberOfTypelibResources)
                {
                    // there is at least one typelibrary entry, where the assembly does not offer more file entries
                    // than typelibs in the manifest --> where is the missing entry??
                    warnings.Add(Resources.ErrorMissingTypelibInManifest);
                    return;
                }

                // Matching needs at least one typelib element and at least one resource. With zero
                // resources existingTypeLibs is empty, and this guard keeps the [0] below from
                // being reached.
                if (numberOfTypelibInManifest > 0 && numberOfTypelibResources > 0)
                {
                    // now see if each typelib resource is covered by exactly one file entry in the manifest
                    string typeLibName = existingTypeLibs[0];
                    // typeLibName is the first resource name, taken before any removal. A file
                    // entry whose name contains a backslash removes the part after the last
                    // backslash. A plain name with exactly one typelib removes the first resource
                    // name. Example: resources "1" and "2" with entries x.dll (one typelib) and
                    // x.dll\2 remove "1" and then "2", so no warning is added. Without the second
                    // entry, "2" remains and the warning is added.
                    foreach (var fileEntry in assemblyToBeChecked.Manifest.file)
                    {
                        // check if the typelib entry name is specified, and that there is exactly one typelib in the parent file
                        int index = fileEntry.name.LastIndexOf('\\');
                        if (-1 != index)
                        {
                            // a file name is containted
                            existingTypeLibs.Remove(fileEntry.name.Substring(index + 1));
                        }
                        else if (fileEntry.typelib != null && fileEntry.typelib.Length == 1)
                        {
                            existingTypeLibs.Remove(typeLibName);
                        }
                    }

                    // Any name left over is a TYPELIB resource that no file entry accounts for.
                    if (existingTypeLibs.Count > 0)
                    {
                        warnings.Add(Resources.ErrorMissingTypelibEntryInManifest);
                    }
                }
            }
        }

        /// <summary>
        /// Adds an error when a manifest whose AssemblyType is Dll carries trustInfo. Other
        /// assembly types pass this check.
        /// </summary>
        private void CheckTrustInfo(ManifestAssembly assemblyToBeChecked, ref List<string> errors)
        {
            if (assemblyToBeChecked == null)
            {
                throw new ArgumentNullException(nameof(assemblyToBeChecked));
            }

            if (assemblyToBeChecked.Manifest?.trustInfo != null && assemblyToBeChecked.AssemblyType == AssemblyType.Dll)
            {
                errors.Add(Resources.ErrorTrustInfoInDllDefined);
            }
        }

        /// <summary>
        /// Works out which processor architectures the main manifest pulls in, from its file
        /// entries and its dependencies, and compares each one with the main file's own PE machine
        /// type. A single mismatch only warns. Needing both X86 and Amd64, or needing Arm at all,
        /// is reported as an error that lists every architecture seen. Manifest is dereferenced
        /// without a null check, so this runs only after Check has found a manifest.
        /// </summary>
        private void CheckManifestProcessorArchitecture()
        {
            // destill all file names mentioned in the manifest, and compare the processorArchitecture information of all of them
            var fileInfo = new FileInfo(AssemblyUsed);
            // Without a directory no file entry can be located, so nothing is checked.
            if (fileInfo.Directory == null)
            {
                return;
            }

            bool isX86Needed = false;
            bool isAmd64Needed = false;
            bool isArmNeeded = false;
            bool isWildCard = false;
            var manifestIntercahnge = new MainManifestAssembly(fileInfo);
            // Only the main file's machine type is used here. Code 2 maps to X86 and code 1 to
            // Amd64. Code 3 and unknown types leave None, so every file or dependency with a
            // specific architecture then counts as a mismatch.
            this.CheckPeHeader(AssemblyUsed, out int retrievedType, out bool _, out bool _);
            var usedProcessorArchitecture = System.Reflection.ProcessorArchitecture.None;
            switch (retrievedType)
            {
                case 2:
                    usedProcessorArchitecture = System.Reflection.ProcessorArchitecture.X86;
                    break;
                case 1:
                    usedProcessorArchitecture = System.Reflection.ProcessorArchitecture.Amd64;
                    break;
                default:
                    break;
            }

            // createArchitectures holds each architecture found, once each, in order of first
            // appearance, for the final error message. The is...Needed flags decide whether that
            // error is raised.
            var createArchitectures = new List<System.Reflection.ProcessorArchitecture>();

            if (manifestIntercahnge.Manifest.file != null)
            {
                foreach (file currentFile in manifestIntercahnge.Manifest.file)
                {
                    if (currentFile != null)
                    {
                        // File entries are resolved against the main assembly's folder.
                        // GetAssemblyName succeeds only for managed assemblies; a native image
                        // throws BadImageFormatException and is handled in the catch below.
                        string currentFileName = Path.Combine(fileInfo.Directory.FullName, currentFile.name);

                        try
                        {
                            var myAssemblyName = System.Reflection.AssemblyName.GetAssemblyName(currentFileName);
                            if (myAssemblyName == null)
                            {
                                this.CheckPeHeader(currentFileName, out int fileType, out bool isComManifest, out bool hasNoExecutableCode);
                                if (hasNoExecutableCode || !isComManifest)
                                {
                                    continue;
                                }

                                switch (fileType)
                                {
                                    case 1:
                                        isAmd64Needed = true;
                                        if (!createArchitectures.Contains(System.Reflection.ProcessorArchitecture.Amd64))
                                        {
                                            createArchitectures.Add(System.Reflection.ProcessorArchitecture.Amd64);
                                        }

                                        break;
                                    case 2:
                                        isX86Needed = true;
                                        if (!createArchitectures.Contains(System.Reflection.ProcessorArchitecture.X86))
                                        {
                                            createArchitectures.Add(System.Reflection.ProcessorArchitecture.X86);
                                        }

                                        break;
                                    case 3:
                                        if (!createArchitectures.Contains(System.Reflection.ProcessorArchitecture.None))
                                        {
                                            createArchitectures.Add(System.Reflection.ProcessorArchitecture.None);
                                        }

                                        break;
                                    default:
                                        break;
                                }

                                continue;
                            }

                            // A managed file's architecture comes from its assembly name. MSIL is
                            // collected but never warned about. X86, Amd64, Arm and None warn when
                            // they differ from the main file. Example: an Amd64 assembly next to
                            // an i386 exe sets isAmd64Needed and gives a mismatch warning.
                            System.Reflection.ProcessorArchitecture processorArchitecture = myAssemblyName.ProcessorArchitecture;
                            if (!createArchitectures.Contains(processorArchitecture))
                            {
                                createArchitectures.Add(processorArchitecture);
                            }

                            switch (processorArchitecture)
                            {
                                case System.Reflection.ProcessorArchitecture.Amd64:
                                    isAmd64Needed = true;
                                    if (!createArchitectures.Contains(System.Reflection.ProcessorArchitecture.Amd64))
                                    {
                                        createArchitectures.Add(System.Reflection.ProcessorArchitecture.Amd64);
                                    }

                                    if (usedProcessorArchitecture != System.Reflection.ProcessorArchitecture.Amd64)
                                    {
                                        this.ReportWarningResult(Resources.WarningProcessorArchitectureMix, currentFileName, System.Reflection.ProcessorArchitecture.Amd64, fileInfo.FullName, usedProcessorArchitecture.ToString());
                                    }

                                    break;
                                case System.Reflection.ProcessorArchitecture.X86:
                                    isX86Needed = true;
                                    if (!createArchitectures.Contains(System.Reflection.ProcessorArchitecture.X86))
                                    {
                                        createArchitectures.Add(System.Reflection.ProcessorArchitecture.X86);
                                    }

                                    if (usedProcessorArchitecture != System.Reflection.ProcessorArchitecture.X86)
                                    {
                                        this.ReportWarningResult(Resources.WarningProcessorArchitectureMix, currentFileName, System.Reflection.ProcessorArchitecture.X86, fileInfo.FullName, usedProcessorArchitecture.ToString());
                                    }

                                    break;
                                case System.Reflection.ProcessorArchitecture.Arm:
                                    isArmNeeded = true;
                                    if (!createArchitectures.Contains(System.Reflection.ProcessorArchitecture.Arm))
                                    {
                                        createArchitectures.Add(System.Reflection.ProcessorArchitecture.Arm);
                                    }

                                    if (usedProcessorArchitecture != System.Reflection.ProcessorArchitecture.Arm)
                                    {
                                        this.ReportWarningResult(Resources.WarningProcessorArchitectureMix, currentFileName, System.Reflection.ProcessorArchitecture.Arm, fileInfo.FullName, usedProcessorArchitecture.ToString());
                                    }

                                    break;
                                case System.Reflection.ProcessorArchitecture.None:
                                    if (!createArchitectures.Contains(System.Reflection.ProcessorArchitecture.None))
                                    {
                                        createArchitectures.Add(System.Reflection.ProcessorArchitecture.None);
                                    }

                                    if (usedProcessorArchitecture != System.Reflection.ProcessorArchitecture.None)
                                    {
                                        this.ReportWarningResult(Resources.WarningProcessorArchitectureMix, currentFileName, System.Reflection.ProcessorArchitecture.None, fileInfo.FullName, usedProcessorArchitecture.ToString());
                                    }

                                    break;
                                case System.Reflection.ProcessorArchitecture.MSIL:
                                    if (!createArchitectures.Contains(System.Reflection.ProcessorArchitecture.MSIL))
                                    {
                                        createArchitectures.Add(System.Reflection.ProcessorArchitecture.MSIL);
                                    }

                                    break;
                                default:
                                    break;
                            }
                        }
                        catch (System.BadImageFormatException)
                        {
                            // so it might be some resource only dll
                            this.CheckPeHeader(currentFileName, out int type, out bool isManifestAssembly, out bool hasNoExecutableCode);
                            // Native files are judged by their PE header. Resource-only images,
                            // and images whose embedded manifest declares no COM classes, are
                            // skipped, so they never affect the flags or the list.
                            if (hasNoExecutableCode || !isManifestAssembly)
                            {
                                continue;
                            }

                            switch (type)
                            {
                                case 1:
                                    isAmd64Needed = true;
                                    if (!createArchitectures.Contains(System.Reflection.ProcessorArchitecture.Amd64))
                                    {
                                        createArchitectures.Add(System.Reflection.ProcessorArchitecture.Amd64);
                                    }

                                    if (usedProcessorArchitecture != System.Reflection.ProcessorArchitecture.Amd64)
                                    {
                                        this.ReportWarningResult(Resources.WarningProcessorArchitectureMix, currentFileName, System.Reflection.ProcessorArchitecture.Amd64, fileInfo.FullName, usedProcessorArchitecture.ToString());
                                    }

                                    break;
                                case 2:
                                    isX86Needed = true;
                                    if (!createArchitectures.Contains(System.Reflection.ProcessorArchitecture.X86))
                                    {
                                        createArchitectures.Add(System.Reflection.ProcessorArchitecture.X86);
                                    }

                                    if (usedProcessorArchitecture != System.Reflection.ProcessorArchitecture.X86)
                                    {
                                        this.ReportWarningResult(Resources.WarningProcessorArchitectureMix, currentFileName, System.Reflection.ProcessorArchitecture.X86, fileInfo.FullName, usedProcessorArchitecture.ToString());
                                    }

                                    break;
                                case 3:
                                    if (!createArchitectures.Contains(System.Reflection.ProcessorArchitecture.None))
                                    {
                                        createArchitectures.Add(System.Reflection.ProcessorArchitecture.None);
                                    }

                                    if (usedProcessorArchitecture != System.Reflection.ProcessorArchitecture.None)
                                    {
                                        this.ReportWarningResult(Resources.WarningProcessorArchitectureMix, currentFileName, System.Reflection.ProcessorArchitecture.None, fileInfo.FullName, usedProcessorArchitecture.ToString());
                                    }

                                    break;
                                default:
                                    break;
                            }
                        }
                        catch (FileNotFoundException fnfex)
                        {
                            // A file entry that does not exist is reported as progress text only,
                            // not as an error, and the remaining entries are still checked.
                            this.ReportProgress(fnfex.Message);
                        }
                    }
                }
            }

            if (manifestIntercahnge.Manifest.dependency != null && manifestIntercahnge.Manifest.dependency.Any())
            {
                // check the processor architecture of the dependent assemblies
                foreach (var dependency in manifestIntercahnge.Manifest.dependency)
                {
                    // Dependencies without an assemblyIdentity are ignored.
                    if (dependency?.dependentAssembly?.assemblyIdentity != null)
                    {
                        // A dependency that resolves to a file with no executable code is skipped.
                        // One for which Find returns null is still judged by the architecture it
                        // declares.
                        string sharedAssembly = AssemblyFinder.Find(dependency, fileInfo.DirectoryName);
                        if (sharedAssembly != null)
                        {
                            this.CheckPeHeader(sharedAssembly, out _, out _, out bool hasNoExecutableCode);
                            if (hasNoExecutableCode)
                            {
                                continue;
                            }
                        }

                        string processorArchitecture = dependency.dependentAssembly.assemblyIdentity.processorArchitecture;
                        if (string.IsNullOrEmpty(processorArchitecture))
                        {
                            // no processorArchitecture: the dependency asks for none
                            continue;
                        }

                        // The declared value is matched case-insensitively against the enum names,
                        // so "x86", "amd64", "msil", "arm" and "none" are all recognized. "*" only
                        // marks a wildcard, and any other value is reported as an error. Example:
                        // processorArchitecture="AMD64" with an i386 main file sets isAmd64Needed
                        // and warns.
                        if (processorArchitecture.Equals(System.Reflection.ProcessorArchitecture.X86.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            isX86Needed = true;
                            if (!createArchitectures.Contains(System.Reflection.ProcessorArchitecture.X86))
                            {
                                createArchitectures.Add(System.Reflection.ProcessorArchitecture.X86);
                            }

                            if (usedProcessorArchitecture != System.Reflection.ProcessorArchitecture.X86)
                            {
                                this.ReportWarningResult(Resources.WarningProcessorArchitectureMix, dependency.dependentAssembly.assemblyIdentity.name, System.Reflection.ProcessorArchitecture.X86, fileInfo.FullName, usedProcessorArchitecture.ToString());
                            }
                        }
                        else if (processorArchitecture.Equals(System.Reflection.ProcessorArchitecture.Amd64.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            isAmd64Needed = true;
                            if (!createArchitectures.Contains(System.Reflection.ProcessorArchitecture.Amd64))
                            {
                                createArchitectures.Add(System.Reflection.ProcessorArchitecture.Amd64);
                            }

                            if (usedProcessorArchitecture != System.Reflection.ProcessorArchitecture.Amd64)
                            {
                                this.ReportWarningResult(Resources.WarningProcessorArchitectureMix, dependency.dependentAssembly.assemblyIdentity.name, System.Reflection.ProcessorArchitecture.Amd64, fileInfo.FullName, usedProcessorArchitecture.ToString());
                            }
                        }
                        else if (processorArchitecture.Equals(System.Reflection.ProcessorArchitecture.MSIL.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            if (!createArchitectures.Contains(System.Reflection.ProcessorArchitecture.MSIL))
                            {
                                createArchitectures.Add(System.Reflection.ProcessorArchitecture.MSIL);
                            }
                        }
                        else if (processorArchitecture.Equals(System.Reflection.ProcessorArchitecture.Arm.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            isArmNeeded = true;
                            if (!createArchitectures.Contains(System.Reflection.ProcessorArchitecture.Arm))
                            {
                                createArchitectures.Add(System.Reflection.ProcessorArchitecture.Arm);
                            }

                            if (usedProcessorArchitecture != System.Reflection.ProcessorArchitecture.Arm)
                            {
                                this.ReportWarningResult(Resources.WarningProcessorArchitectureMix, dependency.dependentAssembly.assemblyIdentity.name, System.Reflection.ProcessorArchitecture.Arm, fileInfo.FullName, usedProcessorArchitecture.ToString());
                            }
                        }
                        else if (processorArchitecture.Equals(System.Reflection.ProcessorArchitecture.None.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            if (!createArchitectures.Contains(System.Reflection.ProcessorArchitecture.None))
                            {
                                createArchitectures.Add(System.Reflection.ProcessorArchitecture.None);
                            }

                            if (usedProcessorArchitecture != System.Reflection.ProcessorArchitecture.None)
                            {
                                this.ReportWarningResult(Resources.WarningProcessorArchitectureMix, dependency.dependentAssembly.assemblyIdentity.name, System.Reflection.ProcessorArchitecture.None, fileInfo.FullName, usedProcessorArchitecture.ToString());
                            }
                        }
                        else if (processorArchitecture.Equals("*", StringComparison.OrdinalIgnoreCase))
                        {
                            // A wildcard sets no architecture flag; it is only appended to the
                            // error text below.
                            isWildCard = true;
                        }
                        else
                        {
                            this.ReportError(Resources.ErrorWrongProcessorArchitecture, processorArchitecture);
                        }
                    }
                }
            }

            // This is the only condition that raises the final error, and Arm is enough on its
            // own. Example: a file entry giving X86 and then a dependency giving Amd64 produce the
            // list "X86, Amd64"; with a wildcard dependency the text becomes "X86, Amd64, *".
            if ((isX86Needed && isAmd64Needed) || isArmNeeded)
            {
                string archs = string.Join(", ", createArchitectures);
                if (isWildCard)
                {
                    archs += ", *";
                }

                this.ReportError(Resources.ErrorProcessorArchitectureMismatch, archs, AssemblyUsed);
            }
        }

        /// <summary>
        /// Turns the PE machine type into a numeric code: 1 for AMD64, 2 for i386, 3 for no
        /// machine, and 0 after an error report for any other type. hasNoExecutableCode comes from
        /// PeHeader, which is disposed as soon as both values are read.
        /// </summary>
        private void CheckPeHeader(string fileName, out int retrievedType, out bool providesComInterface, out bool hasNoExecutableCode)
        {
            retrievedType = 0; // default
            // This resource scan runs on every call, even when the caller discards the value, and
            // it runs before the header is opened. If its XML parse fails, the exception leaves
            // this method before the machine type is read.
            providesComInterface = this.DllHasComManifestOrTypelibrary(fileName);
            using (var header = new PeHeader(fileName))
            {
                switch (header.MachineType)
                {
                    case NativeMethods.MachineType.IMAGE_FILE_MACHINE_I386:
                        retrievedType = 2;
                        break;
                    case NativeMethods.MachineType.IMAGE_FILE_MACHINE_AMD64:
                        retrievedType = 1;
                        break;
                    case NativeMethods.MachineType.IMAGE_FILE_MACHINE_NONE:
                        retrievedType = 3;
                        break;
                    default:
                        this.ReportError(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ErrorWrongProcessorArchitecture, header.MachineType));
                        break;
                }

                // Assigned even when the machine type was unknown, so callers can always read it.
                hasNoExecutableCode = header.HasNoExecutionCode;
            }
        }

        /// <summary>
        /// Returns true when an embedded manifest resource parses as XML with an assembly root
        /// element. For an executable that alone is enough. For any other file the manifest also
        /// needs at least one file element and at least one comClass or clrClass element anywhere
        /// in the document. Only resources of type 24 are inspected; TYPELIB resources play no
        /// part.
        /// </summary>
        private bool DllHasComManifestOrTypelibrary(string fileName)
        {
            var resources = new RessourceEnumerator(fileName);
            // Exe detection is by file name only: any path ending in exe, in any letter case, is
            // treated as an executable.
            bool isExe = fileName.EndsWith("exe", StringComparison.CurrentCultureIgnoreCase);
            int intProvideComInterface = 0;

            foreach (NativeRessource ressource in resources.Resources)
            {
                // Type "24" is the manifest resource type. For an exe the manifest is read from
                // resource ID 1, otherwise from ID 2.
                if (ressource.RessourceType.Equals("24", StringComparison.CurrentCultureIgnoreCase))
                {
                    // manifest resource available
                    byte[] resourceBinary = ResourceSerializer.ReadResource(fileName, isExe ? (uint)1 : 2, 24);
                    // A null result adds nothing.
                    if (resourceBinary != null)
                    {
                        // The UTF-8 preamble EF BB BF decodes to the single character U+FEFF. So
                        // when the decoded text starts with it, removing one character strips the
                        // byte order mark before parsing.
                        string manifestUtf8Preamble = Encoding.UTF8.GetString(Encoding.UTF8.GetPreamble());
                        string xmlManifestContent = new UTF8Encoding().GetString(resourceBinary);
                        if (xmlManifestContent.StartsWith(manifestUtf8Preamble))
                        {
                            // remove the BOM
                            xmlManifestContent = xmlManifestContent.Remove(0, 1);
                        }

                        // add a missing opening <
                        if (!xmlManifestContent.StartsWith("<"))
                        {
                            xmlManifestContent = xmlManifestContent.Insert(0, "<");
                        }

                        var xmlContent = new XmlDocument();
                        // A null XmlResolver stops LoadXml from fetching any external DTD or
                        // entity the manifest refers to. Malformed XML throws XmlException, and no
                        // method in this class catches it.
                        xmlContent.XmlResolver = null;
                        xmlContent.LoadXml(xmlManifestContent);

                        // The root name is compared exactly, so only an element named assembly
                        // with no prefix counts; a prefixed root such as asmv1:assembly does not.
                        if (xmlContent.DocumentElement != null && xmlContent.DocumentElement.Name.Equals("assembly"))
                        {
                            // an XML based manifest
                            if (isExe)
                            {
                                ++intProvideComInterface;
                            }
                            else
                            {
                                // GetElementsByTagName matches by qualified name, so prefixed
                                // file, comClass or clrClass elements are not counted. Only a
                                // first file element has to exist; the class search covers the
                                // whole document, not just that element.
                                var nodeList = xmlContent.GetElementsByTagName("file");
                                if (nodeList.Count > 0)
                                {
                                    var node = nodeList[0]; // for DLLs the file element must be unique

                                    // what does it expose
                                    if (node != null)
                                    {
                                        var classes = xmlContent.GetElementsByTagName("comClass");
                                        var clrClasses = xmlContent.GetElementsByTagName("clrClass");

                                        if (classes.Count > 0 || clrClasses.Count > 0)
                                        {
                                            ++intProvideComInterface;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Counting instead of returning early means every manifest resource is parsed, and any
            // one that exposes COM makes the result true.
            return intProvideComInterface > 0;
        }

        /// <summary>
        /// Prints the manifests left out of the ID checks as warnings: one header, then each
        /// manifest's file name followed by its validation messages.
        /// </summary>
        private void ShowExcludedAssemblies(Dictionary<string, List<string>> excludedAssemblies)
        {
            if (excludedAssemblies.Count > 0)
            {
                this.ReportWarningResult(Resources.ExcludedAssembliesHeader);
                var enumerator = excludedAssemblies.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    this.ReportWarningResult(Resources.ReasonLine, enumerator.Current.Key);
                    foreach (string item in enumerator.Current.Value)
                    {
                        this.ReportWarningResult(Resources.DoubleTabResultLine, item);
                    }
                }
            }
        }

        /// <summary>
        /// Prints each manifest's warnings under its file name. Nothing is printed when no manifest
        /// has warnings.
        /// </summary>
        private void ShowAssembliesWarnings(Dictionary<string, List<string>> assembliesWithWarnings)
        {
            if (assembliesWithWarnings.Count > 0)
            {
                var enumerator = assembliesWithWarnings.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    this.ReportWarningResult(Resources.ColonHeaderLine, enumerator.Current.Key);
                    foreach (string item in enumerator.Current.Value)
                    {
                        this.ReportWarningResult(Resources.SingleTabResultLine, item);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same layout as ShowAssembliesWarnings, but reports through ReportErrorResult.
        /// </summary>
        private void ShowAssembliesErrors(Dictionary<string, List<string>> assembliesWithErrors)
        {
            if (assembliesWithErrors.Count > 0)
            {
                var enumerator = assembliesWithErrors.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    this.ReportErrorResult(Resources.ColonHeaderLine, enumerator.Current.Key);
                    foreach (string item in enumerator.Current.Value)
                    {
                        this.ReportErrorResult(Resources.SingleTabResultLine, item);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the main assembly in the header line, then every dependency path Check recorded.
        /// With no resolved dependencies, only the header appears.
        /// </summary>
        private void ShowUsedAssemblies()
        {
            this.ReportResult(Resources.UsedAssembliesHeader, AssemblyUsed);
            foreach (string item in this.dependendFiles)
            {
                this.ReportResult(Resources.SingleTabResultLine, item);
            }
        }

        /// <summary>
        /// Duplicate IDs are reported as errors. When the checker reports HasInconsistency, a
        /// header with its Name is printed, then each EntryMapping it enumerates as its
        /// CheckedValue followed by its Results strings. A consistent checker prints nothing.
        /// </summary>
        private void ShowResult(DuplicateIdChecker ids)
        {
            if (ids.HasInconsistency)
            {
                this.ReportErrorResult(Resources.DuplicateEntryHeader, ids.Name);
                foreach (EntryMapping entry in ids)
                {
                    this.ReportErrorResult(Resources.DuplicateEntryLine, ids.Name, entry.CheckedValue);
                    foreach (string item in entry.Results)
                    {
                        this.ReportErrorResult(Resources.DoubleTabResultLine, item);
                    }
                }
            }
        }

        /// <summary>
        /// Reference problems are reported only as warnings. The layout matches the duplicate
        /// report, except that the entry line omits the checker name and everything goes through
        /// ReportWarningResult.
        /// </summary>
        private void ShowResult(ReferenceChecker ids)
        {
            if (ids.HasInconsistency)
            {
                this.ReportWarningResult(Resources.ReferenceHeader, ids.Name);
                foreach (EntryMapping entry in ids)
                {
                    this.ReportWarningResult(Resources.ReferenceResultLine, entry.CheckedValue);
                    foreach (string item in entry.Results)
                    {
                        this.ReportWarningResult(Resources.DoubleTabResultLine, item);
                    }
                }
            }
        }
    }
}
