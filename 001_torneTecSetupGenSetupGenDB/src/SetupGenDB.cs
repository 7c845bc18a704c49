/*
 * Holds every setting and list that a setup build draws on, and fills them either from a Microsoft
 * Access setup database over ODBC or from fixed sample data. ReadFromArchive opens the database,
 * reads the schema version from the General table, then reads the Setup row first, because its
 * SetupId filters most of the readers that follow. The version string decides whether the newer
 * MSI file info reader and the custom property reader run. Callers reach the data through mutable
 * public properties or through the read-only ISetupGenDB view, whose list members hand out
 * converted copies. Equals compares field by field, and the interface ToString produces a text
 * dump.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Text;
using torneTec.SetupGen.SetupGenDB.Exceptions;
using torneTec.SetupGen.SetupGenDB.Interfaces;

namespace torneTec.SetupGen.SetupGenDB
{
    /// <summary>
    /// The SetupGenDB class that holds all the main information that is needed to create the setup.
    /// </summary>
    public class SetupGenDB : ISetupGenDB
    {
        /// <summary>
        /// A database version variable to differentiate between old
        /// and new setup databases.
        /// This only gets set when the setup database is being read.
        /// </summary>
        private string databaseVersion = "1.0";

        /// <summary>
        /// The connection string for the connection to the Access file.
        /// </summary>
        private string connString = string.Empty;

        /// <summary>
        /// The id for the existing setup in the database.
        /// </summary>
        private int setupId = default(int);

        /// <summary>
        /// The set of information to use when creating a wrapped setup.
        /// </summary>
        private string bootStrapperToolsPackage = "";

        /// <summary>
        /// A list of bootstrapper actions for executing processes before and
        /// after or during the main setup MSI execution time.
        /// </summary>
        private List<BSAction> bootstrapperActions = new List<BSAction>();

        /// <summary>
        /// The set of information to use when creating an msi setup.
        /// This set of informations is also used to create the descriptions
        /// of this setup in the BDF and in the wrapped EXE.
        /// </summary>
        private ArpEntry arpEntry;

        /// <summary>
        /// The description about the setup content that is being created.
        /// </summary>
        private string description = "";

        /// <summary>
        /// The dspInstExec's search path needed to register/unregister services
        /// in various possible environments.
        /// </summary>
        private string dspInstExecSearchPath = "";

        /// <summary>
        /// The EnvironmentVariables list contains all environment variables that
        /// will be added to the setup.
        /// </summary>
        private List<EnvironmentVariable> environmentVariables = new List<EnvironmentVariable>();

        /// <summary>
        /// The FileExtensions list contains all file extensions that will be added
        /// to the setup.
        /// </summary>
        private List<FileExtension> fileExtensions = new List<FileExtension>();

        /// <summary>
        /// A dictionary that holds all file info definitions. Definore a fileinfodefinition
        /// by building a listitem for the dicionary where the key is the description
        /// shortname and the value are the requested information.
        /// </summary>
        private IDictionary<string, IFileInfo> fileInfoDefinitions = new Dictionary<string, IFileInfo>();

        /// <summary>
        /// A list of custom setup properties that can be added to the msi file.
        /// </summary>
        private IDictionary<string, string> customProperties = new Dictionary<string, string>();

        /// <summary>
        /// Set the flag true to indicate that this setup is a patch over an other setup one.
        /// </summary>
        private bool isPatch;

        /// <summary>
        /// Set the name of the product that is updated by this patch yourself cause it is only
        /// informational, but not reaf checked against any existing setup.
        /// </summary>
        private string isUpdateOfName = "";

        /// <summary>
        /// Set the version of the product that is updated by this patch yourself cause it is only
        /// informational, but not reaf checked against any existing setup.
        /// </summary>
        private string isUpdateOfVersion = "";

        /// <summary>
        /// A list of package names that are the main packages. This means if the assembly is loaded
        /// to be built, but none of those packages from this list are part of this assembly this
        /// build process should be a non-successful process.
        /// </summary>
        private List<string> mainPackages = new List<string>();

        /// <summary>
        /// The codepage variable to be used when creating the msi sumary informations to set up the locale.
        /// If this attribute is not set the default windows "Western European" codepage 1252 will be taken.
        /// </summary>
        private string msiCodepage = "";

        /// <summary>
        /// Msi file information's will be created here. These informations are being collected
        /// while the brServer generates this SetupGenDB object and are needed for several calls that have
        /// session handles.
        /// </summary>
        private List<MsiFileInfo> msiFileInfos = new List<MsiFileInfo>();

        /// <summary>
        /// Set the minimum Windows Installer version to be used to wrap this setup. This needs to be at least
        /// version >= 300.
        /// </summary>
        private string msiInstallerVersion = "";

        /// <summary>
        /// Decide if this setup should be machine or user mode setup. This can be decided by runtime by the selection
        /// of the user on launch the inital setup to start setup.exe.
        /// </summary>
        private MsiInstallPrivilege msiInstallPrivileges;

        /// <summary>
        /// The language of the resources of the msi package and the wrapped exe.
        /// </summary>
        private int msiLanguage;

        /// <summary>
        /// The string to be added in the msi sumary informations for the manufacturer.
        /// </summary>
        private string msiManufacturer = "";

        /// <summary>
        /// The set of information to use when creating a wrapped setup.
        /// </summary>
        private string msiToolsPackage = "";

        /// <summary>
        /// The name of this assembly. This normally is not liste, but used to separate between different assemblies.
        /// </summary>
        private string name = "";

        /// <summary>
        /// The package visibilities are needed to create the parent-child relationship in the msi.
        /// </summary>
        private List<PackageVisibility> packageVisibilities = new List<PackageVisibility>();

        /// <summary>
        /// Path translations are needed to create propers for OS dependent directories.
        /// </summary>
        private IDictionary<string, IPathTranslation> pathTranslations = new Dictionary<string, IPathTranslation>();

        /// <summary>
        /// The services that should be created by the setup later on.
        /// </summary>
        private List<ServiceDefinition> serviceDefinitions = new List<ServiceDefinition>();

        /// <summary>
        /// Shortcuts that should be created by the setup later on.
        /// </summary>
        private List<ShortCut> shortCuts = new List<ShortCut>();

        /// <summary>
        /// The version of this user interface version of this setup. To be used in the msi property VERSION.
        /// </summary>
        private string version = "";

        /// <summary>
        /// Set from the Setup table's HasTransformations column only when that column is non-null,
        /// otherwise it stays false. The explicit ISetupGenDB section has no member for it, and
        /// Equals does not compare it.
        /// </summary>
        private bool hasTransformations;

        #region Properties

        /// <summary>
        /// The ArpEntry to use when creating an wrapped setup.
        /// </summary>
        public ArpEntry ArpEntry
        {
            // Null until something assigns it. ReadSetupFromAccess97 only assigns it when
            // ArpEntryID is above zero, so Equals and the interface ToString both test for null
            // before using it.
            get { return arpEntry; }
            set { arpEntry = value; }
        }

        /// <summary>
        /// The BootStrapperToolsPackage to be used to create the wrapped.
        /// </summary>
        public string BootStrapperToolsPackage
        {
            // Read through the DBNull check, so a null database value arrives here as an empty
            // string rather than null.
            get { return bootStrapperToolsPackage; }
            set { bootStrapperToolsPackage = value; }
        }

        /// <summary>
        /// The Bootstrapper action informations.
        /// </summary>
        public List<BSAction> BSActions
        {
            // Getter only: the readers and the sample generators append to this live list
            // directly. The list keeps insertion order, not SequenceNumber order, and Equals
            // compares it position by position.
            get { return bootstrapperActions; }
        }

        /// <summary>
        /// The description of this setup.
        /// </summary>
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        /// <summary>
        /// The string to be added as search path to dspInstExec's "registerService".
        /// </summary>
        public string DspInstExecSearchPath
        {
            // When read from the database the value carries a trailing semicolon after every
            // entry, for example "C:\a;C:\b;", and is an empty string for an empty table.
            get { return dspInstExecSearchPath; }
            set { dspInstExecSearchPath = value; }
        }

        /// <summary>
        /// EnvironmentVariables list contains variables that should be added
        /// to the system.
        /// </summary>
        public List<EnvironmentVariable> EnvironmentVariables
        {
            // Live list with no setter. EnvironmentFromAccess97 appends one entry per database
            // row, and Equals compares entries by index, so order matters.
            get { return environmentVariables; }
        }

        /// <summary>
        /// This property is the container for all FileExtensions that should
        /// be created within the setup.
        /// </summary>
        public List<FileExtension> FileExtensions
        {
            // Live list appended to by FileExtensionsFromAccess97 and by both sample generators;
            // the interface view returns a converted copy instead.
            get { return fileExtensions; }
        }

        /// <summary>
        /// The FileInfos list is a container for all fileinfo descriptions collected from .brf files.
        /// The Key of this dictionary is altered from the BrFileInfoName to the description shortname.
        /// To be optimized to use dot instead of space between directory and description shortname, like in [#this.shortname] env. vars.
        /// This would need to change several function calls in the compiler as well.
        /// </summary>
        public IDictionary<string, IFileInfo> FileInfoDefinitions
        {
            // Returns the live dictionary. When filled from the database the key is the
            // BrFileActionName column, and Dictionary.Add rejects a second entry with the same key
            // by throwing ArgumentException.
            get { return fileInfoDefinitions; }
        }

        /// <summary>
        /// Indication for setup to be a patch setup, when value it set to true.
        /// </summary>
        public bool IsPatch
        {
            get { return isPatch; }
            // Read from an int column, where 0 gives false and any other value gives true.
            set { isPatch = value; }
        }

        /// <summary>
        /// The name of the setup, this new system should be an update for, when value it set to true (better be implemented in development process!).
        /// </summary>
        public string IsUpdateOfName
        {
            get { return isUpdateOfName; }
            set { isUpdateOfName = value; }
        }

        /// <summary>
        /// The version of the setup, this new system should be an update for, when value it set to true (better be implemented in development process!).
        /// </summary>
        public string IsUpdateOfVersion
        {
            get { return isUpdateOfVersion; }
            set { isUpdateOfVersion = value; }
        }

        /// <summary>
        /// This list holds package names that should be recognized by the engine to be the main packages or "loaded" packages.
        /// </summary>
        public List<string> MainPackages
        {
            // Filled from every row of Setup_has_Mainpackage with no SetupId filter. Equals treats
            // this list as unordered and compares it by count and containment.
            get { return mainPackages; }
        }

        /// <summary>
        /// This property contains the codepage to be used to create the msi sumary informations.
        /// The value should be only the number here in the string struct. otherwise throw an exception.
        /// </summary>
        public string MsiCodepage
        {
            get { return msiCodepage; }
            // Stored exactly as given; this class makes no numeric check on the text, and a null
            // database value arrives as an empty string.
            set { msiCodepage = value; }
        }

        /// <summary>
        /// This class provides information about msifiles that should be created,
        /// such as arpentry and packagedependencies.
        /// </summary>
        public List<MsiFileInfo> MsiFileInfos
        {
            // Live list. The ISetupGenDB view returns a new list built by ConvertAll, so additions
            // made through that view do not reach this object.
            get { return msiFileInfos; }
        }

        /// <summary>
        /// The msiinstallerversion property provides information about the minimum
        /// Windows Installer Version needed to deploy MSI.
        /// </summary>
        public string MsiInstallerVersion
        {
            get { return msiInstallerVersion; }
            // Stored as text and compared as text in Equals; no parsing or minimum check is made
            // in this class.
            set { msiInstallerVersion = value; }
        }

        /// <summary>
        /// Set if this setup shoud run as admin setup or not.
        /// </summary>
        public MsiInstallPrivilege MsiInstallPrivileges
        {
            get { return msiInstallPrivileges; }
            // ReadSetupFromAccess97 only ever assigns Elevated or Limited; any other text in the
            // column leaves the previous value, which on a fresh object is the enum's default.
            set { msiInstallPrivileges = value; }
        }

        /// <summary>
        /// Sets the language of the msi and standard resources.
        /// </summary>
        public int MsiLanguage
        {
            get { return msiLanguage; }
            // Read from a non-null int column in the Setup table; GenerateMessageHdlSetupDB sets
            // 1033 with 1031 noted beside it.
            set { msiLanguage = value; }
        }

        /// <summary>
        /// Holds an informational string for the manufacturer name to be added in the msi sumary informations.
        /// </summary>
        public string MsiManufacturer
        {
            get { return msiManufacturer; }
            set { msiManufacturer = value; }
        }

        /// <summary>
        /// The LocalMsiTools shall be added as reference to the wrapped setup mst import.
        /// msi resources are taken from this directory to get the basic setup done.
        /// otherwise, the resources should be taken from the windows directory.
        /// </summary>
        public string MsiToolsPackage
        {
            // Read through the DBNull check; both sample generators that set it use "TestFiles",
            // the same value as BootStrapperToolsPackage.
            get { return msiToolsPackage; }
            set { msiToolsPackage = value; }
        }

        /// <summary>
        /// The name with this the brEngine should create the setup MSI and this advanced
        /// MsiServer should return when it is being asked for loaded setup.
        /// </summary>
        public string Name
        {
            get { return name; }
            // Equals compares this value and GetHashCode hashes it. ReadSetupFromAccess97 casts
            // the Name column to string directly, so the column must be non-null or the read
            // throws InvalidCastException.
            set { name = value; }
        }

        /// <summary>
        /// This property provides Visibility information between packages and is needed to
        /// provide the correct parent-child relationship in the msi file UI. This is needed to
        /// bind main packages to checkboxes in the userinterface and bind subpackages to the main
        /// ones.
        /// </summary>
        public List<PackageVisibility> PackageVisibilities
        {
            // None of the database readers in this class add to this list; among the methods here
            // only GenerateMessageHdlSetupDB fills it, with two entries.
            get { return packageVisibilities; }
        }

        /// <summary>
        /// This dictionary provides path translation informations, where the key is the path
        /// to be translated and the value is the translated path.
        /// </summary>
        public IDictionary<string, IPathTranslation> PathTranslations
        {
            // Live dictionary. PathTranslationFromAccess97 keys it by BrDirName and skips rows
            // whose BrDirName is null or empty.
            get { return pathTranslations; }
        }

        /// <summary>
        /// This property provides access to the service definitions list.
        /// </summary>
        public List<ServiceDefinition> ServiceDefinitions
        {
            // Live list; each entry carries dependency lists read by two extra queries keyed by
            // the service's id.
            get { return serviceDefinitions; }
        }

        /// <summary>
        /// This property provides access to the shortcuts definitions list.
        /// </summary>
        public List<ShortCut> ShortCuts
        {
            // Live list; shortcuts read from the database always get IconIndex "0".
            get { return shortCuts; }
        }


        /// <summary>
        /// The version of the msi and EXE.
        /// </summary>
        public string Version
        {
            // Read through the DBNull check; Equals compares it as a plain string.
            get { return version; }
            set { version = value; }
        }


        /// <summary>
        /// Exposes the transformations flag; it is set from the database only when the column holds
        /// a value.
        /// </summary>
        public bool HasTransformations
        {
            get { return hasTransformations; }
            set { hasTransformations = value; }
        }

        /// <summary>
        /// Getter-only live dictionary. ReadCustomPropertiesAccess2007 fills it only for databases
        /// of version "1.1", keeping the first value seen for each property name.
        /// </summary>
        public IDictionary<string, string> CustomProperties
        {
            get { return customProperties; }
        }
        #endregion properties


        #region debug methods

        /// <summary>
        /// Fills this object with one fixed MessageHandler sample without touching a database. It
        /// appends to the existing lists and adds fixed dictionary keys ("tlb", "asm",
        /// "MessageHandler", "TestFiles"). A second call on the same object therefore throws
        /// ArgumentException at the first FileInfoDefinitions.Add, after the bootstrapper action
        /// and environment variable lists have already grown again.
        /// </summary>
        public void GenerateMessageHdlSetupDB()
        {
            // Simplified General Information to be used in the main installer UI
            Name = @"MessageHandler";
            BootStrapperToolsPackage = @"TestFiles"; // immer TestFiles verwenden
            Description = @"Description for SetupGenDB";
            IsUpdateOfName = "Is Update of Name";
            IsUpdateOfVersion = "Is Update of Version";
            MsiCodepage = @"1252";
            MsiInstallerVersion = @"400";
            MsiInstallPrivileges = MsiInstallPrivilege.Elevated;
            MsiLanguage = 1033; //1031 for German
            MsiManufacturer = @"torneTec";
            MsiToolsPackage = @"TestFiles";
            Version = @"1.0.0";


            // Generate Setup ARP entry with all presented assemblies
            ArpEntry arpEntry = new ArpEntry();
            arpEntry.Comments = @"Testsetup für das Erstellen einer lauffähigen MSI-Datei auf Basis einer MessageHandler Installation. (Base)";
            arpEntry.Contact = @"setup.contact@vendor.example";
            arpEntry.IconFileName = @"IconFileName";
            arpEntry.IconFileComponent = @"IconFileComponent";
            arpEntry.DisplayName = @"torneTec Message Handler (MSITEST (BASE))";
            arpEntry.EstimatedSize = 1024;
            arpEntry.HelpLink = @"www.vendor.example (BASE)";
            arpEntry.HelpTelephone = @"torneTec Hotline - 0000 (BASE)";
            arpEntry.NoModify = false;
            arpEntry.NoRepair = true;
            arpEntry.ProductId = @"baseProductID";
            arpEntry.Publisher = @"torneTec GmbH (BASE)";
            arpEntry.Readme = @"[SourceDir]readme.txt"; // directory has to be translated
            arpEntry.UrlInfoAbout = @"www.vendor.example";
            arpEntry.UrlUpdateInfo = @"www.vendor.example";
            this.ArpEntry = arpEntry;



            // Generate bstrapper actions - two
            BSAction bstrActionPre = new BSAction();
            // The two actions differ in ExecutePostMsiInstall (false, then true), SequenceNumber
            // (1, then 2) and IsVital (false, then true).
            bstrActionPre.Name = @"HelloWorld";
            bstrActionPre.SequenceNumber = 1;
            bstrActionPre.ExecutePostMsiInstall = false;
            bstrActionPre.QueryValue = @"Query Value 2";
            bstrActionPre.TrueActionArguments = @"//?";
            // The executable is a Windows Installer formatted string in which a bracketed property
            // name is replaced by that property's value.
            bstrActionPre.Executable = @"[DSPACETOOLS]dspInstExec.exe";
            bstrActionPre.FalseActionArguments = @"//?";
            bstrActionPre.UiErrorMessage = @"UiErrorMessage1";
            bstrActionPre.IsVital = false;

            BSActions.Add(bstrActionPre);

            BSAction bstrActionPost = new BSAction();
            bstrActionPost.Name = @"ByeByeWorld";
            bstrActionPost.SequenceNumber = 2;
            bstrActionPost.ExecutePostMsiInstall = true;
            bstrActionPost.QueryValue = @"Query Value 2";
            bstrActionPost.TrueActionArguments = @"//?";
            bstrActionPost.Executable = @"[DSPACETOOLS]dspInstExec.exe";
            bstrActionPost.FalseActionArguments = @"//?";
            bstrActionPost.UiErrorMessage = @"UiErrorMessage2";
            bstrActionPost.IsVital = true;

            BSActions.Add(bstrActionPost);


            // Generate environment variables - one
            EnvironmentVariable envVar = new EnvironmentVariable();
            envVar.EnvName = @"torneTec Root";
            envVar.Name = @"TorneTecRoot";
            // first is also the value EnvironmentFromAccess97 falls back to for unknown Part text.
            envVar.Part = EnvironmentVariablePart.first;
            envVar.Permanent = false;
            envVar.Separator = @"";
            envVar.System = true;
            envVar.Value = @"[DSPACEROOT]";
            EnvironmentVariables.Add(envVar);


            // Generate FileInfoDefinitions
            FileInfo fileInfo = new FileInfo();
            fileInfo.BrFileInfoName = @"tlb";
            fileInfo.BrSequencePhase = @"Register"; // Not this one: "RegisterTypeLibraries"
            fileInfo.Description = @"Reg File with tlb";
            fileInfo.InstallExecutableProperty = @"DSPACEREG";
            fileInfo.UninstallExecutableProperty = @"DSPACEREG";
            // Install and uninstall arguments share the same shape and differ only in /is versus
            // /us; the quoted "%%" is kept literally in the string.
            fileInfo.InstallArguments = @" /is /tlb " + "\"%%\"";
            fileInfo.UninstallArguments = @" /us /tlb " + "\"%%\"";
            fileInfo.SuppressExecUi = false;

            // The key "tlb" equals BrFileInfoName, matching how the database reader keys entries
            // by the file action name.
            FileInfoDefinitions.Add("tlb", fileInfo);

            // A fresh object is needed here; reusing the first instance would leave both
            // dictionary keys pointing at one object holding the "asm" values.
            fileInfo = new FileInfo();
            fileInfo.BrFileInfoName = @"asm";
            fileInfo.BrSequencePhase = @"Register"; // Not this one: "RegisterTypeLibraries" //ACHTUNG: Register in UnregisterSequence ist falsch, richtig ist UnregisterAssembly
            fileInfo.Description = @"Reg File with asm";
            fileInfo.InstallExecutableProperty = @"DSPACEREG";
            fileInfo.UninstallExecutableProperty = @"DSPACEREG";
            fileInfo.InstallArguments = @" /is /asm " + "\"%%\"";
            fileInfo.UninstallArguments = @" /us /asm " + "\"%%\"";
            fileInfo.SuppressExecUi = false;

            FileInfoDefinitions.Add("asm", fileInfo);


            // Generate file extensions - one
            FileExtension fileExtension = new FileExtension();
            fileExtension.Arguments = @"Argument for FileExtension1";
            fileExtension.BrComponentName = @"MsgHdlExe";
            fileExtension.ContextMenuText = @"ContextMenuText for FileExtension1";
            fileExtension.Executable = @"torneTec.Common.MessageHandler.MessageService.exe";
            fileExtension.Extension = @"xyz";

            FileExtensions.Add(fileExtension);


            // Generate msi file informations - two
            MsiFileInfo tmpMsiFileInfo = new MsiFileInfo();
            // A separate ArpEntry for the MSI file, distinct from the setup-level entry assigned
            // above. The two differ in text, NoModify and NoRepair.
            ArpEntry arpEntry1 = new ArpEntry();
            arpEntry1.Comments = @"Testsetup für das Erstellen einer lauffähigen MSI-Datei auf Basis einer MessageHandler Installation.";
            arpEntry1.Contact = @"setup.contact@vendor.example";
            arpEntry1.IconFileName = @"IconFileName";
            arpEntry1.IconFileComponent = @"IconFileComponent";
            arpEntry1.DisplayName = @"torneTec Message Handler (MSITEST)";
            arpEntry1.EstimatedSize = 1024;
            arpEntry1.HelpLink = @"www.vendor.example";
            arpEntry1.HelpTelephone = @"torneTec Hotline - 0000";
            arpEntry1.NoModify = true;
            arpEntry1.NoRepair = false;
            arpEntry1.ProductId = @"ProductID";
            arpEntry1.Publisher = @"torneTec GmbH";
            arpEntry1.Readme = @"Readme for ArpEntry";
            arpEntry1.UrlInfoAbout = @"www.vendor.example";
            arpEntry1.UrlUpdateInfo = @"www.vendor.example";
            tmpMsiFileInfo.ArpEntry = arpEntry1;
            // InstallSequence 1 for the only MSI file in this sample.
            tmpMsiFileInfo.InstallSequence = 1;
            tmpMsiFileInfo.Name = @"MessageHandler.msi";
            tmpMsiFileInfo.PackageGUID = "{B0712397-B768-4c80-A63A-5A3FCAA37C76}";
            // Packages names both entries that later appear as PathTranslations keys and
            // PackageVisibilities children.
            tmpMsiFileInfo.Packages.Add(@"MessageHandler");
            tmpMsiFileInfo.Packages.Add(@"TestFiles");
            tmpMsiFileInfo.ProductGUID = @"{699358F2-1913-4316-B7AD-421719D8F944}";
            tmpMsiFileInfo.RootPath = @"C:\";
            tmpMsiFileInfo.UpgradeCodeGUID = @"{20E3F92D-9C15-4326-8FBF-802F88EBE27B}";
            tmpMsiFileInfo.Version = @"1.1.1.1";

            MsiFileInfos.Add(tmpMsiFileInfo);


            // Generate Package Visibility - two
            PackageVisibility tmpPackageVisibility = new PackageVisibility();
            tmpPackageVisibility.ParentPackageName = @"";
            tmpPackageVisibility.ChildPackageName = @"MessageHandler";
            tmpPackageVisibility.IsRequired = true;
            tmpPackageVisibility.IsOptional = false;

            // Both visibility entries use an empty ParentPackageName, with IsRequired true and
            // IsOptional false.
            PackageVisibilities.Add(tmpPackageVisibility);

            tmpPackageVisibility = new PackageVisibility();
            tmpPackageVisibility.ParentPackageName = @"";
            tmpPackageVisibility.ChildPackageName = @"TestFiles";
            tmpPackageVisibility.IsRequired = true;
            tmpPackageVisibility.IsOptional = false;

            PackageVisibilities.Add(tmpPackageVisibility);


            // Generate Path translations - two
            PathTranslation pathTranslation = new PathTranslation();
            pathTranslation.BrDirName = @"MessageHandler";
            pathTranslation.ReplacementPath = @"[ProgramFilesFolder]torneTec";
            pathTranslation.MSIPropertyName = @"MessageHandler";

            // The key equals BrDirName, the same keying that PathTranslationFromAccess97 uses for
            // database rows.
            PathTranslations.Add("MessageHandler", pathTranslation);

            pathTranslation = new PathTranslation();
            pathTranslation.BrDirName = @"TestFiles";
            pathTranslation.ReplacementPath = @"[ProgramFilesFolder]torneTec";
            pathTranslation.MSIPropertyName = @"TestFiles";

            PathTranslations.Add("TestFiles", pathTranslation);


            // Generate Service definitions - one
            ServiceDefinition serviceDefinition = new ServiceDefinition();
            serviceDefinition.Account = @"Account1";
            serviceDefinition.Arguments = @"Arguments1";
            // String-valued settings such as "no", "yes", "normal" and "both" are stored here
            // exactly as written. The database reader instead normalises Start, Remove, Stop,
            // Type, ServiceInstallStart and the failure actions through switch statements.
            serviceDefinition.AutoRemove = @"no";
            serviceDefinition.ServiceInstallStart = @"yes";
            serviceDefinition.AutoStop = @"yes";
            serviceDefinition.BrComponentName = @"MsgHdlExe";
            serviceDefinition.Description = @"(GENMSI) torneTec Message Service";
            serviceDefinition.DisplayName = @"torneTec Message Service";
            serviceDefinition.EraseDescription = false;
            serviceDefinition.ErrorControl = @"normal";
            serviceDefinition.FirstFailureActionType = @"FirstFailureActionType1";
            serviceDefinition.Group = @"Group1";
            serviceDefinition.IsInteractive = false;
            serviceDefinition.IsVital = true;
            serviceDefinition.LoadOrderGroup = @"LoadOrderGroup1";
            serviceDefinition.Password = @"Password1";
            serviceDefinition.ProgrammCommandLine = @"ProgrammCommandLine1";
            serviceDefinition.RebootMessage = @"RebootMessage1";
            serviceDefinition.Remove = @"both";
            serviceDefinition.ResetPeriodInDays = @"30";
            serviceDefinition.RestartServiceDelayInSeconds = @"5";
            serviceDefinition.SecondFailureActionType = @"SecondFailureActionType1";
            // The loop runs for counter 1 and 2 and adds "ServiceDependency1" and
            // "ServiceDependency2" in that order.
            for (int counter = 1; counter <= 2; counter++)
            {
                serviceDefinition.ServiceDependencies.Add(@"ServiceDependency" + counter);
            }
            serviceDefinition.ServiceExecutable = @"torneTec.Common.MessageHandler.MessageService.exe";
            // Same pattern for group dependencies, giving "ServiceGroupDependency1" and
            // "ServiceGroupDependency2".
            for (int counter = 1; counter <= 2; counter++)
            {
                serviceDefinition.ServiceGroupDependencies.Add(@"ServiceGroupDependency" + counter);
            }
            serviceDefinition.ServiceName = @"torneTec Message Service";
            serviceDefinition.Start = @"auto";
            serviceDefinition.ThirdFailureActionType = @"ThirdFailureActionType1";
            serviceDefinition.Type = @"ownProcess";
            serviceDefinition.WaitForCompletion = true;

            ServiceDefinitions.Add(serviceDefinition);


            // Generate Shortcut definitions
            // System muss am Client vorhanden sein
            ShortCut shortCut = new ShortCut();
            shortCut.Arguments = @"Argument for ShortCut1";
            shortCut.BrComponentName = @"MsgHdlExe";
            shortCut.Description = @"Description for ShortCut1";
            shortCut.DestPath = @"C:\";
            shortCut.IconFileComponent = @"TestComponent5";
            shortCut.IconFileName = @"DSSetup.ico";
            // IconIndex is a string here, matching the fixed "0" that ShortcutFromAccess97
            // assigns.
            shortCut.IconIndex = @"0";
            shortCut.Name = @"Name1";
            shortCut.ShortcutName = @"ShortcutName1";
            shortCut.ShowMaximized = true;
            shortCut.ShowMinimized = false;
            shortCut.Target = @"D:\";
            shortCut.WorkDir = @"E:\";

            ShortCuts.Add(shortCut);
        }

        /// <summary>
        /// Fills the object with placeholder values whose text mostly names the field it goes into.
        /// Like GenerateMessageHdlSetupDB it appends rather than replaces. Its fixed dictionary
        /// keys ("BrFileInfoName", "pathTranslations" and their "_2" forms) make a repeated call
        /// throw ArgumentException.
        /// </summary>
        public void GenerateDummyData()
        {
            Name = "test_Name";
            Version = "test_Version";

            ArpEntry arpEntry1 = new ArpEntry();
            arpEntry1.Comments = @"Comments";
            arpEntry1.Contact = @"Contact";
            arpEntry1.IconFileName = @"IconFileName";
            arpEntry1.IconFileComponent = @"IconFileComponent";
            arpEntry1.DisplayName = @"DisplayName";
            arpEntry1.HelpLink = @"HelpLink";
            arpEntry1.HelpTelephone = @"HelpTelephone";
            arpEntry1.NoModify = true;
            arpEntry1.NoRepair = false;
            arpEntry1.ProductId = @"ProductId";
            arpEntry1.Publisher = @"Publisher";
            arpEntry1.Readme = @"Readme";
            arpEntry1.UrlInfoAbout = @"UrlInfoAbout";
            arpEntry1.UrlUpdateInfo = @"UrlUpdateInfo";


            MsiFileInfo tmpMsiFileInfo = new MsiFileInfo();
            // The first and third MSI file infos share this one ArpEntry instance, so a change
            // made through one is seen through the other.
            tmpMsiFileInfo.ArpEntry = arpEntry1;
            tmpMsiFileInfo.Name = @"Name_0";
            tmpMsiFileInfo.PackageGUID = "PackageGUID_0";
            tmpMsiFileInfo.Packages.Add("MessageHandler");
            tmpMsiFileInfo.Packages.Add("MessageHdlSrv");
            tmpMsiFileInfo.ProductGUID = "ProductGUID_0";
            tmpMsiFileInfo.RootPath = "RootPath_0";
            tmpMsiFileInfo.UpgradeCodeGUID = "UpgradeCodeGUID_0";
            tmpMsiFileInfo.Version = "Version_0";

            this.MsiFileInfos.Add(tmpMsiFileInfo);

            tmpMsiFileInfo = new MsiFileInfo();
            // The second MSI file info has no ArpEntry, the same state the database readers leave
            // when ArpEntryID is null.
            tmpMsiFileInfo.ArpEntry = null;
            tmpMsiFileInfo.Name = @"Name_1";
            tmpMsiFileInfo.PackageGUID = "PackageGUID_1";
            tmpMsiFileInfo.Packages.Add("TestPack001");
            tmpMsiFileInfo.Packages.Add("TestPack002");
            tmpMsiFileInfo.ProductGUID = "ProductGUID_1";
            tmpMsiFileInfo.RootPath = "RootPath_1";
            tmpMsiFileInfo.UpgradeCodeGUID = "UpgradeCodeGUID_1";
            tmpMsiFileInfo.Version = "Version_1";

            this.MsiFileInfos.Add(tmpMsiFileInfo);

            tmpMsiFileInfo = new MsiFileInfo();
            tmpMsiFileInfo.ArpEntry = arpEntry1;
            tmpMsiFileInfo.Name = @"Name_2";
            tmpMsiFileInfo.PackageGUID = "PackageGUID_2";
            tmpMsiFileInfo.Packages.Add("TestPack003");
            tmpMsiFileInfo.Packages.Add("TestPack004");
            tmpMsiFileInfo.ProductGUID = "ProductGUID_2";
            tmpMsiFileInfo.RootPath = "RootPath_2";
            tmpMsiFileInfo.UpgradeCodeGUID = "UpgradeCodeGUID_2";
            tmpMsiFileInfo.Version = "Version_2";

            this.MsiFileInfos.Add(tmpMsiFileInfo);


            // arpEntry1 now refers to a new object, so assigning it as the setup-level ArpEntry
            // leaves the instance shared by the first and third MSI file infos unchanged.
            arpEntry1 = new ArpEntry();
            arpEntry1.Comments = @"baseComments";
            arpEntry1.Contact = @"baseContact";
            arpEntry1.IconFileName = @"baseIconFileName";
            arpEntry1.IconFileComponent = @"baseIconFileComponent";
            arpEntry1.DisplayName = @"baseDisplayName";
            arpEntry1.HelpLink = @"baseHelpLink";
            arpEntry1.HelpTelephone = @"baseHelpTelephone";
            arpEntry1.NoModify = false;
            arpEntry1.NoRepair = true;
            arpEntry1.ProductId = @"baseProductId";
            arpEntry1.Publisher = @"basePublisher";
            arpEntry1.Readme = @"baseReadme";
            arpEntry1.UrlInfoAbout = @"baseUrlInfoAbout";
            arpEntry1.UrlUpdateInfo = @"baseUrlUpdateInfo";

            this.ArpEntry = arpEntry1;


            // Generate FileInfoDefinitions
            FileInfo fileInfo = new FileInfo();
            // The entry is added first and then configured through the dictionary indexer. Each
            // lookup returns the stored object, so every setting lands on the value held in the
            // dictionary.
            this.FileInfoDefinitions.Add("BrFileInfoName", fileInfo);
            this.FileInfoDefinitions["BrFileInfoName"].BrFileInfoName = "BrFileInfoName";
            this.FileInfoDefinitions["BrFileInfoName"].BrSequencePhase = "Register";
            this.FileInfoDefinitions["BrFileInfoName"].Description = "Description";
            this.FileInfoDefinitions["BrFileInfoName"].InstallExecutableProperty = "InstallCommand";
            this.FileInfoDefinitions["BrFileInfoName"].UninstallExecutableProperty = "UninstallCommand";
            this.FileInfoDefinitions["BrFileInfoName"].InstallArguments = "InstallArguments";
            this.FileInfoDefinitions["BrFileInfoName"].UninstallArguments = "UninstallArguments";
            this.FileInfoDefinitions["BrFileInfoName"].SuppressExecUi = false;

            fileInfo = new FileInfo();
            // Unlike the first entry, no Description is set here, so this entry keeps FileInfo's
            // default description.
            this.FileInfoDefinitions.Add("BrFileInfoName_2", fileInfo);
            this.FileInfoDefinitions["BrFileInfoName_2"].BrFileInfoName = "BrFileInfoName_2";
            this.FileInfoDefinitions["BrFileInfoName_2"].BrSequencePhase = "Register";
            this.FileInfoDefinitions["BrFileInfoName_2"].InstallExecutableProperty = "InstallCommand_2";
            this.FileInfoDefinitions["BrFileInfoName_2"].UninstallExecutableProperty = "UninstallCommand_2";
            this.FileInfoDefinitions["BrFileInfoName_2"].InstallArguments = "InstallArguments_2";
            this.FileInfoDefinitions["BrFileInfoName_2"].UninstallArguments = "UninstallArguments_2";
            this.FileInfoDefinitions["BrFileInfoName_2"].SuppressExecUi = false;


            PathTranslation tmpPathTranslation = new PathTranslation();
            // Here the keys ("pathTranslations", "pathTranslations_2") differ from BrDirName,
            // whereas the database reader always keys by BrDirName.
            this.PathTranslations.Add("pathTranslations", tmpPathTranslation);
            this.PathTranslations["pathTranslations"].BrDirName = "BrDirName";
            this.PathTranslations["pathTranslations"].ReplacementPath = "ReplacementPath";
            this.PathTranslations["pathTranslations"].MSIPropertyName = "MSIPropertyName";

            tmpPathTranslation = new PathTranslation();
            this.PathTranslations.Add("pathTranslations_2", tmpPathTranslation);
            this.PathTranslations["pathTranslations_2"].BrDirName = "BrDirName_2";
            this.PathTranslations["pathTranslations_2"].ReplacementPath = "ReplacementPath_2";
            this.PathTranslations["pathTranslations_2"].MSIPropertyName = "MSIPropertyName_2";


            ShortCut tmpShortCut = new ShortCut();
            tmpShortCut.Arguments = "Arguments1";
            tmpShortCut.BrComponentName = "Component1";
            tmpShortCut.Description = "Description1";
            tmpShortCut.DestPath = "DestPath1";
            tmpShortCut.IconFileComponent = "IconFileComponent1";
            tmpShortCut.IconFileName = "IconFileName1";
            tmpShortCut.IconIndex = "IconIndex1";
            tmpShortCut.Name = "Name1";
            // The three shortcuts cover maximized only, neither, and minimized only.
            tmpShortCut.ShowMaximized = true;
            tmpShortCut.ShowMinimized = false;
            tmpShortCut.Target = "Target1";
            tmpShortCut.WorkDir = "WorkDir1";

            this.ShortCuts.Add(tmpShortCut);

            tmpShortCut = new ShortCut();
            tmpShortCut.Arguments = "Arguments2";
            tmpShortCut.BrComponentName = "Component2";
            tmpShortCut.Description = "Description2";
            tmpShortCut.DestPath = "DestPath2";
            tmpShortCut.IconFileComponent = "IconFileComponent2";
            tmpShortCut.IconFileName = "IconFileName2";
            tmpShortCut.IconIndex = "IconIndex2";
            tmpShortCut.Name = "Name2";
            tmpShortCut.ShowMaximized = false;
            tmpShortCut.ShowMinimized = false;
            tmpShortCut.Target = "Target2";
            tmpShortCut.WorkDir = "WorkDir2";

            this.ShortCuts.Add(tmpShortCut);

            tmpShortCut = new ShortCut();
            tmpShortCut.Arguments = "Arguments3";
            tmpShortCut.BrComponentName = "Component3";
            tmpShortCut.Description = "Description3";
            tmpShortCut.DestPath = "DestPath3";
            tmpShortCut.IconFileComponent = "IconFileComponent3";
            tmpShortCut.IconFileName = "IconFileName3";
            tmpShortCut.IconIndex = "IconIndex3";
            tmpShortCut.Name = "Name3";
            tmpShortCut.ShowMaximized = false;
            tmpShortCut.ShowMinimized = true;
            tmpShortCut.Target = "Target3";
            tmpShortCut.WorkDir = "WorkDir3";

            this.ShortCuts.Add(tmpShortCut);


            BSAction tmpBSAction = new BSAction();
            tmpBSAction.Name = @"Name_0";
            // SequenceNumber 17 comes before 0 in the list. The list keeps insertion order, and
            // Equals compares it by index, so the order of these Add calls matters.
            tmpBSAction.SequenceNumber = 17;
            tmpBSAction.ExecutePostMsiInstall = false;
            tmpBSAction.QueryValue = @"QueryValue_0";
            tmpBSAction.TrueActionArguments = @"TrueActionArguments_0";
            tmpBSAction.FalseActionArguments = @"FalseActionArguments_0";
            tmpBSAction.UiErrorMessage = @"UiErrorMessage_0";
            tmpBSAction.IsVital = true;

            this.BSActions.Add(tmpBSAction);

            tmpBSAction = new BSAction();
            tmpBSAction.Name = @"Name_1";
            tmpBSAction.SequenceNumber = 0;
            tmpBSAction.ExecutePostMsiInstall = true;
            tmpBSAction.QueryValue = @"QueryValue_1";
            tmpBSAction.TrueActionArguments = @"TrueActionArguments_1";
            tmpBSAction.FalseActionArguments = @"FalseActionArguments_1";
            tmpBSAction.UiErrorMessage = @"UiErrorMessage_1";
            tmpBSAction.IsVital = false;

            this.BSActions.Add(tmpBSAction);

            // No BrComponentName is set on these three extensions.
            FileExtension tmpFileExtension = new FileExtension();
            tmpFileExtension.Arguments = @"Arguments_0";
            tmpFileExtension.ContextMenuText = @"ContextMenuText_0";
            tmpFileExtension.Executable = @"Executable_0";
            tmpFileExtension.Extension = @"Extension_0";

            this.FileExtensions.Add(tmpFileExtension);

            tmpFileExtension = new FileExtension();
            tmpFileExtension.Arguments = @"Arguments_1";
            tmpFileExtension.ContextMenuText = @"ContextMenuText_1";
            tmpFileExtension.Executable = @"Executable_1";
            tmpFileExtension.Extension = @"Extension_1";

            this.FileExtensions.Add(tmpFileExtension);

            tmpFileExtension = new FileExtension();
            tmpFileExtension.Arguments = @"Arguments_2";
            tmpFileExtension.ContextMenuText = @"ContextMenuText_2";
            tmpFileExtension.Executable = @"Executable_2";
            tmpFileExtension.Extension = @"Extension_2";

            this.FileExtensions.Add(tmpFileExtension);
        }
        
        #endregion debug methods

        #region SetupGenDB reader

        /// <summary>
        /// The shared connection opened by ReadFromArchive and passed to the readers that take
        /// this.AccessConnection. It is null outside a ReadFromArchive call, because the finally
        /// block clears it. ReadDspInstExecSearchPathFromAccess97 and ReadMainPackageFromAccess97
        /// open their own connections from connString instead.
        /// </summary>
        private OdbcConnection AccessConnection
        {
            get;
            set;
        }

        /// <summary>
        /// Maps DBNull to string.Empty and returns any other value unchanged. Callers cast the
        /// result, so it only suits string columns, or non-null values of other types: for a null
        /// int column the empty string reaches an (int) cast and throws InvalidCastException.
        /// Several callers instead compare ToString() with string.Empty to test for null before
        /// reading the typed value.
        /// </summary>
        private static object CheckIfDatabaseObjectIsNull(object paraValue)
        {
            // implemented to check for null values out of the database!
            if (paraValue == DBNull.Value)
            {
                return string.Empty;
            }
            else
            {
                return paraValue;
            }
        }

        /// <summary>
        /// This method creates a connection to the setup info container file given in parameter,
        /// reads it contents into this SetupGenDB object and closes the connection.
        /// </summary>
        /// <param name="archiveParam">path and filename to setup info container</param>
        public void ReadFromArchive(string archiveParam)
        {
            // Open the database
            if (archiveParam.Contains(".mdb"))
            {
                // The checks use Contains, so ".mdb" or ".accdb" anywhere in the path counts, not
                // only at the end. ".mdb" is tested first; for example "C:\x.mdb.bak\setup.accdb"
                // takes this branch.
                connString = @"Driver={Microsoft Access Driver (*.mdb)}; Dbq=" + archiveParam;
            }
            else if (archiveParam.Contains(".accdb"))
            {
                // The .accdb form uses the newer driver name, which accepts both file types.
                connString = @"Driver={Microsoft Access Driver (*.mdb, *.accdb)};DBQ=" +
                    archiveParam + @"; Uid=Admin; Pwd=;";
            }
            else
            {
                // Any other path is rejected before a connection exists, with an ArgumentException
                // thrown outside the try below, so the finally block does not run for it.
                string message = string.Format("Cannot load setup database {0}", archiveParam);
                throw new ArgumentException(message);
            }

            // Only SetupGenDbException and NotSupportedException are caught, and they are written
            // to the console. Other exceptions, such as OdbcException, InvalidCastException or the
            // ArgumentException from a duplicate dictionary key, reach the caller after the
            // finally block has released the connection. Either way, the object keeps whatever the
            // readers before the failure had already added.
            try
            {
                // Create a connection by the given connection string
                AccessConnection = new OdbcConnection(connString);

                // open the connection to the database
                AccessConnection.Open();
                
                // Check what version of database it is.
                // This will assign the value to the databaseVersion variable.
                ReadDatabaseVersion();

                // Fill all fields in the following order:
                ReadSetupFromAccess97(); // setup table must to be first one, other tables will use informations filled from setup table!
                // Every reader from here to FileExtensionsFromAccess97, except
                // ReadMainPackageFromAccess97, filters by setupId. With no Setup row, setupId
                // stays 0 and those queries return only SetupId 0 rows.
                EnvironmentFromAccess97();
                FileInfoFromAccess97();
                ServiceFromAccess97();
                ShortcutFromAccess97();
                PathTranslationFromAccess97();
                BsActionFromAccess97();
                // This reader and ReadDspInstExecSearchPathFromAccess97 open their own connections
                // from connString and read their tables without a SetupId filter.
                ReadMainPackageFromAccess97();
                FileExtensionsFromAccess97();
                // Only for databases that are the new ones.
                if (this.databaseVersion.Equals("1.1"))
                {
                    // Only the exact string "1.1" selects the newer reader. "1.0", an unreadable
                    // General table, or any other value such as "1.2" falls back to
                    // MsiFileInfoFromAccess97.
                    MsiFileInfoFromAccess2007();
                }
                else
                {
                    MsiFileInfoFromAccess97();
                }
                ReadDspInstExecSearchPathFromAccess97();

                // Only for databases that are the new ones.
                if (this.databaseVersion.Equals("1.1"))
                {
                    // For versions other than "1.1", CustomProperties is left as it was before the
                    // call.
                    ReadCustomPropertiesAccess2007();
                }
            }
            catch (SetupGenDbException sde)
            {
                System.Console.WriteLine(sde.Message);
            }
            catch (NotSupportedException me)
            {
                System.Console.WriteLine(me.Message);
            }
            finally
            {
                // Close the connection, release all resources
                if (AccessConnection != null)
                {
                    // Dispose is skipped when the connection is already closed. In both cases the
                    // reference is dropped and a full garbage collection is forced, but only when
                    // a connection object existed.
                    if (AccessConnection.State != System.Data.ConnectionState.Closed)
                    {
                        AccessConnection.Dispose();
                    }
                    AccessConnection = null;
                    System.GC.Collect();
                }
            }
        }


        /// <summary>
        /// Joins the SearchPath column of every row in Setup_has_SearchPath, each followed by a
        /// semicolon. Rows "C:\a" and "C:\b" give "C:\a;C:\b;", and an empty table gives an empty
        /// string. The query has no SetupId filter, and the direct string cast requires every value
        /// to be non-null.
        /// </summary>
        private void ReadDspInstExecSearchPathFromAccess97()
        {

            string mySearchPath = string.Empty;
            // create command for reading search path table
            using (OdbcConnection myConnection = new OdbcConnection(connString))
            {
                // Runs on its own connection inside a using block, which disposes the connection
                // even if reading throws; the Close calls below are reached only on success.
                OdbcCommand myCommand = new OdbcCommand(
                    @"SELECT SearchPath FROM Setup_has_SearchPath",
                    myConnection);
                myConnection.Open();
                OdbcDataReader myReader = myCommand.ExecuteReader();

                while (myReader.Read())
                {
                    mySearchPath += (string)myReader["SearchPath"] + ";";
                }
                // fill property
                this.DspInstExecSearchPath = mySearchPath;
                myReader.Close();
                myConnection.Close();
            }
        }

        /// <summary>
        /// Adds every MainPackageName in Setup_has_Mainpackage to MainPackages. There is no SetupId
        /// filter and no duplicate check, and the direct string cast requires non-null names.
        /// </summary>
        private void ReadMainPackageFromAccess97()
        {
            using (OdbcConnection myConnection = new OdbcConnection(connString))
            {
                OdbcCommand myCommand = new OdbcCommand(
                    @"SELECT * FROM Setup_has_Mainpackage",
                    myConnection);
                myConnection.Open();
                OdbcDataReader myReader = myCommand.ExecuteReader();

                while (myReader.Read())
                {
                    string mainPackageName = (string)myReader["MainPackageName"];

                    this.MainPackages.Add(mainPackageName);
                }
                myReader.Close();
                myConnection.Close();
            }
        }

        /// <summary>
        /// Reads the Setup table through the shared connection. Every row overwrites the same
        /// properties, so with several rows the last row read decides Name, setupId and the rest;
        /// with no rows nothing changes and setupId stays 0. Name, MsiInstallPrivileges, IsPatch,
        /// ArpEntryID and MsiLanguage are read without the DBNull check and must be non-null.
        /// </summary>
        private void ReadSetupFromAccess97()
        {
            OdbcCommand myCommand = new OdbcCommand(
                @"SELECT * FROM Setup",
                this.AccessConnection);
            
            OdbcDataReader myReader = myCommand.ExecuteReader();
            while (myReader.Read())
            {
                this.Name = (string)myReader["Name"];
                this.BootStrapperToolsPackage = (string)CheckIfDatabaseObjectIsNull(myReader["BootStrapperToolsPackage"]);
                // setupId is the filter value for every later per-setup query, which is why this
                // reader runs before them in ReadFromArchive.
                this.setupId = (int)CheckIfDatabaseObjectIsNull(myReader["SetupId"]);
                this.Description = (string)CheckIfDatabaseObjectIsNull(myReader["Description"]);
                this.IsUpdateOfName = (string)CheckIfDatabaseObjectIsNull(myReader["IsUpdateOfName"]);
                this.IsUpdateOfVersion = (string)CheckIfDatabaseObjectIsNull(myReader["IsUpdateOfVersion"]);
                this.MsiCodepage = (string)CheckIfDatabaseObjectIsNull(myReader["MsiCodepage"]);
                this.MsiInstallerVersion = (string)CheckIfDatabaseObjectIsNull(myReader["MsiInstallerVersion"]);
                            
                string msiInstallPrivilegesString = (string)myReader["MsiInstallPrivileges"];

                // ToUpper makes the match case-insensitive, so "limited" and "Limited" both map to
                // Limited. Unmatched text falls to the empty default branch and leaves the
                // property unchanged.
                switch (msiInstallPrivilegesString.ToUpper())
                {
                    case "ELEVATED":
                        this.MsiInstallPrivileges = MsiInstallPrivilege.Elevated;
                        break;

                    case "LIMITED":
                        this.MsiInstallPrivileges = MsiInstallPrivilege.Limited;
                        break;

                    default:
                        break;
                }
                   

                // The column is unboxed as int, and Convert.ToBoolean maps 0 to false and any
                // other value to true, so -1 and 1 both give true.
                this.IsPatch =  Convert.ToBoolean((int)myReader["IsPatch"]);

                // ArpEntry
                if ((int)myReader["ArpEntryID"] > 0)
                {
                    // An ArpEntryID of zero or below means no entry; ArpEntry then keeps its
                    // earlier value, which is null on a fresh object.
                    this.ArpEntry = ReadArpEntryFromAccess97((int)myReader["ArpEntryID"]);
                }
                
                // Unboxed directly, so a null MsiLanguage column throws InvalidCastException.
                this.MsiLanguage = (int)myReader["MsiLanguage"]; 
                this.MsiManufacturer = (string)CheckIfDatabaseObjectIsNull(myReader["MsiManufacturer"]); 
                this.MsiToolsPackage = (string)CheckIfDatabaseObjectIsNull(myReader["MsiToolsPackage"]); 
                this.Version = (string)CheckIfDatabaseObjectIsNull(myReader["Version"]);

                // since this is a new property and already equals NULL, you need to check the whole contents first!
                if (CheckIfDatabaseObjectIsNull(myReader["HasTransformations"]).ToString() != string.Empty)
                {
                    // Reached only when the column is non-null. The value is then unboxed as bool,
                    // unlike IsPatch, which is read as int.
                    this.HasTransformations = (bool)myReader["HasTransformations"];
                }
            }

            myReader.Close();
        }


        /// <summary>
        /// Builds one ServiceDefinition per row of selService for the current setupId. Free-text
        /// columns go through the DBNull check, flag columns are unboxed as int and converted to
        /// bool, and enumerated columns are normalised by case-insensitive switches with a
        /// fallback. Dependencies and group dependencies come from two further queries keyed by the
        /// row's ServiceDefinitonId, which run while this reader is still open on the same
        /// connection.
        /// </summary>
        private void ServiceFromAccess97()
        {
            // The id is formatted with "D" as plain decimal and appended to the SQL text; setupId
            // 7, for example, gives "... WHERE SetupId = 7".
            string cmdString = @"SELECT * FROM selService WHERE SetupId = " + this.setupId.ToString("D");
            OdbcCommand myCommand = new OdbcCommand(
                cmdString,
                this.AccessConnection);

            OdbcDataReader myReader = myCommand.ExecuteReader();

            while (myReader.Read())
            {
                ServiceDefinition tmpServiceDefinition = new ServiceDefinition();
                 tmpServiceDefinition.Account = (string) CheckIfDatabaseObjectIsNull(myReader["Account"]);
                 tmpServiceDefinition.Arguments = (string) CheckIfDatabaseObjectIsNull(myReader["Arguments"]);
                 tmpServiceDefinition.AutoRemove = (string) CheckIfDatabaseObjectIsNull(myReader["AutoRemove"]);
                 
                string tmpServiceInstallStart = (string)CheckIfDatabaseObjectIsNull(myReader["ServiceInstallStart"]);
                // Maps to the lowercase spellings. A null column becomes "" through the DBNull
                // check and, like any unknown text, falls to the default "auto".
                switch (tmpServiceInstallStart.ToUpperInvariant())
                {
                    case "AUTO":
                        tmpServiceDefinition.ServiceInstallStart = "auto";
                        break;

                    case "DEMAND":
                        tmpServiceDefinition.ServiceInstallStart = "demand";
                        break;

                    case "DISABLED":
                        tmpServiceDefinition.ServiceInstallStart = "disabled";
                        break;

                    case "BOOT":
                        tmpServiceDefinition.ServiceInstallStart = "boot";
                        break;

                    case "SYSTEM":
                        tmpServiceDefinition.ServiceInstallStart = "system";
                        break;

                    default:
                        tmpServiceDefinition.ServiceInstallStart = "auto";
                        break;
                }


                tmpServiceDefinition.AutoStop = (string) CheckIfDatabaseObjectIsNull(myReader["AutoStop"]);
                tmpServiceDefinition.BrComponentName = (string) CheckIfDatabaseObjectIsNull(myReader["BrComponentName"]);
                tmpServiceDefinition.Description = (string) CheckIfDatabaseObjectIsNull(myReader["Description"]);
                tmpServiceDefinition.DisplayName = (string) CheckIfDatabaseObjectIsNull(myReader["DisplayName"]);
                // The four flag columns are unboxed as int without the DBNull check, so each must
                // be non-null; any non-zero value gives true.
                tmpServiceDefinition.EraseDescription = Convert.ToBoolean((int)myReader["EraseDescription"]);
                tmpServiceDefinition.IsInteractive = Convert.ToBoolean((int)myReader["IsInteractive"]);
                tmpServiceDefinition.IsVital = Convert.ToBoolean((int)myReader["IsVital"]);
                tmpServiceDefinition.WaitForCompletion = Convert.ToBoolean((int)myReader["WaitForCompletion"]);
                // ToString rather than a cast: a numeric column becomes its text, for example 30
                // gives "30", and DBNull.ToString gives an empty string, so a null value needs no
                // special case here.
                tmpServiceDefinition.ResetPeriodInDays = myReader["ResetPeriodInDays"].ToString();
                tmpServiceDefinition.RestartServiceDelayInSeconds = myReader["RestartServiceDelayInSeconds"].ToString();
                tmpServiceDefinition.ErrorControl = (string) CheckIfDatabaseObjectIsNull(myReader["ErrorControl"]);
             
                // Each of the three failure action switches maps case-insensitively to none,
                // reboot, restart or runCommand. Empty or unknown text becomes "restart"; for
                // example "RunCommand" becomes "runCommand".
                string firstFailureActionType = (string)CheckIfDatabaseObjectIsNull(myReader["FirstFailureActiontYPE"]);
                switch (firstFailureActionType.ToUpper())
                {
                    case "NONE":
                        tmpServiceDefinition.FirstFailureActionType = "none";
                        break;

                    case "REBOOT":
                        tmpServiceDefinition.FirstFailureActionType = "reboot";
                        break;

                    case "RESTART":
                        tmpServiceDefinition.FirstFailureActionType = "restart";
                        break;

                    case "RUNCOMMAND":
                        tmpServiceDefinition.FirstFailureActionType = "runCommand";
                        break;

                    default:
                        tmpServiceDefinition.FirstFailureActionType = "restart";
                        break;
                }
                
                // Same mapping and "restart" fallback as the first failure action.
                string secondFailureActionType = (string)CheckIfDatabaseObjectIsNull(myReader["SecondFailureActionType"]);
                switch (secondFailureActionType.ToUpper())
                {
                    case "NONE":
                        tmpServiceDefinition.SecondFailureActionType = "none";
                        break;

                    case "REBOOT":
                        tmpServiceDefinition.SecondFailureActionType = "reboot";
                        break;

                    case "RESTART":
                        tmpServiceDefinition.SecondFailureActionType = "restart";
                        break;

                    case "RUNCOMMAND":
                        tmpServiceDefinition.SecondFailureActionType = "runCommand";
                        break;

                    default:
                        tmpServiceDefinition.SecondFailureActionType = "restart";
                        break;
                }

                // Same mapping and "restart" fallback again, for the third failure.
                string thirdFailureActionType = (string)CheckIfDatabaseObjectIsNull(myReader["ThirdFailureActionType"]);
                switch (thirdFailureActionType.ToUpper())
                {
                    case "NONE":
                        tmpServiceDefinition.ThirdFailureActionType = "none";
                        break;

                    case "REBOOT":
                        tmpServiceDefinition.ThirdFailureActionType = "reboot";
                        break;

                    case "RESTART":
                        tmpServiceDefinition.ThirdFailureActionType = "restart";
                        break;

                    case "RUNCOMMAND":
                        tmpServiceDefinition.ThirdFailureActionType = "runCommand";
                        break;

                    default:
                        tmpServiceDefinition.ThirdFailureActionType = "restart";
                        break;
                }
                 tmpServiceDefinition.Group = (string) CheckIfDatabaseObjectIsNull(myReader["Group"]);
                 tmpServiceDefinition.LoadOrderGroup = (string) CheckIfDatabaseObjectIsNull(myReader["LoadOrderGroup"]);
                 tmpServiceDefinition.Password = (string) CheckIfDatabaseObjectIsNull(myReader["Password"]);
                 tmpServiceDefinition.ProgrammCommandLine = (string) CheckIfDatabaseObjectIsNull(myReader["ProgrammCommandLine"]);
                 tmpServiceDefinition.RebootMessage = (string) CheckIfDatabaseObjectIsNull(myReader["RebootMessage"]);
                 tmpServiceDefinition.ServiceName = (string) CheckIfDatabaseObjectIsNull(myReader["ServiceName"]);
                 
                 // Start, Remove and Stop share the value set install, uninstall and both, each
                 // falling back to "both" for empty or unknown text.
                 string serviceStart = (string)CheckIfDatabaseObjectIsNull(myReader["Start"]);
                 switch (serviceStart.ToUpper())
                 {
                     case "INSTALL":
                         tmpServiceDefinition.Start = "install";
                         break;

                     case "UNINSTALL":
                         tmpServiceDefinition.Start = "uninstall";
                         break;

                     case "BOTH":
                         tmpServiceDefinition.Start = "both";
                         break;

                     default:
                         tmpServiceDefinition.Start = "both";
                         break;
                 }

                 // Remove uses the same install, uninstall, both mapping, with "both" as the
                 // fallback.
                 string serviceRemove = (string)CheckIfDatabaseObjectIsNull(myReader["Remove"]);
                 switch (serviceRemove.ToUpper())
                 {
                     case "INSTALL":
                         tmpServiceDefinition.Remove = "install";
                         break;

                     case "UNINSTALL":
                         tmpServiceDefinition.Remove = "uninstall";
                         break;

                     case "BOTH":
                         tmpServiceDefinition.Remove = "both";
                         break;

                     default:
                         tmpServiceDefinition.Remove = "both";
                         break;
                 }

                 // Stop is set only by this reader; the sample generators never assign it.
                 string serviceStop = (string)CheckIfDatabaseObjectIsNull(myReader["Stop"]);
                 switch (serviceStop.ToUpper())
                 {
                     case "INSTALL":
                         tmpServiceDefinition.Stop = "install";
                         break;

                     case "UNINSTALL":
                         tmpServiceDefinition.Stop = "uninstall";
                         break;

                     case "BOTH":
                         tmpServiceDefinition.Stop = "both";
                         break;

                     default:
                         tmpServiceDefinition.Stop = "both";
                         break;
                 }

                 // Falls back to "ownProcess"; for example "KernelDriver" becomes "kernelDriver"
                 // and "" becomes "ownProcess".
                 string serviceType = (string)CheckIfDatabaseObjectIsNull(myReader["Type"]);
                 switch (serviceType.ToUpper())
                 {
                     case "OWNPROCESS":
                         tmpServiceDefinition.Type = "ownProcess";
                         break;

                     case "SHAREPROCESS":
                         tmpServiceDefinition.Type = "shareProcess";
                         break;

                     case "KERNELDRIVER":
                         tmpServiceDefinition.Type = "kernelDriver";
                         break;

                     case "SYSTEMDRIVER":
                         tmpServiceDefinition.Type = "systemDriver";
                         break;

                     default:
                         tmpServiceDefinition.Type = "ownProcess";
                         break;
                 }


                 // Read through the DBNull check, so a missing executable becomes an empty string.
                 tmpServiceDefinition.ServiceExecutable = (string) CheckIfDatabaseObjectIsNull(myReader["ServiceExecutable"]);

                 // create the service dependencies list
                 var tmpServDepList = ServiceDepedencyListFromAccess97((int)myReader["ServiceDefinitonId"]);
                 // Each helper returns a new list that is copied entry by entry into the
                 // definition's own list, keeping query order.
                 foreach (string servDep in tmpServDepList)
                 {
                     tmpServiceDefinition.ServiceDependencies.Add(servDep);
                 }

                 // create the service group dependencies list
                 var tmpServGrDepList = ServiceDepedencyGroupListFromAccess97((int)myReader["ServiceDefinitonId"]);
                 foreach (string servGrDep in tmpServGrDepList)
                 {
                     tmpServiceDefinition.ServiceGroupDependencies.Add(servGrDep);
                 }


                 // The definition is appended only after both dependency lists are filled, so a
                 // failure in either helper leaves this row out.
                 ServiceDefinitions.Add(tmpServiceDefinition);
            }

            myReader.Close();
        }


        /// <summary>
        /// Reads MSI file infos for databases whose version is not "1.1". For each row it sets the
        /// GUIDs, path, version and name, an InstallSequence that must be non-null, Is64Bit when
        /// present, and the package names from MsiFileInfo_has_Package. Any non-null ArpEntryID is
        /// followed, including zero, and an id with no ArpEntry row yields a default ArpEntry
        /// rather than null. EmbedCab is not read, so it keeps MsiFileInfo's default.
        /// </summary>
        private void MsiFileInfoFromAccess97()
        {
            string cmdString = @"SELECT * FROM selMsiFileInfo WHERE SetupId = " + this.setupId.ToString("D");
            OdbcCommand myCommand = new OdbcCommand(
                cmdString,
                this.AccessConnection);

            OdbcDataReader myReader = myCommand.ExecuteReader();

            while (myReader.Read())
            {
                MsiFileInfo tmpMsiFileInfo = new MsiFileInfo();
                tmpMsiFileInfo.PackageGUID = (string)CheckIfDatabaseObjectIsNull(myReader["PackageGUID"]);
                tmpMsiFileInfo.UpgradeCodeGUID = (string)CheckIfDatabaseObjectIsNull(myReader["UpgradeCodeGUID"]);
                tmpMsiFileInfo.ProductGUID = (string)CheckIfDatabaseObjectIsNull(myReader["ProductGUID"]);
                tmpMsiFileInfo.RootPath = (string)CheckIfDatabaseObjectIsNull(myReader["RootPath"]);
                tmpMsiFileInfo.Version = (string)CheckIfDatabaseObjectIsNull(myReader["Version"]);
                tmpMsiFileInfo.Name = (string)CheckIfDatabaseObjectIsNull(myReader["Name"]);
                // Unboxed directly, so a null InstallSequence throws InvalidCastException.
                tmpMsiFileInfo.InstallSequence = (int)myReader["InstallSequence"];

                // The ToString test tells a null bit column from a set one. Only a non-null value
                // is unboxed as bool; otherwise Is64Bit keeps its default.
                if (CheckIfDatabaseObjectIsNull(myReader["Is64Bit"]).ToString() != string.Empty)
                {
                    tmpMsiFileInfo.Is64Bit = (bool)myReader["Is64Bit"];
                }

                // create the arp entry
                if (CheckIfDatabaseObjectIsNull(myReader["ArpEntryID"]).ToString() != string.Empty)
                {
                    // assign the referenced object from the ArpEntry table
                    tmpMsiFileInfo.ArpEntry = ReadArpEntryFromAccess97((int)myReader["ArpEntryID"]);
                }


                // get the msipackages, returns array of string
                var msiPackages = ReadMsiPackages((int)myReader["MSIFileInfoID"]);
                //foreach string put it in the list in the MsiFileInfo object
                foreach (string package in msiPackages)
                {
                    // Packages are appended in the order the helper's query returned them; the
                    // helper has closed its own reader by now.
                    tmpMsiFileInfo.Packages.Add(package);
                }


                this.MsiFileInfos.Add(tmpMsiFileInfo);
            }

            myReader.Close();
        }

        /// <summary>
        /// Same per-row mapping as MsiFileInfoFromAccess97, with the same ArpEntryID handling, plus
        /// EmbedCab. Used when the General table reports version "1.1".
        /// </summary>
        private void MsiFileInfoFromAccess2007()
        {
            string cmdString = @"SELECT * FROM selMsiFileInfo WHERE SetupId = " + this.setupId.ToString("D");
            OdbcCommand myCommand = new OdbcCommand(
                cmdString,
                this.AccessConnection);

            OdbcDataReader myReader = myCommand.ExecuteReader();

            while (myReader.Read())
            {
                MsiFileInfo tmpMsiFileInfo = new MsiFileInfo();
                tmpMsiFileInfo.PackageGUID = (string)CheckIfDatabaseObjectIsNull(myReader["PackageGUID"]);
                tmpMsiFileInfo.UpgradeCodeGUID = (string)CheckIfDatabaseObjectIsNull(myReader["UpgradeCodeGUID"]);
                tmpMsiFileInfo.ProductGUID = (string)CheckIfDatabaseObjectIsNull(myReader["ProductGUID"]);
                tmpMsiFileInfo.RootPath = (string)CheckIfDatabaseObjectIsNull(myReader["RootPath"]);
                tmpMsiFileInfo.Version = (string)CheckIfDatabaseObjectIsNull(myReader["Version"]);
                tmpMsiFileInfo.Name = (string)CheckIfDatabaseObjectIsNull(myReader["Name"]);
                // Unboxed directly like the older reader, so a null value throws
                // InvalidCastException.
                tmpMsiFileInfo.InstallSequence = (int)myReader["InstallSequence"];


                // create the arp entry
                if (CheckIfDatabaseObjectIsNull(myReader["ArpEntryID"]).ToString() != string.Empty)
                {
                    // assign the referenced object from the ArpEntry table
                    tmpMsiFileInfo.ArpEntry = ReadArpEntryFromAccess97((int)myReader["ArpEntryID"]);
                }

                if (CheckIfDatabaseObjectIsNull(myReader["Is64Bit"]).ToString() != string.Empty)
                {
                    tmpMsiFileInfo.Is64Bit = (bool)myReader["Is64Bit"];
                }

                // A null EmbedCab leaves MsiFileInfo's default in place; otherwise the column is
                // unboxed as bool.
                if (CheckIfDatabaseObjectIsNull(myReader["EmbedCab"]).ToString() != string.Empty)
                {
                    tmpMsiFileInfo.EmbedCab = (bool)myReader["EmbedCab"];
                }

                // get the msipackages, returns array of string
                var msiPackages = ReadMsiPackages((int)myReader["MSIFileInfoID"]);
                //foreach string put it in the list in the MsiFileInfo object
                foreach (string package in msiPackages)
                {
                    tmpMsiFileInfo.Packages.Add(package);
                }


                this.MsiFileInfos.Add(tmpMsiFileInfo);
            }

            myReader.Close();
        }

        /// <summary>
        /// Returns the Package values linked to one MsiFileInfoID in reader order, with nulls
        /// turned into empty strings; an id with no rows yields an empty list. It runs on the
        /// shared connection while the caller's reader is still open.
        /// </summary>
        private IEnumerable<string> ReadMsiPackages(int paramMsiFileInfoId)
        {
            IList<string> packages = new List<string>();

            // The id is formatted with "D", so id 12 gives "... WHERE MsiFileInfoID = 12".
            string cmdString = @"SELECT * FROM MsiFileInfo_has_Package WHERE MsiFileInfoID = " +
                paramMsiFileInfoId.ToString("D");
            OdbcCommand myCommand = new OdbcCommand(
                cmdString,
                this.AccessConnection);

            OdbcDataReader myReader = myCommand.ExecuteReader();

            while (myReader.Read())
            {
                packages.Add((string)CheckIfDatabaseObjectIsNull(myReader["Package"]));
            }
            myReader.Close();

            return packages;
        }

        /// <summary>
        /// Collects the ServiceDependency values for one service id in reader order. Nulls become
        /// empty strings, and an id with no rows gives an empty list.
        /// </summary>
        private IEnumerable<string> ServiceDepedencyListFromAccess97(int paramServiceId)
        {
            IList<string> serviceDependencies = new List<string>();

            string cmdString = @"SELECT * FROM ServiceDefinition_has_Dependency WHERE ServiceDefinitionId = " +
                paramServiceId.ToString("D");
            OdbcCommand myCommand = new OdbcCommand(
                cmdString,
                this.AccessConnection);

            OdbcDataReader myReader = myCommand.ExecuteReader();

            while (myReader.Read())
            {
                serviceDependencies.Add(
                    (string)CheckIfDatabaseObjectIsNull(myReader["ServiceDependency"]));
            }
            myReader.Close();

            return serviceDependencies;
        }

        /// <summary>
        /// Same as the dependency reader but over ServiceDefinition_has_GroupDependency, with the
        /// SQL built by string.Format; id 4 gives "... WHERE ServiceDefinitionId = 4".
        /// </summary>
        private IEnumerable<string> ServiceDepedencyGroupListFromAccess97(int paramServiceId)
        {
            IList<string> serviceDependGroups = new List<string>();

            string cmdString =
                string.Format(@"SELECT * FROM ServiceDefinition_has_GroupDependency WHERE ServiceDefinitionId = {0}",
                paramServiceId.ToString("D"));
            OdbcCommand myCommand = new OdbcCommand(
                cmdString,
                this.AccessConnection);

            OdbcDataReader myReader = myCommand.ExecuteReader();

            while (myReader.Read())
            {
                serviceDependGroups.Add(
                    (string)CheckIfDatabaseObjectIsNull(myReader["ServiceGroupDependency"]));
            }
            myReader.Close();

            return serviceDependGroups;
        }

        /// <summary>
        /// Adds one PathTranslation per row of selPathTranslation for the current setup, keyed by
        /// BrDirName. Rows with a null or empty BrDirName are skipped. A second row with the same
        /// BrDirName makes Dictionary.Add throw ArgumentException, which ReadFromArchive does not
        /// catch.
        /// </summary>
        private void PathTranslationFromAccess97()
        {
            string cmdString = @"SELECT * FROM selPathTranslation WHERE SetupId = " + this.setupId.ToString("D");
            OdbcCommand myCommand = new OdbcCommand(
                cmdString,
                this.AccessConnection);

            OdbcDataReader myReader = myCommand.ExecuteReader();

            while (myReader.Read())
            {

                string tmpBrDirName = (string)CheckIfDatabaseObjectIsNull(myReader["BrDirName"]);

                // The DBNull check turns a null name into "", so this single test covers both null
                // and empty names.
                if (!string.IsNullOrEmpty(tmpBrDirName))
                {
                    IPathTranslation tmpPathTranslation = new PathTranslation();
                    tmpPathTranslation.BrDirName = tmpBrDirName;
                    tmpPathTranslation.ReplacementPath = (string)CheckIfDatabaseObjectIsNull(myReader["ReplacementPath"]);
                    tmpPathTranslation.MSIPropertyName = (string)CheckIfDatabaseObjectIsNull(myReader["MSIPropertyName"]);
                    // Convert.ToInt16 accepts any numeric column type, but throws
                    // OverflowException outside -32768..32767 and InvalidCastException for DBNull.
                    tmpPathTranslation.PathTranslationSequence = Convert.ToInt16(myReader["InstallSequence"]);
                    this.PathTranslations.Add(tmpBrDirName, tmpPathTranslation);
                }

            }

            myReader.Close();
            
        }

        /// <summary>
        /// Reads the bootstrapper actions for the current setup in query order. IsInternal and IsUI
        /// are converted from the raw object, while the other flags are unboxed as int first.
        /// </summary>
        private void BsActionFromAccess97()
        {
            string cmdString = @"SELECT * FROM selBsAction WHERE SetupId = " + this.setupId.ToString("D");
            OdbcCommand myCommand = new OdbcCommand(
                cmdString,
                this.AccessConnection);

            OdbcDataReader myReader = myCommand.ExecuteReader();

            while (myReader.Read())
            {
                BSAction tmpBSAction = new BSAction();
                tmpBSAction.Name = (string)CheckIfDatabaseObjectIsNull(myReader["Name"]);
                // The absolute value makes the number non-negative before the uint conversion, so
                // -3 becomes 3. int.MinValue has no positive counterpart, and Math.Abs throws
                // OverflowException for it. A null column reaches the int cast as an empty string
                // and throws InvalidCastException.
                tmpBSAction.SequenceNumber = Convert.ToUInt32(Math.Abs((int)CheckIfDatabaseObjectIsNull(myReader["SequenceNumber"])));
                tmpBSAction.ExecutePostMsiInstall = Convert.ToBoolean((int)myReader["ExecutePostMsiInstall"]);
                tmpBSAction.Executable = (string)CheckIfDatabaseObjectIsNull(myReader["Executable"]);
                tmpBSAction.QueryValue = (string)CheckIfDatabaseObjectIsNull(myReader["QueryValue"]);
                tmpBSAction.TrueActionArguments = (string)CheckIfDatabaseObjectIsNull(myReader["TrueActionArguments"]);
                tmpBSAction.FalseActionArguments = (string)CheckIfDatabaseObjectIsNull(myReader["FalseActionArguments"]);
                tmpBSAction.UiErrorMessage = (string)CheckIfDatabaseObjectIsNull(myReader["UiErrorMessage"]);
                tmpBSAction.IsVital = Convert.ToBoolean((int)myReader["IsVital"]);
                // Convert.ToBoolean on the raw object accepts either a bool or a numeric column,
                // unlike the neighbouring (int) casts.
                tmpBSAction.IsInternal = Convert.ToBoolean(myReader["IsInternal"]);

                // IsUI is only ever set to true here; a zero value leaves BSAction's default.
                // Convert.ToInt32 also accepts a bool column, with true giving 1.
                if (Convert.ToInt32(myReader["IsUI"]) != 0)
                {
                    tmpBSAction.IsUI = true;
                }

                this.BSActions.Add(tmpBSAction);
            }

            myReader.Close();
        }

        /// <summary>
        /// One FileExtension per row of selFileExtensions for the current setup. Every column goes
        /// through the DBNull check, so null columns become empty strings.
        /// </summary>
        private void FileExtensionsFromAccess97()
        {
            string cmdString = @"SELECT * FROM selFileExtensions WHERE SetupId = " + this.setupId.ToString("D");
            OdbcCommand myCommand = new OdbcCommand(
                cmdString,
                this.AccessConnection);

            OdbcDataReader myReader = myCommand.ExecuteReader();

            while (myReader.Read())
            {
                FileExtension tmpFileExtension = new FileExtension();
                tmpFileExtension.Arguments = (string)CheckIfDatabaseObjectIsNull(myReader["Arguments"]);
                tmpFileExtension.ContextMenuText = (string)CheckIfDatabaseObjectIsNull(myReader["ContextMenuText"]);
                tmpFileExtension.Executable = (string)CheckIfDatabaseObjectIsNull(myReader["Executable"]);
                tmpFileExtension.Extension = (string)CheckIfDatabaseObjectIsNull(myReader["Extension"]);
                tmpFileExtension.BrComponentName = (string)CheckIfDatabaseObjectIsNull(myReader["BrComponentName"]);

                this.FileExtensions.Add(tmpFileExtension);
            }

            myReader.Close();
        }

        /// <summary>
        /// One ShortCut per row of selShortcut for the current setup. Text columns go through the
        /// DBNull check, and the two show flags are unboxed as int and must be non-null.
        /// </summary>
        private void ShortcutFromAccess97()
        {
            string cmdString = @"SELECT * FROM selShortcut WHERE SetupId = " + this.setupId.ToString("D");
            OdbcCommand myCommand = new OdbcCommand(
                cmdString,
                this.AccessConnection);

            OdbcDataReader myReader = myCommand.ExecuteReader();

            while (myReader.Read())
            {
                ShortCut tmpShortcut = new ShortCut();
                tmpShortcut.Arguments = (string)CheckIfDatabaseObjectIsNull(myReader["Arguments"]);
                tmpShortcut.BrComponentName = (string)CheckIfDatabaseObjectIsNull(myReader["BrComponentName"]);
                tmpShortcut.Description = (string)CheckIfDatabaseObjectIsNull(myReader["Description"]);
                tmpShortcut.DestPath = (string)CheckIfDatabaseObjectIsNull(myReader["DestPath"]);
                tmpShortcut.IconFileComponent = (string)CheckIfDatabaseObjectIsNull(myReader["IconFileComponent"]);
                tmpShortcut.IconFileName = (string)CheckIfDatabaseObjectIsNull(myReader["IconFileName"]);
                // IconIndex is fixed at "0" for every shortcut read from the database; no
                // IconIndex column is read.
                tmpShortcut.IconIndex = @"0";
                tmpShortcut.Name = (string)CheckIfDatabaseObjectIsNull(myReader["Name"]);
                tmpShortcut.ShortcutName = (string)CheckIfDatabaseObjectIsNull(myReader["ShortcutName"]);
                tmpShortcut.ShowMaximized = Convert.ToBoolean((int)myReader["ShowMaximized"]);
                tmpShortcut.ShowMinimized = Convert.ToBoolean((int)myReader["ShowMinimized"]);
                tmpShortcut.Target = (string)CheckIfDatabaseObjectIsNull(myReader["Target"]);
                tmpShortcut.WorkDir = (string)CheckIfDatabaseObjectIsNull(myReader["WorkDir"]);

                this.ShortCuts.Add(tmpShortcut);
            }

            myReader.Close();
        }

        /// <summary>
        /// One EnvironmentVariable per row of selEnvironment for the current setup. System and
        /// Permanent are unboxed as int and must be non-null.
        /// </summary>
        private void EnvironmentFromAccess97()
        {
            string cmdString = @"SELECT * FROM selEnvironment WHERE SetupId = " + this.setupId.ToString("D");
            OdbcCommand myCommand = new OdbcCommand(
                cmdString,
                this.AccessConnection);

            OdbcDataReader myReader = myCommand.ExecuteReader();


            while (myReader.Read())
            {
                EnvironmentVariable tmpEnvironmentVariable = new EnvironmentVariable();

                // The EnvironmentName column fills EnvName, while Name comes from the Name column.
                tmpEnvironmentVariable.EnvName = (string)CheckIfDatabaseObjectIsNull(myReader["EnvironmentName"]);
                tmpEnvironmentVariable.Name = (string)CheckIfDatabaseObjectIsNull(myReader["Name"]);
                tmpEnvironmentVariable.Separator = (string)CheckIfDatabaseObjectIsNull(myReader["Separator"]);
                tmpEnvironmentVariable.System = Convert.ToBoolean((int)myReader["System"]);
                tmpEnvironmentVariable.Permanent = Convert.ToBoolean((int)myReader["Permanent"]);
                tmpEnvironmentVariable.Value = (string)CheckIfDatabaseObjectIsNull(myReader["Value"]);

                // Part is cast without the DBNull check and must be non-null. Matching is
                // case-insensitive, and unknown text falls back to first, the same result as an
                // explicit "FIRST".
                string part = (string)myReader["Part"];
                switch (part.ToUpper())
                {
                    case "NEW":
                        // The @ prefix lets the enum member named new be written despite new being
                        // a C# keyword.
                        tmpEnvironmentVariable.Part = EnvironmentVariablePart.@new;
                        break;

                    case "FIRST":
                        tmpEnvironmentVariable.Part = EnvironmentVariablePart.first;
                        break;

                    case "ALL":
                        tmpEnvironmentVariable.Part = EnvironmentVariablePart.all;
                        break;

                    case "LAST":
                        tmpEnvironmentVariable.Part = EnvironmentVariablePart.last;
                        break;

                    default:
                        tmpEnvironmentVariable.Part = EnvironmentVariablePart.first;
                        break;
                }

                this.EnvironmentVariables.Add(tmpEnvironmentVariable);
            }

            myReader.Close();
        }

        /// <summary>
        /// Reads file actions from selFileAction into FileInfoDefinitions, keyed by
        /// BrFileActionName, which is also stored as BrFileInfoName. SuppressExecUi is not read, so
        /// it keeps FileInfo's default. A duplicate name throws ArgumentException from
        /// Dictionary.Add, and a null name becomes the key "".
        /// </summary>
        private void FileInfoFromAccess97()
        {

            string cmdString = @"SELECT * FROM selFileAction WHERE SetupId = " + this.setupId.ToString("D");
            OdbcCommand myCommand = new OdbcCommand(
                cmdString,
                this.AccessConnection);

            OdbcDataReader myReader = myCommand.ExecuteReader();


            while (myReader.Read())
            {
                FileInfo fileInfo = new FileInfo();

                fileInfo.BrFileInfoName = (string)CheckIfDatabaseObjectIsNull(myReader["BrFileActionName"]);
                fileInfo.BrSequencePhase = (string)CheckIfDatabaseObjectIsNull(myReader["BrSequencePhase"]);
                fileInfo.Description = (string)CheckIfDatabaseObjectIsNull(myReader["Description"]);
                fileInfo.InstallExecutableProperty = (string)CheckIfDatabaseObjectIsNull(myReader["InstallExecutableProperty"]);
                fileInfo.UninstallExecutableProperty = (string)CheckIfDatabaseObjectIsNull(myReader["UninstallExecutableProperty"]);
                fileInfo.InstallArguments = (string)CheckIfDatabaseObjectIsNull(myReader["InstallArguments"]);
                fileInfo.UninstallArguments = (string)CheckIfDatabaseObjectIsNull(myReader["UninstallArguments"]);

                // The key is read again from the reader rather than taken from
                // fileInfo.BrFileInfoName; both come from the same column and so are equal.
                this.FileInfoDefinitions.Add((string)CheckIfDatabaseObjectIsNull(myReader["BrFileActionName"]), fileInfo);
            }

            myReader.Close();
        }

        /// <summary>
        /// Get all the properties from an ArpEntry channel with the given Id.
        /// </summary>
        /// <param name="paramArpEntryId">The id of the ArpEntry to be read.</param>
        /// <returns>The ArpEntry.</returns>
        private ArpEntry ReadArpEntryFromAccess97(int paramArpEntryId)
        {
            // Starts from a default ArpEntry, so an id with no matching row returns this unfilled
            // object rather than null.
            ArpEntry arpEntry = new ArpEntry();

            string cmdString = @"SELECT * FROM ArpEntry WHERE ArpEntryID = " +
                paramArpEntryId.ToString("D");
            OdbcCommand myCommand = new OdbcCommand(
                cmdString,
                this.AccessConnection);
            
            OdbcDataReader myReader = myCommand.ExecuteReader();
                        
            // If several rows share the id, the last one read wins.
            while (myReader.Read())
            {
                arpEntry.Comments = (string)CheckIfDatabaseObjectIsNull(myReader["Comments"]);
                arpEntry.Contact = (string)CheckIfDatabaseObjectIsNull(myReader["Contact"]);
                arpEntry.DisplayName = (string)CheckIfDatabaseObjectIsNull(myReader["DisplayName"]);
                // EstimatedSize, NoModify, NoRepair and SystemComponent are unboxed as int without
                // the DBNull check and must be non-null; the flags map 0 to false and anything
                // else to true.
                arpEntry.EstimatedSize = (int)myReader["EstimatedSize"]; 
                arpEntry.HelpLink = (string)CheckIfDatabaseObjectIsNull(myReader["HelpLink"]);
                arpEntry.HelpTelephone = (string)CheckIfDatabaseObjectIsNull(myReader["HelpTelephone"]);
                arpEntry.IconFileComponent = (string)CheckIfDatabaseObjectIsNull(myReader["IconFileComponent"]);
                arpEntry.IconFileName = (string)CheckIfDatabaseObjectIsNull(myReader["IconFileName"]);
                arpEntry.NoModify = Convert.ToBoolean((int)myReader["NoModify"]);
                arpEntry.NoRepair = Convert.ToBoolean((int)myReader["NoRepair"]);
                arpEntry.ProductId = (string)CheckIfDatabaseObjectIsNull(myReader["ProductId"]);
                arpEntry.Publisher = (string)CheckIfDatabaseObjectIsNull(myReader["Publisher"]);
                arpEntry.Readme = (string)CheckIfDatabaseObjectIsNull(myReader["Readme"]);
                arpEntry.SystemComponent = Convert.ToBoolean((int)myReader["SystemComponent"]);
                arpEntry.UrlInfoAbout = (string)CheckIfDatabaseObjectIsNull(myReader["UrlInfoAbout"]);
                arpEntry.UrlUpdateInfo = (string)CheckIfDatabaseObjectIsNull(myReader["UrlUpdateInfo"]);
            }
            myReader.Close();

            return arpEntry;
        }

        /// <summary>
        /// Gets the custom properties from the Setup_has_Property table in the database.
        /// </summary>
        private void ReadCustomPropertiesAccess2007()
        {
                       
            // Although the summary names Setup_has_Property, the query reads selCustomProperties
            // filtered by the current setupId.
            string cmdString = @"SELECT * FROM selCustomProperties where SetupId = " + this.setupId.ToString("D");

            OdbcCommand myCommand = new OdbcCommand(
               cmdString,
               this.AccessConnection);

            // OdbcException, for example from a failing query, and IndexOutOfRangeException, which
            // the reader raises for an unknown column name, are written to standard error and
            // swallowed. ReadFromArchive then carries on with whatever properties were added so
            // far.
            try
            {

                OdbcDataReader myReader = myCommand.ExecuteReader();

                while (myReader.Read())
                {
                    string propertyName = (string)CheckIfDatabaseObjectIsNull(myReader["PropertyName"]);
                    string propertyValue = (string)CheckIfDatabaseObjectIsNull(myReader["PropertyValue"]);

                    // The first value for a name is kept and later rows with the same name are
                    // ignored, so rows (A,1) then (A,2) leave A=1. A null name becomes the key "".
                    if (!customProperties.ContainsKey(propertyName))
                    {
                        customProperties.Add(propertyName, propertyValue);
                    }
                }
            }
            catch (OdbcException oce)
            {
                System.Console.Error.WriteLine(oce.Message);
            }
            catch (IndexOutOfRangeException ie)
            {
                System.Console.Error.WriteLine(ie.Message);
            }
        }

        /// <summary>
        /// Sets databaseVersion from the first non-empty Version value in [General], where the
        /// square brackets quote the table name in the SQL. Null or empty values are skipped. If no
        /// usable row exists, or the query throws OdbcException, the field keeps its initial "1.0",
        /// which ReadFromArchive treats as the older schema.
        /// </summary>
        private void ReadDatabaseVersion()
        {

            string cmdString = @"SELECT * FROM [General]";

            OdbcCommand myCommand = new OdbcCommand(
               cmdString,
               this.AccessConnection);

            try
            {

                OdbcDataReader myReader = myCommand.ExecuteReader();

                while (myReader.Read())
                {
                    // This local has the same name as the field and hides it; this.databaseVersion
                    // below refers to the field.
                    string databaseVersion = (string)CheckIfDatabaseObjectIsNull(myReader["Version"]);

                    if (!string.IsNullOrEmpty(databaseVersion))
                    {
                        this.databaseVersion = databaseVersion;
                        // break stops at the first usable row, so later rows in General are not
                        // consulted.
                        break;
                    }
                }
            }
            catch (OdbcException oce)
            {
                System.Console.Error.WriteLine(oce.Message);
            }
        }
        #endregion SetupGenDB reader

        /// <summary>
        /// Checks the type, then each field in turn, returning false at the first difference. Lists
        /// compared by index must have the same order. Dictionaries are compared by key,
        /// independent of insertion order, and MainPackages by count and containment.
        /// HasTransformations, CustomProperties, setupId and databaseVersion take no part.
        /// </summary>
        public override bool Equals(object obj)
        {
            // GetType equality also rejects subclasses, so an instance of a derived type never
            // equals a plain SetupGenDB.
            if (obj == null || obj.GetType() != GetType())
            {
                return false;
            }

            // With both operands typed as object, == is reference equality here.
            if (obj == this)
            {
                return true;
            }

            SetupGenDB other = (SetupGenDB)obj;

            // Two null ArpEntries count as equal, one null and one set count as different, and
            // otherwise ArpEntry.Equals decides.
            if (this.ArpEntry == null ? other.ArpEntry != null : !this.ArpEntry.Equals(other.ArpEntry))
            {
                return false;
            }

            // String != compares contents ordinally, and two nulls count as equal.
            if (this.BootStrapperToolsPackage != other.BootStrapperToolsPackage) 
            {
                return false;
            }

            // Counts are checked before the index loop, so the loop never reads past the end of
            // the other list.
            if (this.BSActions.Count != other.BSActions.Count) 
            {
                return false;
            }

            for (int i = 0; i < this.BSActions.Count; i++)
            {
                if (!this.BSActions[i].Equals(other.BSActions[i]))
                {
                    return false;
                }
            }

            if (this.Description != other.Description)
            {
                return false;
            }

            if (this.DspInstExecSearchPath != other.DspInstExecSearchPath)
            {
                return false;
            }

            if (this.EnvironmentVariables.Count != other.EnvironmentVariables.Count) 
            {
                return false;
            }

            for (int i = 0; i < this.EnvironmentVariables.Count; i++)
            {
                if (!this.EnvironmentVariables[i].Equals(other.EnvironmentVariables[i]))
                {
                    return false;
                }
            }

            if (this.FileExtensions.Count != other.FileExtensions.Count)
            {
                return false;
            }

            for (int i = 0; i < this.FileExtensions.Count; i++)
            {
                if (!this.FileExtensions[i].Equals(other.FileExtensions[i]))
                {
                    return false;
                }
            }

            if (this.FileInfoDefinitions.Count != other.FileInfoDefinitions.Count)
            {
                return false;
            }

            // Each key must exist in the other dictionary with an equal value; with equal counts
            // this makes the key sets identical.
            foreach (KeyValuePair<string, IFileInfo> pair in FileInfoDefinitions)
            {
                if (!other.FileInfoDefinitions.ContainsKey(pair.Key))
                {
                    return false;
                }

                if (!FileInfoDefinitions[pair.Key].Equals(other.FileInfoDefinitions[pair.Key]))
                {
                    return false;
                }
            }

            if (this.IsPatch != other.IsPatch)
            {
                return false;
            }

            if (this.IsUpdateOfName != other.IsUpdateOfName)
            {
                return false;
            }

            if (this.IsUpdateOfVersion != other.IsUpdateOfVersion)
            {
                return false;
            }

            if (this.MainPackages.Count != other.MainPackages.Count)
            {
                return false;
            }

            // Containment per element: ["A","A"] against ["A","B"] passes, since the counts match
            // and "A" is found in the other list.
            foreach (string mainPackage in MainPackages)
            {
                if (!other.MainPackages.Contains(mainPackage))
                {
                    return false;
                }
            }

            if (this.MsiCodepage != other.MsiCodepage)
            {
                return false;
            }

            if (this.MsiFileInfos.Count != other.MsiFileInfos.Count)
            {
                return false;
            }

            // Each MsiFileInfo must have an equal entry somewhere in the other list. The index
            // loop that follows then also requires equal entries at each position, so the order
            // must match as well.
            foreach (MsiFileInfo tmpMsiFileInfo in MsiFileInfos)
            {
                bool found = false;

                foreach (MsiFileInfo otherMsiFileInfo in other.MsiFileInfos)
                {
                    if (tmpMsiFileInfo.Equals(otherMsiFileInfo))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    return false;
                }
            }

            for (int i = 0; i < MsiFileInfos.Count; i++)
            {
                if (!this.MsiFileInfos[i].Equals(other.MsiFileInfos[i]))
                {
                    return false;
                }
            }

            if (this.MsiInstallerVersion != other.MsiInstallerVersion)
            {
                return false;
            }

            // The enum values are compared by their names.
            if (this.MsiInstallPrivileges.ToString() != other.MsiInstallPrivileges.ToString())
            {
                return false;
            }

            if (this.MsiLanguage != other.MsiLanguage)
            {
                return false;
            }

            if (this.MsiManufacturer != other.MsiManufacturer)
            {
                return false;
            }

            if (this.MsiToolsPackage != other.MsiToolsPackage)
            {
                return false;
            }

            if (this.Name != other.Name)
            {
                return false;
            }

            if (this.PackageVisibilities.Count != other.PackageVisibilities.Count)
            {
                return false;
            }

            for (int i = 0; i < PackageVisibilities.Count; i++)
            {
                if (!PackageVisibilities[i].Equals(other.PackageVisibilities[i]))
                {
                    return false;
                }
            }

            if (PathTranslations.Count != other.PathTranslations.Count)
            {
                return false;
            }

            // Same key-then-value check as FileInfoDefinitions, using IPathTranslation.Equals.
            foreach (KeyValuePair<string, IPathTranslation> pair in PathTranslations)
            {
                if (!other.PathTranslations.ContainsKey(pair.Key))
                {
                    return false;
                }

                if (!PathTranslations[pair.Key].Equals(other.PathTranslations[pair.Key]))
                {
                    return false;
                }
            }

            if (ServiceDefinitions.Count != other.ServiceDefinitions.Count)
            {
                return false;
            }

            // Service definitions and shortcuts are compared position by position, so both lists
            // must be in the same order.
            for(int i = 0; i < ServiceDefinitions.Count; i++)
            {
                if (!ServiceDefinitions[i].Equals(other.ServiceDefinitions[i]))
                {
                    return false;
                }
            }

            if (ShortCuts.Count != other.ShortCuts.Count)
            {
                return false;
            }

            for (int i = 0; i < ShortCuts.Count; i++)
            {
                if (!ShortCuts[i].Equals(other.ShortCuts[i]))
                {
                    return false;
                }
            }
            
            if (this.Version != other.Version)
            {
                return false;
            }

            // Reached only when every compared field matched.
            return true;
        }

        public override string ToString()
        {
            // Forwards to the explicit ISetupGenDB.ToString, so both calls give the same dump.
            return ((ISetupGenDB)this).ToString();
        }

        ///<summary>
        /// hash function
        ///</summary>
        public override int GetHashCode()
        {
            // Built from the name, which Equals compares, so equal instances hash alike.
            return this.Name?.GetHashCode() ?? 0;
        }

        #region ISetupGenDB members

        IArpEntry ISetupGenDB.ArpEntry
        {
            // The explicit interface members form a read-only view. Scalar members forward to the
            // public properties, list members return new lists from ConvertAll, and MainPackages
            // and the two dictionaries are returned as the live objects.
            get { return ArpEntry; }
        }

        string ISetupGenDB.BootStrapperToolsPackage
        {
            get { return BootStrapperToolsPackage; }
        }

        IEnumerable<IBSAction> ISetupGenDB.BSActions
        {
            // ConvertAll builds a new list on each call holding the same element objects, so
            // adding to or removing from the result does not reach this object, while changes to
            // an element do.
            get { return BSActions.ConvertAll(delegate(BSAction bsa)
            {
                return (IBSAction)bsa;
            }); }
        }

        string ISetupGenDB.Description
        {
            get { return Description; }
        }

        string ISetupGenDB.DspInstExecSearchPath
        {
            get { return DspInstExecSearchPath; }
        }

        IEnumerable<IEnvironmentVariable> ISetupGenDB.EnvironmentVariables
        {
            get { return EnvironmentVariables.ConvertAll(delegate(EnvironmentVariable ev)
            {
                return (IEnvironmentVariable)ev;
            }); }
        }

        IEnumerable<IFileExtension> ISetupGenDB.FileExtensions
        {
            get { return FileExtensions.ConvertAll(delegate(FileExtension fe)
            {
                return (IFileExtension)fe;
            }); }
        }

        IDictionary<string, IFileInfo> ISetupGenDB.FileInfoDefinitions
        {
            // The live dictionary is returned, so changes made through the interface show up in
            // this object.
            get { return FileInfoDefinitions; }
        }

        bool ISetupGenDB.IsPatch
        {
            get { return IsPatch; }
        }

        string ISetupGenDB.IsUpdateOfName
        {
            get { return IsUpdateOfName; }
        }

        string ISetupGenDB.IsUpdateOfVersion
        {
            get { return IsUpdateOfVersion; }
        }

        IEnumerable<string> ISetupGenDB.MainPackages
        {
            // Unlike the converted list members, this returns the live list typed as IEnumerable.
            get { return MainPackages; }
        }

        string ISetupGenDB.MsiCodepage
        {
            get { return MsiCodepage; }
        }

        IEnumerable<IMsiFileInfo> ISetupGenDB.MsiFileInfos
        {
            get { return MsiFileInfos.ConvertAll(delegate(MsiFileInfo mfi)
            {
                return (IMsiFileInfo)mfi;
            }); }
        }

        string ISetupGenDB.MsiInstallerVersion
        {
            get { return MsiInstallerVersion; }
        }

        MsiInstallPrivilege ISetupGenDB.MsiInstallPrivileges
        {
            get { return MsiInstallPrivileges; }
        }

        int ISetupGenDB.MsiLanguage
        {
            get { return MsiLanguage; }
        }

        string ISetupGenDB.MsiManufacturer
        {
            get { return MsiManufacturer; }
        }

        string ISetupGenDB.MsiToolsPackage
        {
            get { return MsiToolsPackage; }
        }

        string ISetupGenDB.Name
        {
            get { return Name; }
        }

        IEnumerable<IPackageVisibility> ISetupGenDB.PackageVisibilities
        {
            get { return PackageVisibilities.ConvertAll(delegate(PackageVisibility pv)
            {
                return (IPackageVisibility)pv;
            }); }
        }

        IDictionary<string, IPathTranslation> ISetupGenDB.PathTranslations
        {
            get { return PathTranslations; }
        }

        IEnumerable<IServiceDefinition> ISetupGenDB.ServiceDefinitions
        {
            get { return ServiceDefinitions.ConvertAll(delegate(ServiceDefinition sd)
            {
                return (IServiceDefinition)sd;
            }); }
        }

        IEnumerable<IShortCut> ISetupGenDB.ShortCuts
        {
            get { return ShortCuts.ConvertAll(delegate(ShortCut sc)
            {
                return (IShortCut)sc;
            }); }
        }

        string ISetupGenDB.Version
        {
            get { return Version; }
        }

        IDictionary<string, string> ISetupGenDB.CustomProperties
        {
            // Live dictionary, as with FileInfoDefinitions and PathTranslations.
            get { return CustomProperties; }
        }

        string ISetupGenDB.ToString()
        {
            // Builds a multi-line dump: scalar fields as "Label: value" and nested objects between
            // "+++" and "---" marker lines, using their own ToString. Dictionaries are dumped by
            // value only, in enumeration order. Calling ToString on each string property requires
            // it to be non-null; the initial values are "", and database reads route most strings
            // through the DBNull check.
            StringBuilder buffer = new StringBuilder();
            buffer.AppendLine("");
            buffer.AppendLine("SetupGenDB:");
                        
            buffer.AppendLine("ArpEntry:+++"); 
            // A null ArpEntry is printed as the word "null" rather than throwing.
            buffer.AppendLine((this.ArpEntry != null) ? this.ArpEntry.ToString() : "null");
            buffer.AppendLine("ArpEntry:---");

            buffer.AppendLine("BootStrapperToolsPackage: " + BootStrapperToolsPackage.ToString()); 
            
            buffer.AppendLine("BSActions:"); 
            foreach (IBSAction bsAction in BSActions)
            {
                buffer.AppendLine("BSAction:+++");
                buffer.AppendLine(bsAction.ToString());
                buffer.AppendLine("BSAction:---");
                
            }

            buffer.AppendLine("Description: " + Description.ToString());
            buffer.AppendLine("DspInstExecSearchPath: " + DspInstExecSearchPath.ToString());
            
            buffer.AppendLine("EnvironmentVariables:"); 
            foreach (IEnvironmentVariable environmentVariable in EnvironmentVariables)
            {
                buffer.AppendLine("EnvironmentVariable:+++");
                buffer.AppendLine(environmentVariable.ToString());
                buffer.AppendLine("EnvironmentVariable:---");
            } 

            buffer.AppendLine("FileExtensions:"); 
            foreach (IFileExtension fileExtension in FileExtensions)
            {
                buffer.AppendLine("FileExtension:+++");
                buffer.AppendLine(fileExtension.ToString());
                buffer.AppendLine("FileExtension:---");
            }

            buffer.AppendLine("FileInfoDefinitions:");
            // Only the values are written; the dictionary keys do not appear in the dump.
            foreach (IFileInfo fileInfo in FileInfoDefinitions.Values)
            {
                buffer.AppendLine("FileInfo:+++");
                buffer.AppendLine(fileInfo.ToString());
                buffer.AppendLine("FileInfo:---");
            }

            buffer.AppendLine("IsPatch: " + IsPatch.ToString());
            buffer.AppendLine("IsUpdateOfName: " + IsUpdateOfName.ToString());
            buffer.AppendLine("IsUpdateOfVersion: " + IsUpdateOfVersion.ToString());

            buffer.AppendLine("MainPackages:+++");
            foreach (string mainPackage in MainPackages)
            {
                // Main packages are printed as plain names indented by four spaces between their
                // own markers.
                buffer.AppendLine("    " + mainPackage);
            }
            buffer.AppendLine("MainPackages:---");

            buffer.AppendLine("MsiCodepage: " + MsiCodepage.ToString());

            buffer.AppendLine("MsiFileInfos:"); 
            foreach (IMsiFileInfo msifileInfo in MsiFileInfos)
            {
                buffer.AppendLine("MsiFileInfo:+++");
                buffer.AppendLine(msifileInfo.ToString());
                buffer.AppendLine("MsiFileInfo:---");
            }

            buffer.AppendLine("MsiInstallerVersion: " + MsiInstallerVersion.ToString());
            buffer.AppendLine("MsiInstallPrivileges: " + MsiInstallPrivileges.ToString());
            buffer.AppendLine("MsiLanguage: " + MsiLanguage.ToString());
            buffer.AppendLine("MsiManufacturer: " + MsiManufacturer.ToString());
            buffer.AppendLine("MsiToolsPackage: " + MsiToolsPackage.ToString());
            buffer.AppendLine("Name: " + Name.ToString());
                        
            buffer.AppendLine("PackageVisibilities:"); 
            foreach (IPackageVisibility packageVisibility in PackageVisibilities)
            {
                buffer.AppendLine("PackageVisibility:+++");
                buffer.AppendLine(packageVisibility.ToString());
                buffer.AppendLine("PackageVisibility:---");
            } 

            buffer.AppendLine("PathTranslations:"); 
            // As with file infos, path translation keys are not printed, only each value's own
            // ToString.
            foreach (IPathTranslation pathTranslation in PathTranslations.Values)
            {
                buffer.AppendLine("PathTranslation:+++");
                buffer.AppendLine(pathTranslation.ToString());
                buffer.AppendLine("PathTranslation:---");
            }

            buffer.AppendLine("ServiceDefinitions:"); 
            foreach (IServiceDefinition serviceDefinition in ServiceDefinitions)
            {
                buffer.AppendLine("ServiceDefinition:+++");
                buffer.AppendLine(serviceDefinition.ToString());
                buffer.AppendLine("ServiceDefinition:---");
            }

            buffer.AppendLine("ShortCuts:");
            foreach (IShortCut shortCut in ShortCuts)
            {
                buffer.AppendLine("ShortCut:+++");
                buffer.AppendLine(shortCut.ToString());
                buffer.AppendLine("ShortCut:---");
            }

            buffer.AppendLine("Version: " + Version.ToString());
            
            // The result begins with an empty line because of the first AppendLine.
            return buffer.ToString();
        }


        #endregion
    }
}
