namespace torneTec.SetupGen.MasterSetup.Helper.Interfaces
{
    /// <summary>
    /// Implemented by components that report whether they belong to the active installation set.
    /// </summary>
    public interface IInstallationSetConnector
    {
        /// <summary>
        /// Holds text for the caller to log.
        /// </summary>
        string LogMessage { get; set; }
        // Check if InstallationSetConnector is active in the installation set
        bool IsInActiveInstallationSet(System.Guid mainProductCode);
    }
}
