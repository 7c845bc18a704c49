using System.Runtime.Serialization;
using torneTec.SetupGen.MasterSetup.Core.Validation;

namespace torneTec.SetupGen.MasterSetup.Core.Entities
{
    /// <summary>
    /// Global user choices that apply to the whole master setup.
    /// </summary>
    [DataContract(Namespace = "http://torneTec.SetupGen.MasterSetup.Entities")]
    public sealed class DsUserInputGlobal : DsEntityBase
    {
        /// <summary>
        /// Gets or sets whether the setup should shutdown after it's finished.
        /// </summary>
        [DataMember]
        public bool ShutDownAfterSetupFinished { get; set; }

        /// <summary>
        /// Gets or sets whether the setup should update de drivers.
        /// </summary>
        [DataMember]
        public bool RunInstallManager { get; set; }

        /// <summary>
        /// Gets or sets the global target directory for products compiled for x86 platform.
        /// </summary>
        [DataMember]
        private string globalTargetDirX86;

        /// <summary>
        /// Every set of this property is also pushed into DsBasicInformation, so the two stay equal
        /// as long as all writes go through the property.
        /// </summary>
        public string GlobalTargetDirX86
        {
            get { return this.globalTargetDirX86; }
            set
            {
                this.globalTargetDirX86 = value;
                // Deserialization writes the private field directly, which skips this propagation
                // to DsBasicInformation.
                DsBasicInformation.GlobalTargetDirX86 = value;
            }
        }

        /// <summary>
        /// Gets or sets the global target directory for products compiled for x64 platform.
        /// </summary>
        [DataMember]
        private string globalTargetDirX64;

        public string GlobalTargetDirX64
        {
            get { return this.globalTargetDirX64; }
            set
            {
                this.globalTargetDirX64 = value;
                DsBasicInformation.GlobalTargetDirX64 = value;
            }
        }

        /// <summary>
        /// Gets or sets the selection made in the maintenance dialog.
        /// </summary>
        [DataMember]
        public string MaintenanceDialogSelection { get; set; }

        /// <summary>
        /// Gets or sets the Dvd root path
        /// </summary>
        [DataMember]
        public string DvdRootPath { get; set; }

        /// <summary>
        /// Creates a new instance of DsUserInputGlobal class.
        /// </summary>
        public DsUserInputGlobal()
        {
            // Installation manager runs by default. The string properties start empty rather than
            // null.
            this.RunInstallManager = true;
            this.GlobalTargetDirX64 = string.Empty;
            this.GlobalTargetDirX86 = string.Empty;
            this.MaintenanceDialogSelection = string.Empty;
            this.ShutDownAfterSetupFinished = false;
            this.DvdRootPath = string.Empty;
        }
    }
}
