namespace torneTec.SetupGen.MasterSetup.Core.Entities
{
    /// <summary>
    /// Describes the mode in which the setup is executed.
    /// </summary>
    /// <remarks>
    /// Attention for BootstrapperAPI method usage - order s important!
    /// </remarks>
    public enum SetupKindEnum
    {
        /// <summary>
        /// View model if the master setup act as msi bootstrapper
        /// </summary>
        BOOTSTRAPPER = 0,

        /// <summary>
        /// View model if the master setup act as snake setup: simple group
        /// </summary>
        GR = 1,

        /// <summary>
        /// View model if the master setup act as snake setup: non msi
        /// </summary>
        NOMSI = 2         
    }
}
