using System;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// Folders for shortcuts of all users.
    /// </summary>
    public static class ShortcutHelpers
    {
        /// <summary>
        /// Gets the Programs folder of the Start menu of all users.
        /// </summary>
        /// <returns>The folder; empty if the system has none.</returns>
        public static string GetAllUsersProgramFolder()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms);
        }

        /// <summary>
        /// Gets the desktop folder of all users.
        /// </summary>
        /// <returns>The folder; empty if the system has none.</returns>
        public static string GetAllUsersDesktopFolder()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
        }
    }
}
