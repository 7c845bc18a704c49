using torneTec.SetupGen.Helpers.MsInstallerInterface;

namespace torneTec.SetupGen.Helpers.MsiFileAccess
{
    /// <summary>
    /// The tables of an MSI package that the bootstrapper reads, with their columns in table order.
    /// </summary>
    public static class MsiContainerConstants
    {
        /// <summary>
        /// Bootstrapper actions run before and after the MSI installation.
        /// </summary>
        public static readonly MsInstallerDbTableDefinition BSActionsCustomTableFormat = new MsInstallerDbTableDefinition("CT_BS_Action",
            "Name", "Condition", "UI", "Executable", "TrueActionArguments", "FalseActionArguments", "UIErrorMessage", "IsVital", "PostMsi", "SequenceNumber", "IsInternal");

        /// <summary>
        /// Bootstrapper information (MsiInstallSequence, DisplayName ...), written to the ARP entry.
        /// </summary>
        public static readonly MsInstallerDbTableDefinition BSInfoCustomTableFormat = new MsInstallerDbTableDefinition("CT_BS_Info", "Property", "Value");

        /// <summary>
        /// Custom properties merged into the bootstrapper's properties.
        /// </summary>
        public static readonly MsInstallerDbTableDefinition CustomPropertyTableFormat = new MsInstallerDbTableDefinition("CT_Custom_Properties", "Property", "Value");

        /// <summary>
        /// Binary data of the bootstrapper: Name, Length (bytes) and Value (stream).
        /// </summary>
        public static readonly MsInstallerDbTableDefinition BSBinariesCustomTableFormat = new MsInstallerDbTableDefinition("CT_BS_Binaries", "Name", "Length", "Value");

        /// <summary>
        /// CT_BS_Binaries row holding the package DB.
        /// </summary>
        public const string PackageDbBinaryName = "ReducedPackageDB";

        /// <summary>
        /// CT_BS_Binaries row holding the action DB.
        /// </summary>
        public const string ActionDbBinaryName = "ReducedActionDB";

        internal static readonly MsInstallerDbTableDefinition PropertyTableFormat = new MsInstallerDbTableDefinition("Property", "Property", "Value");

        internal static readonly MsInstallerDbTableDefinition FeatureTableFormat = new MsInstallerDbTableDefinition("Feature", "Feature");

        internal static readonly MsInstallerDbTableDefinition FeatureComponentsTableFormat = new MsInstallerDbTableDefinition("FeatureComponents", "Feature_", "Component_");
    }
}
