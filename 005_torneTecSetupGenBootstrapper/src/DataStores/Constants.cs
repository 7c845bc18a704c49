using torneTec.SetupGen.PackageDB;
using System.Linq;

namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    /// <summary>
    /// Shared names, paths, registry keys and text patterns for the bootstrapper. Values in square
    /// brackets are placeholders resolved through FindReplacementPatternRegex.
    /// </summary>
    public static class Constants
    {

        #region Globals class constants

        /// <summary>
        /// Globs because we need all registrations of an "eventually" installed msi file
        /// A torneTec msi file could be installed by some ways:
        /// - per batch setup process (like MLBS): here Windows Installer normaly write an install information for this msi file in the registry
        /// - manual call of the Windows Installer (or call from a batch file): Windows Installer write a install information for this msi file in the registry too....
        /// Get the registry key for the MSI file The path would be
        /// HKey_Machine\Software\Microsoft\Windows\CurrentVersion\Uninstall\<ProductCode>\InstallProperties - key value logfile
        /// </summary>
        public const string GlobalsMsiSearchString = "*.msi";

        /// <summary>
        /// The pattern for path value of the value name PackagePath in the registry for the bootstrapper
        /// At any setup the bootstrapper is copied to a specified place in the filesystem. Relative to this place the msi package filenames
        /// are declared.
        /// The main application (EXE or DLL) of the bootstrapper is placed in an directory, which is designated by "Bootstrapper" for installation run.
        /// It is named in that way so that the uninstaller does not find this registry entry - the registry entry for the uninstaller
        /// is keyed by  "{PRODUCTCODE} of the msi setup file (PRODUCTCODE property is changing for any release of the msi) for a minor
        /// update inside of a release (e.g. V1.0/1.xy).
        /// Sample:  HKLM/SOFTWARE/torneTec/MasterSetup/Settings/PackagePath
        /// </summary>
        public const string GlobalsBootstrapperPathTemplate = @"[%CommonProgramFiles]\torneTec\Setup\[MAINPRODUCTCODE]\Bootstrapper\";

        /// <summary>
        /// The pattern for path and name value of the value name Packagepath in the registry for the bootstrapper
        /// </summary>
        public const string GlobalsBootstrapperPathNameTemplate = @"[%CommonProgramFiles]\torneTec\Setup\[MAINPRODUCTCODE]\Bootstrapper\Bootstrapper.exe";

        /// <summary>
        /// The pattern for path and name value of the value name SaveFile in the registry for the bootstrapper
        /// </summary>
        public const string GlobalsSaveFileNameTemplate = @"[%CommonProgramFiles]\torneTec\Setup\[MAINPRODUCTCODE]\Bootstrapper\Bootstrapper.data";
        /// <summary>
        /// Subdirectory name used for installer log output.
        /// </summary>
        public const string GlobalsTORNETECInstallerLogdirExt = "torneTecInstaller";
        public const string GlobalsSaveFileTemporaryName = "Bootstrapper";
        public const string GlobalsSaveFileTemporaryExtension = ".data";
        #endregion

        #region Helpers class constants
        /// <summary>
        /// HelpersTempDirName and HelpersTempDirExtension are kept as separate parts, so a caller
        /// joins them to form the directory name.
        /// </summary>
        public const string HelpersTempDirName = "dSPACEtemp";
        public const string HelpersTempDirExtension = "dir";
        public const string HelpersBatchFileName = "dSPACEfinal";
        public const string HelpersBatchFileExtension = ".bat";
        #endregion

        /// <summary>
        /// Relative registry path for the master setup settings. It holds no hive prefix, so the
        /// caller picks the root key.
        /// </summary>
        public const string TalteTroKey = @"Software\torneTec\MasterSetup\Settings";
        public const string DsUnzippedKeysSubDirName = @"UnzippedKeys";
        public const string BackupfolderTxt = "BackupFolder.txt";
        public const string ParentProcessSetupName = "setup.exe";

        #region Default property constants
        /// <summary>
        /// The "%" type in brackets marks a value to be taken from the environment or a known
        /// folder by the replacement step.
        /// </summary>
        public const string DefaultProperty_ProgramFilesFolder_Template = @"[%ProgramFiles]\";
        public const string DefaultProperty_GetSystemVersionFilePath = "windir";
        public const string DefaultProperty_GetSystemVersionFileName = @"\System32\kernel32.dll";
        #endregion Default property constants

        #region Common structure element constants
        /// <summary>
        /// A name starts with a letter or underscore and may not end with a space. "Tools 2"
        /// matches, "Tools " does not.
        /// </summary>
        public const string FeatureNameRegex = @"([a-zA-Z_]([a-zA-Z0-9._ -]*[a-zA-Z0-9._-])?)";
        /// <summary>
        /// A feature is given either by name or by a braced GUID such as
        /// {01234567-89ab-cdef-0123-456789abcdef}.
        /// </summary>
        public const string FeatureIdRegex = @"(" + FeatureNameRegex + @"|(\{[a-fA-F0-9]{8}-[a-fA-F0-9]{4}-[a-fA-F0-9]{4}-[a-fA-F0-9]{4}-[a-fA-F0-9]{12}\}))";
        /// <summary>
        /// This matches only the first bracketed token, because Prefix is lazy. Callers must repeat
        /// the match on Postfix to replace further tokens. Nested brackets are not allowed inside
        /// the pattern.
        /// </summary>
        public const string FindReplacementPatternRegex = @"(?<Prefix>.*?)\[(?<ReplType>[%&?$#]?)(?<ReplPattern>[^\]\[]+)\](?<Postfix>.*)";
        /// <summary>
        /// These group names must match the names used in FindReplacementPatternRegex.
        /// </summary>
        public const string ReplacementPatternPrefixMatchGroupsIndex = "Prefix";
        public const string ReplacementPatternTypeGroupsIndex = "ReplType";
        public const string ReplacementPatternMatchGroupsIndex = "ReplPattern";
        public const string ReplacementPatternPostfixMatchGroupsIndex = "Postfix";
        #endregion

        #region Setproperty command constants
        public const string SetpropertyCommandName = "SetProperty";
        /// <summary>
        /// A whole line must have the form: SetProperty Name = "value". The value may be empty but
        /// cannot contain a double quote.
        /// </summary>
        public const string FindSetpropertyCommandInComandOutputRegex = @"^(?<Command>("+ SetpropertyCommandName + @"))[ \t]+(?<PropertyName>[A-Za-z_][A-Za-z0-9._]*)[ \t]*=[ \t]*" +
                                                                        @"""(?<PropertyValue>[^""]*)""[ \t]*$";

        // depending group indices
        public const string SetpropertyCommandMatchGroupsIndex = "Command";
        /// <summary>
        /// These group names must match the names used in
        /// FindSetpropertyCommandInComandOutputRegex.
        /// </summary>
        public const string SetpropertyNameMatchGroupsIndex = "PropertyName";
        public const string SetpropertyValueMatchGroupsIndex = "PropertyValue";
        #endregion

        #region Setfeature command constants
        public const string SetfeatureCommandName = "SetFeature";
        /// <summary>
        /// Example line: SetFeature "Tools" (visible selected keep). The feature name must be
        /// quoted and is checked by FeatureNameRegex.
        /// </summary>
        public const string FindSetfeatureCommandInComandOutputRegex = @"^(?<Command>(" + SetfeatureCommandName + @"))[ \t]+" +
                                                                        @"""(?<FeatureName>" + FeatureNameRegex + @")""[ \t]*" +
                                                                        @"\((?<FeatureSettings>[^)]*)\)[ \t]*$";

        // depending group indices
        public const string SetfeatureCommandMatchGroupsIndex = "Command";
        /// <summary>
        /// These group names must match the names used in FindSetfeatureCommandInComandOutputRegex.
        /// </summary>
        public const string SetfeatureNameMatchGroupsIndex = "FeatureName";
        public const string SetfeatureSettingsMatchGroupsIndex = "FeatureSettings";
            // remaining feature settings 
        public const string SetfeatureSettingsVisibleName = "visible";
        public const string SetfeatureSettingsInvisibleName = "invisible";
        /// <summary>
        /// "keep" is valid in all three setting positions and leaves that aspect unchanged.
        /// </summary>
        public const string SetfeatureSettingsKeepName = "keep";
        public const string SetfeatureSettingsSelectedName = "selected";
        public const string SetfeatureSettingsUnselectedName = "unselected";
        public const string SetfeatureSettingsForcedName = "forced";
        public const string SetfeatureSettingsNotForcedName = "notforced";
        public const string SetfeatureSettingsForbiddenName = "forbidden";
        public const string SetfeatureSettingsAllowedName = "allowed";
        /// <summary>
        /// Exactly three words in fixed order: visibility, then selection, then forcing. Changing
        /// the order of the words breaks existing commands.
        /// </summary>
        public const string SetfeatureSettingsStringsRegexp = @"[ \t]*(?<Setting1>((?<SetVisible>(" + SetfeatureSettingsVisibleName + @"))|(?<SetInvisible>(" + SetfeatureSettingsInvisibleName + @"))|(?<SetVisibleKeep>(" + SetfeatureSettingsKeepName + @"))))"+
                                                              @"[ \t]+(?<Setting2>((?<SetSelected>(" + SetfeatureSettingsSelectedName + @"))|(?<SetUnselected>(" + SetfeatureSettingsUnselectedName + @"))|(?<SetSelectedKeep>(" + SetfeatureSettingsKeepName + @"))))" +
                                                              @"[ \t]+(?<Setting3>((?<SetForced>(" + SetfeatureSettingsForcedName + @"))|(?<SetNotForced>(" + SetfeatureSettingsNotForcedName + @"))|(?<SetForbidden>(" + SetfeatureSettingsForbiddenName + @"))|(?<SetAllowed>(" + SetfeatureSettingsAllowedName + @"))|(?<SetForcedKeep>(" + SetfeatureSettingsKeepName + @"))))[ \t]*";
        /// <summary>
        /// These group names must match the named groups in SetfeatureSettingsStringsRegexp. Only
        /// one alternative per Setting group can succeed.
        /// </summary>
        public const string SetfeatureSetting1MatchGroupsIndex = "Setting1";
        public const string SetfeatureSetting2MatchGroupsIndex = "Setting2";
        public const string SetfeatureSetting3MatchGroupsIndex = "Setting3";
        public const string SetfeatureVisibleMatchGroupsIndex = "SetVisible";
        public const string SetfeatureInvisibleMatchGroupsIndex = "SetInvisible";
        public const string SetfeatureVisibleKeepMatchGroupsIndex = "SetVisibleKeep";
        public const string SetfeatureSelectedMatchGroupsIndex = "SetSelected";
        public const string SetfeatureUnselectedMatchGroupsIndex = "SetUnselected";
        public const string SetfeatureSelectedKeepMatchGroupsIndex = "SetSelectedKeep";
        public const string SetfeatureForcedMatchGroupsIndex = "SetForced";
        public const string SetfeatureNotForcedMatchGroupsIndex = "SetNotForced";
        public const string SetfeatureForbiddenMatchGroupsIndex = "SetForbidden";
        public const string SetfeatureAllowedMatchGroupsIndex = "SetAllowed";
        public const string SetfeatureForcedKeepMatchGroupsIndex = "SetForcedKeep";


        #endregion

        #region Error command constants
        public const string ErrorCommandName = "Error";
        /// <summary>
        /// Example line: Error"Short text"("Long text"). The short message must not be empty, while
        /// the long message may be. Quotes are not allowed inside either message.
        /// </summary>
        public const string FindErrorCommandInComandOutputRegex = @"^(?<Command>(" + ErrorCommandName + @"))[ \t]*" +
                                                                  "\\\"" + @"(?<ShortMessage>[^\""]+)\""[ \t]*" +
                                                                  @"\([ \t]*\""(?<LongMessage>[^\""]*)\""[ \t]*\)$";

        // depending group indices
        public const string ErrorCommandMatchGroupsIndex = "Command";
        /// <summary>
        /// These group names must match the names used in FindErrorCommandInComandOutputRegex.
        /// </summary>
        public const string ErrorShortMessageMatchGroupsIndex = "ShortMessage";
        public const string ErrorLongMessageMatchGroupsIndex = "LongMessage";
        #endregion

        #region Custom tree deselection Ini file constants
        /// <summary>
        /// Section names in the ini file that stores the custom feature tree deselection.
        /// </summary>
        public const string IniFileSystemInfoSection = "SystemInfo";
        public const string IniFileCustomFeatureTreeDeSelectionSection = "CustomFeatureTreeDeSelection";

        #endregion Custom tree deselection Ini file constants

        public const string BsFinishExcecuteReturnString = "BOOTSTRAPPER_FINISH_EXCECUTE";

        public const string InstallToolPathExtensionRegValueName = "InstallToolPath";

        #region Named, indexed transaction strings
        // transaction strings used identifying the opened transaction and replaced by correct setup progress
        public const string InstallTransactionName = "torneTec Setup Install";
        public const string ModifyTransactionName = "torneTec Setup Maintenance";
        public const string RepairTransactionName = "torneTec Setup Repair";
        public const string UninstallTransactionName = "torneTec Setup Uninstall";
        #endregion  Named, indexed transaction strings

        #region IndexedPath, Registry key and Registryvalue name constants

        /// <summary>
        /// Takes a product code in braces inside parentheses, for example
        /// "({01234567-89ab-cdef-0123-456789abcdef})". It refers to ProductCodesMatchGroupsIndex,
        /// which is a const, so declaration order does not matter.
        /// </summary>
        public const string TornetecCreatedArpFlagToInstalledProductCodesRegex = @"\((?<" + ProductCodesMatchGroupsIndex + @">\{[0-9a-fA-F]{8}(-[0-9a-fA-F]{4}){3}-[0-9a-fA-F]{12}\})\)";
        public const string ProductCodesMatchGroupsIndex = "PkgCode";

        /// <summary>
        /// Relative key of the Add/Remove Programs uninstall entries.
        /// </summary>
        public const string ArpRegistryRootPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
        public const string ArpTornetecCreatedRegistryKeyName = "torneTecCreated";

        #endregion End IndexedPath, Registry key and Registryvalue name constants

        #region Bootstrapper property and archive name constants
        public const string GetInstallPathDialogName = "GetInstallPathDialog";
        /// <summary>
        /// Same placeholder form as GlobalsBootstrapperPathTemplate, resolved before use.
        /// </summary>
        public const string GetInstallPathDialogDefaultPath = "[%ProgramFiles]\\torneTec";

        public const string FeatureTreeSelectionDialogName = "FeatureTreeSelectionDialog";
        public const string NoFeatureTreeSelectionDialogName = "NoFeatureTreeSelectionDialog";

        public const string ModifyRepairOrUninstallDialogName = "ModifyRepairOrUninstallDialog";
        public const string SelectProductInstanceToModifyDialogName = "SelectProductInstanceToModifyDialog";
        public const string SelectProductInstanceToInstallDialogName = "SelectProductInstanceToInstallDialog";
        public const string AskMsiSearchPathDialogName = "AskMsiSearchPathDialog";

        // should be treat as setup setting property
        public const string BlockInactiveRCPHILModify = "BlockInactiveRCPHILModify";
        public const string BlockNewerDCIGSIInstalled = "BlockNewerDCIGSIInstalled";
        public const string BlockNewerFirmwareManagerInstalled = "BlockNewerFirmwareManagerInstalled";
        public const string BlockNewerCANAPIInstalled = "BlockNewerCANAPIInstalled";
        public const string BlockNewerVersionInstalled = "BlockNewerVersionInstalled";
        public const string BlockVEOSVersionAlreadyInstalled = "BlockVEOSVersionAlreadyInstalled";

        public const string BlockSearchPathNotFound = "BlockSearchPathNotFound";

        // destination folder
        public const string LicenseFileDestinationFolder = @"[DSTARGETDIR]\Config\";

        public const string InstallSQLServer = @"InstallSQLServer";
        public const string PrepareUpdateBsMsi = @"PrepareUpdateBsMsi";

        public const string BlockNewerEFPTInstalled = "BlockNewerEFPTInstalled";

        #endregion Bootstrapper property and archive name constants

    }
}
