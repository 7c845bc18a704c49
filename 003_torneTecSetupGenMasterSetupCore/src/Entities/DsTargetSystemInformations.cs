using System;
using torneTec.SetupGen.MasterSetup.Core.Validation;
using System.IO;
using System.Runtime.Serialization;
using System.Collections.Generic;
using Tornetec.SetupGen.Logging;
using torneTec.SetupGen.MasterSetup.Helper.FileSystem;
using torneTec.SetupGen.Helpers.SystemInfo;
using torneTec.SetupGen.MasterSetup.Core.EntityAttributes;

namespace torneTec.SetupGen.MasterSetup.Core.Entities
{
    /// <summary>
    /// Singleton
    /// Class containing informations about the target operating system.
    /// </summary>
    [DataContract(Namespace = "http://torneTec.SetupGen.MasterSetup.Entities")]
    public class DsTargetSystemInformations : DsEntityBase
    {
        #region Properties

        /// <summary>
        /// Name of the Operating System.
        /// </summary>
        [DataMember]
        [LogInfo]
        public string OsName { get; set; }

        /// <summary>
        /// Display name of the Machine - e.g. Microsoft Windows 10
        /// </summary>
        [DataMember]
        [LogInfo]
        public string OsCaption { get; set; }

        /// <summary>
        /// Bit size of the operating system - e.g. 64
        /// </summary>
        [DataMember]
        [LogInfo]
        public int OsBitSize { get; set; }

        /// <summary>
        /// The build number of the operating system.
        /// </summary>
        [DataMember]
        [LogInfo]
        public string OsBuildNumber { get; set; }

        /// <summary>
        /// OS SKU number -> different OSes have SKU numbers. Useful for distinguising between various windows editions (like Professional and Starter)
        /// </summary>
        [DataMember]
        [LogInfo]
        public uint OsOperatingSystemSku { get; set; }

        /// <summary>
        /// Major number of the service pack installed
        /// </summary>
        [DataMember]
        [LogInfo]
        public ushort OsServicePackMajor { get; set; }

        /// <summary>
        /// Minor number of the service pack installed
        /// </summary>
        [DataMember]
        [LogInfo]
        public ushort OsServicePackMinor { get; set; }

        /// <summary>
        /// Environment Variable Process
        /// </summary>
        public Dictionary<object, object> ProcessEnvironmentVars { get; set; }

        /// <summary>
        /// Environment Variables System
        /// </summary>
        public Dictionary<object, object> SystemEnvironmentVars { get; set; }

        /// <summary>
        /// The version string of the operating system.
        /// </summary>
        [DataMember]
        [LogInfo]
        public string OsVersion { get; set; }

        /// <summary>
        /// The op version number of the operating system.
        /// </summary>
        [DataMember]
        [LogInfo]
        public string OsReleaseId { get; set; }

        /// <summary>
        /// The op branchInfo of the operating system.
        /// </summary>
        [DataMember]
        [LogInfo]
        public string OsBranchInfo { get; set; }

        /// <summary>
        /// The op language of the operating system.
        /// </summary>
        [DataMember]
        [LogInfo]
        public uint OsLanguageInfo { get; set; }

        /// <summary>
        /// The platform identifier of the operating system.
        /// </summary>
        [DataMember]
        [LogInfo]
        public string OsPlatform { get; set; }

        /// <summary>
        /// Whether 8.3 name creation is enabled for the system partition.
        /// </summary>
        [DataMember]
        [LogInfo]
        public bool SystemPartition8Dot3NamingEnabled { get; internal set; }

        /// <summary>
        /// Whether 8.3 name creation is enabled for the target partition.
        /// </summary>
        [DataMember]
        public bool TargetPartition8Dot3NamingEnabled { get; set; }

        /// <summary>
        /// Name of SystemDrive - e.g. C:
        /// </summary>
        [DataMember]
        [LogInfo]
        public string DefaultTargetPartition { get; internal set; }

        /// <summary>
        /// Copied from SystemPartition8Dot3NamingEnabled in the constructor, because the default
        /// target partition is the root of the system directory's drive.
        /// </summary>
        [DataMember]
        [LogInfo]
        public bool DefaultTargetPartition8Dot3NamingEnabled { get; internal set; }

        /// <summary>
        /// Path to the Common Program Files folder for X86 environment
        /// </summary>
        [DataMember]
        [LogInfo]
        public string CommonProgramFilesFolderPathX86 { get; internal set; }

        /// <summary>
        /// Path to the Common Program Files folder for X64 environment
        /// </summary>
        [DataMember]
        [LogInfo]
        public string CommonProgramFilesFolderPathX64 { get; internal set; }

        /// <summary>
        /// Path to the Program Files folder for X86 environment
        /// </summary>
        [DataMember]
        [LogInfo]
        public string ProgramFilesFolderPathX86 { get; internal set; }

        /// <summary>
        /// Path to the Program Files folder for X64 environment
        /// </summary>
        [DataMember]
        [LogInfo]
        public string ProgramFilesFolderPath64 { get; internal set; }
        #endregion Properties

        #region Singleton
        /// <summary>
        /// singelton service
        /// </summary>
        private static DsTargetSystemInformations instance = null;

        /// <summary>
        /// Lock object.
        /// </summary>
        private static readonly object SigletonLock = new object();

        /// <summary>
        /// Gets the instance of the DsTargetSystemInformations.
        /// </summary>
        public static DsTargetSystemInformations Instance
        {
            // The first read builds the instance, and with it all the system probing in the
            // constructor. If a required folder or variable is missing, that first read throws,
            // and no instance is stored.
            get
            {
                // The lock makes sure two threads reading at the same time cannot both run the
                // constructor.
                lock (SigletonLock)
                {
                    if (instance == null)
                    {
                        instance = new DsTargetSystemInformations();
                    }

                    return instance;
                }
            }
            // The setter assigns the field without taking the lock. Setting null makes the next
            // read build a fresh instance and probe the system again.
            set
            {
                instance = value;
            }
        }


        #endregion

        /// <summary>
        /// Private Constructor.
        /// </summary>
        private DsTargetSystemInformations()
        {
            // The Os* values are read from OsInformation, and any null string is replaced by
            // "unknown". That way the logged and serialized properties are never null.
            var targetOs = new OsInformation();
            this.ProgramFilesFolderPath64 = string.Empty;
            this.SystemEnvironmentVars = new Dictionary<object, object>();
            this.ProcessEnvironmentVars = new Dictionary<object, object>();

            this.OsPlatform = Environment.OSVersion.Platform.ToString();

            this.OsVersion = targetOs.Version ?? "unknown";
            this.OsBuildNumber = targetOs.BuildNumber ?? "unknown";            
            this.OsReleaseId = targetOs.ReleaseId ?? "unknown";
            this.OsBranchInfo = targetOs.BranchInfo ?? "unknown";
            this.OsLanguageInfo = targetOs.OsLanguage;
            this.OsCaption = targetOs.Caption ?? "unknown";
            this.OsOperatingSystemSku = targetOs.OperatingSystemSku;
            this.OsServicePackMajor = targetOs.ServicePackMajorVersion;
            this.OsServicePackMinor = targetOs.ServicePackMinorVersion;

            this.OsName = torneTec.SetupGen.Helpers.OsInfo.GetOSString();
            this.OsBitSize = torneTec.SetupGen.Helpers.OsInfo.GetOsBitSize();

            // Path.GetPathRoot returns the drive root with a trailing backslash, e.g. "C:\" for
            // "C:\Windows\system32".
            this.DefaultTargetPartition = Path.GetPathRoot(Environment.SystemDirectory);

            // PRGW6432 only available for 64 bit OS, accessed in WOW64 mode -> https://msdn.microsoft.com/en-us/library/7kcdt6fy
            this.ProgramFilesFolderPathX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            if (string.IsNullOrEmpty(this.ProgramFilesFolderPathX86))
            {
                throw new Exception(string.Format("Could not get environment variable <{0}>", Environment.SpecialFolder.ProgramFiles));
            }
            // This branch depends on OsBitSize, so OsName and OsBitSize must be set before it
            // runs.
            if (this.OsBitSize.Equals(64))
            {
                // In a 32-bit process on 64-bit Windows, ProgramFiles points to the x86 folder.
                // ProgramW6432 is the only source used here for the native 64-bit folder.
                this.ProgramFilesFolderPath64 = Environment.GetEnvironmentVariable("ProgramW6432");

                if (string.IsNullOrEmpty(this.ProgramFilesFolderPath64))
                {
                    Logger.Instance.LogInfoMessage("Could not get Environment Variable for : <ProgramW6432>!");
                    throw new Exception("Could not get environment variable <ProgramW6432>");
                }

                this.CommonProgramFilesFolderPathX86 = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86);

                if (string.IsNullOrEmpty(this.CommonProgramFilesFolderPathX86))
                {
                    Logger.Instance.LogInfoMessage("Could not get Environment Variable for : <CommonProgramFilesX86>!");
                    throw new Exception("Could not get environment variable <CommonProgramFilesX86>");
                }

                this.CommonProgramFilesFolderPathX64 = Environment.GetEnvironmentVariable("CommonProgramW6432");
                if (string.IsNullOrEmpty(this.CommonProgramFilesFolderPathX64))
                {
                    Logger.Instance.LogInfoMessage("Could not get Environment Variable for : <CommonProgramW6432>!");
                    throw new Exception("Could not get environment variable <CommonProgramW6432>");
                }
            }
            else
            {
                // On a 32-bit OS there is only one Common Program Files folder, so it is stored as
                // the X86 path and the X64 path is left empty.
                this.CommonProgramFilesFolderPathX86 = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);

                if (string.IsNullOrEmpty(this.CommonProgramFilesFolderPathX86))
                {
                    Logger.Instance.LogInfoMessage("Could not get Environment Variable for : <CommonProgramFiles>!");
                    throw new Exception("Could not get environment variable <CommonProgramFiles>");
                }

                //CommonProgramFilesFolderPathX64 specifies the path to common Program Files folder for (programs designed to execute natively on) an x64-based Windows system
                this.CommonProgramFilesFolderPathX64 = string.Empty;
            }

            // This value is only checked, never stored. The constructor fails if the common
            // application data folder cannot be resolved.
            if (string.IsNullOrEmpty(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)))
            {
                Logger.Instance.LogInfoMessage("Could not get Environment Variable for : <CommonApplicationData>!");
                throw new Exception("Could not get environment variable <CommonApplicationData>");
            }

            this.SystemPartition8Dot3NamingEnabled = NameCreation.CheckIs8Dot3Enabled(Environment.GetFolderPath(Environment.SpecialFolder.Windows));
            this.DefaultTargetPartition8Dot3NamingEnabled = this.SystemPartition8Dot3NamingEnabled;

            // On 64-bit, the target counts as 8.3-enabled only if both Program Files folders
            // report it enabled.
            if (this.OsBitSize.Equals(64))
            {
                this.TargetPartition8Dot3NamingEnabled = NameCreation.CheckIs8Dot3Enabled(this.ProgramFilesFolderPathX86)
                                                         && NameCreation.CheckIs8Dot3Enabled(this.ProgramFilesFolderPath64);
            }
            else
            {
                this.TargetPartition8Dot3NamingEnabled = NameCreation.CheckIs8Dot3Enabled(this.ProgramFilesFolderPathX86);
            }

            // This runs last, so a constructor that throws earlier never fills the dictionaries.
            this.InitEnVarsToDict();
        }

        /// <summary>
        /// Initialize dictionary for environment variables.
        /// </summary>
        private void InitEnVarsToDict()
        {
            // The process block is read first, then the machine-level variables from the registry.
            // Each goes into its own dictionary, so a key present in both does not collide.
            foreach (System.Collections.DictionaryEntry kvp in Environment.GetEnvironmentVariables())
            {
                this.ProcessEnvironmentVars.Add(kvp.Key, kvp.Value);
            }

            foreach (System.Collections.DictionaryEntry kvp in Environment.GetEnvironmentVariables(EnvironmentVariableTarget.Machine))
            {
                this.SystemEnvironmentVars.Add(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Updates the TargetPartition8Dot3NamingEnabled based on the path given.
        /// </summary>
        /// <param name="path">Path to check.</param>
        public void UpdateTargetPartition8Dot3NamingEnabled(string path)
        {
            // This overwrites the value computed in the constructor, and the check is now made
            // only against the given path.
            this.TargetPartition8Dot3NamingEnabled = NameCreation.CheckIs8Dot3Enabled(path);
            if (this.TargetPartition8Dot3NamingEnabled)
            {
                Logger.Instance.LogInfoMessage("8.3 name creation enabled for target drive: <{0}>!", path);
            }
        }
    }
}
