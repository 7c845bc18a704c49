/*
 * Computes the path from one existing folder or file to another through the Win32
 * PathRelativePathTo call, and returns only the directory part of that relative path. Both inputs
 * first get a trailing separator if they name existing directories. Each is then classified as a
 * directory or a file, and a path that is neither ends the work with a null result.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Tornetec.Regfree.Utilities
{
    internal abstract class PathHandler
    {
        /// <summary>
        /// Returns null when either path does not exist on disk or the native call fails. Otherwise
        /// the relative path is cut down to its folder part, so a file target yields the folder
        /// that holds it.
        /// </summary>
        public static string GetRelativePath(string fromPath, string toPath)
        {
            string path = null;
            fromPath = AppendDirectorySeparator(fromPath);
            toPath = AppendDirectorySeparator(toPath);
            int fromAttr = GetPathAttribute(fromPath);
            int toAttr = GetPathAttribute(toPath);

            if (-1 != fromAttr && -1 != toAttr)
            {
                StringBuilder sb = new StringBuilder((int)NativeMethods.FileMax.MAX_PATH);  
                bool success = 0 != NativeMethods.PathRelativePathTo(
                    sb,
                    fromPath,
                    fromAttr,
                    toPath,
                    toAttr);
                if (success)
                {
                    path = sb.ToString();
                    // Removes the leading current-folder step that the native call puts in
                    // front, e.g. .\sub\ becomes sub\.
                    if (path.StartsWith("." + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                    {
                        path = path.Substring(2);
                    }
                    // For sub\ the trailing separator makes GetDirectoryName return sub; for a
                    // file target such as sub\a.dll it also returns sub.
                    path = path.Length == 0 ? path : Path.GetDirectoryName(path);
                }
            }

            return path;
        }

        private static string AppendDirectorySeparator(string directoryName)
        {
            string path = string.Empty ;
            if (!string.IsNullOrEmpty(directoryName))
            {
                path = directoryName;
                var info = new DirectoryInfo(path);
                if (info.Exists && !path.EndsWith(Path.DirectorySeparatorChar.ToString(CultureInfo.InvariantCulture)))
                {
                    path += Path.DirectorySeparatorChar;  
                }
            }

            return path;
        }

        private static int GetPathAttribute(string path)
        {
            // -1 marks a path that is neither an existing directory nor an existing file;
            // GetRelativePath treats it as failure.
            int pathAttribute = -1;  
            if (new DirectoryInfo(path).Exists)
            {
                pathAttribute = (int)NativeMethods.FileAttributes.ATTR_DIRECTORY;  
            }
            else if (new FileInfo(path).Exists)
            {
                pathAttribute = (int)NativeMethods.FileAttributes.ATTR_FILE;  
            }
            return pathAttribute;
        }
    }
}
