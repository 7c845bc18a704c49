/*
 * Reads what a PE file declares about itself for building side-by-side manifests: its embedded and
 * external manifest, file version, managed and signing status, and machine type. All of it is
 * gathered once in the constructor, in an order where each step needs the earlier ones.
 * CheckForMergeElements needs Manifest, and the signature check needs IsManaged. Subclasses supply
 * ManifestType, which ReadInternalManifest already calls from this constructor, before any
 * subclass constructor body runs. AsIdenity turns the collected data into an assemblyIdentity,
 * preferring what the manifest itself declares.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Tornetec.Regfree.Utilities.Properties;
using Microsoft.Manifest;

namespace Tornetec.Regfree.Utilities
{
    public abstract class ManifestAssembly
    {
        private NativeMethods.MachineType assemblyArchitecture;

        protected //constructor
            ManifestAssembly(FileInfo filename)
        {
            // For a missing file nothing is read: FileName stays null, IsValid is false and all
            // flags are false.
            if (filename.Exists)
            {
                FileName = filename.FullName;
                RetrieveManifest();
                GetFileVersion();

                CheckForMergeElements();

                DetermineAssemblyType();

                if (IsManaged)
                {
                    bool avf = false;
                    // Replaces the flag-based IsSigned from DetermineAssemblyType with the result
                    // of the strong-name signature check; for non-managed files the header flag
                    // stays.
                    IsSigned = NativeMethods.StrongNameSignatureVerificationEx(FileName, false, ref avf);
                }
            }
        }

        public abstract AssemblyType AssemblyType { get; }

        protected abstract uint ManifestType { get; }

        public static bool RunningOnXp
        {
            get
            {
                // True for Windows versions 5.0 to 5.2 (XP reports 5.1, Server 2003 reports 5.2),
                // false for 6.0 and later.
                return Environment.OSVersion.Version.Major <= 5 && !(Environment.OSVersion.Version.Minor > 2); //XP or 2003 Server
            }
        }

        public bool HasNoManifest
        {
            // The flags mean a manifest resource or file exists, not that it parsed, so this can
            // be false while Manifest is null.
            get { return !(HasExternalManifest | HasInternalManifest); }
        }

        public bool HasExternalManifest { get; protected set; }

        public bool HasInternalManifest { get; protected set; }

        //Hold the manifest of the Assembly
        public assembly Manifest { get; set; }

        public string FileName { get; }

        public string FileVersion { get; private set; }


        public bool IsValid
        {
            get { return Manifest != null; }
        }

        public string ValidationError { get; private set; }

        /// <summary>
        /// Raw manifest text kept for display: set from an external file only after it parsed, and
        /// from an embedded resource only when it failed to parse.
        /// </summary>
        public string ManifestResource { get; private set; }

        public assemblyIdentity AsIdenity
        {
            // Built anew from the current Manifest and file data on each access.
            get { return CreateIdentity(); }
        }

        public bool MergeElementsAvailable
        {
            get;
            private set;
        }

        public bool IsManaged
        {
            get;
            private set;
        }

        public bool IsSigned
        {
            get;
            private set;
        }

        public string ExternalManifestName
        {
            get { return FileName + Resources.DefaultManifestExtension; }
        }

        public string BackupExternalManifestName
        {
            get { return FileName + Resources.DefaultManifestExtension + ".org"; }
        }

        protected //read external manifest, if present
            bool ReadExternalManfest(out assembly currentAssembly, out string reason)
        {
            // Returns true whenever the file exists, even if parsing fails; reason then holds the
            // converter's message and currentAssembly is null.
            bool returnValue = false;
            currentAssembly = null;
            reason = string.Empty;

            FileInfo manifestFile = new FileInfo(ExternalManifestName);
            if (manifestFile.Exists)
            {
                returnValue = true;
                currentAssembly = AssemblyConverter.TryFromFile(manifestFile.FullName, out reason);
                if (currentAssembly != null)
                {
                    using (StreamReader reader = new StreamReader(manifestFile.FullName, true))
                    {
                        ManifestResource = reader.ReadToEnd();
                    }
                }
            }

            return returnValue;
        }

        protected //read internal manifest, if present
            bool ReadInternalManifest(out assembly currentAssembly, out string reason)
        {
            bool returnValue = false;
            currentAssembly = null;
            reason = string.Empty;

            // Reads the RT_MANIFEST resource with the subclass's ID; true means the resource
            // exists, whether or not its bytes parse.
            byte[] resource = ResourceSerializer.ReadResource(FileName, ManifestType, (uint)NativeMethods.RT_MANIFEST);
            if (resource != null)
            {
                currentAssembly = AssemblyConverter.TryFromByteArray(resource, out reason);
                returnValue = true;
                if (currentAssembly == null)
                    ManifestResource = new UTF8Encoding().GetString(resource);
            }

            return returnValue;
        }

        private void RetrieveManifest()
        {
            // try to get any manifest
            assembly currentAssembly;
            string reason;

            // An embedded manifest wins over an external one, even when only the external one
            // parses, in which case Manifest stays null and ValidationError holds the internal
            // reason. The external file is still probed so HasExternalManifest reports its
            // presence.
            HasInternalManifest = ReadInternalManifest(out currentAssembly, out reason);
            if (HasInternalManifest)
            {
                Manifest = currentAssembly;
                if (Manifest == null)
                {
                    ValidationError = reason;
                }
            }
            HasExternalManifest = ReadExternalManfest(out currentAssembly, out reason);
            if (!HasInternalManifest && HasExternalManifest)
            {
                Manifest = currentAssembly;
                if (Manifest == null)
                {
                    ValidationError = reason;
                }
            }
            if (HasNoManifest)
            {
                ValidationError = Resources.ErrorNoManifestFound;
            }
        }

        private void CheckForMergeElements()
        {
            MergeElementsAvailable = false;
            if (Manifest != null)
            {
                // A non-null array counts even if it is empty; the file entries are scanned only
                // when the top-level elements gave no answer.
                MergeElementsAvailable = Manifest.clrClass != null || Manifest.clrSurrogate != null || Manifest.comInterfaceExternalProxyStub != null;
                if (!MergeElementsAvailable && Manifest.file != null && Manifest.file.Length > 0)
                {
                    foreach (file file in Manifest.file)
                    {
                        if (file.comClass != null || file.comInterfaceProxyStub != null || file.typelib != null || file.windowClass != null)
                        {
                            MergeElementsAvailable = true;
                            break;
                        }
                    }
                }
            }
        }

        private void DetermineAssemblyType()
        {
            using (PeHeader header = new PeHeader(FileName))
            {
                if (header.IsValid)
                {
                    // A zero-sized CLR header means native code. Otherwise IsManaged needs flag
                    // bit 0x1 and not just the header, and IsSigned comes from bit 0x8.
                    if (header.ClrHeader.cb != 0) //managed?
                    {
                        IsManaged = (header.ClrHeader.Flags & 0x00000001) == 0x00000001;
                        IsSigned = (header.ClrHeader.Flags & 0x00000008) == 0x00000008;
                    }

                    // When the header is invalid, the architecture keeps its default value, and
                    // RetrieveAssemblyIdentity then leaves type and architecture null.
                    assemblyArchitecture = header.MachineType;
                }
            }
        }
        
        private void GetFileVersion()
        {
            FileVersion = string.Empty;
            FileInfo fileInfo = new FileInfo(FileName);
            if (fileInfo.Exists)
            {
                string currentVersion = FileVersionInfo.GetVersionInfo(FileName).FileVersion;
                if (!string.IsNullOrEmpty(currentVersion))
                {
                    currentVersion = currentVersion.Replace(",", ".");
                    currentVersion = currentVersion.Replace(" ", string.Empty);
                    while (currentVersion.Split(new[] { "." }, 4, StringSplitOptions.RemoveEmptyEntries).Length < 4)
                        currentVersion += ".0";

                    FileVersion = currentVersion;
                }
            }
        }

        private assemblyIdentity CreateIdentity()
        {
            string name, version, type, architecture, publickey;
            RetrieveAssemblyIdentity(out name, out version, out type, out architecture, out publickey);

            return new assemblyIdentity
            {
                processorArchitecture = architecture,
                type = type,
                version = version,
                name = name,
                publicKeyToken = publickey,
            };
        }

        private void RetrieveAssemblyIdentity(out string name, out string version, out string type,
            out string architecture, out string publickey)
        {
            type = null;
            architecture = null;
            publickey = null;

            // Exactly one declared identity is copied as is, with "msil" filling a missing
            // architecture. With none or several, the identity is derived from the file.
            if (Manifest?.assemblyIdentity?.Length == 1)
            {
                name = Manifest.assemblyIdentity[0].name;
                version = Manifest.assemblyIdentity[0].version;
                architecture = Manifest.assemblyIdentity[0].processorArchitecture;
                type = Manifest.assemblyIdentity[0].type;
                publickey = Manifest.assemblyIdentity[0].publicKeyToken;
                if (architecture == null)
                {
                    architecture = ManifestArchitectureDefinition.Msil;
                }
            }
            else
            {
                name = 1 <= Manifest?.file?.Length ? Manifest.file[0].name : FileName;
                name = Path.GetFileNameWithoutExtension(name);
                version = FileVersion;
                if (string.IsNullOrEmpty(version))
                    version = "0.0.0.0";

                switch (assemblyArchitecture)
                {
                    // Only 32-bit x86 images get type "win32"; managed ones of that machine type
                    // are marked "msil", native ones "x86". The 64-bit cases leave type null.
                    case NativeMethods.MachineType.IMAGE_FILE_MACHINE_I386:
                        type = ManifestArchitectureDefinition.Win32;
                        if(IsManaged)
                            architecture = ManifestArchitectureDefinition.Msil;
                        else
                            architecture = ManifestArchitectureDefinition.X86;
                        break;
                    case NativeMethods.MachineType.IMAGE_FILE_MACHINE_AMD64:
                        architecture = ManifestArchitectureDefinition.X64;
                        break;
                    case NativeMethods.MachineType.IMAGE_FILE_MACHINE_IA64:
                        architecture = ManifestArchitectureDefinition.Ia64;
                        break;
                }
            }
        }
    }
}
