namespace torneTec.SetupGen.MasterSetup.Core.Constants
{
    /// <summary>
    /// File and folder names used to find setup data on the media and in the session.
    /// </summary>
    public static class EntityConstants
    {
        /// <summary>
        /// Gets the filename for the dvdconfig.xml.
        /// </summary>
        public const string DvdConfigFileName = "DVDInfo.xml";

        /// <summary>
        /// Gets the name of the Dvd-Folder for the master setup.
        /// </summary>
        public const string CommonFolderDvdName = "Common";

        /// <summary>
        /// Gets the name of the products folder.
        /// </summary>
        public const string ProductsFolderDvdName = "Products";

        /// <summary>
        /// Gets the name of the setup info file.
        /// </summary>
        public const string SetupInfoFileName = "SetupInfo.xml";

        /// <summary>
        /// Gets the file name for the install session file.
        /// </summary>
        public const string InstallSessionDataFilename = "InstallSessionData.xml";

        /// <summary>
        /// Gets the file name for executable list file.
        /// </summary>
        public const string ExecutableList = "ExecutableList.xml";

    }
}
