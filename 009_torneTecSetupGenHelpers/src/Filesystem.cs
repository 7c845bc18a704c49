using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// File system helpers: path strings, unique names, deleting folders and file attributes.
    /// </summary>
    public static class Filesystem
    {
        /// <summary>
        /// Prefix that lets the Win32 file functions handle paths longer than MAX_PATH.
        /// </summary>
        private const string LongPathPrefix = @"\\?\";

        /// <summary>
        /// Appends a path separator to the path if it does not end with one already.
        /// </summary>
        /// <param name="path">The path; null or empty is returned unchanged.</param>
        /// <returns>The path ending with a separator, or the unchanged null/empty input.</returns>
        public static string EndWithPathSeperator(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            char last = path[path.Length - 1];
            if (last == '\\' || last == Path.DirectorySeparatorChar || last == Path.AltDirectorySeparatorChar)
            {
                return path;
            }

            return path + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Creates a file name that does not exist yet, neither as file nor as directory:
        /// &lt;directory&gt;\&lt;prefix&gt;&lt;unique part&gt;.&lt;extension&gt;. Nothing is created.
        /// </summary>
        /// <param name="directory">The folder of the name; null or empty means the temp folder.</param>
        /// <param name="prefix">The start of the file name.</param>
        /// <param name="extension">The extension, with or without the leading dot.</param>
        /// <returns>The FileInfo of the new, not yet existing name.</returns>
        public static FileInfo CreateUniqueFileName(string directory, string prefix, string extension)
        {
            if (string.IsNullOrEmpty(directory))
            {
                directory = Path.GetTempPath();
            }

            if (!string.IsNullOrEmpty(extension) && !extension.StartsWith("."))
            {
                extension = "." + extension;
            }

            FileInfo fileInfo;
            do
            {
                string unique = Guid.NewGuid().ToString("N").Substring(0, 8);
                fileInfo = new FileInfo(Path.Combine(directory, prefix + unique + extension));
            }
            while (fileInfo.Exists || Directory.Exists(fileInfo.FullName));

            return fileInfo;
        }

        /// <summary>
        /// Removes the given folder and its subfolders from the bottom up, as far as they are
        /// empty. Folders that hold files stay, and so do their parents. A missing folder is
        /// ignored.
        /// </summary>
        /// <param name="path">The folder to remove.</param>
        public static void DeleteEmptyDirectoryRecursive(string path)
        {
            DirectoryInfo directory = new DirectoryInfo(path);
            if (!directory.Exists)
            {
                return;
            }

            foreach (DirectoryInfo subDirectory in directory.GetDirectories())
            {
                DeleteEmptyDirectoryRecursive(subDirectory.FullName);
            }

            if (directory.GetFileSystemInfos().Length == 0)
            {
                directory.Delete();
            }
        }

        /// <summary>
        /// Sets the read-only attribute of an existing file.
        /// </summary>
        /// <param name="fileName">The file.</param>
        public static void SetReadonlyFlagToFile(string fileName)
        {
            File.SetAttributes(fileName, File.GetAttributes(fileName) | FileAttributes.ReadOnly);
        }

        /// <summary>
        /// Looks for a file: first the name as given (absolute or relative to the current folder),
        /// then in each folder of the search path (folders separated by ';'), then in the folders
        /// of the PATH environment variable.
        /// </summary>
        /// <param name="fileName">The file name, possibly with a path.</param>
        /// <param name="searchPath">The folders to search; may be null or empty.</param>
        /// <returns>The file found, or null.</returns>
        public static FileInfo FindFile(string fileName, string searchPath)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }

            if (File.Exists(fileName))
            {
                return new FileInfo(fileName);
            }

            List<string> folders = new List<string>((searchPath ?? string.Empty).Split(';'));
            folders.AddRange((Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(Path.PathSeparator));
            foreach (string folder in folders)
            {
                if (folder.Trim().Length == 0)
                {
                    continue;
                }

                string candidate = Path.Combine(folder.Trim(), fileName);
                if (File.Exists(candidate))
                {
                    return new FileInfo(candidate);
                }
            }

            return null;
        }

        /// <summary>
        /// Transforms a drive or network path into its long-path form, so that paths longer than
        /// MAX_PATH can be handled: "C:\x" becomes "\\?\C:\x" and "\\server\share" becomes
        /// "\\?\UNC\server\share".
        /// </summary>
        /// <param name="path">The path to transform.</param>
        /// <returns>The transformed path, or an empty string when no transformation applies
        /// (relative paths, paths that already carry the prefix, null or empty).</returns>
        public static string TransformPathString(string path)
        {
            if (string.IsNullOrEmpty(path) || path.StartsWith(LongPathPrefix))
            {
                return string.Empty;
            }

            if (path.Length > 2 && char.IsLetter(path[0]) && path[1] == ':' && path[2] == '\\')
            {
                return LongPathPrefix + path;
            }

            if (path.Length > 2 && path.StartsWith(@"\\"))
            {
                return LongPathPrefix + @"UNC\" + path.Substring(2);
            }

            return string.Empty;
        }

        /// <summary>
        /// Deletes a folder with all its files and subfolders. Failures (e.g. read-only or locked
        /// files) throw.
        /// </summary>
        /// <param name="directory">The folder to delete.</param>
        public static void DeleteDirectory(DirectoryInfo directory)
        {
            directory.Delete(true);
        }

        /// <summary>
        /// Deletes a whole folder tree bottom-up and clears the read-only attribute of each file
        /// and folder on the way, so read-only content does not stop the deletion. Failures throw.
        /// </summary>
        /// <param name="directory">The folder to delete.</param>
        public static void DeleteDirectoryRecursive(DirectoryInfo directory)
        {
            foreach (DirectoryInfo subDirectory in directory.GetDirectories())
            {
                DeleteDirectoryRecursive(subDirectory);
            }

            foreach (FileInfo file in directory.GetFiles())
            {
                file.Attributes = FileAttributes.Normal;
                file.Delete();
            }

            directory.Attributes &= ~FileAttributes.ReadOnly;
            directory.Delete();
        }

        /// <summary>
        /// Grants Everyone (the well-known SID S-1-1-0, whatever its localized name) the right to
        /// modify the folder, inherited by its subfolders and files.
        /// </summary>
        /// <remarks>
        /// Where the host has no NTFS access lists (Mono on Unix throws PlatformNotSupportedException),
        /// the folder is made writable for everyone through its POSIX mode instead.
        /// </remarks>
        /// <param name="path">The folder.</param>
        public static void SetFolderPermissionsEveryoneModify(string path)
        {
            FileSystemAccessRule rule = new FileSystemAccessRule(
                new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                FileSystemRights.Modify,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None,
                AccessControlType.Allow);

            try
            {
                DirectorySecurity security = Directory.GetAccessControl(path);
                security.AddAccessRule(rule);
                Directory.SetAccessControl(path, security);
            }
            catch (PlatformNotSupportedException)
            {
                // rwxrwxrwx
                if (chmod(path, 0x1FF) != 0)
                {
                    throw new UnauthorizedAccessException("Can't make \"" + path + "\" writable for everyone.");
                }
            }
        }

        /// <summary>
        /// POSIX chmod, used only on hosts without NTFS access lists.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        private static extern int chmod(string path, uint mode);

        /// <summary>
        /// Checks whether the path is a reparse point (junction or symbolic link).
        /// </summary>
        /// <param name="path">The file or folder.</param>
        /// <returns>True for a reparse point.</returns>
        public static bool IsReparsePoint(string path)
        {
            return (File.GetAttributes(path) & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint;
        }

        /// <summary>
        /// Checks write access to a folder by setting its last-write time and restoring it.
        /// Failures (no access, missing folder) throw.
        /// </summary>
        /// <param name="path">The folder.</param>
        /// <returns>True when the timestamp could be written.</returns>
        public static bool CheckWriteAccess(string path)
        {
            DateTime lastWriteTime = Directory.GetLastWriteTimeUtc(path);
            Directory.SetLastWriteTimeUtc(path, DateTime.UtcNow);
            Directory.SetLastWriteTimeUtc(path, lastWriteTime);
            return true;
        }

        /// <summary>
        /// Checks whether a file (not a folder) exists under the given path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>True if a file with this name exists.</returns>
        public static bool CheckFileWithThisName(string path)
        {
            return File.Exists(path);
        }
    }
}
