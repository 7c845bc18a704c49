/*
 * Two path helpers. IsPartOfPath tells whether dir2 is dir1 or lies below it, comparing full paths
 * from DirectoryInfo case-insensitively; it works on the path text and needs neither folder to
 * exist. GenerateNonExistingDirectoryNameString appends a rising counter until no directory has
 * that name.
 */
using System;
using System.IO;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.MasterSetup.Helper.Path
{
    public static class PathParse
    {
        /// <summary>
        /// For example, dir1 "C:\A" and dir2 "c:\a\b\c" return true through the parent walk, while
        /// "C:\AB" returns false because whole segments are compared. Null or invalid paths throw,
        /// and the catch turns that into false.
        /// </summary>
        public static bool IsPartOfPath(string dir1, string dir2)
        {
            char[] charsToTrim = { '\\' };
            bool result = false;

            try
            {
                // Trailing backslashes are trimmed so that "C:\A\" and "C:\A" compare equal.
                dir1 = dir1.TrimEnd(charsToTrim);
                dir2 = dir2.TrimEnd(charsToTrim);
                if (dir1.EndsWith(":")) dir1 += "\\";
                if (dir2.EndsWith(":")) dir2 += "\\";

                var directory1 = new DirectoryInfo(dir1);
                var directory2 = new DirectoryInfo(dir2);

                if (directory2.FullName.Equals(directory1.FullName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                // Climbs one level per pass until the root, whose Parent is null.
                while (directory2.Parent != null)
                {
                    if (directory2.Parent.FullName.Equals(directory1.FullName, StringComparison.OrdinalIgnoreCase))
                    {
                        result = true;
                        break;
                    }

                    directory2 = directory2.Parent;
                }
            }
            catch (Exception exception)
            {
                Logger.Instance.LogErrorException(exception);
                Logger.Instance.LogErrorMessage(exception.Message);
                return false;
            }

            return result;
        }

        /// <summary>
        /// For example, if "C:\Out" and "C:\Out (1)" exist, this returns "C:\Out (2)". Only
        /// directories are checked, so a file with the chosen name is not detected.
        /// </summary>
        public static string GenerateNonExistingDirectoryNameString(string path)
        {
            string newPath = path;
            int counter = 0;

            while (Directory.Exists(newPath))
            {
                counter++;
                newPath = path + " (" + counter.ToString() + ")";
            }

            return newPath;
        }
    }
}
