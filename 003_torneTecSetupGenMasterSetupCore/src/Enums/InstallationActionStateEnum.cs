namespace torneTec.SetupGen.MasterSetup.Core.Enums
{
    /// <summary>
    /// Per-product action state used during selection and installation.
    /// </summary>
    public enum InstallationActionStateEnum
    {
        NoAction,
        Install,
        IsInstalled,
        DependentInstall,
        Deinstall,
        Repair,
        /// <summary>
        /// DisabledSelected is the selected counterpart of Disabled.
        /// </summary>
        Disabled, // automatically added from the PreSelection dep logic or added by the user.
        DisabledSelected
    }
}
