/*
 * Two helpers for text configuration files. Encodings guesses a file's encoding from its first
 * bytes. IniFile wraps the Windows private-profile functions in kernel32 to write a key, read a
 * key, test for a key and list the key names of a section. Every call goes straight to the file by
 * path, with no caching. Reads use fixed buffers of _buffersize, and a missing value shows up as
 * an ArgumentException from IniReadValue or as false from HasReadValue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace torneTec.SetupGen.MasterSetup.Helper.IniFile
{
    /// <summary>
    ///     Helper class that provides encoding information for text files
    /// </summary>
    public static class Encodings
    {
        /// <summary>
        ///     Tries to detect the encoding of a file based on the first four bytes
        /// </summary>
        /// <param name="filename">The file for which to detect the encoding</param>
        /// <returns>The detected encoding</returns>
        public static Encoding GetEncoding(string filename)
        {
            // At most four bytes are read; for a shorter file the remaining slots stay zero.
            var bom = new byte[4];
            using (FileStream file = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                file.Read(bom, 0, 4);
            }

            // The checks run in order against the byte-order marks of the returned encodings; a
            // file with no recognised mark, including UTF-8 without one, is reported as ASCII.
            if (bom[0] == 0x2b && bom[1] == 0x2f && bom[2] == 0x76) return Encoding.UTF7;
            if (bom[0] == 0xef && bom[1] == 0xbb && bom[2] == 0xbf) return Encoding.UTF8;
            if (bom[0] == 0xff && bom[1] == 0xfe && bom[2] == 0 && bom[3] == 0) return Encoding.UTF32; //UTF-32LE
            if (bom[0] == 0xff && bom[1] == 0xfe) return Encoding.Unicode; //UTF-16LE
            if (bom[0] == 0xfe && bom[1] == 0xff) return Encoding.BigEndianUnicode; //UTF-16BE
            if (bom[0] == 0 && bom[1] == 0 && bom[2] == 0xfe && bom[3] == 0xff) return new UTF32Encoding(true, true); //UTF-32BE
            return Encoding.ASCII;
        }
    }

    
    
    /// <summary>
    ///     Provides simple functions to access an ini file
    /// </summary>
    public static class IniFile
    {
        /// <summary>
        /// Capacity passed to every read, in characters for values and bytes for sections; the API
        /// truncates anything longer.
        /// </summary>
        private const int _buffersize = 16384;

        static IniFile()
        {
        }

        /// <summary>
        /// Without a CharSet these two imports marshal strings as ANSI, while the write import
        /// below binds the Unicode entry point by exact name.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def,
            StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// Fills the byte buffer with key=value entries, each ending in a null character, with an
        /// extra null after the last one.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileSection(string lpAppName, byte[] lpszReturnBuffer, int nSize,
            string lpFileName);

        [DllImport("KERNEL32.DLL", EntryPoint = "WritePrivateProfileStringW", CharSet = CharSet.Unicode,
            ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString,
            string lpFilename);

        /// <summary>
        ///     Writes an value in an ini file
        /// </summary>
        /// <param name="path">Ini file path</param>
        /// <param name="createIfFileNotExists">
        ///     If set to <c>true</c> the file will be created, if <c>path</c> does not exist.
        /// </param>
        /// <param name="section">Section name</param>
        /// <param name="key">Key name</param>
        /// <param name="value">value for key</param>
        /// <returns>true on success</returns>
        /// <exception cref="Exception">If the header could not be written</exception>
        /// <exception cref="System.ArgumentException">If the value could not be written</exception>
        public static bool IniWriteValue(string path, bool createIfFileNotExists, string section, string key, string value)
        {
            try
            {
                // The header is written only when the file is missing and creation was requested;
                // an existing file is left as it is before the value is written.
                if (!System.IO.File.Exists(path) & createIfFileNotExists)
                {
                    using (var writer =
                           new System.IO.StreamWriter(System.IO.File.Open(path, System.IO.FileMode.Create),
                               System.Text.Encoding.UTF8))
                    {
                        // Written with Write, not WriteLine, so the file starts with this comment
                        // line and no line break, encoded as UTF-8 with a byte-order mark.
                        writer.Write("; torneTec Setup unattended configuration file (do not remove this comment line).");
                        writer.Close();
                    }

                    if (!System.IO.File.Exists(path))
                        throw new System.IO.FileNotFoundException(
                            "Could not write header for torneTec Setup unattended configuration file: " + path);
                }
            }

            catch (Exception e)
            {
                // Any file error reaches callers as a plain Exception carrying the same message
                // instead of the original exception type.
                throw new Exception(e.Message);
            }

            // A nonzero return from the API means success; zero becomes an ArgumentException
            // naming the section, key and value.
            if (WritePrivateProfileString(section, key, value, path) > 0)
                return true;
            throw new ArgumentException("Cannot set the ini value " + section + ":" + key + " to value " + value + "!");
        }

        /// <summary>
        ///     Reads the value for a specific section and key in the ini file
        /// </summary>
        /// <param name="path">Ini file path</param>
        /// <param name="section">Section name</param>
        /// <param name="key">Key name</param>
        /// <returns>the key value</returns>
        /// <exception cref="System.ArgumentException">If the value could not be read</exception>
        public static string IniReadValue(string path, string section, string key)
        {
            // An empty section or key throws the same "not found" exception as a missing value.
            if (string.IsNullOrEmpty(section) || string.IsNullOrEmpty(key))
                throw new ArgumentException("The ini value " + section + ": " + key + " was not found!");

            var retVal = new StringBuilder(_buffersize);
            // The API returns the number of characters copied, so a key that exists with an empty
            // value also counts as not found and throws.
            if (GetPrivateProfileString(section, key, "", retVal, _buffersize, path) > 0)
                return Convert.ToString(retVal);
            throw new ArgumentException("The ini value " + section + ": " + key + " was not found!");
        }

        /// <summary>
        ///     Returns, if there is a read value for a specific section and key in the ini file
        /// </summary>
        /// <param name="path">Ini file path</param>
        /// <param name="section">Section name</param>
        /// <param name="key">Key name</param>
        /// <returns> True if any value for both is present </returns>
        public static bool HasReadValue(string path, string section, string key)
        {
            if (string.IsNullOrEmpty(section) || string.IsNullOrEmpty(key))
                return false;

            var retVal = new StringBuilder(_buffersize);
            // As in IniReadValue, a key with an empty value reports false.
            return GetPrivateProfileString(section, key, "", retVal, _buffersize, path) > 0;
        }

        /// <summary>
        ///     Returns the keys of a specific section
        /// </summary>
        /// <param name="path">Ini file path</param>
        /// <param name="section">Section name for which to read keys</param>
        /// <returns>enumeration of key names</returns>
        public static IEnumerable<string> GetKeys(string path, string section)
        {
            var bytes = new byte[_buffersize];
            // The return value is ignored; a missing section leaves the buffer all zeros, which
            // trims to one empty string and yields an empty list.
            GetPrivateProfileSection(section, bytes, _buffersize, path);
            // For example, a buffer holding "a=1\0b=2\0\0…" trims to "a=1\0b=2" and splits into
            // two entries that yield a and b.
            var data = Encoding.Default.GetString(bytes).Trim('\0').Split('\0');
            var list = new List<string>();
            foreach (var keyValueString in data)
                if (!string.IsNullOrWhiteSpace(keyValueString) && keyValueString.Contains("="))
                {
                    // The key is the text before the first '=', so "p=C:\x=y" gives "p"; entries
                    // without '=' are skipped.
                    var key = keyValueString.Substring(0, keyValueString.IndexOf("=", StringComparison.Ordinal));
                    list.Add(key);
                }

            return list;
        }
    }
}
