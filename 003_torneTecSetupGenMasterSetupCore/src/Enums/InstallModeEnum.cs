namespace torneTec.SetupGen.MasterSetup.Core.Enums
{
    /// <summary>
    /// Describes the mode in which the setup is executed.
    /// </summary>
    /// <remarks>
    /// Attention for BootstrapperAPI method usage - order s important!
    /// </remarks>
    public enum InstallModeEnum
    {
        /// <summary>
        /// Installation mode for DSSetup.
        /// </summary>
        Install,

        /// <summary>
        /// Modification mode for DSSetup. Use this mode to change the installation set.
        /// </summary>
        Modify,

        /// <summary>
        /// Repair mode for DSSetup. Use this mode to re-install features.
        /// </summary>
        Repair,

        /// <summary>
        /// Uninstallation mode for DSSetup.
        /// </summary>
        Uninstall,

        /// <summary>
        /// Complete mode for DSSetup. After this mode has been executed e.g. GUI applications are reopened.
        /// </summary>
        Complete,

        /// <summary>
        /// Configure mode for DSSetup.
        /// </summary>
        Configure,

        /// <summary>
        /// login mode for the start of setup.
        /// </summary>
        Maintenance,

        /// <summary>
        /// Restart mode.
        /// </summary>
        Restart,

        /// <summary>
        /// Support mode for DSSetup.
        /// </summary>
        Support
    }
}
