/*
 * Builds and saves the Windows side-by-side manifest of a main executable or DLL, and merges in
 * the manifests of DLLs registered as its dependencies. On construction it loads a baseline
 * manifest. The baseline is the backup made by an earlier save if one exists, otherwise the
 * current manifest. PrepareManifest rebuilds Manifest from that baseline, or creates a new one,
 * then merges the dependencies. SaveManifest writes the result as an embedded resource (after
 * backing up the baseline) or as an external file. The public write methods all run
 * PrepareManifest before saving, so each save starts again from the baseline.
 */
using System;
using System.Collections.Generic;
using Tornetec.Regfree.Utilities.Properties;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Manifest;

namespace Tornetec.Regfree.Utilities
{
    public class MainManifestAssembly : ManifestAssembly
    {
        #region private fields

        /// <summary>
        /// Dependency DLLs collected through AddManifestDependency; whether two entries count as
        /// duplicates is decided by DependencyComparer, not by reference.
        /// </summary>
        private readonly HashSet<DllAssemblyManifest> dllDependencies = new HashSet<DllAssemblyManifest>(new DependencyComparer());

        #endregion

        public //constructor
            MainManifestAssembly(FileInfo fileInfo) : base(fileInfo)
        {
            // Runs after the base constructor has already read the current manifest and set
            // HasInternalManifest/HasExternalManifest, which this method relies on as a fallback.
            RetrieveOriginalManifest();
            ManifestMerge = true;
        }

        public bool IsExe
        {
            // Case-insensitive, so "APP.EXE" counts; every other extension, including ".ocx", is
            // handled as a DLL.
            get { return FileName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase); }
        }

        public assembly OriginalManifest { get; private set; }

        public override AssemblyType AssemblyType
        {
            get { return IsExe ? AssemblyType.Exe : AssemblyType.Dll; }
        }

        public bool ManifestMerge { get; set; }

        protected override uint ManifestType
        {
            // Resource ID under which manifests are read and written: 1 for executables and 2 for
            // DLLs, the IDs Windows uses for process and isolation-aware manifests.
            get { return IsExe ? 1u : 2u; }
        }

        public void AddManifestDependency(DllAssemblyManifest newElement)
        {
            dllDependencies.Add(newElement);
        }

        public bool CheckIfPatchable(out string reason)
        {
            reason = string.Empty;
            // False only when both hold, since an embedded manifest of a signed assembly is
            // rewritten in place by SaveManifest; an unsigned file or one with only an external
            // manifest passes.
            bool result = !IsSigned || !HasInternalManifest;
            if (!result)
                reason = "Assembly is signed and has internal manifest";
            return result;
        }

        public bool WriteManifest(out string errorDescription)
        {
            // With None, no new manifest is created, so this fails when neither a baseline nor a
            // current manifest exists.
            return WriteManifest(ManifestCreationType.None, out errorDescription);
        }

        public bool WriteManifest(ManifestCreationType creationType, out string errorDescription)
        {
            bool returnValue = false;
            errorDescription = string.Empty;

            string prepareErrorDescription;
            if (PrepareManifest(creationType, out prepareErrorDescription))
            {
                errorDescription += prepareErrorDescription;

                // Only when the file had neither kind of manifest: an Internal request embeds it,
                // while External and None both produce an external file.
                if (HasNoManifest && Manifest != null) //we need to know where to write the manifest
                {
                    if (creationType == ManifestCreationType.External)
                        HasExternalManifest = true;
                    else if (creationType == ManifestCreationType.Internal)
                        HasInternalManifest = true;
                    else
                        HasExternalManifest = true; //if nothing was specified we write the external manifest  
                }

                // The prepare messages, such as ignored interfaces from MergeManifests, are kept
                // in front of the save messages.
                returnValue = SaveManifest(out prepareErrorDescription);
                errorDescription += prepareErrorDescription;
            }
            return returnValue;
        }

        public bool SaveManifest(out string errorDescription)
        {
            bool returnValue = false;
            errorDescription = string.Empty;

            // The internal manifest takes precedence; an existing external manifest is left
            // untouched in that case. With neither flag set this returns false and an empty
            // description.
            if (HasInternalManifest)
            {
                if (CheckIfPatchable(out errorDescription))
                {
                    //nucomp.dll on some Windows XP (SP3) systems caused to do retries
                    returnValue = RetryAccess(ref errorDescription, BackupOriginalManifest, 5);
                    if (returnValue)
                    {
                        //nucomp.dll on some Windows XP (SP3) systems caused to do retries
                        returnValue = RetryAccess(ref errorDescription, WriteNewManifest, 5);
                    }
                }
            }
            else if (HasExternalManifest) //only if there is no internal manifest
            {
                // Writes the merged manifest next to the file under ExternalManifestName,
                // replacing its content.
                returnValue = AssemblyConverter.TryToFile(ExternalManifestName, Manifest, out errorDescription);
            }
            return returnValue;
        }

        /// <summary>
        /// Same preparation as WriteManifest, but the merged manifest only goes to the given file
        /// path; the assembly's own resources and external manifest stay as they are.
        /// </summary>
        public bool ExportManifest(string fileName, ManifestCreationType creationType, out string errorDescription)
        {
            bool returnValue = false;

            if (PrepareManifest(creationType, out errorDescription))
            {
                returnValue = AssemblyConverter.TryToFile(fileName, Manifest, out errorDescription);
            }
            return returnValue;
        }

        public delegate bool WriteFunction(out string errorDescription);

        /// <summary>
        /// Calls function up to retryCount times, stopping at the first success; errorDescription
        /// ends as the message of the last attempt. With the default 5, a file that stays locked
        /// costs 5 calls and 5 seconds of sleep, because the pause also follows the last failure. A
        /// retryCount of 0 or less makes no call and returns false.
        /// </summary>
        private bool RetryAccess(ref string errorDescription, WriteFunction function, int retryCount = 5)
        {
            bool returnValue = false;

            int counter = 0;
            while (!returnValue && counter < retryCount)
            {
                returnValue = function(out errorDescription);
                if (!returnValue)
                {
                    Thread.Sleep(1000);
                    counter++;
                }
            }


            return returnValue;
        }

        private bool BackupOriginalManifest(out string errorDescription)
        {
            errorDescription = string.Empty;
            bool returnValue = true;

            // The backup goes under the custom resource type with the same ID. Because
            // RetrieveOriginalManifest prefers this resource, a later save reads it back as
            // OriginalManifest and writes the same bytes again, so the first pre-patch manifest
            // survives repeated saves. With nothing to back up this reports success.
            if (OriginalManifest != null && HasInternalManifest)
            {
                byte[] oldResourceBytes = AssemblyConverter.ToByteArray(OriginalManifest);

                try
                {
                    ResourceSerializer.WriteRessource(FileName, oldResourceBytes, ManifestType, "RT_ORIGINAL_MANIFEST_CUSTOM");
                }
                catch (System.ComponentModel.Win32Exception ex)
                {
                    errorDescription = string.Format(Resources.ErrorWriteManifestToFile, ex.Message);
                    returnValue = false;
                }
            }
            return returnValue;
        }

        private bool WriteNewManifest(out string errorDescription)
        {
            bool returnValue = false;

            // A serialization failure returns false with the converter's message, which lets
            // RetryAccess try again.
            byte[] newResourceBytes = AssemblyConverter.TryToByteArray(Manifest, out errorDescription);
            if (newResourceBytes != null)
            {
                try
                {
                    ResourceSerializer.WriteRessource(FileName, newResourceBytes, ManifestType, (uint) NativeMethods.RT_MANIFEST);
                    returnValue = true;
                }
                catch (System.ComponentModel.Win32Exception ex)
                {
                    // Only Win32Exception is turned into a message; any other exception leaves
                    // this method and RetryAccess.
                    errorDescription = string.Format(Resources.ErrorWriteManifestToFile, ex.Message);
                }
            }
            return returnValue;
        }

        private bool PrepareManifest(ManifestCreationType creationType, out string errorDescription)
        {
            bool returnValue = false;
            if (OriginalManifest != null) //1st try to read original manifest
            {
                // Serializing OriginalManifest to text and parsing it back means each prepare
                // starts from the baseline, not from a previously merged Manifest. When there is
                // no baseline, Manifest keeps whatever it already holds.
                Manifest = AssemblyConverter.TryFromString(AssemblyConverter.ToString(OriginalManifest), out errorDescription);
            }
            // A manifest is created only if there is none and the caller asked for a concrete
            // location; the flags then record where it will be written.
            if (Manifest == null && creationType != ManifestCreationType.None) //try to create new manifest
            {
                HasExternalManifest = creationType == ManifestCreationType.External;
                HasInternalManifest = creationType == ManifestCreationType.Internal;

                Manifest = new assembly { manifestVersion = manifestversion.Item10, };
                // Only executables get a trustInfo block requesting the asInvoker execution level
                // with uiAccess false; a new DLL manifest carries only the manifest version.
                if (IsExe)
                {
                    Manifest.trustInfo = new trustInfo[1];
                    Manifest.trustInfo[0] = new trustInfo
                    {
                        security = new security
                        {
                            requestedPrivileges = new requestedPrivileges
                            {
                                requestedExecutionLevel = new requestedExecutionLevel
                                {
                                    level = "asInvoker",
                                    uiAccess = false,
                                    uiAccessSpecified = true
                                }
                            }
                        }
                    };
                }
            }

            if (Manifest != null)
            {
                errorDescription = string.Empty;
                returnValue = true;

                if (AssemblyType == AssemblyType.Dll)
                {
                    foreach (DllAssemblyManifest dllAssemblyManifest in dllDependencies)
                    {
                        if (
                            string.Compare(Path.GetFullPath(dllAssemblyManifest.FileName), Path.GetFullPath(FileName),
                                StringComparison.OrdinalIgnoreCase) == 0
                            )
                        {
                            // A DLL must not list itself as a dependency, so an entry with the
                            // same full path (compared case-insensitively) is dropped. The loop
                            // breaks right after Remove because continuing to enumerate a modified
                            // HashSet would throw.
                            dllDependencies.Remove(dllAssemblyManifest);
                            break;
                        }
                    }
                }

                // Executables with merging enabled absorb the DLLs' content; DLLs, and executables
                // with ManifestMerge off, only get dependency references. The merge messages
                // replace the empty description, so success can carry warnings.
                if (ManifestMerge && IsExe)
                {
                    errorDescription = MergeManifests();
                }
                else
                {
                    MergeDependencies();
                }
            }
            else
            {
                // Reached when there was no baseline, no prior Manifest and creationType was None,
                // or when creating did not apply.
                errorDescription = Resources.ErrorNoValidManifestFound; //returnValue = false by default
            }

            return returnValue;
        }

        /// <summary>
        /// Proxy/stub iids that MergeManifests drops from dependency DLLs. Contains is an exact,
        /// case-sensitive string match, so an iid written in lower case or without braces is not
        /// excluded.
        /// </summary>
        private static readonly List<string> ExcludedInterfaces = new List<string>
        {
            "{00020405-0000-0000-C000-000000000046}",
            "{0002040E-0000-0000-C000-000000000046}",
            "{00020406-0000-0000-C000-000000000046}",
            "{0002040F-0000-0000-C000-000000000046}",
            "{00020400-0000-0000-C000-000000000046}",
            "{00020404-0000-0000-C000-000000000046}",
            "{00020403-0000-0000-C000-000000000046}",
            "{00020401-0000-0000-C000-000000000046}",
            "{00020412-0000-0000-C000-000000000046}",
            "{00020402-0000-0000-C000-000000000046}",
            "{00020411-0000-0000-C000-000000000046}",
            "{00020410-0000-0000-C000-000000000046}",
            "{1CF2B120-547D-101B-8E65-08002B2BD119}",
            "{22F03340-547D-101B-8E65-08002B2BD119}",
            "{DF0B3D60-548F-101B-8E65-08002B2BD119}",
            "{0000002E-0000-0000-C000-000000000046}",
            "{0000002D-0000-0000-C000-000000000046}",
            "{0000002F-0000-0000-C000-000000000046}",
            "{3127CA40-446E-11CE-8135-00AA004BB851}",
            "{55272A00-42CB-11CE-8135-00AA004BB851}",
            "{00000109-0000-0000-C000-000000000046}",
            "{0000010C-0000-0000-C000-000000000046}",
            "{0000000C-0000-0000-C000-000000000046}",
            "{0C733A30-2A1C-11CE-ADE5-00AA0044773D}"
        };

        /// <summary>
        /// Works on lists seeded from the current Manifest and writes each back only if it ended up
        /// non-empty, so null arrays stay null. Only files, proxy stubs and dependencies can grow;
        /// clrClass and clrSurrogate keep the main manifest's entries. Example: a main manifest
        /// with 1 file and DLLs A (has clrClass) and B (2 files, 3 proxy stubs, one excluded) ends
        /// with 1 new dependency on A, 3 files, 2 proxy stubs and one warning line.
        /// </summary>
        private string MergeManifests()
        {
            string errorDescription = string.Empty;

            //prepare

            var clrClasses = new List<clrClass>();
            var files = new List<file>();
            var comInterfaces = new List<comInterfaceExternalProxyStub>();
            var clrSurrogates = new List<clrSurrogate>();
            var dependencies = new List<dependency>();

            if (Manifest.clrClass != null) { clrClasses.AddRange(Manifest.clrClass); }
            if (Manifest.file != null) { files.AddRange(Manifest.file); }
            if (Manifest.comInterfaceExternalProxyStub != null) { comInterfaces.AddRange(Manifest.comInterfaceExternalProxyStub); }
            if (Manifest.clrSurrogate != null) { clrSurrogates.AddRange(Manifest.clrSurrogate); }
            if (Manifest.dependency != null) { dependencies.AddRange(Manifest.dependency); }

            foreach (var dll in dllDependencies)
            {
                // DLLs with managed classes or surrogates are referenced as dependent assemblies
                // through their identity; all others are inlined through their file and proxy/stub
                // entries.
                if (dll.Manifest.clrClass != null || dll.Manifest.clrSurrogate != null)
                {
                    dependencies.Add(new dependency
                    {
                        dependentAssembly = new dependentAssembly
                        {
                            assemblyIdentity = dll.AsIdenity
                        }
                    });
                }
                else
                {
                    if (dll.Manifest.file != null)
                    {
                        files.AddRange(dll.Manifest.file);
                    }
                    if (dll.Manifest.comInterfaceExternalProxyStub != null)
                    {
                        foreach (var proxyStub in dll.Manifest.comInterfaceExternalProxyStub)
                        {
                            // Entries without an iid, or with an excluded one, are skipped and
                            // reported, one line per entry, in the returned text.
                            if (proxyStub.iid == null || ExcludedInterfaces.Contains(proxyStub.iid))
                            {
                                errorDescription += $"Ignored standard interface {proxyStub.name} found in dll manifest: '{dll.FileName}'\n";
                                continue;
                            }
                            comInterfaces.Add(proxyStub);
                        }
                    }
                }
            }

            //merge
            if (0 < clrClasses.Count)
            {
                Manifest.clrClass = new clrClass[clrClasses.Count];
                clrClasses.CopyTo(Manifest.clrClass);
            }
            if (0 < files.Count)
            {
                Manifest.file = new file[files.Count];
                files.CopyTo(Manifest.file);
            }
            if (0 < comInterfaces.Count)
            {
                Manifest.comInterfaceExternalProxyStub = new comInterfaceExternalProxyStub[comInterfaces.Count];
                comInterfaces.CopyTo(Manifest.comInterfaceExternalProxyStub);
            }
            if (0 < clrSurrogates.Count)
            {
                Manifest.clrSurrogate = new clrSurrogate[clrSurrogates.Count];
                clrSurrogates.CopyTo(Manifest.clrSurrogate);
            }
            if (0 < dependencies.Count)
            {
                // The dependencies list already holds the original entries, so replacing the array
                // keeps them and adds the new ones.
                Manifest.dependency = dependencies.ToArray();
            }
            return errorDescription;
        }

        private void MergeDependencies()
        {
            // Appends one dependency per registered DLL after the existing ones without checking
            // for duplicates, and always assigns the array, so an empty dependency array replaces
            // null when there is nothing to add.
            var dependencies = new List<dependency>();
            if (Manifest != null)
            {
                if (Manifest.dependency != null)
                {
                    dependencies.AddRange(Manifest.dependency);
                }

                dependencies.AddRange(from dependency in dllDependencies
                    select new dependency
                    {
                        dependentAssembly = new dependentAssembly
                        {
                            assemblyIdentity = dependency.AsIdenity
                        }
                    });

                Manifest.dependency = dependencies.ToArray();
            }
        }

        private void RetrieveOriginalManifest()
        {
            string errorDescription;
            // Lookup order for the baseline: the backup resource written by
            // BackupOriginalManifest, then the ".org" backup next to the external manifest, then
            // the current internal manifest, then the current external one.
            byte[] existingResource = ResourceSerializer.ReadResource(FileName, ManifestType, "RT_ORIGINAL_MANIFEST_CUSTOM");
            if (existingResource == null)
            {
                FileInfo fileInfo = new FileInfo(BackupExternalManifestName);
                if (fileInfo.Exists)
                {
                    OriginalManifest = AssemblyConverter.TryFromFile(fileInfo.FullName, out errorDescription);
                }
            }
            else
            {
                OriginalManifest = AssemblyConverter.TryFromByteArray(existingResource, out errorDescription);
            }

            //try to get any other manifest
            if (OriginalManifest == null)
            {
                assembly currentAssembly;
                // The Read methods' return values are ignored here; they also refresh
                // ManifestResource as a side effect.
                if (HasInternalManifest)
                {
                    ReadInternalManifest(out currentAssembly, out errorDescription);
                    OriginalManifest = currentAssembly;
                }
                else if (HasExternalManifest)
                {
                    ReadExternalManfest(out currentAssembly, out errorDescription);
                    OriginalManifest = currentAssembly;
                }
            }
            else //filling up null elements which cause NullRef exception at merging
            {
                // Only a backup with exactly one trustInfo entry is completed; missing security
                // levels are created and an empty execution level becomes "AsInvoker". Baselines
                // taken from the current manifest are not changed.
                if (OriginalManifest.trustInfo != null && OriginalManifest.trustInfo.Length == 1)
                {
                    if (OriginalManifest.trustInfo[0].security == null)
                    {
                        OriginalManifest.trustInfo[0].security = new security();
                    }
                    if (OriginalManifest.trustInfo[0].security.requestedPrivileges == null)
                    {
                        OriginalManifest.trustInfo[0].security.requestedPrivileges = new requestedPrivileges();
                    }
                    if (OriginalManifest.trustInfo[0].security.requestedPrivileges.requestedExecutionLevel == null)
                    {
                        OriginalManifest.trustInfo[0].security.requestedPrivileges.requestedExecutionLevel = new requestedExecutionLevel();
                    }
                    if (string.IsNullOrEmpty(OriginalManifest.trustInfo[0].security.requestedPrivileges.requestedExecutionLevel.level))
                    {
                        OriginalManifest.trustInfo[0].security.requestedPrivileges.requestedExecutionLevel.level = "AsInvoker";
                    }
                }
            }
        }
    }
}
