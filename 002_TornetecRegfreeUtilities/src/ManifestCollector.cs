/*
 * Builds registration-free COM manifest data for a main assembly from the files found next to it,
 * optionally running regasm.exe on managed ones. Collect checks that the main file exists and can
 * be patched. CollectAssemblyManifests then sorts each candidate DLL into lists: assemblies to add
 * as manifest dependencies, assemblies to register and assemblies to unregister, and it records a
 * reason for every file it excludes. Patch runs regasm for those lists, either inline or on the
 * thread pool, adds the dependencies and writes an embedded or an external manifest. The regasm
 * jobs share a counter and a manual-reset event, both guarded by a lock on the collector, so Patch
 * can block until every queued run has finished.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Manifest;


namespace Tornetec.Regfree.Utilities
{
    /// <summary>
    /// Collects all subassemblies manifests referenced by an assembly.
    /// </summary>
    public class ManifestCollector : BaseManifestList
    {
        #region Private Constants

        /// <summary>
        /// Message for the ArgumentNullException thrown by PatchLastWriteTime when it gets a null
        /// or empty file name.
        /// </summary>
        private const string ErrorParameterNullOrEmpty = "The parameter must not be null or empty.";

        /// <summary>
        /// Format string for PatchLastWriteTime; {0} receives the file name that was not found.
        /// </summary>
        private const string ErrorFileNotFound = "The file {0} does not exist.";

        /// <summary>
        /// Win32 error code named for a bad executable format; a Win32Exception with this code is
        /// still recorded as an exclusion but is not reported as an error.
        /// </summary>
        private const int ErrorBadExeFormat = 193;

        #endregion

        #region Private Fields

        /// <summary>
        /// Resolved once per process to regasm.exe inside the directory of the running CLR, so
        /// registrations use the framework version that hosts this code.
        /// </summary>
        private static readonly string RegasmPath = RuntimeEnvironment.GetRuntimeDirectory() + "regasm.exe";

        /// <summary>
        /// Number of regasm jobs started but not yet finished; it is changed only under lock on
        /// this instance, by PerformRegisterAction and RegasmWorker.
        /// </summary>
        private int regasmThreadsRunning;

        /// <summary>
        /// Manual-reset event that is reset when the job counter rises from 0 and set when it falls
        /// back to 0; WaitForRegasmToFinish blocks on it.
        /// </summary>
        private readonly EventWaitHandle regasmThreadsSync = new EventWaitHandle(false, EventResetMode.ManualReset);

        /// <summary>
        /// Holds lower-cased full paths; CollectAssemblyManifests compares each file's lower-cased
        /// FullName against it.
        /// </summary>
        private readonly List<string> exclusionList = new List<string>();

        /// <summary>
        /// Assemblies that receive a dependency entry in the main manifest; an assembly chosen for
        /// registration is never added here.
        /// </summary>
        private readonly List<DllAssemblyManifest> validAssemblies = new List<DllAssemblyManifest>();
        /// <summary>
        /// Managed assemblies selected for regasm registration, and for .reg file creation when
        /// CreateRegfiles is set.
        /// </summary>
        private readonly List<DllAssemblyManifest> registeredAssemblies = new List<DllAssemblyManifest>();
        /// <summary>
        /// Managed assemblies selected for regasm /u; they are still added to validAssemblies as
        /// well.
        /// </summary>
        private readonly List<DllAssemblyManifest> unregisteredAssemblies = new List<DllAssemblyManifest>();

        #endregion

        #region C'tors

        /// <summary>
        /// Initializes a new instance of the <see cref="ManifestCollector"/> class.
        /// </summary>
        /// <param name="mainAssembly">The filename of an assembly to create external manifests for.</param>
        public ManifestCollector(string mainAssembly)
            : base(mainAssembly)
        {
            // Defaults: no .reg files, an embedded manifest, and an empty external name, which
            // Patch replaces with the main assembly's own external manifest name.
            CreateRegfiles = false;
            ExternalManifestEnabled = false;
            ExternalManifestName = string.Empty;

            // Asynchronous by default, so regasm jobs go to the thread pool unless this is set to
            // true.
            UseRegAsmSynchronous = false;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the full path where regasm.exe is located.
        /// </summary>
        /// <value>sPath to regasm.exe.</value>
        public string RegAsmPath
        {
            // Exposes the static path so that the static RegasmWorker can read it through the
            // collector passed to it.
            get { return RegasmPath; }
        }
        /// <summary>
        /// Gets or sets a value indicating whether main assembly manifests
        /// should be merged.
        /// Manifest merging is non .NET case sensitive conformous. 
        /// </summary>
        public bool ManifestMerge
        {
            // Copied into the main manifest in Collect, but Collect turns it off on the main
            // manifest when the main file is not an exe.
            get; set;
        }

        /// <summary>
        /// Defines wich type of managed assemblies should be registered for
        /// COM interop.
        /// </summary>
        public MsilLevels MsilLevel { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the main manifest should be written
        /// into an external xml file.
        /// </summary>
        public bool ExternalManifestEnabled { get; set; }

        /// <summary>
        /// Gets or sets the name of the external manifest.
        /// </summary>
        /// <value>The name of the external manifest.</value>
        public string ExternalManifestName { get; set; }

        /// <summary>
        /// Gets or sets the new manifest behavior.
        /// </summary>
        public ManifestCreationType NewManifestBehavior { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a .reg file for each
        /// managed class should be generated.
        /// </summary>
        public bool CreateRegfiles { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether regasm should be called synchronous.
        /// </summary>
        public bool UseRegAsmSynchronous { get; set; }

        /// <summary>
        /// Gets or sets a list of assemblies that should not be included in any case.
        /// Example: Microsoft Visual Studio hosting process.
        /// </summary>
        public string[] ExclusionList
        {
            // Returns a copy, so changing the returned array has no effect on the stored list.
            get
            {
                return exclusionList.ToArray();
            }
            set
            {
                // Setting replaces the whole list; a null array makes the Select call throw
                // ArgumentNullException after the list has already been cleared.
                exclusionList.Clear();

                // Entries are lower-cased and duplicates dropped; for example, "C:\A.dll" and
                // "c:\a.dll" become a single entry "c:\a.dll".
                foreach (var lowerValue in value.Select(t => t.ToLower()).Where(lowerValue => !exclusionList.Contains(lowerValue)))
                    exclusionList.Add(lowerValue);
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Collect all manifests from a given file (directory).
        /// </summary>
        public void Collect()
        {
            // AssemblyUsed is the path passed to the constructor and handed to the base class.
            var mainAssemblyFile = new FileInfo(AssemblyUsed);

            if (mainAssemblyFile.Exists)
            {
                string reason;

                // The merge setting must be set before CheckIfPatchable and the checks below,
                // which read the manifest state of this object.
                var mainManifest = new MainManifestAssembly(mainAssemblyFile) { ManifestMerge = ManifestMerge };
                // When the file cannot be patched, reason explains why and is only reported as
                // progress, not as an error.
                if (mainManifest.CheckIfPatchable(out reason))
                {
                    // Proceeds when the file has a valid manifest, has none and new manifests are
                    // allowed, or still has an original manifest; Patch repeats this same test.
                    if (mainManifest.IsValid ||
                        (mainManifest.HasNoManifest && NewManifestBehavior != ManifestCreationType.Never) ||
                        mainManifest.OriginalManifest != null)
                    {
                        ReportProgress(Properties.Resources.ManifestCollectorPatchStart, mainManifest.FileName);

                        // Merging is applied to executables only; for a DLL it is switched off
                        // with a warning instead of failing the run.
                        if (!mainManifest.IsExe && mainManifest.ManifestMerge)
                        {
                            ReportWarningResult(Properties.Resources.WarningMergeManifestInDllNotSupported);

                            mainManifest.ManifestMerge = false;
                        }

                        // Must run before CheckRegasmEntries and Patch, because it fills the three
                        // assembly lists they read.
                        CollectAssemblyManifests();

                        // Only warns about class ids whose registered runtime version differs; it
                        // never stops the patch.
                        CheckRegasmEntries();

                        try
                        {
                            // Waits up to about a minute for other processes to release the file
                            // and throws IOException if they do not, which the handler below
                            // reports.
                            WaitForUnlockedFile(mainManifest);

                            // Only these three exception types are turned into reported errors;
                            // any other exception leaves Collect.
                            Patch(mainManifest);
                        }
                        catch (IOException e)
                        {
                            ReportError(string.Format(Properties.Resources.ManifestCollectorErrorPatching, mainAssemblyFile.FullName, e.Message));
                        }
                        catch (Win32Exception e)
                        {
                            ReportError(string.Format(Properties.Resources.ManifestCollectorErrorPatching, mainAssemblyFile.FullName, e.Message));
                        }
                        catch (ArgumentNullException e)
                        {
                            ReportError(string.Format(Properties.Resources.ManifestCollectorErrorPatching, mainAssemblyFile.FullName, e.Message));
                        }
                    }
                    else
                    {
                        // Reached when the manifest is invalid, absent with NewManifestBehavior
                        // set to Never, and has no original manifest.
                        ReportProgress(Properties.Resources.ManifestCollectorIgnoringLine, mainAssemblyFile.FullName, 
                            Properties.Resources.ManifestCollectorNotCreatingNewManifest);
                    }
                }
                else
                {
                    ReportProgress(Properties.Resources.ManifestCollectorIgnoringLine, mainAssemblyFile.FullName, reason);
                }
            }
            else
            {
                // A missing main file is an error, whereas an unpatchable file above is only
                // reported as ignored.
                ReportError(string.Format(Properties.Resources.ManifestCollectorMissingAssembly, AssemblyUsed));
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs one regasm.exe call; threadInformation is an object array of the collector, the
        /// assembly path and the RegAsmType, which lets the same method serve
        /// ThreadPool.QueueUserWorkItem and direct calls.
        /// </summary>
        private static void RegasmWorker(object threadInformation)
        {
            // The casts below throw if the array does not have exactly this layout, as built in
            // PerformRegisterAction.
            var parameters = (object[]) threadInformation;

            var bringup = (ManifestCollector)parameters[0];

            // Registration file as parameter to regasm
            string assemblyFile;
            RegAsmType runMode;

            // Each path is quoted in the regasm arguments below, so paths that contain spaces stay
            // one argument.
            assemblyFile = (string)parameters[1];
            runMode = (RegAsmType)parameters[2];

            // Create process instance
            Process regasm = new Process
                {
                    StartInfo =
                        {
                            FileName = bringup.RegAsmPath,
                            CreateNoWindow = true,
                            UseShellExecute = false,
                            RedirectStandardError = true
                        }
                };

            // Disposes the process even when starting it or reading from it throws.
            using (regasm)
            {
                try
                {
                    string regasmErrors;

                    // A RegAsmType outside these three cases leaves the arguments empty, so regasm
                    // starts with no arguments.
                    switch (runMode)
                    {
                        case RegAsmType.Register:
                            {
                                bringup.ReportProgress(Properties.Resources.ManifestCollectorRegisteringAssembly, assemblyFile);
                                regasm.StartInfo.Arguments = '"' + assemblyFile + '"';
                                break;
                            }
                        case RegAsmType.Unregister:
                            {
                                bringup.ReportProgress(Properties.Resources.ManifestCollectorUnregisteringAssembly, assemblyFile);
                                regasm.StartInfo.Arguments = "/u \"" + assemblyFile + "\"";
                                break;
                            }
                        case RegAsmType.CreateRegfile:
                            {
                                bringup.ReportProgress(Properties.Resources.ManifestCollectorCreatingRegasmRegfile, assemblyFile);

                                // The .reg file is placed next to the assembly; for example,
                                // C:\app\Lib.dll produces C:\app\Lib.reg.
                                var regFile = Path.ChangeExtension(assemblyFile, ".reg");

                                regasm.StartInfo.Arguments = "\"" + assemblyFile + "\" /regfile:\"" + regFile + "\"";
                                break;
                            }
                    }

                    // And start.
                    regasm.Start();

                    // Reads the whole of stderr before WaitForExit, so the child cannot block on a
                    // full stderr pipe while this thread waits for it to exit.
                    regasmErrors = regasm.StandardError.ReadToEnd();

                    // Any text on stderr is reported as a result, not as an error, and standard
                    // output is not captured at all.
                    if (!string.IsNullOrEmpty(regasmErrors))
                    {
                        bringup.ReportResult(Properties.Resources.ErrorExecutingRegasm, assemblyFile, regasmErrors);
                    }

                    // Avoid dead lock. (http://msdn.microsoft.com/en-us/library/system.diagnostics.process.standarderror.aspx)
                    regasm.StartInfo.RedirectStandardError = false;

                    regasm.WaitForExit();
                    regasm.Close();
                }
                catch (InvalidOperationException e)
                {
                    // Start or the stream access can throw these exceptions, for example when
                    // regasm.exe cannot be launched; the worker reports the problem and still
                    // reaches the counter update below.
                    bringup.ReportResult(Properties.Resources.ErrorExceptionExecutingRegasm, assemblyFile, e.Message);
                }
                catch (Win32Exception e)
                {
                    bringup.ReportResult(Properties.Resources.ErrorExceptionExecutingRegasm, assemblyFile, e.Message);
                }
            }

            // Locks the same collector that PerformRegisterAction locks, so the counter and the
            // event change together; the job that brings the count to 0 releases the waiter.
            lock (bringup)
            {
                bringup.regasmThreadsRunning--;
                if (bringup.regasmThreadsRunning == 0)
                    bringup.regasmThreadsSync.Set();
            }
        }

        /// <summary>
        /// Warns about CLSIDs declared with a runtime version that differs from the version already
        /// registered for that CLSID, for assemblies still waiting to be registered.
        /// </summary>
        private void CheckRegasmEntries()
        {
            foreach (var regAsmAssembly in registeredAssemblies)
            {
                // Assemblies already marked as registered are skipped; the check only matters
                // before they are registered again.
                if (!regAsmAssembly.IsRegistered)
                {
                    // Registry not already generated, so we have a problem with multiple clrClass declarations
                    if (regAsmAssembly.Manifest?.clrClass != null)
                    {
                        foreach (var entry in regAsmAssembly.Manifest.clrClass)
                        {
                            var runtimeVersion = entry.runtimeVersion;

                            // No issue when runtime version is not set
                            if (!string.IsNullOrEmpty(runtimeVersion))
                            {
                                // An empty registered version means no comparison is made; the
                                // comparison ignores case, so "V4.0.30319" matches "v4.0.30319".
                                var registeredRuntimeVersion = GetRegisteredRuntimeVersionForClsid(entry.clsid);

                                if (!string.IsNullOrEmpty(registeredRuntimeVersion) &&
                                    string.Compare(registeredRuntimeVersion, runtimeVersion, StringComparison.OrdinalIgnoreCase) != 0)
                                    ReportWarningResult(string.Format(Properties.Resources.ErrorClrClassDefinesMultipleRuntimeVersions,
                                        entry.clsid, regAsmAssembly.FileName, registeredRuntimeVersion, runtimeVersion));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registration runs only when the manifest is embedded. Dependencies are added per valid
        /// assembly, and the main manifest is written only after every regasm job has finished.
        /// </summary>
        private void Patch(MainManifestAssembly mainAssembly)
        {
            if (mainAssembly.IsValid ||
                (mainAssembly.HasNoManifest && NewManifestBehavior != ManifestCreationType.Never) ||
                mainAssembly.OriginalManifest != null)
            {
                // We prefer some more threads than the default value.
                // This is only required when asynchronous mode is enabled.
                ThreadPool.SetMinThreads(5, 5);

                // In external-manifest mode no regasm calls are made, so IsRegistered flags and
                // .reg files stay untouched.
                if (!ExternalManifestEnabled)
                {
                    // Order matters: registration first, then unregistration, then .reg creation;
                    // all three increment the same counter that WaitForRegasmToFinish checks
                    // later.
                    RegisterAssemblies();

                    UnregisterAssemblies();

                    if (CreateRegfiles)
                        CreateRegfileForAssemblies();
                }

                // Now create the dependency information in the main assembly.
                foreach (var assembly in validAssemblies)
                {
                    // First set a flag whether it has executable code or not.
                    using (var pe = new PeHeader(assembly.FileName))
                        assembly.HasExecutableCode = !pe.HasNoExecutionCode;

                    // The dependency is added before the assembly's own manifest is written next
                    // to it.
                    mainAssembly.AddManifestDependency(assembly);

                    string newRelativePath;

                    // A null return means the manifest could not be written and is reported as an
                    // error; an empty string means nothing was written and nothing is reported.
                    // This call receives the collector's ManifestMerge, not the main manifest's
                    // flag that Collect may have cleared.
                    var external = assembly.CheckWriteRelativeManifest(Path.GetDirectoryName(mainAssembly.FileName), ManifestMerge, out newRelativePath);

                    if (external == null)
                        ReportError(Properties.Resources.ErrorCreatingManifest, assembly.FileName, newRelativePath);

                    if (!string.IsNullOrEmpty(external))
                    {
                        ReportProgress(Properties.Resources.ManifestCollectorWritteManifestInfo, external);
                        ReportResult(Properties.Resources.ManifestCollectorWritteManifestInfo, external);
                    }
                }

                // We started regasm.exe asynchron so lets wait here until
                // we have finished.
                WaitForRegasmToFinish();

                if (ExternalManifestEnabled)
                {
                    string manifestWriteWarnings;

                    // The empty default set in the constructor selects the main assembly's own
                    // external manifest name below.
                    var externalManifestName = ExternalManifestName;

                    // If the user did not modify the manifest name, use the assembly name instead.
                    // Since the assembly doesn't need to be different from the actual executable
                    // base name (e.g. Filename.dll may have an assembly name of 'Filename.Controls').
                    if (externalManifestName.Length == 0)
                        externalManifestName = mainAssembly.ExternalManifestName;

                    // On failure manifestWriteWarnings holds the reason, which goes into the error
                    // report.
                    if (mainAssembly.ExportManifest(externalManifestName, NewManifestBehavior, out manifestWriteWarnings))
                    {
                        ReportResult(Properties.Resources.ManifestCollectorSuccessWritingExternalManifest, externalManifestName);

                        // Really update last write time (write-time is required for Path Resolution)
                        if (mainAssembly.IsExe && mainAssembly.IsManaged)
                        {
                            // However the manifest of the main executable is appended 
                            // in a .net manner - You're only able to create external manifests by
                            // writting an internal manifest which is able to overwrite this appended
                            // manifest. The old mainfest (without further modification) seems not to 
                            // be considered.
                            // So we simply update the write time on them.
                            if (externalManifestName == mainAssembly.ExternalManifestName)
                            {
                                // The timestamp is changed only when the external name equals the
                                // main assembly's default external name, because only then does
                                // the file sit where the executable looks for it.
                                try
                                {
                                    PatchLastWriteTime(mainAssembly.FileName);
                                }
                                catch (IOException)
                                {
                                    // PatchLastWriteTime can also throw ArgumentNullException or
                                    // FileNotFoundException, which are not caught here.
                                    ReportError(Properties.Resources.ErrorUpdatingWriteTime, mainAssembly.FileName);
                                }
                            }
                        }
                    }
                    else
                    {
                        ReportError(Properties.Resources.ErrorWritingExternalManifest, externalManifestName, manifestWriteWarnings);
                    }
                }
                else
                {
                    ReportProgress(Properties.Resources.ManifestCollectorWritingManifestInfo, mainAssembly.FileName);

                    string manifestWriteWarnings;

                    // Writes into the main file itself; warnings can come back even when the write
                    // succeeds and are reported as warnings only.
                    if (!mainAssembly.WriteManifest(NewManifestBehavior, out manifestWriteWarnings))
                    {
                        ReportError(Properties.Resources.ErrorWritingManifest, mainAssembly.FileName, manifestWriteWarnings);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(manifestWriteWarnings))
                        {
                            ReportWarningResult("Warnings writing '{0}':\n\t{1}", mainAssembly.FileName, manifestWriteWarnings);
                        }

                        // Really update last write time (write-time is required for Path Resolution)
                        if (mainAssembly.IsExe && mainAssembly.IsManaged)
                        {
                            // Touches the timestamp after a successful write to a managed exe, the
                            // same as the external case but without a name check.
                            try
                            {
                                PatchLastWriteTime(mainAssembly.FileName);
                            }
                            catch (IOException)
                            {
                                ReportError(Properties.Resources.ErrorUpdatingWriteTime, mainAssembly.FileName);
                            }
                        }


                        ReportResult(Properties.Resources.ManifestCollectorSuccessWritingManifest, mainAssembly.FileName);
                    }
                }
            }
            else
            {
                // Reached only if the state tested in Collect no longer holds when Patch runs.
                ReportError(Properties.Resources.ErrorManifestGenerationHeader, mainAssembly.FileName, 
                    mainAssembly.ValidationError);
            }
        }

        private void RegisterAssemblies()
        {
            PerformRegisterAction(registeredAssemblies, RegAsmType.Register);
        }

        private void UnregisterAssemblies() 
        {
            PerformRegisterAction(unregisteredAssemblies, RegAsmType.Unregister);
        }

        private void CreateRegfileForAssemblies() 
        {
            PerformRegisterAction(registeredAssemblies, RegAsmType.CreateRegfile);
        }

        /// <summary>
        /// Starts a regasm job for each assembly that passes the filter, then updates its
        /// IsRegistered flag at once, without waiting for the job to finish.
        /// </summary>
        private void PerformRegisterAction(IEnumerable<DllAssemblyManifest> assemblies, RegAsmType commandLine)
        {
            foreach (var assembly in assemblies)
            {
                // Traced per command: CreateRegfile and Register always pass, while Unregister
                // passes only when IsRegistered is false, because both halves then reduce to
                // !IsRegistered.
                if ((commandLine == RegAsmType.CreateRegfile) || ((!assembly.IsRegistered || (commandLine == RegAsmType.Register)) && 
                    (!assembly.IsRegistered || (commandLine != RegAsmType.Unregister))))
                {
                    // Incremented before the job starts, so a fast-finishing worker cannot drive
                    // the count to 0 while other jobs are still being queued.
                    lock (this)
                    {
                        // The first job of a new round makes the wait block again.
                        if (regasmThreadsRunning++ == 0)
                            regasmThreadsSync.Reset();
                    }

                    // ThreadPool threads are background threads. Usually
                    // that is fast enough.
                    if (UseRegAsmSynchronous)
                    {
                        // In synchronous mode the worker runs on this thread, and the counter is
                        // back to 0 by the time it returns.
                        RegasmWorker(new object[] { this, assembly.FileName, commandLine });
                    }
                    else
                    {
                        // The same object array layout is passed here as in the synchronous call.
                        ThreadPool.QueueUserWorkItem(RegasmWorker, 
                            new object[] { this, assembly.FileName, commandLine });
                    }

                    // We don't know if the registration is successful, but
                    // we have tried.
                    if (commandLine != RegAsmType.CreateRegfile)
                        assembly.IsRegistered = commandLine == RegAsmType.Register;
                }
            }
        }

        /// <summary>
        /// Returns immediately when no job was ever started; otherwise it blocks until the last job
        /// sets the event.
        /// </summary>
        private void WaitForRegasmToFinish()
        {
            bool doIt = false;

            // If the last job finishes between this check and WaitOne, the event is already set,
            // so the wait still returns.
            lock (this)
            {
                if (regasmThreadsRunning > 0)
                    doIt = true;
            }

            if (doIt)
                regasmThreadsSync.WaitOne();
        }

        /// <summary>
        /// Rebuilds the three lists from IdentifiedFiles only when UpdateAssemblies is set;
        /// otherwise the lists from the previous run are reused as they are.
        /// </summary>
        private void CollectAssemblyManifests()
        {
            if (UpdateAssemblies)
            {
                // Keyed by reason; each reason maps to the files excluded for it, and the whole
                // map is printed at the end.
                var excludedAssemblies = new Dictionary<string, List<string>>();

                
                // Reset cache before re-reading the directory file list.
                InvalidateCache();

                // just take the given file directory
                ReportProgress("Collecting manifests in {0}", SearchPath);

                // collect the subassemblies
                if (IdentifiedFiles != null)
                {
                    // Each file ends in exactly one place: a list, the excluded map, or nowhere at
                    // all for .exe files, which are skipped without a record.
                    foreach (var fileInfo in IdentifiedFiles)
                    {
                        // skip .exe in all cases
                        if (!fileInfo.FullName.EndsWith(".exe", StringComparison.CurrentCultureIgnoreCase))
                        {
                            ReportProgress("Processing assembly\t\t: {0}", fileInfo.FullName);

                            // Skip entries on the skip list.
                            if(!exclusionList.Contains(fileInfo.FullName.ToLower()))
                            {
                                // Every path through this try ends in continue, so the
                                // exclusion-list record after it is reached only for files on the
                                // exclusion list.
                                try
                                {
                                    DllAssemblyManifest assembly = new DllAssemblyManifest(fileInfo);
                                    
                                    // Invalid assemblies are always recorded as excluded, but an
                                    // error is reported only when they actually carried a
                                    // manifest.
                                    if(assembly.IsValid)
                                    {
                                        // Without elements that can be merged there is nothing to
                                        // add as a dependency, so the assembly is recorded as
                                        // excluded.
                                        if(assembly.MergeElementsAvailable)
                                        {
                                            bool registerItem = false;
                                            bool unregisterItem = false;

                                            // Only managed assemblies with an internal manifest
                                            // are considered for regasm; for example, with
                                            // MsilLevel set to RegAsm such an assembly goes to
                                            // registeredAssemblies and is left out of
                                            // validAssemblies.
                                            if (assembly.HasInternalManifest && assembly.IsManaged)
                                            {
                                                CheckRegistration(assembly, ref registerItem, ref unregisterItem);

                                                if (registerItem)
                                                    registeredAssemblies.Add(assembly);

                                                if (unregisterItem)
                                                    unregisteredAssemblies.Add(assembly);
                                            }

                                            // An assembly marked for unregistration also gets
                                            // here, so it is both unregistered and added as a
                                            // dependency.
                                            if (!registerItem)
                                            {
                                                // We explicitly do not want to unregister
                                                // the assembly but want to add the manifest patch to the application.
                                                validAssemblies.Add(assembly);
                                            }
                                        }
                                        else
                                        {
                                            AddAssemblyToDictionary(excludedAssemblies, 
                                                fileInfo.FullName, 
                                                Properties.Resources.ManifestCollectorNoManifestInformation);
                                        }
                                    }
                                    else
                                    {
                                        AddAssemblyToDictionary(excludedAssemblies, fileInfo.FullName,
                                            assembly.ValidationError);

                                        if(!assembly.HasNoManifest)
                                            ReportError(Properties.Resources.ErrorManifestErrorInAssembly, 
                                                assembly.FileName, assembly.ValidationError);
                                    }

                                    continue;
                                }
                                catch (Win32Exception ex)
                                {
                                    // A Win32Exception with the bad-format code is not reported as
                                    // an error but is still listed as excluded; any other code is
                                    // reported as well.
                                    if (ex.NativeErrorCode != ErrorBadExeFormat)
                                        ReportError(Properties.Resources.ErrorGenericExceptionCollecting, fileInfo.FullName, ex.Message);

                                    AddAssemblyToDictionary(excludedAssemblies, fileInfo.FullName, ex.Message);
                                    continue;
                                }
                                catch (FileNotFoundException ex)
                                {
                                    // Both caught cases record the file as excluded and continue;
                                    // any other exception type ends the whole collection.
                                    ReportError(Properties.Resources.ErrorGenericExceptionCollecting, fileInfo.FullName, ex.Message);

                                    AddAssemblyToDictionary(excludedAssemblies, fileInfo.FullName, ex.Message);
                                    continue;
                                }
                            }

                            AddAssemblyToDictionary(excludedAssemblies, fileInfo.FullName, 
                                Properties.Resources.ExclusionKey);
                        }
                    }
                }

                // Set even when IdentifiedFiles is null, which leaves all three lists empty.
                AssembliesCollected = true;

                ReportResult(Properties.Resources.ManifestCollectorCollectionResultHeader, AssemblyUsed);

                ReportResult(Properties.Resources.ManifestCollectorUsedAssembliesHeader);

                foreach (var item in validAssemblies)
                    ReportResult(Properties.Resources.DoubleTabResultLine, item.FileName);

                ReportResult(Properties.Resources.ManifestCollectorRegisteredAssembliesHeader);

                foreach (var item in registeredAssemblies)
                    ReportResult(Properties.Resources.DoubleTabResultLine, item.FileName);

                ReportResult(Properties.Resources.ManifestCollectorUnregisteredAssembliesHeader);

                foreach (var item in unregisteredAssemblies)
                    ReportResult(Properties.Resources.DoubleTabResultLine, item.FileName);
                
                ReportResult(Properties.Resources.ExcludedAssembliesHeader);

                foreach (var item in excludedAssemblies)
                {
                    ReportResult(Properties.Resources.ReasonLine, item.Key);

                    foreach (var v in item.Value)
                        ReportResult(Properties.Resources.DoubleTabResultLine, v);
                }
            }
        }

        /// <summary>
        /// Clearing UpdateAssemblies first means a second call only rescans the files after the
        /// flag has been set again.
        /// </summary>
        private void InvalidateCache()
        {
            UpdateAssemblies = false;

            validAssemblies.Clear();
            registeredAssemblies.Clear();
            unregisteredAssemblies.Clear();
        }

        /// <summary>
        /// Sets the two flags from MsilLevel; for unmanaged items, or a level not covered by this
        /// switch, the flags stay as passed in, which the caller sets to false.
        /// </summary>
        private void CheckRegistration(DllAssemblyManifest item, ref bool registerItem, ref bool unregisterItem)
        {
            if (item.IsManaged)
            {
                switch (MsilLevel)
                {
                    case MsilLevels.OsDefault:
                        // OsDefault uses the assembly's own RegistrationRequired value, so
                        // registration happens only when it is true.
                        registerItem = item.RegistrationRequired;
                        unregisterItem = false;
                        break;

                    case MsilLevels.RegAsm:
                        registerItem = true;
                        unregisterItem = false;
                        break;
                    case MsilLevels.Manifest:
                        registerItem = false;
                        unregisterItem = false;
                        break;

                    // ManifestUnregister never registers, so the assembly is also added as a
                    // dependency, and regasm /u runs on it.
                    case MsilLevels.ManifestUnregister:
                        registerItem = false;
                        unregisterItem = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Waits while another process holds the file; locks held by this process are ignored,
        /// because this process may itself have the file open.
        /// </summary>
        private void WaitForUnlockedFile(MainManifestAssembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly", Properties.Resources.ErrorParameterAssemblyNotNull);
            }

            var whoIsLocking = Win32ProcessHelper.WhoIsLocking(assembly.FileName);

            // Null or empty means no locker was found, so patching can start at once.
            if ((whoIsLocking == null) || (!whoIsLocking.Any()))
            {
                return;
            }

            var ownProcess = Process.GetCurrentProcess();

            whoIsLocking.RemoveAll(x => x.Id == ownProcess.Id);
            if (!whoIsLocking.Any())
            {
                return;
            }

            // Polls 60 times with a one-second sleep before each check, about a minute in total
            // before it gives up.
            var attemptsLeft = 60;

            while (attemptsLeft > 0)
            {
                Thread.Sleep(1000);

                whoIsLocking = Win32ProcessHelper.WhoIsLocking(assembly.FileName);
                // A null result from the helper is treated as unlocked, which ends the wait.
                whoIsLocking?.RemoveAll(x => x.Id == ownProcess.Id);

                if ((whoIsLocking == null) || (!whoIsLocking.Any()))
                {
                    return;
                }

                attemptsLeft--;
            }

            // Joins the process names with spaces, for example " a b" becomes "a b" after Trim,
            // for the exception message.
            string processes = whoIsLocking.Aggregate(string.Empty, 
                (current, process) => current + " " + process.ProcessName);

            throw new IOException("The file " + assembly.FileName + " is locked by the following processes: " + processes.Trim() + ".");
        }

        /// <summary>
        /// Sets the file's last write time to the current UTC time, so the embedded or external
        /// manifest is picked up again after the write.
        /// </summary>
        private void PatchLastWriteTime(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName", ErrorParameterNullOrEmpty);
            }

            FileInfo fileInfo = new FileInfo(fileName);

            // Checked explicitly so that a missing file throws FileNotFoundException before
            // SetLastWriteTimeUtc is called.
            if (!fileInfo.Exists)
            {
                throw new FileNotFoundException(string.Format(ErrorFileNotFound, fileName));
            }

            File.SetLastWriteTimeUtc(fileName, DateTime.UtcNow);
        }

        #endregion
    }
}
