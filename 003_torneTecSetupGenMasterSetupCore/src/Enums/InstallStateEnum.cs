namespace torneTec.SetupGen.MasterSetup.Core.Enums
{
    /// <summary>
    /// Describes the mode in which the setup is executed.
    /// </summary>
    /// <remarks>
    /// Attention for BootstrapperAPI method usage - order s important!
    /// </remarks>
    public enum InstallStateEnum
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
        /// End setup, no action performed
        /// </summary>
        CancelledUser,


        /// <summary>
        /// End setup, error occured
        /// </summary>
        CancelledError,

        /// <summary>
        /// The initial value.
        /// </summary>
        Undefined,
        
        /// <summary>
        /// Restart comes after Undefined. Because the numeric order matters, new members should be
        /// added at the end.
        /// </summary>
        Restart
    }
}
