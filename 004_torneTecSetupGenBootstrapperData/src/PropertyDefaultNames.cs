namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    public static class PropertyDefaultNames
    {
        // these are additional properties and must be managed by our own.
        public const string DefaultProperties_ProgramFilesFolder = "ProgramFilesFolder";
        public const string DefaultProperties_ProgramFiles64Folder = "ProgramFiles64Folder";
        public const string DefaultProperties_DesktopFolder = "DesktopFolder";
        public const string DefaultProperties_ProgramMenuFolder = "ProgramMenuFolder";
        public const string DefaultProperties_CommonFilesFolder = "CommonFilesFolder";
        public const string DefaultProperties_CommonFiles64Folder = "CommonFiles64Folder";
        public const string DefaultProperties_CommonAppDataFolder = @"CommonAppDataFolder";
        public const string DefaultProperties_SystemFolder = "SystemFolder";
        public const string DefaultProperties_System64Folder = "System64Folder";
        public const string DefaultProperties_TempFolder = "TempFolder";
        public const string DefaultProperties_OSInstallLanguageId = "OSInstallLanguageId";
        public const string DefaultProperties_OSVersionMajor = "OSVersionMajor";
        public const string DefaultProperties_OSVersionMinor = "OSVersionMinor";
        public const string DefaultProperties_OSVersionBuild = "OSVersionBuild";
        public const string DefaultProperties_OSVersionRevision = "OSVersionRevision";
        public const string DefaultProperties_OSName = "OSName";
        public const string DefaultProperties_OSBitSize = "OSBitSize";        
        public const string DefaultProperties_SearchPath = "SearchPath";
        public const string DefaultProperties_MsiSearchPath = "MsiSearchPath";

        public const string RunningBootstrapperPath = "RunningBootstrapperPath";
        public const string InstalledBootstrapperPath = "InstalledBootstrapperPath";

        public const string DefaultProperties_ReleaseVersion = "RELEASEVERSION";
        public const string DefaultProperties_DokuTarget = "DSDOKUTARGET";
        public const string DefaultProperties_HelpDeskStartMenuFolder = "HELPDESKPROGRAMFOLDER";
        // set to "false" if more than that release is installed.
        // set to "true" if uninstallation of one release will also  uninstall other releases. 
        // This is the default case, but for variant set ups this might not be suitable.
        public const string DefaultProperties_NotLastInstance = "NOTLASTINSTANCE";
        public const string DefaultProperties_PreRelease = "PRERELEASE";

        public const string MainProductCode = "MAINPRODUCTCODE";
        public const string CleanMainProductCode = "CLEANMAINPRODUCTCODE";
        public const string UpgradeCode = "UpgradeCode";
        public const string UpgradeCodeSeq = "UpgradeCode_Seq";
        public const string ProductCode = "ProductCode";
        public const string ProductCodeSeq = "ProductCode_Seq";
        public const string MsiSeqCount = "MsiSeqCount";

        public const string CP_InstallRefCountPath = "CP_InstallRefCountPath";
        public const string CP_RequiredKeys = "CP_RequiredKeys";
        public const string CP_CanModify = "CP_CanModify";
        public const string CP_KEEPTARGETDIR = "CP_KEEPTARGETDIR";
        public const string CP_NOACTIVATE = "CP_NOACTIVATE";
        public const string UITornetecRootPath = "DSTARGETDIR";
        public const string UIMATLABPath = "MATLABPATH";
        public const string UIEulaAccepted = "EULAACCEPTED";
        public const string UIPreReleaseDisclaimerAccepted = "PRERELEASEDICLAIMERACCEPTED";
        public const string UIPPCEulaAccepted = "PPCEULAACCEPTED";
        public const string UIFPGAEulaAccepted = "FPGAEULAACCEPTED";
        public const string UIISAEulaAccepted = "ISAEULAACCEPTED";
        public const string Install32BitOn64BitOs = "INSTALL32BITON64BITOS";
        public const string UILicenseFilePath = "LICENSEFILE";
        public const string UILicenseFileSkipped = "LICENSEFILE_SKIPPED";
        public const string UILicenseServerName = "LICENSE_SERVER_NAME";
        public const string UILicenseServerPort = "LICENSE_SERVER_PORT";
        public const string UIModifyRepairOrUninstall = "ModifyRepairOrUninstall";
        public const string QNXRoot = "QNX_ROOT";
        public const string SDSimKernelServerRoot = "SIMKERNELSERVER";
        public const string ThreeDLibraryPath = "M3D_LIBRARY";
        public const string CustomObjectsPath = "CUSTOMOBJECTS";
        public const string TMS320C2xCompilerPath = "TMS320C2XCOMPILERPATH";
        public const string TMS320C3xCompilerPath = "TMS320C3XCOMPILERPATH";
        public const string MATLABBitSize = "MATLABBitSize";
        public const string RTTFromThisSetupInstalledPropertyName = "RTTFromThisSetupInstalled";
        public const string BsVerboseMsiLog = "BsVerboseMsiLog";

        // MS WIX uses all properties that start with an underscore to filter them
        // out of the display list in the features dialog; moreover  "_SetupPath" and "_IsMaintenance" are
        // also MS internal properties; Therefore we use the underscore and two charcters
        // to create and save the setup's internal properties.
        public const string BootstrapperInternalPropertyNamePrefix = "_Bs";

        public const string BsLogTMPDir = "_BsLogTMPDir";
        public const string BsMatlabSets = "_BsMatlabSets";

        public const string BsInstall = "_BsInstall";
        public const string BsRollback = "_BsRollback";
        public const string BsUninstall = "_BsUninstall";
        public const string BsModify = "_BsModify";
        public const string BsRepair = "_BsRepair";

        public const string BsNoGui = "_BsNoGui";
        public const string BsSavedTreeState = "_BsSavedTreeState";
        public const string BsTreeStateAll = "_BsTreeStateAll";
        public const string BsTreeStateCustom = "_BsTreeStateCustom";

        /// <summary>
        /// Starts with the internal prefix although its name reads differently, so it is filtered
        /// like the other internal values.
        /// </summary>
        public const string BsLicenseFileTempPath = "_BsTemp_LicenseDir";

        public const string MsiFileStore_Install_MsiSuccess = "_BsMsiInstallSuccessful";
        public const string MsiFileStore_Install_MsiFailed = "_BsMsiInstallFailed";
        public const string MsiFileStore_RebootNeeded = "_BsMsiRebootNeeded";
        public const string MsiFileStore_ActionRebootNeeded = "_BsActionRebootNeeded";
        public const string MsiFileStore_ActionAdminRebootNeeded = "_BsActionAdminRebootNeeded";

        public const string BsShowLicServerDlg = "_BsLicServDlg";
        public const string BsLaunchExternalProgram = "_BsLaunchExternalProgram";

        public const string BsMasterSetupEnabled = "_BsMasterSetupEnabled";
        // full path to the license server assembly (dSPACEMLService.exe)
        public const string BsMLServiceAssemblyPath = "_BsMLServiceAssemblyPath";

        // if set to false the finished dialog will be skipped.
        public const string BsSkipFinishedDialog = "_BsSkipFinishedDialog";

        // Introduced this hackish workaround for a feature in the MasterBootstrapper. 
        // In this case we don't want no IStartSetup interface event be fired at all - this can 
        // cause the bootstrapper loop to append another instance to the MasterBootstrapper's bootstrapper
        // collection in the same loop. But, if we don't start this instance now, the return value
        // of Invoke leads to a "setup not completed" result.
        public const string BsSkipSetupByUser = "_BsSkipSetupByUser";

        // true if the current setup should return the action controll code with CONTINUE if cascaded
        // bootstrapper return anything else than dr_success
        public const string BsCascadedBootStrapper = "_BsCascadedBootStrapper";
        // originally ModifyRepairOrUninstal
        public const string BsSetupKind = "_BsSetupKind";

        public const string BsUpgradeInstall = "_BsUpgradeInstall";
        public const string BsKeepInstallRefCounter = "_BsKeepInstallRefCounter";
        /// <summary>
        /// Has no "_Bs" prefix, so it is kept in the non-internal lists even though the constant
        /// name says Bs.
        /// </summary>
        public const string BsKeepReferencedReleases = "ReferencedReleases";
        public const string BsKeepInstallRefCounterKey = "_BsKeepInstallRefCounterKey";
        /// <summary>
        /// Uppercase "_BS" does not match the case-sensitive "_Bs" prefix, so this value and the
        /// next are treated as non-internal.
        /// </summary>
        public const string BsForcerepair = "_BSFORCEREPAIR";
        public const string BsInstallNewInstance = "_BSInstallNewInstance";




    }
}
