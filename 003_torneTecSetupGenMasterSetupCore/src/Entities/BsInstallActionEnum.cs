namespace torneTec.SetupGen.MasterSetup.Core.Entities
{
    /// <summary>
    /// Enumeration of the bootstrapper installation action to realize.
    /// </summary>
    public enum BsInstallActionEnum
    {
      
        /// <summary>
        /// Selected for installation
        /// </summary>        
        Install = 0,

        /// <summary>
        /// Installed, but selected for modification
        /// </summary>
        Modify,

        /// <summary>
        /// Installed, but selected for repair
        /// </summary>
        Repair,

        /// <summary>
        /// Installed, but selected for removal
        /// </summary>
        Uninstall,         

        /// <summary>
        /// Not installed, not selected
        /// </summary>
        Untouched
    }
}
