namespace torneTec.SetupGen.MasterSetup.Core.Interfaces
{
    using System.Collections.Generic;
    using torneTec.SetupGen.MasterSetup.Core.Entities;

    /// <summary>
    /// Serialized state of a whole installation session. Order values set the member sequence, and
    /// no member uses Order 3.
    /// </summary>
    public interface IDsInstallSession
    {   
        /// <summary>
        /// Gets or sets the executionTime in seconds.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 0)]
        string ExecutionTime { get; set; }

        /// <summary>
        /// Gets or sets the final log directory.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 1)]
        string InstallSessionFinalLogDir { get; set; }

        /// <summary>
        /// Gets the collection of bootstrapper sessions.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 2)]
        List<DsBootStrapperSession> DsBootStrapperSessions { get; }
        
        /// <summary>
        /// Gets the dvd release media in which the installation takes place.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 4)]
        DsReleaseDvd DsReleaseDvd { get; }

        /// <summary>
        /// Gets or sets the list with the user inputs for products inside of the master setup
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 5)]
        List<DsUserInputProduct> DsUserInputProducts { get; set; }

        /// <summary>
        /// Gets or sets the master setup input class
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 6)]
        TalteTroInput TalteTroInput { get; set; }

        /// <summary>
        /// Gets the target directory for the master setup
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 7)]
        string MasterSetupTargetDir { get; }

        /// <summary>
        /// Gets the dvd folder name for the msi files of the master setup
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 8)]
        string MasterSetupDvdFolderName { get;  set; }

        /// <summary>
        /// System ready for intstall session true or false
        /// </summary>
        bool Ready { get; set; }

        /// <summary>
        /// Gets the actual final logging directory path for the master setup.
        /// </summary>
        /// <returns>The final logging directory of the master setup.</returns>
        string GetFinalMsLoggingDir();
    }
}
