/*
 * Reads one SetupInfo XML file into a serializable entity that records a product setup's code,
 * platform, target directories, display name, supported OS data, pre-release flag and setup kind.
 * The public constructor stores the file name and calls InitPropertiesFromSetupInfoXml at once,
 * which reads each attribute through SetupInfoXmlData.GetAttributeInfoFromXml. Several properties
 * carry validation attributes with their error messages. DefaultTargetBaseDir keeps the raw XML
 * text and resolves a leading bracketed folder token to a path on the target system each time it
 * is read.
 */
namespace torneTec.SetupGen.MasterSetup.Core.Entities
{

    using static torneTec.SetupGen.MasterSetup.Core.Validation.MasterSetupValidationAttributes;

    using torneTec.SetupGen.MasterSetup.DataAccess;
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.IO;
    using System.Runtime.Serialization;


    [DataContract(Namespace = "http://torneTec.SetupGen.MasterSetup.Entities")]
    public class DsSetupInfo : Validation.DsEntityBase
    {
        [DataMember]
        [IsValidGuidDigitZero(ErrorMessage = "Last digit of MainProductCode in SetupInfo.xml must be zero.")]
        public Guid MainProductCode { get; set; }

        [DataMember]
        [IsValidMsiPlatformValue(ErrorMessage = "The <MsiPlatform> is invalid. Must be \"x86\" or \"x64\".")]
        public string MsiPlatform { get; set; }

        /// <summary>
        /// Holds the unresolved text exactly as read, such as "[ProgramFilesFolder]Vendor\App";
        /// resolution happens only in the getter.
        /// </summary>
        private string defaultTargetBaseDir;        
        [DataMember]
        public String DefaultTargetBaseDir
        {
            get
            {
                // Null and empty both come back as an empty string, so callers never get null and
                // TransformToTargetBaseDir never receives null or empty input.
                if (string.IsNullOrEmpty(defaultTargetBaseDir))
                {
                    return string.Empty;
                }               
                else
                {
                    // For example, "[ProgramFiles64Folder]Vendor\App" comes back as
                    // ProgramFilesFolderPath64 combined with "Vendor\App".
                    return TransformToTargetBaseDir(defaultTargetBaseDir);
                }
            }
            set { defaultTargetBaseDir = value; }
        }

        [Required(AllowEmptyStrings = false, ErrorMessage = "The <DefaultTargetDir> in SetupInfo.xml must not be null or empty.")]
        [DataMember]
        public String DefaultTargetDir { get; set; }

        [Required(AllowEmptyStrings = false, ErrorMessage = "The <CreationTimestamp> in SetupInfo.xml must not be null or empty.")]
        [DataMember]
        public String CreationTimestamp { get; set; }

        [DataMember]
        public String DisplayName { get; set; }

        [DataMember]
        public DsSupportedOs DsSupportedOs { get; set; }     

        /// <summary>
        /// DsReleaseDvd.InitializeProducts marks the whole DVD configuration as pre-release when
        /// this value is "1", compared case-insensitively.
        /// </summary>
        [DataMember]
        internal String PreReleaseFlag { get; set; }

        [DataMember]
        public SetupKindEnum SetupKind { get; set; }

        /// <summary>
        /// Used only in log messages; the XML itself is read from the configFile argument of
        /// InitPropertiesFromSetupInfoXml.
        /// </summary>
        private string setupInfoXmlFileName;

        /// <summary>
        /// These constants are the attribute names passed to GetAttributeInfoFromXml;
        /// CreationTimestamp is read with a literal name instead.
        /// </summary>
        public const string SiMsiPlatformAttribName = "MsiPlatform";

        public const string SiMainProductCodeAtttibName = "MainProductCode";

        public const string SiDisplayName = "DisplayName";

        public const string SiDefaultDefaultTargetBaseDirAttribName = "DefaultTargetBaseDir";

        public const string SiDefaultTargetDirAttribName = "DefaultTargetDir";

        public const string SiPrereleaseFlagAttribName = "PreRelease";

        public const string SiSetupKindAttribName = "SetupKind";


        #region .ctor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="DsSetupInfo"/> class.
        /// </summary>
        private DsSetupInfo()
        {
            // Gives the same defaults as the public constructor but reads no file, so
            // MainProductCode stays Guid.Empty and the file name field stays null.
            this.PreReleaseFlag = string.Empty;
            this.SetupKind = SetupKindEnum.BOOTSTRAPPER;
            this.DefaultTargetBaseDir = string.Empty;
            this.DefaultTargetDir = string.Empty;
            this.DisplayName = string.Empty;
            this.MsiPlatform = string.Empty;
            this.MainProductCode = Guid.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DsSetupInfo"/> class.
        /// </summary>
        /// <param name="setupInfoXmlFileName">Name of the setup info XML file.</param>
        public DsSetupInfo(string setupInfoXmlFileName)
        {
            this.PreReleaseFlag = string.Empty;
            this.SetupKind = SetupKindEnum.BOOTSTRAPPER;
            this.DefaultTargetBaseDir = string.Empty;
            this.DefaultTargetDir = string.Empty;
            this.DisplayName = string.Empty;
            this.MsiPlatform = string.Empty;
            this.MainProductCode = Guid.Empty;
            // Set before reading so that the SetupKind log messages can name the file.
            this.setupInfoXmlFileName = setupInfoXmlFileName;
            this.InitPropertiesFromSetupInfoXml(this.setupInfoXmlFileName);                       
        }
        #endregion      

        #region public methods
        /// <summary>
        /// Initializes the properties from setup info XML.
        /// </summary>
        /// <param name="configFile">The setup info XML file.</param>
        public void InitPropertiesFromSetupInfoXml(string configFile)
        {
            // get the Product Guid
            string pc = SetupInfoXmlData.GetAttributeInfoFromXml(configFile, DsSetupInfo.SiMainProductCodeAtttibName);
            // Guid parsing throws on missing or malformed text, which ends construction before any
            // later attribute is read.
            this.MainProductCode = new Guid(pc);
            // Assigned through the property setter, so the raw value is stored and only
            // transformed when read.
            this.DefaultTargetBaseDir = SetupInfoXmlData.GetAttributeInfoFromXml(configFile, DsSetupInfo.SiDefaultDefaultTargetBaseDirAttribName);
            this.DefaultTargetDir = SetupInfoXmlData.GetAttributeInfoFromXml(configFile, DsSetupInfo.SiDefaultTargetDirAttribName);
            this.CreationTimestamp = SetupInfoXmlData.GetAttributeInfoFromXml(configFile, "CreationTimestamp");
            this.DisplayName = SetupInfoXmlData.GetAttributeInfoFromXml(configFile, DsSetupInfo.SiDisplayName);
            this.MsiPlatform = SetupInfoXmlData.GetAttributeInfoFromXml(configFile, DsSetupInfo.SiMsiPlatformAttribName);
            this.PreReleaseFlag = SetupInfoXmlData.GetAttributeInfoFromXml(configFile, DsSetupInfo.SiPrereleaseFlagAttribName);
            string kind = SetupInfoXmlData.GetAttributeInfoFromXml(configFile, DsSetupInfo.SiSetupKindAttribName);

            // A missing or empty SetupKind is not an error; it is traced and the kind stays
            // BOOTSTRAPPER.
            if (string.IsNullOrEmpty(kind))
            {
                Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage(string.Format("SetupKind of <{0}> is empty or does not exist, so set as normal BootStrapper Setup type: <{1}>",
                    this.setupInfoXmlFileName, SetupKindEnum.BOOTSTRAPPER));
                this.SetupKind = SetupKindEnum.BOOTSTRAPPER;
            }
            else
            {
                try
                {
                    // Enum.Parse is case-sensitive here and also accepts numeric text. For example
                    // "5" parses even when no member has the value 5, and is then rejected below.
                    SetupKind = (SetupKindEnum)Enum.Parse(typeof(SetupKindEnum), kind);  
                    if (!Enum.IsDefined(typeof(SetupKindEnum), SetupKind))
                    {
                        throw new ArgumentException(string.Format("Requested value '{0}' was not found.", kind));
                    }
                }
                catch (Exception ecx)
                {
                    // Both an unknown name and an undefined number end up here; the failure is
                    // logged and rethrown, so the constructor fails as well.
                    Tornetec.SetupGen.Logging.Logger.Instance.LogErrorMessage("Unknown <SetupKind> in <" + this.setupInfoXmlFileName + ">" );
                    Tornetec.SetupGen.Logging.Logger.Instance.LogErrorMessage("Reason: " + ecx.Message);
                    throw;
                }
            }

            Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage(string.Format("Resulting SetupKind of <{0}>: <{1}>",this.setupInfoXmlFileName, this.SetupKind));
            // Supported OS data is read last from the same file, so it is built only after the
            // setup kind has been accepted.
            this.DsSupportedOs = new DsSupportedOs(configFile);
        }
      
        #endregion

        private string TransformToTargetBaseDir(string baseDir)
        {
            string transformedBaseDir = string.Empty;
            // Splitting on ']' separates the folder token from the path;
            // "[CommonFilesFolder]Shared\Tool" gives "[CommonFilesFolder" and "Shared\Tool".
            string[] splits = baseDir.Split(new char[] { ']' });
            if (splits.Length < 1)
            {
                return baseDir;
            }
            // Removing the leading '[' leaves the bare token; a value without brackets such as
            // "D:\Tools" comes through whole as the name with an empty rest, and Path.Combine then
            // returns it unchanged.
            string name = splits[0].TrimStart(new char[] { '['});



            // Only these four tokens are mapped, ignoring case; any other token is kept as plain
            // text, so "[OtherFolder]X" becomes "OtherFolder\X".
            if (name.Equals("CommonFilesFolder", StringComparison.OrdinalIgnoreCase))
            {
                //Common files (x86)
                name = DsTargetSystemInformations.Instance.CommonProgramFilesFolderPathX86;
            }
            else if (name.Equals("CommonFiles64Folder", StringComparison.OrdinalIgnoreCase))
            {
                name = DsTargetSystemInformations.Instance.CommonProgramFilesFolderPathX64;
            }
            else if (name.Equals("ProgramFilesFolder", StringComparison.OrdinalIgnoreCase))
            {
                name = DsTargetSystemInformations.Instance.ProgramFilesFolderPathX86;
            }
            else if (name.Equals("ProgramFiles64Folder", StringComparison.OrdinalIgnoreCase))
            {
                name = DsTargetSystemInformations.Instance.ProgramFilesFolderPath64;
            }

            string rest = string.Empty;
            // Without a ']' there is only one element, and the rest stays empty.
            if (splits.Length > 1)
            {
                rest = splits[1].TrimStart(new char[] { '\\', '/' });
            }
            // Path.Combine discards the name when the rest is rooted, so leading separators
            // are removed from the rest above.
            transformedBaseDir = Path.Combine(name, rest);
            return transformedBaseDir;
        }

    }
}
