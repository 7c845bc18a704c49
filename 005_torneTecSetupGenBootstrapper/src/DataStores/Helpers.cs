/*
 * Shared static helpers for the bootstrapper. They copy logs from a temporary folder into
 * permanent log folders, compress strings, and validate installation, log and MSI search paths.
 * They also read attributes from SetupInfo.xml, check disk space, read and write registry values,
 * restore mapped network drives, derive a moved search path and remove leftover files and folders.
 * LoggingDirFullName and AdditionalLoggingDirFullName are the shared state: the static constructor
 * fills them, InitLogfile writes the log there, and CopyLogFiles, ClearUpZipCache and the cleanup
 * code read them later. Most checks read Globals.Properties and SetupInfo.xml. They report
 * problems through return codes, log messages and the ErrorStates levels rather than exceptions.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
using System.Xml;
using System.Reflection;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.XPath;
using System.Windows.Forms;
using torneTec.SetupGen.Helpers.Parser;
using torneTec.SetupGen.Helpers.SystemInfo;
using Tornetec.SetupGen.Logging;
using torneTec.SetupGen.Helpers;
using Console = System.Console;
using torneTec.SetupGen.Bootstrapper.InternalBSFunctions;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources;
using System.Globalization;

namespace torneTec.SetupGen.Bootstrapper.DataStores
{
	/// <summary>
	/// Various global helper functions which belong to the global data store
	/// of the bootstrapper.
	/// </summary>
	internal static class Helpers
	{
        #region Value and application state definitions

        /// <summary>
        /// Raw access-mask value equal to RegSAM.WOW64_64Key, kept as a plain int to match the int
        /// sam parameter of the RegOpenKeyEx import.
        /// </summary>
        private const int KEY_WOW64_64KEY = 0x0100;
        /// <summary>
        /// Raw KEY_READ mask, equal to RegSAM.Read. SetIsActionRequired passes it as the int sam
        /// argument of RegOpenKeyEx.
        /// </summary>
        private const int KEY_READ = 0x20019;

        #endregion Value and application state definitions

        #region Registry

        /// <summary>
        /// The RegistryHive values equal the predefined root key handles, so a hive can be passed
        /// directly as hKey. A return of 0 means success, and the handle in phkResult must be
        /// released with RegCloseKey. No CharSet is given, so the strings are marshalled as ANSI.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern int RegCreateKeyEx(RegistryHive hKey, string lpSubKey, int Reserved, string lpClass, RegOption dwOptions, RegSAM samDesired, RebootRequired.SECURITY_ATTRIBUTES lpSecurityAttributes, out UIntPtr phkResult, out RegResult lpdwDisposition);
        /// <summary>
        /// Dll Import of RegOpenKeyEx.
        /// Declaration for advapi32.dll
        /// </summary>
        [DllImport("advapi32.dll", CharSet=CharSet.Unicode)]
        private static extern int RegOpenKeyEx(RegistryHive hKey, string subKey, uint options, int sam, out UIntPtr phkResult);

        /// <summary>
        /// Dll Import of RegCloseKey.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegCloseKey(UIntPtr hKey);

        //*************************************************
        /// <summary>
        /// RegOptions Enumeration.
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/ms724844%28v=vs.85%29.aspx
        /// </summary>
        [Flags]
        public enum RegOption
        {
            /// <summary>
            /// REG_OPTION_NON_VOLATILE (0).
            /// This key is not volatile; this is the default. The information is stored in a file and is preserved when the system is restarted.
            /// The RegSaveKey function saves keys that are not volatile.
            /// </summary>
            NonVolatile = 0x0,
            /// <summary>
            /// REG_OPTION_VOLATILE (0x00000001).
            /// All keys created by the function are volatile.
            /// The information is stored in memory and is not preserved when the corresponding registry hive is unloaded.
            /// For HKEY_LOCAL_MACHINE, this occurs only when the system initiates a full shutdown.
            /// For registry keys loaded by the RegLoadKey function, this occurs when the corresponding RegUnLoadKey is performed.
            /// The RegSaveKey function does not save volatile keys.
            /// This flag is ignored for keys that already exist.
            /// </summary>
            Volatile = 0x00000001,
            /// <summary>
            /// REG_OPTION_CREATE_LINK (0x00000002)
            /// This key is a symbolic link. The target path is assigned to the L"SymbolicLinkValue" value of the key.
            /// The target path must be an absolute registry path.
            /// </summary>
            CreateLink = 0x00000002,
            /// <summary>
            /// REG_OPTION_BACKUP_RESTORE (0x00000004).
            /// If this flag is set, the function ignores the samDesired parameter and
            /// attempts to open the key with the access required to backup or restore the key.
            /// If the calling thread has the SE_BACKUP_NAME privilege enabled,
            /// the key is opened with the ACCESS_SYSTEM_SECURITY and KEY_READ access rights.
            /// If the calling thread has the SE_RESTORE_NAME privilege enabled,
            /// the key is opened with the ACCESS_SYSTEM_SECURITY and KEY_WRITE access rights.
            /// If both privileges are enabled, the key has the combined access rights for both privileges.
            /// For more information, see Running with Special Privileges (https://msdn.microsoft.com/en-us/library/windows/desktop/ms724944%28v=vs.85%29.aspx).
            /// </summary>
            BackupRestore = 0x00000004,
            /// <summary>
            /// REG_ OPTION_OPEN_LINK (0x00000008).
            /// Open the symbolic link registry key instead of the target registry key.
            /// </summary>
            OpenLink = 0x00000008
        }

        /// <summary>
        /// RegSAM Enumeration.
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/ms724884%28v=vs.85%29.aspx
        /// </summary>
        [Flags]
        public enum RegSAM
        {
            /// <summary>
            /// KEY_QUERY_VALUE (0x0001)
            /// Required to query the values of a registry key.
            /// </summary>
            QueryValue = 0x00000001,
            /// <summary>
            /// KEY_SET_VALUE (0x0002)
            /// Required to create, delete, or set a registry value.
            /// </summary>
            SetValue = 0x00000002,
            /// <summary>
            /// KEY_CREATE_SUB_KEY (0x0004)
            /// Required to create a subkey of a registry key.
            /// </summary>
            CreateSubKey = 0x00000004,
            /// <summary>
            /// KEY_ENUMERATE_SUB_KEYS (0x0008)
            /// Required to enumerate the subkeys of a registry key.
            /// </summary>
            EnumerateSubKeys = 0x00000008,
            /// <summary>
            /// KEY_NOTIFY (0x0010)
            /// Required to request change notifications for a registry key or for subkeys of a registry key.
            /// </summary>
            Notify = 0x00000010,
            /// <summary>
            /// KEY_CREATE_LINK (0x0020)
            /// Reserved for system use.
            /// </summary>
            CreateLink = 0x00000020,
            /// <summary>
            /// KEY_WOW64_32KEY (0x0200)
            /// Indicates that an application on 64-bit Windows should operate on the 32-bit registry view.
            /// For more information, see Accessing an Alternate Registry View (https://msdn.microsoft.com/en-us/library/windows/desktop/aa384129%28v=vs.85%29.aspx
            /// </summary>
            WOW64_32Key = 0x00000200,
            /// <summary>
            /// KEY_WOW64_64KEY (0x0100)
            /// Indicates that an application on 64-bit Windows should operate on the 64-bit registry view.
            /// For more information, see Accessing an Alternate Registry View (https://msdn.microsoft.com/en-us/library/windows/desktop/aa384129%28v=vs.85%29.aspx
            /// </summary>
            WOW64_64Key = 0x00000100,
            /// <summary>
            /// KEY_WOW64_RES (0x0300)
            /// Include this value in the desired access mask to use the other options of this parameter.
            /// </summary>
            WOW64_Res = 0x00000300,
            /// <summary>
            /// KEY_READ ((STANDARD_RIGHTS_READ | KEY_QUERY_VALUE | KEY_ENUMERATE_SUB_KEYS | KEY_NOTIFY) & (~ SYNCHRONIZE))
            /// Combines the STANDARD_RIGHTS_READ, KEY_QUERY_VALUE, KEY_ENUMERATE_SUB_KEYS, and KEY_NOTIFY values.
            /// </summary>
            Read = 0x00020019,
            /// <summary>
            /// KEY_WRITE ((STANDARD_RIGHTS_WRITE | KEY_SET_VALUE | KEY_CREATE_SUB_KEY) & (~SYNCHRONIZE))
            /// Combines the STANDARD_RIGHTS_WRITE, KEY_SET_VALUE, and KEY_CREATE_SUB_KEY access rights.
            /// </summary>
            Write = 0x00020006,
            /// <summary>
            /// KEY_EXECUTE ((KEY_READ) & (~SYNCHRONIZE))
            /// Permission for read access.
            /// </summary>
            Execute = 0x00020019,
            /// <summary>
            /// KEY_ALL_ACCESS ((STANDARD_RIGHTS_ALL | KEY_QUERY_VALUE | KEY_SET_VALUE | KEY_CREATE_SUB_KEY | KEY_ENUMERATE_SUB_KEYS | KEY_NOTIFY | KEY_CREATE_LINK) & (~SYNCHRONIZE))
            /// Combines the KEY_QUERY_VALUE, KEY_ENUMERATE_SUB_KEYS, KEY_NOTIFY, KEY_CREATE_SUB_KEY, KEY_CREATE_LINK, and KEY_SET_VALUE access rights, plus all the standard access rights except SYNCHRONIZE.
            /// </summary>
            AllAccess = 0x000f003f,
        } // end enum

        /// <summary>
        /// RegResult Enumeration.
        /// </summary>
        public enum RegResult
        {
            /// <summary>
            /// REG_CREATED_NEW_KEY
            /// The key did not exist and was created.
            ///</summary>
            CreatedNewKey = 0x00000001,
            /// <summary>
            /// REG_OPENED_EXISTING_KEY
            /// The key existed and was simply opened without being changed.
            ///</summary>
            OpenedExistingKey = 0x00000002
        } // end enum

        #endregion

        /// <summary>
        /// Folder that holds the log files of the current run. InitLogfile creates the main log
        /// here, CopyLogFiles copies every *.log file from it and then empties it, and
        /// ClearUpZipCache looks for an UnzippedKeys subfolder inside it.
        /// </summary>
        internal static string LoggingDirFullName
        {
            get;
            set;
        }

        /// <summary>
        /// Logs go to %TEMP%\torneTecInstaller first. There is no additional folder until one is
        /// set.
        /// </summary>
        static Helpers()
        {
            // An empty value means "no extra log target": CopyLogFiles skips the extra copy
            // whenever this is null, empty or whitespace.
            AdditionalLoggingDirFullName = string.Empty;
            // GetTempPath returns a folder with a trailing separator, and Combine appends the
            // fixed folder name. For example, "C:\Temp\" becomes "C:\Temp\" followed by that name.
            LoggingDirFullName = Path.Combine(Path.GetTempPath(), "torneTecInstaller");
        }

        /// <summary>
        /// Optional second destination for the logs. CopyLogFiles copies to it before copying to
        /// the per-product folder and before the originals are deleted.
        /// </summary>
        internal static string AdditionalLoggingDirFullName
        {
            get;
            set;
        }

        /// <summary>
        /// Turns text into a base64 string of its gzip-compressed bytes. The text is encoded
        /// through Parser.ToUnicodeByteArray and compressed into a MemoryStream, and the bytes are
        /// then base64-encoded. Expand reverses each step. Any failure is logged with its stack
        /// trace and rethrown to the caller.
        /// </summary>
        internal static string Compact(string source)
        {
            try
            {
                byte[] compressedString;
                using (MemoryStream stream = new MemoryStream())
                {
                    // leaveOpen is true so that disposing the GZipStream, which writes its final
                    // block and trailer, leaves the MemoryStream usable. ToArray is therefore
                    // called only after the inner using block ends; calling it earlier would miss
                    // the trailer.
                    using (GZipStream zip = new GZipStream(stream, CompressionMode.Compress, true))
                    {
                        byte[] data = torneTec.SetupGen.Helpers.Parser.Parser.ToUnicodeByteArray(source);
                        zip.Write(data, 0, data.Length);
                    }
                    compressedString = stream.ToArray();
                }
                // InsertLineBreaks splits the output into lines of 76 characters.
                // Convert.FromBase64String in Expand ignores this whitespace, so the round trip
                // still works.
                return Convert.ToBase64String(compressedString, Base64FormattingOptions.InsertLineBreaks);
            }
            catch (Exception exc)
            {
                Logger.Instance.LogErrorMessage("Can't compress the string. Exception: {0}.", exc.Message);
                Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(exc));
                throw;
            }
        }

        /// <summary>
        /// Reverses Compact: base64-decodes the input, gunzips it in 4096-byte reads into a growing
        /// array, and decodes the used part with Parser.FromUnicodeByteArray. Input that is not
        /// valid base64 or gzip throws, and the exception is logged and rethrown.
        /// </summary>
        internal static string Expand(string source)
        {   
            try
            {
                // Starts with 30 KB (30720 bytes). decompressedCnt counts how many of these bytes
                // hold real data.
                byte[] decompressedData = new byte[30 * 1024];
                int decompressedCnt = 0;

                using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(source), false))
                {
                    using (GZipStream zip = new GZipStream(stream, CompressionMode.Decompress))
                    {
                        for (;;)
                        {
                            // A fresh 4096-byte buffer is allocated for each read, so any bytes
                            // past readBytes are zeros and no data is left over from the previous
                            // read.
                            byte[] buffer = new byte[4096];
                            int readBytes = zip.Read(buffer, 0, buffer.Length);
                            // Read returns 0 only at the end of the compressed stream, which ends
                            // the loop.
                            if (0 == readBytes)
                            {
                                break;
                            }

                            // The check uses the full buffer length, because the whole buffer is
                            // copied below. Example: after seven full reads decompressedCnt is
                            // 28672, and 28672 + 4096 = 32768 exceeds 30720, so the array grows to
                            // 34816 before the copy.
                            if (decompressedCnt + buffer.Length > decompressedData.Length)
                            {
                                byte[] decompressedDataTemp = new byte[decompressedData.Length + buffer.Length];
                                decompressedData.CopyTo(decompressedDataTemp, 0);
                                decompressedData = decompressedDataTemp;
                            }

                            // Copies all 4096 bytes, but the counter advances only by readBytes.
                            // The zero padding after a short read is overwritten by the next read
                            // or ignored at decoding.
                            buffer.CopyTo(decompressedData, decompressedCnt);
                            decompressedCnt += readBytes;
                        }
                    }
            
                    // Only the first decompressedCnt bytes are decoded, so spare capacity at the
                    // end of the array never reaches the string.
                    return torneTec.SetupGen.Helpers.Parser.Parser.FromUnicodeByteArray(decompressedData, decompressedCnt);
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.LogErrorMessage("Can't expand the string. Exception: {0}.", exc.Message);
                Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(exc));
                throw;
            }

        }

        ///<summary>
        /// Gets the install ref count.
        ///</summary>
        internal static int GetInstallRefCount()
        {
            // Stays 0 when the CP_InstallRefCountPath property is empty, when the registry key is
            // missing, or when the value is absent.
            int refCount = 0;
            string refCountName = PropertyStore.GlobalProperties.GetProperty("CP_InstallRefCountPath");
            if (!string.IsNullOrEmpty(refCountName))
            {
                RegistryKey myRegKey = null;
                Logger.Instance.LogTraceMessage("refCountName from CustomProperty \"CP_InstallRefCountPath\" is: {0}", refCountName);
                // The property value is a subkey name under a fixed HKLM path, so each setup keeps
                // its own counter key.
                string hklmRefCountName = @"Software\torneTec\SetupRefCounts\" + refCountName;
                myRegKey = Registry.LocalMachine.OpenSubKey(hklmRefCountName, true);
                if (myRegKey != null)
                {
                    try
                    {
                        // GetValue returns the current refCount (0) when InstallRefCount is
                        // absent. A value that is not a DWORD makes the int cast throw, and the
                        // catch below handles that.
                        refCount = (int)myRegKey.GetValue("InstallRefCount", refCount);
                        Logger.Instance.LogTraceMessage("Current InstallRefCount is: {0}", refCount);
                    }
                    catch
                    {
                        Logger.Instance.LogErrorMessage("Error while reading InstallRefCount. Set counter to 1.");
                        // A counter that cannot be read is reported as 1 instead of 0.
                        refCount = 1;
                    }
                }
            }
            return refCount;
        }

        ///<summary>
        /// Gets the logging dir
        ///</summary>
        internal static string GetLoggingDir()
        {
            // Customer wants to separate the loggings by product instance
            string mainPCText = Globals.Properties.GetProperty("CLEANMAINPRODUCTCODE");
            // With no CLEANMAINPRODUCTCODE property, the product code is read from the
            // MainProductCode attribute of a SetupInfo.xml file.
            if (string.IsNullOrEmpty(mainPCText))
            {
                string setupInfoFile = string.Empty;
                // Any value of the --install option other than "false" takes SetupInfo.xml from
                // the --msisearchpath folder.
                if (CommandLineOptions.MsCmdLineArgs.CmdParams["--install"] != "false")
                {
                    setupInfoFile = Path.Combine(CommandLineOptions.MsCmdLineArgs.CmdParams["--msisearchpath"], "SetupInfo.xml");
                }
                else
                {
                    // Otherwise the copy next to the running bootstrapper is preferred, and the
                    // MSI search folder is used only when that file does not exist.
                    setupInfoFile = Path.Combine(Globals.Properties.GetProperty("RunningBootstrapperPath"), "SetupInfo.xml");
                    if (!File.Exists(setupInfoFile))
                    {
                        setupInfoFile = Path.Combine(CommandLineOptions.MsCmdLineArgs.CmdParams["--msisearchpath"],"SetupInfo.xml");
                    }
                }
                try
                {
                    // GetAttributeInfoFromXML returns an empty string for a missing file or
                    // attribute. Exceptions from building the path or reading the file are
                    // swallowed, so mainPCText keeps its previous value.
                    mainPCText = GetAttributeInfoFromXML(setupInfoFile, "MainProductCode");
                }
                catch (Exception )
                {
                }
				if (!string.IsNullOrEmpty(mainPCText))
				{
					// Braces are removed so the code can serve as a folder name. For example,
					// "{1234-ABCD}" becomes "1234-ABCD".
					mainPCText = mainPCText.Trim('{', '}');
                }
            }
            // Path.Combine skips empty segments. With no product code the result is the
            // CommonApplicationData folder plus the two fixed folder names, without a per-product
            // level.
            string logToDir = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "torneTec", mainPCText, "torneTecInstaller");  
            return logToDir;
        }

        ///<summary>
        /// Copy logfiles into logging directory
        ///</summary>
        internal static void CopyLogFiles()
        {
            // <AdditionalLoggingDirFullName>
            string additionalLogDirName = AdditionalLoggingDirFullName;

            // If the temporary log folder cannot even be described as a DirectoryInfo, nothing is
            // copied or deleted.
            DirectoryInfo working;
            try
            {
            	working = new DirectoryInfo(Helpers.LoggingDirFullName);
            }
            catch (Exception e)
            {
            	Console.WriteLine(e.Message);
            	return;
            }
            
        	// The optional extra copy runs first, while the source logs still exist; the
        	// per-product copy below deletes them afterwards.
        	if (!string.IsNullOrWhiteSpace(additionalLogDirName))
            {
                try
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(additionalLogDirName);
                    if (!dirInfo.Exists)
                    {
                        // Refresh updates the cached Exists state after Create. A failure here is
                        // only printed, and the copy loop still runs, with each file failing on
                        // its own.
                        dirInfo.Create();
                        dirInfo.Refresh();
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
                // Each of the three pauses in this method adds two seconds. With an extra log
                // folder set, the method waits six seconds in total before the deletes.
                System.Threading.Thread.Sleep(2000);
                // Guarantees a trailing separator on the target folder before it is handed to
                // CopyAppendLogfiles.
                additionalLogDirName = torneTec.SetupGen.Helpers.Filesystem.EndWithPathSeperator(additionalLogDirName);
                // <AdditionalLoggingDirFullName>
                foreach (FileInfo logFile in working.GetFiles("*.log"))
                {     
                    try
                    {
                        // Each file is handled in its own try, so one locked or failing log does
                        // not stop the others. Failures in this loop do not protect the source
                        // file from deletion later.
                        Helpers.CopyAppendLogfiles(logFile, additionalLogDirName);
                    }
                    catch (Exception e)
                    {
                    	Console.WriteLine(e.Message);
                    }
                }   
            }

            // <logs to temp: always>
            string logDir = Helpers.GetLoggingDir();
            // GetLoggingDir always combines fixed non-empty folder names, so this block runs
            // whenever GetLoggingDir returns a value.
            if (!string.IsNullOrWhiteSpace(logDir))
            {
                try
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(logDir);
                    if (!dirInfo.Exists)
                    {
                        dirInfo.Create();
                        dirInfo.Refresh();
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
				System.Threading.Thread.Sleep(2000);
                logDir = torneTec.SetupGen.Helpers.Filesystem.EndWithPathSeperator(logDir);
                try
                {
                    // Records the names of logs whose copy to the per-product folder failed, so
                    // the deletion below keeps them in the temporary folder.
                    var failedLogFiles = new List<string>();
                    foreach (FileInfo logFile in working.GetFiles("*.log"))  
                    {   
                        try
                        {
                            Helpers.CopyAppendLogfiles(logFile, logDir);
                        }
                        catch (Exception e)
                        {
                        	Console.WriteLine(e.Message);
                            failedLogFiles.Add(logFile.Name);
                        }
                    }
                    // Files are deleted only after both copies, and a file whose copy to the
                    // logging folder failed stays. An error in this block stops the cleanup quietly.
                    System.Threading.Thread.Sleep(2000);
                    // Names are matched exactly with List.Contains. A log that reached the
                    // per-product folder is deleted even if its copy to the extra folder failed.
                    foreach (FileInfo logFile in working.GetFiles("*.log").Where(f => !failedLogFiles.Contains(f.Name)))
                    {
                        // Clears the read-only attribute first, because FileInfo.Delete throws on
                        // read-only files.
                        logFile.IsReadOnly = false;
                        logFile.Delete();
                    }
                    working.Refresh();
                    // Only files directly in the folder are counted. If a subfolder remains, the
                    // non-recursive Delete throws, the empty catch absorbs it and the folder
                    // stays.
                    FileInfo[] restFiles = working.GetFiles("*.*");
                    if (restFiles.Length == 0)
                    {
                        working.Delete();
                    }
                }
                catch (Exception )
                {
                }
                // </logs to temp: always>
            }
        }

        /// <summary>
        /// Copy a specified logfile into an existing logfile or copy it if target logfile not exists
        /// </summary>
        /// <param name="sourceFile">File to copy (into).</param>
        /// <param name="targetDir">Directory where the file </param>
        internal static void CopyAppendLogfiles(FileInfo sourceFile, string targetDir)
        {
        	// The target file has the same name as the source inside targetDir. This decides
        	// between a plain copy and an append.
        	FileInfo targetFile = new FileInfo(Path.Combine(targetDir, sourceFile.Name));
            if (!targetFile.Exists)
            {
		        // With no existing target, the log is copied byte for byte, so its original
		        // encoding and byte order mark are kept.
		        sourceFile.CopyTo(Path.Combine(targetDir, sourceFile.Name), true);
            	return;
            }
        	
        	// The source's detected encoding is also used for writing, so the appended text
        	// matches the source encoding rather than a default.
        	Encoding encoding = Helpers.GetEncoding(sourceFile.FullName);    
            // The reader detects the encoding from a byte order mark and loads the whole log into
            // memory at once.
            using (StreamReader sourceReader = new StreamReader(File.OpenRead(sourceFile.FullName), true))
            {
                  string txt = sourceReader.ReadToEnd();
                  // Opens the target in append mode. StreamWriter writes a byte order mark only at
                  // position 0, so no mark is inserted into the middle of an existing file.
                  using (StreamWriter targetWriter = new StreamWriter(targetFile.FullName, true, encoding))
                  {
                      // The three banner lines separate each appended run from the previous
                      // content in the target log.
                      targetWriter.WriteLine("=============================================================");
                      targetWriter.WriteLine("========================== new log ==========================");
                      targetWriter.WriteLine("=============================================================");
                      targetWriter.WriteLine(txt);
                      targetWriter.Close();
                  }
            }       	
        }

        /// <summary>
        /// Copies all files from a specified directory to a unique directory in the user's temp directory
        /// </summary>
        /// <param name="sourceDirName">The fully qualified path to copy from.</param>
        /// <returns>The fully qualified path containing the copied files or
        /// null if copying failed.</returns>
        internal static string CopyDirToTemp(string sourceDirName)
        {

                // The trace is written before the argument check, so an empty name is still
                // logged.
                Logger.Instance.LogTraceMessage("Prepare copying directory \"{0}\" to %temp%.", sourceDirName);
            if (string.IsNullOrEmpty(sourceDirName))
            {
                // A null or empty source folder is rejected at once; every later failure is also
                // reported as an exception.
                throw new ArgumentNullException("dirToCopy", "dirToCopy must not be null or empty.");
            }

            // Get source directory info
            DirectoryInfo sourceDirInfo;
            try
            {
                sourceDirInfo = new DirectoryInfo(sourceDirName);
            }
            catch (Exception exc)
            {
                // Every failure in this method sets PreMsiErrorLevel_3 to -100 before logging and
                // rethrowing, so the caller's error state records it as well as the exception.
                ErrorStates.ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage("Can't get info of directory \"{0}\". Exception: \"{1}\".", sourceDirName, exc.Message);
                Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(exc));
                throw;
            }

            if (!sourceDirInfo.Exists)
            {
                // Directory not found
                ErrorStates.ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage("Source directory \"" + sourceDirName + "\" does not exist.");
                throw new InvalidOperationException("Source directory \"" + sourceDirName + "\" does not exist.");
            }

            // Create a unique dir
            FileInfo uniqueFileInfo;
            try
            {
                // CreateUniqueFileName is called with null, a fixed prefix and a "dir" extension.
                // Only the FullName of the result is used, as the name of the new directory.
                uniqueFileInfo = torneTec.SetupGen.Helpers.Filesystem.CreateUniqueFileName(null, "dSPACEtemp", "dir");
            }
            catch (Exception exc)
            {
                Logger.Instance.LogErrorMessage("Can't get unique temporary directory name. Exception: \"" + exc.Message + "\".");
                Logger.Instance.LogErrorMessage("Stack trace: " + Logger.Instance.GetFullStackTrace(exc));
                throw;
            }
            string uniqueDirName = uniqueFileInfo.FullName;
            DirectoryInfo destDirInfo, destDir;

            try
            {
                destDirInfo = new DirectoryInfo(uniqueDirName);
                // An existing folder with the generated name is treated as an error. The exception
                // thrown here is caught just below, logged a second time and rethrown.
                if (destDirInfo.Exists)
                {
                    // Should never happen
                    ErrorStates.ErrorState.PreMsiErrorLevel_3 = -100;
                    Logger.Instance.LogErrorMessage("Temporary destination directory \"" + uniqueDirName +
                                     "\" already exists.");
                    throw new InvalidOperationException("Temporary destination directory \"" + uniqueDirName +
                                                        "\" already exists.");
                }

                Logger.Instance.LogTraceMessage("Creating new destination directory \""
                                     + uniqueDirName + "\".");
                destDirInfo.Create();
                // A new DirectoryInfo is taken because destDirInfo cached its state before Create.
                // The fresh instance reports whether the folder now exists.
                destDir = new DirectoryInfo(uniqueDirName);
            }
            catch (Exception exc)
            {
                Logger.Instance.LogErrorMessage("Can't create unique temporary directory. Exception: \"" + exc.Message + "\".");
                Logger.Instance.LogErrorMessage("Stack trace: " + Logger.Instance.GetFullStackTrace(exc));
                throw;
            }

            // A failed creation only sets the error level and logs it. The copy loop below then
            // fails on its first file and throws.
            if (!destDir.Exists)
            {
                ErrorStates.ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage("Failed to create the temporary directory \""
                                     + destDir.FullName + "\".");
            }
            else
            {
                Logger.Instance.LogTraceMessage("Created the temporary directory \""
                                     + destDir.FullName + "\".");
            }

            // Copy files
            uint cntrCopiedFiles = 0;
            try
            {
                // Only files directly in the source folder are copied, not subfolders. CopyTo
                // without overwrite, and the first failing file, end the loop and leave a partly
                // filled folder.
                foreach (FileInfo fileToCopy in sourceDirInfo.GetFiles())
                {
                    string targetFilepath =
                        Path.Combine(destDir.FullName, fileToCopy.Name);
                    Logger.Instance.LogTraceMessage("Copy file \"" + fileToCopy.FullName + "\" to \"" +
                                         targetFilepath + "\".");
                    fileToCopy.CopyTo(targetFilepath);
                    cntrCopiedFiles++;
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.LogErrorMessage("Error copying the source files to the temporary directory. Exception: \"{0}\".",
                                exc.Message);
                Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(exc));
                throw;
            }

            Logger.Instance.LogTraceMessage("Copied {0} files to the temporary directory \"{1}\".",
                             cntrCopiedFiles, destDirInfo.FullName);

            // Returns the full path of the new folder, without a trailing separator. Callers
            // receive the copy location here, and errors above reach them as exceptions.
            return uniqueDirName;
        }

        #region PathHandling

        /// <summary>
        /// Flags for the path validation.
        /// </summary>
        [Flags]
        internal enum PathCheckFlags
        {
            /// <summary>
            /// ValidateDestinationPath expands the flags so that CHECK_ALLRULES adds the other
            /// three, and CHECK_ONLYLOCALDRIVES or CHECK_READWRITEACESS add CHECK_INVALIDPATH.
            /// After expansion every non-zero value includes CHECK_INVALIDPATH.
            /// </summary>
            CHECK_INVALIDPATH = 1,
            CHECK_ONLYLOCALDRIVES = 2,
            CHECK_READWRITEACESS = 4,
            /// <summary>
            /// Besides turning on the other checks, this bit enables the rule set of its own:
            /// minimum length 4, no double spaces, no leading or trailing dots, no Windows folder,
            /// a matching Program Files folder, a fixed drive and no user or system special
            /// folders.
            /// </summary>
            CHECK_ALLRULES = 8,
        }

        /// <summary>
        /// Flags for the installation directory rule validation.
        /// </summary>
        [Flags]
        internal enum PathCheckRulesFlags
        {
            /// <summary>
            /// Bits for ValidateInstallationDirRules. Each bit enables one rule whose limits come
            /// from SetupInfo.xml: the maximum length, the forbidden folder names and the allowed
            /// characters.
            /// </summary>
            CHECK_PATHLENGTH = 1,
            CHECK_UNSUPPORTED_WORDS = 2,
            CHECK_UNSUPPORTED_CHARS = 4,
        }

		/// <summary>
        /// Transform the given myPath (if necessary), to make sure that longer Pathes (longer than MAX_PATH) can be handled correctly
        /// and formats the new path string in a windows compatible format.
        /// Only valid (validated, see ValidateDestinationPath) paths shall be transformed.
        /// </summary>
        /// <remarks>
        /// ATTENTION: This function is intended specifically to use with the BootStrapper \ MaIdUI, where we only have Backslashes
		///	in Pathes. For npath based Functions use torneTec.SetupGen.Helpers.Filesystem.TransformPathString
        /// </remarks>
        /// <param name="myPath">The path that represents the folder which should be checked for length</param>
        /// <returns>The transformed path (or the origing myPath, if transformation fails) or string.Empty if the passed myPath is empty or null</returns>
        internal static string TransformPathStringBootStrapper(string myPath)
        {
            // The input is the default result, so any case not transformed below returns the path
            // unchanged.
            string transformedPath = myPath;
            try
            {
                if (!string.IsNullOrEmpty(myPath))
                {
                    // Only paths that pass the basic check and begin with a drive letter and ":\"
                    // are transformed. For example, "D:\Tools" qualifies, while
                    // "\\server\share\Tools" is returned as given.
                    if (Helpers.ValidateDestinationPath(myPath, Helpers.PathCheckFlags.CHECK_INVALIDPATH) == 0 &&
                        myPath.Length > 2 && myPath[1] == ':' && myPath[2] == '\\')
                    {
                        string transformResult = torneTec.SetupGen.Helpers.Filesystem.TransformPathString(myPath);
                        // An empty transform result is ignored, and the original path is kept.
                        if (!string.IsNullOrEmpty(transformResult))
                        {
                            transformedPath = transformResult;
                        }
                    }
                }
                else
                {
                    // Null and empty input both give string.Empty, so callers never receive null
                    // from this method.
                    transformedPath = string.Empty;
                }
            }
            catch (Exception)
            {
                // Any exception from the validation or the transform falls back to the original
                // path, and only a trace entry records it.
                transformedPath = myPath;
                Logger.Instance.LogTraceMessage("Could not transform path string.");
            }
            return transformedPath;
        }

        /// <summary>
        /// Validate a given LogFilePath
        /// </summary>
        /// <param name="path">The Path to check</param>
        /// <param name="flags">CheckFlags</param>
        /// <returns>
        /// 0:  valid Path (no issues detected)
        /// 1:  invalid (general Path validation)
        /// 2:  unsupported PathString (CHECK_ALLRULES)
        /// 3:  unsupported Path (CHECK_ALLRULES)
        /// 4:  no Write access on the given path (CHECK_READWRITEACESS)
        /// </returns>
        internal static int ValidateLogFilePath (string path ,PathCheckFlags flags)
        {
            // Applies exactly the destination path rules, so a log path gets the same result codes
            // and flag handling.
            return ValidateDestinationPath(path, flags);
        }

        /// <summary> 
        /// Validate a given ConfigFilePath
        /// </summary>
        /// <param name="path">The Path to check</param>
        /// <param name="flags">CheckFlags</param>
        /// <returns>
        /// 0:  valid Path (no issues detected)
        /// 1:  invalid (general Path validation)
        /// 2:  unsupported PathString (CHECK_ALLRULES)
        /// 3:  unsupported Path (CHECK_ALLRULES)
        /// 4:  no Write access on the given path (CHECK_READWRITEACESS)
        /// </returns>
        internal static int ValidateConfigFilePath (string path ,PathCheckFlags flags)
        {
            // Applies the same rules as ValidateDestinationPath, with no extra checks for config
            // paths.
            return ValidateDestinationPath(path, flags);
        }

        /// <summary>
        /// Validate a given DestinationPath
        /// </summary>
        /// <param name="path">The Path to check</param>
        /// <param name="flags">One or more CheckFlags</param>
        /// <returns>
        /// 0:  valid Path (no issues detected)
        /// 1:  invalid (general Path validation)
        /// 2:  unsupported PathString (CHECK_ALLRULES)
        /// 3:  unsupported Path (CHECK_ALLRULES)
        /// 4:  no Write access on the given path (CHECK_READWRITEACESS)
        /// </returns>
        internal static int ValidateDestinationPath(string path, PathCheckFlags flags)
        {
            // The checks run in a fixed order, and the first failing one returns its code at once.
            // ret is never changed, so reaching the end always returns 0.
            Logger.Instance.LogTraceMessage("Validating path: \"{0}\"", path);
            int ret = 0;

            // Example: flags = CHECK_READWRITEACESS (4) becomes 5, which adds the basic path
            // checks. With flags 0 no check runs and 0 is returned for any path.
            if ((flags & PathCheckFlags.CHECK_ALLRULES) == PathCheckFlags.CHECK_ALLRULES)
            {
                flags = flags | PathCheckFlags.CHECK_INVALIDPATH;
                flags = flags | PathCheckFlags.CHECK_ONLYLOCALDRIVES;
                flags = flags | PathCheckFlags.CHECK_READWRITEACESS;
            }
            else if ((flags & PathCheckFlags.CHECK_ONLYLOCALDRIVES) == PathCheckFlags.CHECK_ONLYLOCALDRIVES)
            {
                flags = flags | PathCheckFlags.CHECK_INVALIDPATH;
            }
            else if ((flags & PathCheckFlags.CHECK_READWRITEACESS) == PathCheckFlags.CHECK_READWRITEACESS)
            {
                flags = flags | PathCheckFlags.CHECK_INVALIDPATH;
            }
            else if ((flags & PathCheckFlags.CHECK_ONLYLOCALDRIVES) == PathCheckFlags.CHECK_ONLYLOCALDRIVES)
            {
                flags = flags | PathCheckFlags.CHECK_INVALIDPATH;
            }
            
            // The empty check comes before any use of path.Length, so a null or empty path returns
            // 1 instead of throwing.
            if ((flags & PathCheckFlags.CHECK_INVALIDPATH) == PathCheckFlags.CHECK_INVALIDPATH && String.IsNullOrEmpty(path))
            {
                Logger.Instance.LogWarningMessage("Path is empty!");
                return 1;
            }

            if ((flags & PathCheckFlags.CHECK_INVALIDPATH) == PathCheckFlags.CHECK_INVALIDPATH)
            {
                // Allows 3 to 256 characters. "C:\" has length 3 and passes this basic check.
                if (path.Length < 3 || path.Length > 256)
                {
                    Logger.Instance.LogWarningMessage("Invalid path length {0}!", path.Length);
                    return 1;
                }
            }
            // No root path allowed in case of PathCheckFlags.CHECK_ALLRULES
            if ((flags & PathCheckFlags.CHECK_ALLRULES) == PathCheckFlags.CHECK_ALLRULES)
            {
                // CHECK_ALLRULES raises the minimum to 4, which rejects a bare drive root such as
                // "C:\".
                if (path.Length < 4 || path.Length > 256)
                {
                    Logger.Instance.LogWarningMessage("Invalid path length {0}!", path.Length);
                    return 1;
                }
            }


            // The path must start with one word character and a colon, or with a backslash. \w
            // also matches digits and "_", so "1:\x" passes here; the local-drive rule below
            // requires a letter.
            if ((flags & PathCheckFlags.CHECK_INVALIDPATH) == PathCheckFlags.CHECK_INVALIDPATH && !Regex.Match(path, @"^(?:[\w]\:|\\)", RegexOptions.IgnoreCase).Success)
            {
                Logger.Instance.LogWarningMessage("Must begin with drive or server name!");
                return 1;
            }

            if ((flags & PathCheckFlags.CHECK_INVALIDPATH) == PathCheckFlags.CHECK_INVALIDPATH)
            {
                // A space at either end of the whole path fails the basic check. Spaces inside
                // folder names are handled by the local-drive and double-space rules.
                if (path.EndsWith(" ") || path.StartsWith(" "))
                {
                    Logger.Instance.LogWarningMessage("Leading / trailing spaces found in path name!");
                    return 1;
                }
            }

            if ((flags & PathCheckFlags.CHECK_INVALIDPATH) == PathCheckFlags.CHECK_INVALIDPATH)
            {
                try
                {
                    // The constructor only validates the string and does not touch the disk. Any
                    // exception it throws is mapped to 1, with its message in the log.
                    DirectoryInfo dirInfo = new DirectoryInfo(path);
                }
                catch (Exception exc)
                {
                    Logger.Instance.LogWarningMessage("Invalid path! Reason: \"{0}\": <{1}>", exc.Message, path);
                    return 1;
                }
            }

            if ((flags & PathCheckFlags.CHECK_ONLYLOCALDRIVES) == PathCheckFlags.CHECK_ONLYLOCALDRIVES)
            {
                // Local drive paths must start with an ASCII letter; UNC paths starting with a
                // backslash fail here.
                if (!Regex.Match(path.Substring(0, 1), @"[A-Za-z]", RegexOptions.IgnoreCase).Success)
                {
                    Logger.Instance.LogWarningMessage("first character must be a letter!");
                    return 1;
                }

                // The length is already at least 3 here, so both Substring calls are within range.
                // For example, "C:\x" passes, while "C:x" or "C:/x" returns 1.
                if ((path.Substring(1, 1) != ":") || (path.Substring(2, 1) != "\\"))
                {
                    Logger.Instance.LogWarningMessage("2nd or 3rd character are wrong!");
                    return 1;
                }
                else if (path.Contains(@"\\") || path.Contains(@"\ ") || path.Contains(@" \"))
                {
                    Logger.Instance.LogWarningMessage("Double backslashes or leading / trailing spaces found in Folder name(s)!");
                    return 1;
                }
            }


            if ((flags & PathCheckFlags.CHECK_INVALIDPATH) == PathCheckFlags.CHECK_INVALIDPATH)
            {
                // Any character from the framework's invalid-path list gives 2, the "unsupported
                // path string" code, rather than 1.
                foreach (char invalidChar in System.IO.Path.GetInvalidPathChars())
                {
                    if (path.Contains(invalidChar.ToString()))
                    {
                        Logger.Instance.LogWarningMessage("Invalid path characters found in path name!");
                        return 2;
                    }
                }

                // This fixed list also rejects "/" and the wildcard, pipe, quote, angle-bracket,
                // tab, newline and NUL characters, whatever GetInvalidPathChars contains on the
                // running framework.
                if (path.Contains(@"/") || path.Contains(@"*") || path.Contains(@"?") || path.Contains(@"<") ||
                    path.Contains(@">") || path.Contains(@"|") || path.Contains(@"""") || path.Contains("\t") ||
                    path.Contains("\n") || path.Contains("\0"))
                {
                    Logger.Instance.LogWarningMessage("Invalid path characters found in path name!");
                    return 2;
                }
            }

            if ((flags & PathCheckFlags.CHECK_ALLRULES) == PathCheckFlags.CHECK_ALLRULES)
            {
                // Two spaces in a row anywhere in the path give 2 under the full rule set.
                if (path.Contains(@"  "))
                {
                    Logger.Instance.LogWarningMessage("double spaces \"  \" found in path name!");
                    return 2;
                }
            }

            if ((flags & PathCheckFlags.CHECK_ALLRULES) == PathCheckFlags.CHECK_ALLRULES && ret == 0)
            {
                // Catches a dot at the start or end of any folder name. For example, "C:\Tools.\x"
                // and "C:\.cfg" fail, while "C:\v1.2\x" passes.
                if (
                    path.Contains(@"\.") ||
                    path.Contains(@".\") ||
                    path.EndsWith(".") ||
                    path.StartsWith(".")
                    )
                {
                    Logger.Instance.LogWarningMessage("Unsupported leading / trailing dots \".\" found in folder name(s)!");
                    return 3;
                }
            }

            if ((flags & PathCheckFlags.CHECK_ALLRULES) == PathCheckFlags.CHECK_ALLRULES && ret == 0)
            {
                // Both sides end with a separator, so "C:\Windows2" (checked as "C:\Windows2\") is
                // not mistaken for a folder inside "C:\Windows\". The compare ignores case.
                string windir =
                    Filesystem.EndWithPathSeperator(Environment.GetEnvironmentVariable("windir"));
                string checkpath = Filesystem.EndWithPathSeperator(path);
                if (!string.IsNullOrEmpty(windir) &&
                    checkpath.StartsWith(windir, StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Instance.LogWarningMessage("System directory is not supported");
                    return 3;
                }
            }

            if ((flags & PathCheckFlags.CHECK_ALLRULES) == PathCheckFlags.CHECK_ALLRULES && ret == 0)
            {
                // Rejects, with code 3, a Program Files folder that does not match the MSI's
                // platform.
                if (ValidateProgramFilesPath(path) == false)
                {
                    Logger.Instance.LogWarningMessage("Unsupported directory for this msi-bit size!");
                    return 3;
                }
            }

            if ((flags & PathCheckFlags.CHECK_ALLRULES) == PathCheckFlags.CHECK_ALLRULES && ret == 0)
            {
                //
                // Determine fixed drives as seen in:
                // http://msdn.microsoft.com/en-us/library/windows/desktop/aa364939(v=vs.85).aspx
                //
                string[] stringArrayOfDrives = Directory.GetLogicalDrives();
                bool found = false;
                foreach (string strDrive in stringArrayOfDrives)
                {
                    DriveInfo dInfo = new DriveInfo(strDrive);
                    if(dInfo.DriveType == DriveType.Fixed &&
                       dInfo.DriveType != DriveType.CDRom &&
                       dInfo.DriveType != DriveType.Network &&
                       dInfo.DriveType != DriveType.Unknown)
                    {
                        // Don't allow paths on removeable drives
                        if (dInfo.DriveType != DriveType.Removable &&
                            path.ToUpper().StartsWith(dInfo.ToString().ToUpper()))
                        {
                            try
                            {
                                // The drive root must exist, which excludes fixed drives that are
                                // listed but not ready. Exceptions simply leave found false for
                                // that drive.
                                DirectoryInfo dirInfo = new DirectoryInfo(dInfo.ToString());
                                if (dirInfo.Exists)
                                {
                                    found = true;
                                    break;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }

                string desiredPath = String.Empty;

                if (found == true)
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(path);
                    // The root gets a trailing separator so that the Recycler/Recycled names are
                    // checked directly below it. The compare is a case-insensitive prefix match,
                    // so "D:\RECYCLER\x" is rejected.
                    string root = Filesystem.EndWithPathSeperator(dirInfo.Root.ToString());
                    // Find the unsupported folders
                    if (!string.IsNullOrEmpty(root))
                    {
                        if (path.StartsWith(root + "Recycler", StringComparison.OrdinalIgnoreCase) ||
                            path.StartsWith(root + "Recycled", StringComparison.OrdinalIgnoreCase))
                        {
                            found = false;
                            Logger.Instance.LogWarningMessage("Path \"{0}\" is not allowed: Recycle Bin", desiredPath);
                        }
                    }
                }

                if (found == true)
                {
                    // Each special-folder rule is a case-insensitive prefix test, and all are
                    // skipped once found is false. A plain prefix also matches a sibling whose
                    // name extends the folder's name, such as "C:\Users\ab" against "C:\Users\a".
                    desiredPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                    if (!string.IsNullOrEmpty(desiredPath) &&
                        path.StartsWith(desiredPath, StringComparison.OrdinalIgnoreCase))
                    {
                        found = false;
                        Logger.Instance.LogWarningMessage("Path \"{0}\" is not allowed:  Profile directory", desiredPath);
                    }
                }

                if (found == true)
                {
                    desiredPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    if (!string.IsNullOrEmpty(desiredPath) &&
                        path.StartsWith(desiredPath, StringComparison.OrdinalIgnoreCase))
                    {
                        found = false;
                        Logger.Instance.LogWarningMessage("Path \"{0}\" is not allowed: App data directory", desiredPath);
                    }
                }

                if (found == true)
                {
                    desiredPath = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
                    if (!string.IsNullOrEmpty(desiredPath) &&
                        path.StartsWith(desiredPath, StringComparison.OrdinalIgnoreCase))
                    {
                        found = false;
                        Logger.Instance.LogWarningMessage("Path \"{0}\" is not allowed: Startup directory", desiredPath);
                    }
                }

                if (found == true)
                {
                    desiredPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    if (!string.IsNullOrEmpty(desiredPath) &&
                        path.StartsWith(desiredPath, StringComparison.OrdinalIgnoreCase))
                    {
                        found = false;
                        Logger.Instance.LogWarningMessage("Path \"{0}\" is not allowed: Documents folder", desiredPath);
                    }
                }

                if (found == true)
                {
                    desiredPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    if (!string.IsNullOrEmpty(desiredPath))
                    {
                        // On this OS only the first two segments of CommonApplicationData are
                        // compared. For example, "C:\Documents and Settings\All Users\Application
                        // Data" becomes "C:\Documents and Settings\", which rejects every path
                        // under that folder.
                        if (OsInfo.GetOSString().Equals("WindowsXP", StringComparison.OrdinalIgnoreCase))
                        {
                            desiredPath.TrimEnd('\\');
                            string[] desTemp = desiredPath.Split('\\');
                            desiredPath = desTemp[0] + @"\" + desTemp[1] + @"\";

                            if (path.StartsWith(desiredPath, StringComparison.OrdinalIgnoreCase))
                            {
                                found = false;
                                Logger.Instance.LogWarningMessage("Path \"{0}\" is not allowed: Application Data and subdfolders", desiredPath);
                            }
                        }
                        else
                        {
                            // On other systems the full CommonApplicationData path is the
                            // forbidden prefix, for example everything under "C:\ProgramData".
                            if (path.StartsWith(desiredPath, StringComparison.OrdinalIgnoreCase))
                            {
                                found = false;
                                Logger.Instance.LogWarningMessage("Path \"{0}\" is not allowed: Application Data and subdfolders", desiredPath);
                            }
                        }
                    }
                }

                if (found == true)
                {
                    desiredPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    if (!string.IsNullOrEmpty(desiredPath) &&
                        path.StartsWith(desiredPath, StringComparison.OrdinalIgnoreCase))
                    {
                        found = false;
                        Logger.Instance.LogWarningMessage("Path \"{0}\" is not allowed: Desktop folder", desiredPath);
                    }
                }

                if (found == true)
                {
                    desiredPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    if (!string.IsNullOrEmpty(desiredPath) &&
                        path.StartsWith(desiredPath, StringComparison.OrdinalIgnoreCase))
                    {
                        found = false;
                        Logger.Instance.LogWarningMessage("Path \"{0}\" is not allowed: Desktop folder", desiredPath);
                    }
                }

                if (found == true)
                {
                    // DesktopDirectory is the physical folder that stores the desktop items; paths
                    // inside it are rejected like the Desktop folder.
                    desiredPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                    if (!string.IsNullOrEmpty(desiredPath) &&
                        path.StartsWith(desiredPath, StringComparison.OrdinalIgnoreCase))
                    {
                        found = false;
                        Logger.Instance.LogWarningMessage("Path \"{0}\" is not allowed: Desktop", desiredPath);
                    }
                }

                // found is false either when no ready fixed drive matched or when one of the
                // excluded folders matched; both give code 3.
                if (!found)
                {
                    // If here we have an unsupported directory (or drive type).
                    Logger.Instance.LogWarningMessage("Unsupported directory or drive type!");
                    return 3;
                }
            }

            // Checks the drive first and then a real write, into the folder itself or its parent.
            // Every failure returns 1 or 4.
            if ((flags & PathCheckFlags.CHECK_READWRITEACESS) == PathCheckFlags.CHECK_READWRITEACESS && ret == 0)
            {
                DirectoryInfo dirInfo;
                try
                {
                    dirInfo = new DirectoryInfo(path);
                }
                catch (Exception exc)
                {
                    Logger.Instance.LogWarningMessage("Cannot retrieve path information. Reason:");
                    Logger.Instance.LogWarningMessage("{0}", exc.Message);
                    return 1;
                }

                try
                {
                    DirectoryInfo dirInfoDrive;

                    // Check for UNC-Path.
                    // In UNC-Path it is not allowed to use DirectoryInfo.Root, because
                    // this will only return "\\".
                    if (path.Substring(1, 1) == ":" && path.Substring(2, 1) == "\\")
                    {
                        // In this case, don't use GetDirectoryRoot() function, since it is
                        // not guaranteed that the result stays surely the same.
                        // From DirectoryInfo Class (http://msdn.microsoft.com/en-us/library/system.io.directoryinfo.root.aspx):
                        // The value of Root might be different from the value returned 
                        // for the Parent property for either of two reasons. First, 
                        // if the value of the currently instantiated DirectoryInfo 
                        // object refers to the root directory, Parent is null, whereas 
                        // Root returns the current instance. Second, if the value of 
                        // the currently instantiated DirectoryInfo object refers to a 
                        // directory that resides directly off the root directory, 
                        // Parent returns the root instance, whereas Root returns a new 
                        // DirectoryInfo instance. Although the two instances are equal, 
                        // they are not the same instance (that is, they do not have the 
                        // same identity).
                        dirInfoDrive = new DirectoryInfo(dirInfo.ToString().Substring(0, 3));
                    }
                    else
                    {
                        dirInfoDrive = dirInfo.Root;
                    }

                    Logger.Instance.LogTraceMessage("Check drive: \"{0}\"", dirInfoDrive.ToString());
                    // A drive root that does not exist, such as an unmapped letter, gives 1.
                    if (!dirInfoDrive.Exists)
                    {
                        Logger.Instance.LogWarningMessage("Drive not found: \"{0}\"", dirInfoDrive.ToString());
                        return 1;
                    }
                }
                catch (Exception exc)
                {
                    Logger.Instance.LogWarningMessage("Cannot retrieve path root information. Reason:");
                    Logger.Instance.LogWarningMessage("{0}", exc.Message);
                    return 1;
                }

                if (dirInfo.Exists)
                // Target directory exists already
                {
                    // Validate Write access
                    try
                    {
                        // GetAccessControl throws if the folder's security cannot be read. A real
                        // file is then created, closed and deleted, and any failure in this
                        // sequence returns 4.
                        Directory.GetAccessControl(dirInfo.FullName);
                        FileInfo printTestDocument = new FileInfo(Path.Combine(dirInfo.ToString(), "torneTecBootStrapperTestDir.txt"));
                        printTestDocument.Create().Dispose();
                        printTestDocument.Refresh();
                        printTestDocument.Delete();
                    }
                    catch (Exception exc)
                    {
                        Logger.Instance.LogWarningMessage("No Write access to: \"{0}\"", dirInfo.ToString());
                        Logger.Instance.LogWarningMessage("Reason: {0}", exc.Message);
                        return 4;
                    }
                }
                else // directory not exists, validate the user has write access to the upper directory
                {
                    // For a folder that does not exist yet, write access is tested on its direct
                    // parent. If that parent does not exist either, no test runs and 0 is
                    // returned.
                    var parentDirectory = dirInfo.Parent;
                    if (parentDirectory != null)
                    {
                        if (parentDirectory.Exists)
                        {
                            try
                            {
                                Directory.GetAccessControl(parentDirectory.FullName);
                                var testFile = new FileInfo(Path.Combine(parentDirectory.FullName, @"torneTecBootStrapperTestDir.txt"));
                                testFile.Create().Dispose();
                                testFile.Refresh();
                                testFile.Delete();
                            }
                            catch (Exception exc)
                            {
                                Logger.Instance.LogWarningMessage("No Write access to: \"{0}\"", parentDirectory.ToString());
                                Logger.Instance.LogWarningMessage("Reason: {0}", exc.Message);
                                return 4;
                            }
                        }

                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns false when the path lies in the Program Files folder of the other bitness. The
        /// rule applies only when OSBitSize is "64"; otherwise the result is true.
        /// </summary>
        internal static bool ValidateProgramFilesPath(string path)
        {
            bool ret = true;

            if (Globals.Properties.GetProperty("OSBitSize").Equals("64", StringComparison.OrdinalIgnoreCase))
            {
                // In a 32-bit process on 64-bit Windows, SpecialFolder.ProgramFiles gives the x86
                // folder, while ProgramW6432 always names the 64-bit folder. Both get a trailing
                // separator, so "Program Files (x86)" is not matched by "Program Files\".
                string programFilesA = Filesystem.EndWithPathSeperator(Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles));
                string programFilesB = Filesystem.EndWithPathSeperator(Environment.GetEnvironmentVariable("ProgramW6432"));

                string msiPlatForm = Globals.Properties.GetProperty("MsiPlatform");
                if (string.IsNullOrEmpty(msiPlatForm))
                {
                    // On a 64-bit OS, a missing MsiPlatform property is treated as a failed check,
                    // so the caller returns 3.
                    return false;
                }
                if (msiPlatForm.Equals("x64", StringComparison.OrdinalIgnoreCase))
                {
                    // This StartsWith is case-sensitive, unlike the other prefix checks. For
                    // example, an x64 package in "...\Program Files (x86)\Tool" returns false only
                    // if the letter case matches.
                    if (!string.IsNullOrEmpty(programFilesA) && path.StartsWith(programFilesA))
                    {
                        Logger.Instance.LogWarningMessage("64-Bit application must not be installed into 32-bit folder: \"{0}\"", path);
                        return false;
                    }
                }
                else if (msiPlatForm.Equals("x86", StringComparison.OrdinalIgnoreCase))
                {
                    // Example: an x86 package with ProgramW6432 = "C:\Program Files" and path
                    // "C:\Program Files\Tool" gives false.
                    if (!string.IsNullOrEmpty(programFilesB) && path.StartsWith(programFilesB))
                    {
                        Logger.Instance.LogWarningMessage("32-Bit application must not be installed into 64-bit folder: \"{0}\"", path);
                        return false;
                    }
                }
            }
            // Platforms other than x64 and x86, and any path that reaches here, count as valid.
            return ret;
        }

        #endregion


        /// <summary>
        /// Walks up from the path toward the root and returns true if any ancestor holds
        /// Config\tornetec.vs or InstallationSet\Info\InstallationSetInstance.xml. Errors end the
        /// walk and give false.
        /// </summary>
        internal static bool FindDSInstallationInPath(string path)
        {
            bool ret = false;
            DirectoryInfo dirInfo = new DirectoryInfo(path);
            try
            {
                DirectoryInfo upperDirInfo = dirInfo;
                // The loop stops when a directory has no parent, so the drive root itself is never
                // checked. For "D:\a\b" only "D:\a\b" and "D:\a" are examined.
                while (upperDirInfo != null && upperDirInfo.Parent != null)
                {
                    // Refresh discards cached file-system state before the two existence checks.
                    upperDirInfo.Refresh();
                    bool hasTornetecSystem = File.Exists(Path.Combine(upperDirInfo.FullName, @"Config\tornetec.vs"));
                    bool hasInstallationsetInstanceXml = File.Exists(Path.Combine(upperDirInfo.FullName,
                                                                                  @"InstallationSet\Info\InstallationSetInstance.xml"));
                    if (hasTornetecSystem || hasInstallationsetInstanceXml)
                    {
                        Logger.Instance.LogWarningMessage("The path is part of another torneTec Installation: \"{0}\"",
                                           upperDirInfo.ToString());
                        ret = true;
                        break;
                    }

                    if (upperDirInfo.Parent != null)
                    {
                        // Moves one level up by building a new DirectoryInfo from the parent's
                        // full path.
                        upperDirInfo = new DirectoryInfo(upperDirInfo.Parent.FullName);
                    }
                }
            }
            catch (Exception)
            {
            }
            return ret;
        }

        /// <summary>
        /// Flow: reconnect the drive, compare the MainProductCode in SetupInfo.xml with this
        /// bootstrapper's code, find the first MSI, read its code and version, turn the code into
        /// this instance's code and compare with the installed version. Any exception gives -1.
        /// </summary>
        internal static int ValidateMsiSearchPath(string path)
        {
            // Return 0, if all is ok (means that we should launch the setup by using the msi-file).
            // Return -1, if something fails (means that we should use the setup.exe-file).
            int ret = 0;

            if (string.IsNullOrEmpty(path))
            {
                Logger.Instance.LogWarningMessage("No valid MSI Search path!");
                return -1;
            }

            try
            {
				// Check if we really have a connection to the requested path.
                RestoreConnectionForPath(path);

                if (!Directory.Exists(path))
                {
                    Logger.Instance.LogWarningMessage("MSI Search path does not exist: \"{0}\"", path);
                    return -1;
                }

                string setupInfoFile = Path.Combine(path, "SetupInfo.xml");
                if (File.Exists(setupInfoFile))
                {
                    // A SetupInfo.xml without a MainProductCode attribute, or with an empty one,
                    // gives -1.
                    string mainProductCode = GetAttributeInfoFromXML(setupInfoFile, "MainProductCode");
                    if (string.IsNullOrEmpty(mainProductCode))
                    {
                        Logger.Instance.LogWarningMessage("No MAINPRODUCTCODE found in SetupInfo.xml!");
                        return -1;
                    }

                    // Take a transformed version GUID (more unique for the different setup instances)
                    string currentBootstrapperGuid = Globals.Properties.GetProperty("MAINPRODUCTCODE");
                    // Replace the last digit with '0'
                    currentBootstrapperGuid = InstanceGuids.ReplaceLastDigit(currentBootstrapperGuid, '0');

                    Logger.Instance.LogInfoMessage("This MPC             is: {0}", currentBootstrapperGuid);
                    Logger.Instance.LogInfoMessage("MPC in SetupInfo.xml is: {0}", mainProductCode);

                    // The instance-neutral form of this bootstrapper's code must equal the file's
                    // code, compared without regard to case. Any mismatch returns -1.
                    if (currentBootstrapperGuid.ToUpper().Equals(mainProductCode.ToUpper()))
                    {
                        MsiVersion msiFileVersion = null;
                        MsiVersion installedMsiVersion = null;

                        // Only msiFiles[0] is used when several MSI files exist; GetFiles does not
                        // guarantee any order.
                        string[] msiFiles = Directory.GetFiles(path, "*.msi");
                        string msiProductCode = string.Empty;

                        if (msiFiles.Length > 0)
                        {
                            Logger.Instance.LogInfoMessage("Found MSI file: {0}", msiFiles[0]);


                            FileInfo msiFileInfo = null;
                            string msiFile = msiFiles[0];
                            try
                            {
                                msiFileInfo = new FileInfo(msiFile);
                            }
                            catch (Exception exc)
                            {
                                string msg = "Can't get FileInfo for MSI file \"" + msiFile +
                                             "\". Exception: \"" + exc.Message + "\".";
                                Logger.Instance.LogErrorMessage(msg);
                            }

                            // A missing file is only logged here, and processing continues with
                            // the same FileInfo.
                            if (msiFileInfo == null || !msiFileInfo.Exists)
                            {
                                string msg = "File \"" + msiFile + "\" does not exist.";
                                Logger.Instance.LogErrorMessage(msg);
                            }

                            string sourceDir = Filesystem.EndWithPathSeperator(msiFileInfo.Directory.FullName);


                            try
                            {
                                // If reading fails, msiFileVersion stays null and msiProductCode
                                // stays empty. With an empty code, the Remove calls below throw,
                                // and the outer catch returns -1.
                                string msiProductVersion = InternalMSIHelper.GetMsiProductVersionProperty(msiFileInfo.FullName);
                                msiProductCode = MSIHelper.GetMsiProductCodeProperty(msiFileInfo.FullName);

                                Logger.Instance.LogInfoMessage("ProductCode: {0}", msiProductCode);

                                msiFileVersion = new MsiVersion(msiProductVersion);
                                Logger.Instance.LogInfoMessage("ProductVersion: {0}", msiProductVersion);
                            }
                            catch (Exception exc)
                            {
                                string msg = "Can't get product code and/or version from MSI file \"" +
                                             msiFileInfo.FullName + "\". Exception: \"" + exc.Message +
                                             "\".";
                                Logger.Instance.LogErrorMessage(msg);
                            }
                        }
                        else
                        {
                            Logger.Instance.LogWarningMessage("No MSI file found!");
                            ret = -1;
                        }

                        if (ret != -1)
                        {
                            // Converts the MSI's code to this instance's code. Example: MSI "{X0}"
                            // and MAINPRODUCTCODE "{Y3}" give "{X" + "3" + "}" = "{X3}". The
                            // instance digit is the character just before the closing brace.
                            if (msiProductCode.StartsWith("{"))
                            {
                                msiProductCode = msiProductCode.Remove(msiProductCode.Length - 2, 2);
                                // get the last boostrapper instance number 
                                string instanceNumber = Globals.Properties.GetProperty("MAINPRODUCTCODE");
                                instanceNumber = instanceNumber.Substring(instanceNumber.Length - 2, 1);
                                msiProductCode = msiProductCode + instanceNumber + "}";
                            }
                            else
                            {
                                // Same change for a code without braces: "X0" loses its last
                                // character and gets the digit, for example "X3". The digit is
                                // still taken from MAINPRODUCTCODE's second-to-last character.
                                msiProductCode = msiProductCode.Remove(msiProductCode.Length - 1, 1);
                                string instanceNumber = Globals.Properties.GetProperty("MAINPRODUCTCODE");
                                instanceNumber = instanceNumber.Substring(instanceNumber.Length - 2, 1);
                                msiProductCode += instanceNumber;
                            }

                            try
                            {
                                Logger.Instance.LogInfoMessage("Try to get installed version of ProductCode: {0}", msiProductCode);
                                // A null result means the product is not installed;
                                // installedMsiVersion then stays null, and the check below gives
                                // -1.
                                string installedMsiVersionString = InternalMSIHelper.GetInstalledProductVersion(msiProductCode);
                                if (installedMsiVersionString != null)
                                {
                                    Logger.Instance.LogInfoMessage("ProductVersion: {0}", installedMsiVersionString);
                                    installedMsiVersion = new MsiVersion(installedMsiVersionString);
                                }
                                else 
                                {
                                    Logger.Instance.LogWarningMessage("MSI file ist not installed!");
                                    installedMsiVersion = null;
                                }
                            }
                            catch (Exception exc)
                            {
                                string msg = "Can't get installed version of product \"" + msiProductCode +
                                             "\". Exception: \"" + exc.Message + "\".";
                                Logger.Instance.LogErrorMessage(msg);
                            }

                            // 0 is returned only when both versions were read and CompareTo finds
                            // them equal. A missing or different version sends the caller to the
                            // -1 path.
                            if (msiFileVersion == null || installedMsiVersion == null ||
                                msiFileVersion.CompareTo(installedMsiVersion) != 0)
                            {
                                Logger.Instance.LogWarningMessage("MSI file version does not match installed version.");
                                ret = -1;
                            }
                            else
                            {
                                ret = 0;
                            }
                        }
                    }
                    else
                    {
                        Logger.Instance.LogWarningMessage("GUIDs do not match!");
                        return -1;
                    }
                }
                else
                {
                    Logger.Instance.LogWarningMessage("File not found: {0}",
                                       Filesystem.EndWithPathSeperator(path) + "SetupInfo.xml");
                    return -1;
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.LogErrorMessage("Could not validate MsiSearchPath: \"{0}\"", path);
                Logger.Instance.LogErrorMessage("Reason: {0}", exc.Message);
                return -1;
            }

            return ret;
        }        
        
        #region Common Bootstrapper-Master-Setup Functions

        #region LicenseServer

        // coming Bootstrapper-Master-Setup-Functions 
        // ==========================================
        internal static bool UpdateLicenseDatFile(FileInfo licServerFile)
        {
            // This function will be called by the GUI of the Bootstrapper before
            // executing CustomActions, which are needed during trial card installation
            // or while floating server installation.
            // 
            // It can be used to look for known placeholders, which will be replaced with
            // the right target directories (BootStrapper or target).
            bool dataUpdated = true;
            // Missing server name or port becomes an empty string, so the SERVER line is still
            // written, with blank fields.
            string tmp_ServerName = Globals.Properties.GetProperty("LICENSE_SERVER_NAME");
            string tmp_ServerPort = Globals.Properties.GetProperty("LICENSE_SERVER_PORT");
            // The date uses the current culture's short date format, so its written form depends
            // on the machine's regional settings.
            string licenseCreationDate = DateTime.Now.ToShortDateString();

            if(string.IsNullOrEmpty(licenseCreationDate))
                licenseCreationDate = string.Empty;
            if(string.IsNullOrEmpty(tmp_ServerName))
                tmp_ServerName = string.Empty;
            if(string.IsNullOrEmpty(tmp_ServerPort))
                tmp_ServerPort = string.Empty;

            StringBuilder updatedContent = new StringBuilder();
            updatedContent.Append("# torneTec Floating Network License");     updatedContent.Append(Environment.NewLine);   
            updatedContent.Append("# Created: " + licenseCreationDate);     updatedContent.Append(Environment.NewLine);   
            updatedContent.Append("#");                                     updatedContent.Append(Environment.NewLine);   
            updatedContent.Append("# Usage: SERVER host hostid [port]");    updatedContent.Append(Environment.NewLine);   
            updatedContent.Append("# host: hostname or ip address - ip address must be in format ###.###.###.###");   updatedContent.Append(Environment.NewLine);   
            updatedContent.Append("# hostid: Always ANY !");       updatedContent.Append(Environment.NewLine);   
            updatedContent.Append("# port: TCP port on server - specify only if you really know this number otherwise leave this blank!");    updatedContent.Append(Environment.NewLine);   
            updatedContent.Append("#");                                     updatedContent.Append(Environment.NewLine);
            // Example: name "lic1" and port "27000" give "SERVER lic1 ANY 27000". With no port,
            // the line ends in a space after ANY.
            updatedContent.Append("SERVER " + tmp_ServerName + " ANY " + tmp_ServerPort);updatedContent.Append(Environment.NewLine);
            updatedContent.Append("USE_SERVER");							updatedContent.Append(Environment.NewLine);
            updatedContent.Append("VENDOR TORNETEC");							updatedContent.Append(Environment.NewLine);

            // The file is only rewritten when it already exists. A missing file returns false and
            // sets PreMsiErrorLevel_3 to -100.
            if (licServerFile.Exists)
            {
                #region write new data.
                if (!string.IsNullOrEmpty(updatedContent.ToString()))
                {
                    // Opening with this constructor overwrites the whole file, so the placeholder
                    // content is fully replaced by the new text.
                    StreamWriter licenseServerFile = new StreamWriter(licServerFile.FullName);
                    licenseServerFile.Write(updatedContent.ToString());
                    licenseServerFile.Close();
                }

                #endregion write new data.
            }
            else
            {
                dataUpdated = false;
                ErrorStates.ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage("Error configuring license file: {0}", licServerFile.FullName);
            }
            return dataUpdated;
        }
       
        #endregion

        #region InstallationToolPathExtension

        internal static void SetPathExtensionRegistryValue()
        {
            Logger.Instance.LogTraceMessage("Setting path extension value for DSPInstExec.exe.");

            string pathExtensionBootstrapper = string.Empty;
            string pathExtensionTarget;
            RegistryKey regKey = null;

            // Without a DspInstExecSearchPath entry in the InfoStore, nothing is written and no
            // error level is set.
            if (Globals.InfoStore.Info.Keys.Contains("DspInstExecSearchPath"))
            {
                pathExtensionBootstrapper = Globals.InfoStore.Info["DspInstExecSearchPath"];
            }
            else
            {
                Logger.Instance.LogTraceMessage("No \"DspInstExecSearchPath\" info in the InfoStore.");
                return;
            }

            // targetDir
            pathExtensionTarget = pathExtensionBootstrapper;
            try
            {
                // If expanding variables fails, pathExtensionTarget keeps the unexpanded text.
                // That text is still written below, and the error level records the failure.
                pathExtensionTarget = VariablePattern.ReplaceVariables(pathExtensionBootstrapper);
            }
            catch (Exception exc)
            {
                ErrorStates.ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage("Error while expanding the path extension \"{0}\", exception: \"{1}\". Custom actions might fail.", pathExtensionBootstrapper, exc.Message);
                Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(exc));
            }

            // Write to registry
            try
            {
                // if the key exists it is opened and returned; if not it is created and opened;
                // only fails, if there is trouble in security
                regKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\torneTec\Tools\Install");
            }
            catch (Exception exc)
            {
                // A failed create sets the error level and returns before any value is written.
                regKey = null;
                ErrorStates.ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage("Can't create registry key: \"{0}\". Exception: \"{1}\"", @"SOFTWARE\torneTec\Tools\Install", exc.Message);
                Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(exc));
                return;
            }

            if (regKey == null)
            {
                //Should never happen
                ErrorStates.ErrorState.PreMsiErrorLevel_3 = -100;
                return;
            }
            try
            {
                // Writes the expanded folder as a REG_SZ value; RemovePathExtensionRegistryValue
                // deletes the same value name later.
                regKey.SetValue("InstallToolPath", pathExtensionTarget, RegistryValueKind.String);
                Logger.Instance.LogTraceMessage("Wrote registry key: \"{0}\" name: \"{1}\" value: \"{2}\".",
                                 @"SOFTWARE\torneTec\Tools\Install", "InstallToolPath", pathExtensionTarget);
            }
            catch (Exception exc)
            {
                ErrorStates.ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage("Can't write registry key: \"{0}\" name: \"{1}\" value: \"{2}\". Exception: \"{3}\".",
                                 @"SOFTWARE\torneTec\Tools\Install", "InstallToolPath", pathExtensionTarget, exc.Message);
                Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(exc));
            }
            finally
            {
                // The key is closed in finally, so the handle is released whether SetValue
                // succeeds or not.
                regKey.Close();
            }
        }

        internal static void RemovePathExtensionRegistryValue()
        {
            Logger.Instance.LogTraceMessage("Deleting path extension value for DSPInstExec.exe.");

            RegistryKey regKey = null;
            try
            {
                // OpenSubKey returns null rather than throwing when the key does not exist; that
                // case is handled as a warning below.
                regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\torneTec\Tools\Install", true);
            }
            catch (Exception exc)
            {
                ErrorStates.ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage("Can't open registry key \"{0}\" for write access. Exception: \"{1}\".",
                                @"SOFTWARE\torneTec\Tools\Install", exc.Message);
                Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(exc));
                return;
            }

            // A missing key only logs warnings; no error level is set, because there is nothing to
            // remove.
            if (regKey == null)
            {
                Logger.Instance.LogWarningMessage("Can't open registry key \"{0}\" for write access.",
                                @"SOFTWARE\torneTec\Tools\Install");
                Logger.Instance.LogWarningMessage("Registry key: \"{0}\" name: \"{1}\" not removed.",
                                @"SOFTWARE\torneTec\Tools\Install", "InstallToolPath");
                return;
            }

            try
            {
                // DeleteValue throws ArgumentException when the value is absent. The first catch
                // ignores that case quietly, before the general handler can set an error level.
                regKey.DeleteValue("InstallToolPath");
                Logger.Instance.LogTraceMessage("Removed registry key: \"{0}\" name: \"{1}\"",
                                 @"SOFTWARE\torneTec\Tools\Install", "InstallToolPath");
            }
            catch (System.ArgumentException )
            {
            }
            catch (Exception exc)
            {
                // Is converted to an warning by setting PostMsiErrorLevel_7
                ErrorStates.ErrorState.PostMsiErrorLevel_7 = -1000000;
                Logger.Instance.LogErrorMessage("Can't delete registry key \"{0}\" name: \"{1}\", exception: \"{2}\"",
                                 @"SOFTWARE\torneTec\Tools\Install", "InstallToolPath", exc.Message);
                Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(exc));
            }
        }
        #endregion

        #endregion
        
        #region Function to support Bootstrapper specific features
        
        #region summary / uninstall related 

        /// <summary>
        /// Builds the summary text in a fixed order: the resource prefix and a blank line, the
        /// display name, then a prefixed line for each non-empty target folder, license file,
        /// server name and port.
        /// </summary>
        internal static string CollectSetupSummary()
        {
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append(global::torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Summary_SummaryPrefix_Text);
            strBuilder.Append(Environment.NewLine);
            strBuilder.Append(Environment.NewLine);


            string displayName = string.Empty;
            // The display name and a blank line are added only when the InfoStore has a non-null
            // DisplayName entry.
            if (Globals.InfoStore.Info.TryGetValue("DisplayName", out displayName))
            {
                if (displayName != null)
                {
                    strBuilder.Append(displayName + Environment.NewLine);
                    strBuilder.Append(Environment.NewLine);
                }
            }

            string installDirPrefix = global::torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Summary_InstallPathPrefix;
            string targetDir = Globals.Properties.GetProperty("DSTARGETDIR");
            if (!string.IsNullOrEmpty(targetDir))
            {
                strBuilder.Append(installDirPrefix + " " + targetDir + Environment.NewLine);
            }

            string licFileLocationPrefix = global::torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Summary_LicFileLocationPrefix;
            string licFileLocation = Globals.Properties.GetProperty("LICENSEFILE");
            if (!string.IsNullOrEmpty(licFileLocation))
            {
                strBuilder.Append(licFileLocationPrefix + " " + licFileLocation + Environment.NewLine);
            }

            string licServerNamePrefix = global::torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Summary_LicServNamePrefix;
            string licServerName = Globals.Properties.GetProperty("LICENSE_SERVER_NAME");
            if (!string.IsNullOrEmpty(licServerName))
            {
                strBuilder.Append(licServerNamePrefix + " " + licServerName + Environment.NewLine);
            }

            string licServerPortPrefix = global::torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Summary_LicServPortPrefix;
            string licServerPort = Globals.Properties.GetProperty("LICENSE_SERVER_PORT");
            if (!string.IsNullOrEmpty(licServerPort))
            {
                strBuilder.Append(licServerPortPrefix + " " + licServerPort + Environment.NewLine);
            }

            return strBuilder.ToString();
        }

        /// <summary>
        /// Unlike the summary, the install-folder line is always added here, even when DSTARGETDIR
        /// is empty.
        /// </summary>
        internal static string CollectUninstallMessageText()
        {
            StringBuilder strBuilder = new StringBuilder();

            string displayName = string.Empty;
            if (Globals.InfoStore.Info.TryGetValue("DisplayName", out displayName))
            {
                if (displayName != null)
                {
                    strBuilder.Append(displayName);
                    strBuilder.Append(Environment.NewLine);
                }
            }

            strBuilder.Append(global::torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Summary_InstallPathPrefix + " " + Globals.Properties.GetProperty("DSTARGETDIR"));
            strBuilder.Append(Environment.NewLine);
            
            strBuilder.Append(Environment.NewLine);
            return strBuilder.ToString();
        }
        #endregion

        /// <summary>
        /// Builds the instance name from the last character of the GUID without braces, added as it
        /// is. Example: prefix "_Set " and last character 'A' give "_Set A". An empty GUID gives an
        /// empty name.
        /// </summary>
        internal static string GetDSInstanceName(string instGuid)
        {
            string instanceName = string.Empty;
            instGuid = instGuid.Trim('{', '}');
            if (!string.IsNullOrEmpty(instGuid))
            {
                char actualGuid = InstanceGuids.GetLastDigit(instGuid);
                instanceName = Globals.Properties.GetProperty("TransformationsNamePrefix");
                // Only a null property takes the fallback below; an empty prefix gives just the
                // character, such as "3".
                if (instanceName != null)
                {
                    // %TransformationsNamePrefix%_Set 0
                    instanceName += actualGuid.ToString();
                }
                else
                {
                    // _Set 0
                    instanceName = "_Set " + actualGuid.ToString();
                }
            }

            return instanceName;
        }

        /// <summary>
        /// Like GetDSInstanceName, but for this bootstrapper's MAINPRODUCTCODE, and with the last
        /// character parsed as hexadecimal. Example: 'A' gives "_Set 10", not "_Set A". A non-hex
        /// character throws a FormatException.
        /// </summary>
        internal static string GetDSActualInstanceName()
        {
            string instanceName = string.Empty;

            if (!string.IsNullOrEmpty(Globals.Properties.GetProperty("MAINPRODUCTCODE")))
            {
                string defaultNamePrefix;
                char actualGuid = InstanceGuids.GetLastDigit(Globals.Properties.GetProperty("MAINPRODUCTCODE"));
					int actualGuidVal = Int32.Parse(actualGuid.ToString(), NumberStyles.HexNumber);
                defaultNamePrefix = Globals.Properties.GetProperty("TransformationsNamePrefix");
                if (defaultNamePrefix != null)
                {
                    // %TransformationsNamePrefix%_Set 0
                    instanceName += defaultNamePrefix + actualGuidVal.ToString();
                }
                else
                {
                    defaultNamePrefix = actualGuidVal.ToString();
                    // _Set 0
                    instanceName = "_Set " + defaultNamePrefix;
                }
            }

            Logger.Instance.LogInfoMessage("instanceName: {0}", instanceName);
			
            return instanceName;
        }

        /// <summary>
        /// Returns "(n)" only when the instance number n is above 1. Instances 0 and 1 give an
        /// empty string, and 'B' gives "(11)".
        /// </summary>
        internal static string GetDisplayInstanceName(string instGuid)
        {
            string instText = string.Empty;
            instGuid = instGuid.Trim('{', '}');
            Logger.Instance.LogInfoMessage("Generating UI String dependig on GUID: {0}", instGuid);
            if (!string.IsNullOrEmpty(instGuid))
            {
                char actualGuid = InstanceGuids.GetLastDigit(instGuid);
		        int actualGuidVal = Int32.Parse(actualGuid.ToString(), NumberStyles.HexNumber);
                if(actualGuidVal > 1)
                {
                    instText = string.Format("({0})", actualGuidVal.ToString());
                }
            }
            Logger.Instance.LogInfoMessage("UI String is: {0}", instText);

            return instText;
        }

        /// <summary>
        /// Two codes match when they are equal, without regard to case, once braces and the last
        /// character are removed. Example: "{...-1230}" and "{...-1233}" match. A null argument
        /// gives false.
        /// </summary>
        internal static bool ValidateMainProductCode(string guidString1, string guidString2)
        {
            bool valid = true;

            if (guidString1 == null || guidString2 == null)
            {
                valid = false;
            }
            else
            {
                Logger.Instance.LogInfoMessage("Comparing MAINPRODUCTCODES: \"{0}\" and \"{1}\"", guidString1, guidString2);
                string mpc1 = guidString1.Trim('{', '}');
                string mpc2 = guidString2.Trim('{', '}');
                mpc1 = mpc1.Substring(0, mpc1.Length - 1);
                mpc2 = mpc2.Substring(0, mpc2.Length - 1);
                Logger.Instance.LogInfoMessage("Comparing substring of MAINPRODUCTCODES: \"{0}\" and \"{1}\"", mpc1, mpc2);
                if (!mpc1.Equals(mpc2, StringComparison.OrdinalIgnoreCase))
                {
                    valid = false;
                }   
            }

            return valid;
        }

        #region Recovery transacrions

        ///<summary>
        ///Replace the MsiSearchpath by MsiSearchPath if needed
        ///</summary>
        /// <param name="pathName">The path that represents the folder to be changed</param>
        /// <returns>The path with replaced MsiSearchPath or unchanged pathName if conditions not fulfilled.</returns>
        internal static string ReplaceMsiSearchPathInPathFileName(string pathName)
        {
            // Only if bootstrapper Installtion!!! Choosed in the MaidUI ...
            string fileName = new FileInfo(pathName).Name;
            // The trailing separator lets the fallback below add the file name directly.
            string msiSearchPath = Filesystem.EndWithPathSeperator(Globals.Properties.GetProperty("MsiSearchPath"));
            // The packages are collected from MsiSearchPath and its sub-folders, so the file is
            // looked up there the same way.
            string[] found = Directory.Exists(msiSearchPath) ? Directory.GetFiles(msiSearchPath, fileName, SearchOption.AllDirectories) : new string[0];
            // The first file found anywhere below MsiSearchPath wins. Example: "C:\Old\pkg\a.msi"
            // becomes the first a.msi found there, or MsiSearchPath + "a.msi" if none exists, even
            // though that file is missing.
            string patchedPath = found.Length > 0 ? found[0] : msiSearchPath + fileName;
            Logger.Instance.LogTraceMessage("Old File Path name is: \"{0}\"", pathName);
            Logger.Instance.LogTraceMessage("New File Path name is: \"{0}\"", patchedPath);
            return patchedPath;
        }
        #endregion Recovery transacrions

        /// <summary>
        /// Applies the SetupInfo.xml rules only when the _BsInstall property is "1"; otherwise it
        /// returns 0. The code is -1 when SetupInfo.xml is missing, otherwise one of the values
        /// listed below.
        /// </summary>
        internal static int ValidateInstallationDirRules(string instDir, PathCheckRulesFlags flags)
        {
            bool validRules = true;
            // valid = 0
            // not valid path length = 1
            // not valid string found = 2
            // not supported char found = 3
            int retvalue = 0;
            
            string bsInstall = Globals.Properties.GetProperty("_BsInstall");

            // Upper case plus a trailing backslash lets forbidden words be matched as whole folder
            // names, including the last one.
            string test = instDir.ToUpper();
            test += @"\";
            // The double negation means the rules run only when bsInstall is exactly "1"; null or
            // any other value skips them.
            if (!(bsInstall == null || !bsInstall.Equals("1")))
            { 
                // Check the installation rules for the desired path                
                string searchPath = Globals.Properties.GetProperty("MsiSearchPath");
                searchPath = Path.Combine(searchPath, "SetupInfo.xml");
                if (!new FileInfo(searchPath).Exists)
                {
                    validRules = false;
                    retvalue = -1;
                    Logger.Instance.LogErrorMessage("Failed to read installation rules file: \"{0}\"", searchPath);
                    ErrorStates.ErrorState.PreMsiErrorLevel_3 = -100;
                }
                else
                {
                    // Max path length
                    if((flags & PathCheckRulesFlags.CHECK_PATHLENGTH) == PathCheckRulesFlags.CHECK_PATHLENGTH)
                    {
                        string maxPathLength = GetAttributeInfoFromXML(searchPath, "MaxPathLength");
                        if (!string.IsNullOrEmpty(maxPathLength))
                        {
                            // Convert.ToInt32 throws a FormatException for a non-numeric
                            // attribute. Values of 4 or less turn the length rule off.
                            int maxlength = Convert.ToInt32(maxPathLength);
                            // only do the check if the value is greater than 4
                            if (maxlength > 4)
                            {
                                // Example: MaxPathLength 80 and an 85-character folder give 1.
                                if (instDir.Length > maxlength)
                                {
                                    validRules = false;
                                    retvalue = 1;

                                    Logger.Instance.LogWarningMessage(string.Format(global::torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Msg_PathTooLong, instDir.Length.ToString(), maxPathLength));
                                }
                            }
                        }
                    }
                    
                    // Forbidden words are checked only if the length rule passed, so at most one
                    // of codes 1 and 2 is reported.
                    if((validRules) && (flags & PathCheckRulesFlags.CHECK_UNSUPPORTED_WORDS) == PathCheckRulesFlags.CHECK_UNSUPPORTED_WORDS)
                    {
                        // Unsupported strings
                        string strUnsupportedStrings = GetAttributeInfoFromXML(searchPath, "UnSupportedTargetDirWords");
                        if (!string.IsNullOrEmpty(strUnsupportedStrings))
                        {
                            // Split the unsupported strings at the <;>
                            string[] splittedUnSupportedStrings = strUnsupportedStrings.Split(';');
                            foreach (string tmpUnsupportedString in splittedUnSupportedStrings)
                            {
                                if (!string.IsNullOrEmpty(tmpUnsupportedString))
                                {
                                    // Use '\ and '\': because we shall only use 'full directory names' as invalid values instead of use 'invalid respectivly the invalid value could be part of valid directory names
                                    string tmp = @"\" + tmpUnsupportedString + @"\";
                                    // Example: word "temp" and folder "D:\Temp\Tools" give
                                    // "D:\TEMP\TOOLS\", which contains "\TEMP\", so 2 is returned.
                                    // "D:\Temporary" does not match.
                                    if (test.Contains(tmp.ToUpper()))
                                    {
                                        validRules = false;
                                        retvalue = 2;

                                        Logger.Instance.LogWarningMessage(string.Format(global::torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Msg_UnsupportedStringsInPath, strUnsupportedStrings));
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    //<MODECHG_04_02>
                    if ((flags & PathCheckRulesFlags.CHECK_UNSUPPORTED_CHARS) == PathCheckRulesFlags.CHECK_UNSUPPORTED_CHARS
                        && !new Regex("^[a-zA-Z]:(\\\\([a-zA-Z0-9_~\\-\\(\\)]|[a-zA-Z0-9_~\\-\\(\\)][a-zA-Z0-9_ .~\\-\\(\\)]*[a-zA-Z0-9_~\\-\\(\\)]))+$").Match(instDir).Success)
                    {
                        validRules = false;
                        retvalue = 3;
                        Logger.Instance.LogWarningMessage(string.Format(global::torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Msg_UnsupportedCharsInPath, instDir));
                    }
                    //</MODECHG_04_02>
                }
            }
            return retvalue;
        }



        #region Diskspace Handling

        /// <summary>
        /// Reads an integer attribute from SetupInfo.xml in the MSI search folder; CheckDiskSpace
        /// compares it with free space in megabytes. A missing file gives 0 and sets the error
        /// level, and a non-numeric value throws.
        /// </summary>
        internal static long GetAdditionalDiskCost(string attributeName)
        {
            long retVal = 0;
            string searchPath = Globals.Properties.GetProperty("MsiSearchPath");
            searchPath = Path.Combine(searchPath, "SetupInfo.xml");
            if (!new FileInfo(searchPath).Exists)
            {
                Logger.Instance.LogErrorMessage("Failed to read installation rules file: \"{0}\"", searchPath);
                ErrorStates.ErrorState.PreMsiErrorLevel_3 = -100;
            }
            else
            {
                string diskCost = GetAttributeInfoFromXML(searchPath, attributeName);
                if (!string.IsNullOrEmpty(diskCost))
                {
                    retVal = Convert.ToInt32(diskCost);
                }

            }

            return retVal;
        }

        /// <summary>
        /// Returns the named attribute of the XML root element, or an empty string when the file is
        /// missing, the name is empty or the attribute is absent. Only XmlException is caught; I/O
        /// errors reach the caller.
        /// </summary>
        internal static string GetAttributeInfoFromXML(string setupInfoFile, string attributeName)
        {
            string ret = string.Empty;

            if (new FileInfo(setupInfoFile).Exists && !string.IsNullOrEmpty(attributeName))
            {
                try
                {
                    // The file is decoded as UTF-8 into a string before parsing, so any encoding
                    // named in the XML declaration is not used to read the bytes.
                    Encoding encoding = System.Text.Encoding.GetEncoding("UTF-8");
                    using (StreamReader sr = new StreamReader(setupInfoFile, encoding))
                    {
                        XmlDocument innerxml = new XmlDocument();
                        // With a null XmlResolver, the parser does not load external DTDs or
                        // entities referenced by the document.
                        innerxml.XmlResolver = null;
                        innerxml.LoadXml(sr.ReadToEnd());
                        // Only attributes of the document element are searched; attributes of
                        // nested elements are never returned.
                        XmlAttribute dsInstExecSearchPath = innerxml.DocumentElement.Attributes[attributeName];
                        if (dsInstExecSearchPath != null)
                        {
                            ret = dsInstExecSearchPath.InnerText;
                        }
                    }
                }
                catch (XmlException e)
                {
                    Logger.Instance.LogWarningMessage("Cannot read attribute name: \"{0}\" Message:{1}", attributeName, e.Message);
                }
            }

            return ret;
        }

        /// <summary>
        /// The function seems to check if the selected taget directory path has enough space (HDD) for installation.
        /// By using the <c>GetDiskFreeSpaceEx</c>, we receive information about:
        /// 1.) the size of disk which we try to install (desired installation path)
        /// 2.) the size of the disk which we are running on (normally the systemdrive)
        /// 3.) the space required by the product on the system drive
        /// 4.) the space required by the product on the selected (desired) drive
        /// 
        /// For example this could result in:
        /// Drive    | Disk-free | Installation needs
        /// -------- | --------- | ------------------
        ///  System  |  100 MB   |   100 MB 
        ///  Target  |    2 MB   |    ~  0 MB         
        /// 
        /// Note that the required installation space for various drives is passed to the function internally,
        /// which is not clear at the first sight. In case the setup does not require an additional installation
        /// folder with the second drive, the function should return TRUE (Target or System is different than drive C)
        /// 
        /// </summary>
        /// <returns></returns>
        internal static bool CheckDiskSpace()
        {
            bool valid = true;

            //
            // "AddSysDiskCost" 
            //  -  Thi is the <install size> on the system drive. The <install size> itself depends on the 
            //     selected components!
            //     The system drive may or may not be identical to the targetdrive.
            //     So whenever the drive selection spans over two different drives, the required space for the system drive is needed!
            // "AddDiskCost"
            //  -  This is an "additional" disk cost, which might apply if the Xplatform Layer files
            //     are installed (source tree only!!!). This cost depends on the selected components and
            //     occurs ONLY if we do an install from source.
            long systemAdditionalDiskCost = GetAdditionalDiskCost("AddSysDiskCost");
            // Both costs are 0 when SetupInfo.xml or the attribute is missing, so the checks below
            // then depend only on CurrentInstallSize.
            long additionalDiskCost = GetAdditionalDiskCost("AddDiskCost");

            //
            //  Locate system drive
            DirectoryInfo work = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.System));
            // The system drive is the root of the System folder, with a trailing separator, such
            // as "C:\". It is compared as a string with the target drive below.
            string sysDriveString = Filesystem.EndWithPathSeperator(work.Root.ToString());
            Logger.Instance.LogInfoMessage("System drive is: \"{0}\"", sysDriveString);

            // An install size of 0 or less skips every check and returns true.
            if (Globals.CurrentInstallSize > 0)
            {
                ulong freeBytesAvailableSys, totalNumberOfBytesSys, totalNumberOfFreeBytesSys;
                // A failed query is only logged, and the calculation continues with whatever the
                // output values hold.
                if (!HardwareInfo.GetDiskFreeSpaceEx(sysDriveString, out freeBytesAvailableSys, out totalNumberOfBytesSys, out totalNumberOfFreeBytesSys))
                {
                    Logger.Instance.LogWarningMessage("Failed to check available disk space on drive: \"{0}\"", sysDriveString);
                }
                // Integer division by 1048576 (1024 × 1024) converts bytes to whole megabytes. For
                // example, 1,610,612,736 bytes become 1536 MB.
                ulong availableSys = (totalNumberOfFreeBytesSys / 1048576); // MB

                DirectoryInfo work2 = new DirectoryInfo(Globals.Properties.GetProperty("DSTARGETDIR"));
                string drive = Filesystem.EndWithPathSeperator(work2.Root.ToString());
                if (sysDriveString == drive)
                {
                    ulong requireDrive1 = 0;
                    if ("1" == Globals.Properties.GetProperty("_BsInstall"))
                    {
                        // We have a Bootstrapper, then we have to add also the Xplatform layer on the system drive ...
                        requireDrive1 = (ulong)Globals.CurrentInstallSize + (ulong)systemAdditionalDiskCost + (ulong)additionalDiskCost;
                    }
                    else
                    {
                        requireDrive1 = (ulong)Globals.CurrentInstallSize;
                    }
                    if (requireDrive1 > availableSys)
                    {
                        valid = false;
                        Logger.Instance.LogWarningMessage("{0}",
                                           string.Format(global::torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Msg_Error_DiskSpace_Target_System,
                                                              availableSys.ToString(), sysDriveString, requireDrive1.ToString()));
                    }
                }
                else
                {
                    ulong freeBytesAvailable2, totalNumberOfBytes2, totalNumberOfFreeBytes2;
                    bool problem = false;
                    if (!HardwareInfo.GetDiskFreeSpaceEx(drive, out freeBytesAvailable2, out totalNumberOfBytes2, out totalNumberOfFreeBytes2))
                    {
                        Logger.Instance.LogWarningMessage("Failed to check available space on drive: \"{0}\"", sysDriveString);
                    }
                    else
                    {
                        // We will need the additional drive space ONLY if this the the BOOTSTRAPPER!!!
                        // We can not test, whether the MSI-Setup has already been started, because it is the Custom Action, that starts
                        // the MSI-Setup ...
                        // During Install from SourceMedia, additional DiskCost will be added to the DriveInstallationSize, But NOT to
                        // the additional systemDriveInstallationSize .... 
                        // In that case, we only have to pass the CurrentInstallSize
                        ulong additionalGigs = (ulong)systemAdditionalDiskCost;
                        if ("1" == Globals.Properties.GetProperty("_BsInstall") && additionalGigs > availableSys)
                        {
                            problem = true;
                        }

                        // Target drive free space in whole megabytes, converted the same way as
                        // for the system drive.
                        ulong availableTarget = totalNumberOfFreeBytes2 / 1048576;
                        ulong requireTarget = 0;
                        if ("1" == Globals.Properties.GetProperty("_BsInstall"))
                        {
                            // The target drive needs the install size plus the source-install
                            // cost. Example: 500 + 50 = 550 MB against 540 MB free marks a
                            // problem.
                            requireTarget = (ulong)Globals.CurrentInstallSize + (ulong)additionalDiskCost;
                        }
                        else
                        {
                            requireTarget = (ulong)Globals.CurrentInstallSize;
                        }
                        if (requireTarget > availableTarget)
                        {
                            problem = true;
                        }

                        //
                        //  In case of available disk space:
                        //  Drive | Least (MB) | Required (MB)
                        //  ------|------------|--------------
                        //  C:    |     200    |      100
                        //  D:    |      60    |       20
                        //  ------|------------|---------------
                        //  SUM   |     260    |      120
                        if (problem)
                        {
                            // One message reports both drives: free and required space on the
                            // system drive, then free and required space on the target drive.
                            valid = false;
                            string errorOutput =
                                string.Format(global::torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Msg_Error_DiskSpace_Target_OtherDisk,
                                                   availableSys.ToString(),
                                                   sysDriveString,
                                                   additionalGigs.ToString(),
                                                   availableTarget.ToString(),
                                                   drive,
                                                   requireTarget.ToString()
                                    );
                            Logger.Instance.LogWarningMessage("{0}", errorOutput);
                        }
                    }
                }
            }
            return valid;
        }

        #endregion DiskspaceHandling

        #region ClearUpDataDirs

        /// <summary>
        /// Removes two license files and three product subfolders from a config folder. Each step
        /// has its own try, so one failure does not stop the rest; folder removals fail silently.
        /// </summary>
        internal static void ClearUpInitialConfigDir(string path)
        {
            try
            {
                FileInfo fileToDelete = new FileInfo(Path.Combine(path, "License.dsp"));

                if (fileToDelete.Exists)
                {
                    Logger.Instance.LogInfoMessage("Removing obsolete data file: \"{0}\"", fileToDelete.FullName);
                    // The read-only attribute is cleared first, because Delete fails on read-only
                    // files.
                    fileToDelete.IsReadOnly = false;
                    fileToDelete.Delete();
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.LogWarningMessage("Failed to delete file: \"{0}\"", exc.Message);
            }

            try
            {
                FileInfo fileToDelete = new FileInfo(Path.Combine(path, "License.dat"));

                if (fileToDelete.Exists)
                {
                    Logger.Instance.LogInfoMessage("Removing obsolete data file: \"{0}\"", fileToDelete.FullName);
                    fileToDelete.IsReadOnly = false;
                    fileToDelete.Delete();
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.LogWarningMessage("Failed to delete file: \"{0}\"", exc.Message);
            }
            try
            {
                // Recursive removal of the whole subfolder; a missing folder throws
                // DirectoryNotFoundException, which is ignored.
                Directory.Delete(Path.Combine(path, "TargetLink"), true);
            }
            catch (Exception)
            {
            }
            try
            {
                Directory.Delete(Path.Combine(path, "SystemDesk"), true);
            }
            catch (Exception)
            {
            }
            try
            {
                Directory.Delete(Path.Combine(path, "ModelCompare"), true);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Deletes six named bootstrapper data files from the given folder. Each deletion is
        /// independent and only logs a warning if it fails.
        /// </summary>
        internal static void ClearUpBootStrapperDir(string path)
        {
            try
            {
                FileInfo fileToDelete = new FileInfo(Path.Combine(path, "GRSetups.xml"));

                if (fileToDelete.Exists)
                {
                    Logger.Instance.LogInfoMessage("Removing obsolete data file: \"{0}\"", fileToDelete.FullName);
                    fileToDelete.IsReadOnly = false;
                    fileToDelete.Delete();
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.LogWarningMessage("Failed to delete file: \"{0}\"", exc.Message);
            }

            try
            {
                FileInfo fileToDelete = new FileInfo(Path.Combine(path, "Mapping.xml"));

                if (fileToDelete.Exists)
                {
                    Logger.Instance.LogInfoMessage("Removing obsolete data file: \"{0}\"", fileToDelete.FullName);
                    fileToDelete.IsReadOnly = false;
                    fileToDelete.Delete();
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.LogWarningMessage("Failed to delete file: \"{0}\"", exc.Message);
            }

            try
            {
                FileInfo fileToDelete = new FileInfo(Path.Combine(path, "BootStrapper.data"));

                if (fileToDelete.Exists)
                {
                    Logger.Instance.LogInfoMessage("Removing obsolete data file: \"{0}\"", fileToDelete.FullName);
                    fileToDelete.IsReadOnly = false;
                    fileToDelete.Delete();
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.LogWarningMessage("Failed to delete file: \"{0}\"", exc.Message);
            }

            try
            {
                FileInfo fileToDelete = new FileInfo(Path.Combine(path, "SetupInfo.xml"));

                if (fileToDelete.Exists)
                {
                    Logger.Instance.LogInfoMessage("Removing obsolete data file: \"{0}\"", fileToDelete.FullName);
                    fileToDelete.IsReadOnly = false;
                    fileToDelete.Delete();
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.LogWarningMessage("Failed to delete file: \"{0}\"", exc.Message);
            }

            try
            {
                FileInfo fileToDelete = new FileInfo(Path.Combine(path, "programs.txt"));

                if (fileToDelete.Exists)
                {
                    Logger.Instance.LogInfoMessage("Removing obsolete data file: \"{0}\"", fileToDelete.FullName);
                    fileToDelete.IsReadOnly = false;
                    fileToDelete.Delete();
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.LogWarningMessage("Failed to delete file: \"{0}\"", exc.Message);
            }

            try
            {
                FileInfo fileToDelete = new FileInfo(Path.Combine(path, "torneTec.ico"));

                if (fileToDelete.Exists)
                {
                    Logger.Instance.LogInfoMessage("Removing obsolete data file: \"{0}\"", fileToDelete.FullName);
                    fileToDelete.IsReadOnly = false;
                    fileToDelete.Delete();
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.LogWarningMessage("Failed to delete file: \"{0}\"", exc.Message);
            }
        }
        /// <summary>
        /// Provides the ability to reestablish a drive letter mapping for network drives. 
        /// As a result, dependent applications that use the resources behind a stored 
        /// connection continue to operate after they are placed into the background.
        /// </summary>
        /// <param name="phWnd">
        /// Handle to the parent window. If NULL Windows will invent one for you.
        /// </param>
        /// <param name="psLocalDrive">
        /// Character pointer which supplies the drive letter to be restored
        /// </param>
        /// <returns>
        /// An integer return value that is either ERROR_SUCCESS (or NO_ERROR) or
        /// an error code from 'winerror.h'. This function will return one of the 
        /// following values if it fails on the most recent call to SetLastError: 
        /// ERROR_ALREADY_ASSIGNED, ERROR_BAD_DEVICE, ERROR_BAD_NET_NAME, 
        /// ERROR_DEVICE_ALREADY_REMEMBERED, ERROR_EXTENDED_ERROR, ERROR_INVALID_PASSWORD, 
        /// ERROR_NO_NET_OR_BAD_PATH, ERROR_TRUSTED_RELATIONSHIP_FAILURE 
        /// </returns>
        /// <see>http://msdn.microsoft.com/en-us/library/aa385473(VS.85).aspx</see>
        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern Int32 WNetRestoreSingleConnectionW(IntPtr phWnd, string psLocalDrive, bool fUseUI);
        /// <summary>
        /// Older form of the restore call, without the UI flag; RestoreConnection uses it only on
        /// Windows XP. Both imports return 0 on success or a Win32 error code.
        /// </summary>
        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern Int32 WNetRestoreConnectionW(IntPtr phWnd, string psLocalDrive);
 
        /// <summary>
        /// The public interface to effecting 'Disconnected Network Mapping Recovery'
        /// </summary>
        /// <param name="drive">The mapped single drive letter followed by a colon e.g. "T:"</param>
        public static void RestoreConnection(string drive)
        {
            // Chooses the API by OS string, and fUseUI is false, so no dialog is shown. Any
            // positive return becomes a Win32Exception carrying that error code.
            string osString = torneTec.SetupGen.Helpers.OsInfo.GetOSString();
        	int error = 0;
            if (osString.Equals("WindowsXP", StringComparison.OrdinalIgnoreCase))
            {
                error = WNetRestoreConnectionW(IntPtr.Zero, drive);
            }
            else
            {
                error = WNetRestoreSingleConnectionW(IntPtr.Zero, drive, false);
            }
        	if(error > 0)
        		throw new Win32Exception(error);
        }

        /// <summary>
        /// Returns the torneTecPath of each Master Setup instance, then the InstallationRoot of
        /// each installation instance, with empty values skipped. Any error returns null, even if
        /// paths were already found.
        /// </summary>
        public static string[] GetTornetecRoots()
        {
            // Stays null if any step throws, so a caller cannot tell "no installations" (an empty
            // array) from an error.
            string[] resultStrings = null;
            ArrayList dspPaths = new ArrayList();

            try
            {
                // Masterstup instances first
                RegistryKey myRegKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\torneTec\torneTec Master Setup");
                if (myRegKey != null)
                {
                    string[] maidNames = myRegKey.GetSubKeyNames();
                    myRegKey.Close();
                    foreach (string key in maidNames)
                    {
                        object dspRoot = string.Empty;
                        string maidKeyPath = string.Empty;
                        // Three levels: setup name and version, then an instance subkey, then the
                        // torneTecPath value inside it.
                        myRegKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\torneTec\torneTec Master Setup\" + key);
                        // The Key <key> corresponds with Master Setupname and MS version
                        // For example Master_7.5
                        string[] masterIds = myRegKey.GetSubKeyNames();
                        myRegKey.Close();
                        foreach(string subkey in masterIds)
                        {
                            // The Key <subKey> corresponds with MS GUID (a counter which separates Master Setup instances)
                            maidKeyPath = @"SOFTWARE\torneTec\torneTec Master Setup\" + key + @"\" + subkey;
                            RegistryKey myRegKeyMaid = Registry.LocalMachine.OpenSubKey(maidKeyPath);
                            dspRoot = myRegKeyMaid.GetValue("torneTecPath");
                            if (dspRoot != null)
                            {
                                if (string.IsNullOrEmpty(dspRoot.ToString()))
                                {
                                    Logger.Instance.LogTraceMessage("\"{0}\" has empty torneTecPath value", maidKeyPath);
                                }
                                else
                                {
                                    dspPaths.Add(dspRoot);
                                }
                            }
                            else
                            {
                                Logger.Instance.LogTraceMessage("\"{0}\" has no torneTecPath value", maidKeyPath);
                            }
                            myRegKeyMaid.Close();
                        }
                    }
                }

                // Now the (extended) BootStrapper instances 
                myRegKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\torneTec\InstallationInformation\InstallationInstances");
                if (myRegKey != null)
                {
                    // The second source: one subkey per installation instance, each read for its
                    // InstallationRoot value.
                    object instRoot = string.Empty;
                    string instKeyPathInstallationInformationInstances = string.Empty;

                    string[] instNames = myRegKey.GetSubKeyNames();
                    myRegKey.Close();
                    foreach (string key in instNames)
                    {
                        instKeyPathInstallationInformationInstances = @"SOFTWARE\torneTec\InstallationInformation\InstallationInstances\" + key;
                        myRegKey = Registry.LocalMachine.OpenSubKey(instKeyPathInstallationInformationInstances);
                        instRoot = myRegKey.GetValue("InstallationRoot");
                        if (instRoot != null)
                        {
                            if (string.IsNullOrEmpty(instRoot.ToString()))
                            {
                                Logger.Instance.LogTraceMessage("\"{0}\" has empty InstallationRoot value", instKeyPathInstallationInformationInstances);
                            }
                            else
                            {
                                dspPaths.Add(instRoot);
                            }
                        }
                        else
                        {
                            Logger.Instance.LogTraceMessage("\"{0}\" has no InstallationRoot value", instKeyPathInstallationInformationInstances);
                        }
                        myRegKey.Close();
                    }
                }

                // Values are kept as registry objects. A non-string value such as a multi-string
                // array makes ToArray throw InvalidCastException, and the method returns null.
                resultStrings = dspPaths.ToArray(typeof (String)) as String[];
            }
            catch (Exception e)
            {
                Logger.Instance.LogErrorMessage("{0}", e.Message);
            }

            return resultStrings;
        }

        /// <summary>
        /// Deletes the UnzippedKeys folder inside the current log folder if it exists. Any error,
        /// such as files still in use, is ignored.
        /// </summary>
        internal static void ClearUpZipCache()
        {
            try
            {
                // are we the unzipper (with --silent)? If we without --silent delete the Cache ->
                // File in use Exception
                string zipCache = Path.Combine(LoggingDirFullName, @"UnzippedKeys");
                if (Directory.Exists(zipCache))
                {
                    Filesystem.DeleteDirectory(new DirectoryInfo(zipCache));
                }
            }
            catch (Exception )
            {
            }
        }

        /// <summary>
        /// The public interface to effecting 'Network Drive Reconnection'
        /// </summary>
        /// <param name="path">The path to the drive that we must re-establish network connection to </param>
        public static void RestoreConnectionForPath(string path)
        {
            // Only the root of the path is tested, such as "T:\" for "T:\setup\disk1". The restore
            // runs only when that root is missing.
            DirectoryInfo tryPathInfo = new DirectoryInfo(path);
            DirectoryInfo tryPath = new DirectoryInfo(tryPathInfo.Root.ToString());

            if (!(tryPath.Exists == true))
            {
                char[] delimiters = new char[] { Path.DirectorySeparatorChar };
                // The trailing separator is removed so the restore call receives a drive name such
                // as "T:".
                String pathRoot = tryPath.ToString().TrimEnd(delimiters);
                Logger.Instance.LogTraceMessage("RestoreConnection for drive: \"{0}\"", pathRoot);
                RestoreConnection(pathRoot);
                // After each restore the full path, not just the root, is checked. The single
                // retry comes after a five-second wait.
                tryPathInfo.Refresh();
                if (tryPathInfo.Exists == false)
                {
                    System.Threading.Thread.Sleep(5000);
                    Logger.Instance.LogTraceMessage("Retry RestoreConnection for drive: \"{0}\"", pathRoot);
                    RestoreConnection(pathRoot);
                    tryPathInfo.Refresh();
                    if (tryPathInfo.Exists == false)
                    {
                        Logger.Instance.LogWarningMessage("Directory still not connected: \"{0}\". RestoreConnection might be failed.", tryPathInfo.ToString());
                    }
                    else
                    {
                        Logger.Instance.LogInfoMessage("Directory now connected (retry): \"{0}\". RestoreConnection succeeded.", tryPathInfo.ToString());
                    }
                }
                else
                {
                    Logger.Instance.LogInfoMessage("Directory now connected: \"{0}\". RestoreConnection succeeded.", tryPathInfo.ToString());
                }
            }
            else
            {
                Logger.Instance.LogTraceMessage("Directory already connected: \"{0}\". No RestoreConnection required.", tryPathInfo.ToString());
            }
           
        }


        /// <summary>
        /// Derives a new search path from a moved MSI search path. It keeps the relation between
        /// the initial MSI path and the initial search path: the new MSI path minus the initial MSI
        /// path's suffix, plus the initial search path's suffix. Errors give an empty string and
        /// set GuiMsiErrorLevel_6.
        /// </summary>
        internal static string ConstructChangedSearchPath(string msiSearchPath, string initialMsiSearchPath, string initialSearchPath)
        {            
            try
            {
                // Expected Result: <user selected search path>-InitalMsiSearchPath+InitialSearchPath

                Logger.Instance.LogTraceMessage("msiSearchPath: \"{0}\"", msiSearchPath);
                Logger.Instance.LogTraceMessage("initialMsiSearchPath: \"{0}\"", initialMsiSearchPath);
                Logger.Instance.LogTraceMessage("initialSearchPath: \"{0}\"", initialSearchPath);

                // Trim DirectorySeparatorChar Front/End
                msiSearchPath = msiSearchPath.TrimEnd(Path.DirectorySeparatorChar);
                // Only trailing separators are removed, so each split below yields no empty final
                // component.
                initialMsiSearchPath = initialMsiSearchPath.TrimEnd(Path.DirectorySeparatorChar);
                initialSearchPath = initialSearchPath.TrimEnd(Path.DirectorySeparatorChar);

                // special case:
                // In this case the seach path has not changed. 
                // Always return the full MsiSearchPath.
                if (msiSearchPath.Equals(initialMsiSearchPath, StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Instance.LogTraceMessage("Search path not changed. Nothing to do.");
                    // An unchanged MSI search path returns the initial search path, with a
                    // trailing separator.
                    return Filesystem.EndWithPathSeperator(initialSearchPath);
                }
                
                string[] separators = new string[2] { System.IO.Path.DirectorySeparatorChar.ToString(), System.IO.Path.AltDirectorySeparatorChar.ToString() };

                // Example: "D:\Setup\Disk1\Msi" splits into [D:, Setup, Disk1, Msi] and
                // "D:\Setup\Tools" into [D:, Setup, Tools].
                string[] initialMsiSearchPathComponents = initialMsiSearchPath.Split(separators, StringSplitOptions.None);
                string[] initialSearchPathComponents = initialSearchPath.Split(separators, StringSplitOptions.None);
                string[] msiSearchPathComponents = msiSearchPath.Split(separators, StringSplitOptions.None);

                int maxCommonPrefixLength = Math.Min(initialMsiSearchPathComponents.Length, initialSearchPathComponents.Length);
                int commonPrefixLength = 0;

                // Counts leading components shared by the two initial paths, ignoring case. In the
                // example, D: and Setup match and Disk1 differs from Tools, so commonPrefixLength
                // is 2 and maxCommonPrefixLength is 3.
                for (commonPrefixLength = 0; commonPrefixLength < maxCommonPrefixLength; commonPrefixLength++)
                {
                    if (string.Compare(initialMsiSearchPathComponents[commonPrefixLength], initialSearchPathComponents[commonPrefixLength], StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        break;
                    }
                }
                
                // Extract suffixes
                string[] initialMsiSearchPathSuffix = new string[initialMsiSearchPathComponents.Length - commonPrefixLength];
                string[] initialSearchPathSuffix = new string[initialSearchPathComponents.Length - commonPrefixLength];
                
                Array.Copy(initialMsiSearchPathComponents, commonPrefixLength, initialMsiSearchPathSuffix, 0, initialMsiSearchPathComponents.Length - commonPrefixLength);
                Array.Copy(initialSearchPathComponents, commonPrefixLength, initialSearchPathSuffix, 0, initialSearchPathComponents.Length - commonPrefixLength);

                //for debugging
                Logger.Instance.LogTraceMessage("explodedInitialMsiSearchPath ({1}): \"{0}\"", string.Join(System.IO.Path.DirectorySeparatorChar.ToString(), initialMsiSearchPathComponents), initialMsiSearchPathComponents.Length);
                Logger.Instance.LogTraceMessage("explodedInitialSearchPath ({1}): \"{0}\"", string.Join(System.IO.Path.DirectorySeparatorChar.ToString(), initialSearchPathComponents), initialSearchPathComponents.Length);

                Logger.Instance.LogTraceMessage("maxCommonPrefixLength: {0}", maxCommonPrefixLength);
                Logger.Instance.LogTraceMessage("commonPrefixLength: {0}", commonPrefixLength);

                Logger.Instance.LogTraceMessage("explodedInitialMsiSearchPathSuffix ({1}): \"{0}\"", string.Join(System.IO.Path.DirectorySeparatorChar.ToString(), initialMsiSearchPathSuffix), initialMsiSearchPathSuffix.Length);
                Logger.Instance.LogTraceMessage("explodedInitialSearchPathSuffix ({1}): \"{0}\"", string.Join(System.IO.Path.DirectorySeparatorChar.ToString(), initialSearchPathSuffix), initialSearchPathSuffix.Length);

                Logger.Instance.LogTraceMessage("explodedMsiSearchPath ({1}): \"{0}\"", string.Join(System.IO.Path.DirectorySeparatorChar.ToString(), msiSearchPathComponents), msiSearchPathComponents.Length);
                
                bool matched = true;
                // The new MSI path must end with the same components as the initial MSI path's
                // suffix, compared from the end. If the new path has fewer components, the index
                // becomes negative and the catch returns an empty string.
                for (int i = 0; i < initialMsiSearchPathSuffix.Length; i ++)
                {
                    if (string.Compare(initialMsiSearchPathComponents[initialMsiSearchPathComponents.Length - i - 1], msiSearchPathComponents[msiSearchPathComponents.Length - i - 1], StringComparison.OrdinalIgnoreCase) != 0)
                    { 
                        matched = false;
                    }
                }

                // Example: new path "E:\Copy\Other" compared with suffix [Disk1, Msi] fails on
                // "Other" and returns the initial search path.
                if (!matched)
                {
                    Logger.Instance.LogWarningMessage("The new MSI search path has a different path suffix than the old one.");
                    Logger.Instance.LogWarningMessage("Can't deduce the new searchPath from the new MsiSearchPath. Result (the old searchPath): \"{0}\".", initialSearchPath);
                    
                    return Filesystem.EndWithPathSeperator(initialSearchPath);
                }
                
                // The loop ran to its end, so one initial path is a prefix of the other, or both
                // are equal.
                if (commonPrefixLength == maxCommonPrefixLength)
                {
                    if (initialMsiSearchPathSuffix.Length == initialSearchPathSuffix.Length)
                    {
                        Logger.Instance.LogTraceMessage("Both search paths are the same. Result (msiSearchPath): \"{0}\".", msiSearchPath);
                        return Filesystem.EndWithPathSeperator(msiSearchPath);
                    }

                    // Search path above the MSI path. Example: initial "D:\Setup\Msi" and
                    // "D:\Setup" with new "E:\X\Msi": the one-component suffix is removed from the
                    // new path, giving "E:\X\".
                    if (initialMsiSearchPathSuffix.Length > initialSearchPathSuffix.Length)
                    {
                        int copyLength = msiSearchPathComponents.Length - initialMsiSearchPathSuffix.Length;
                        Logger.Instance.LogTraceMessage("initialMsiSearchPath is contained in initialSearchPath. copyLength: \"{0}\".", copyLength);
                        string[] tmp = new string[copyLength];
                        Array.Copy(msiSearchPathComponents, 0, tmp, 0, copyLength);
                        string result = string.Join(System.IO.Path.DirectorySeparatorChar.ToString(), tmp);
                        Logger.Instance.LogTraceMessage("initialMsiSearchPath is contained in initialSearchPath. Result: \"{0}\".", result);
                        return Filesystem.EndWithPathSeperator(result);
                    }
                    else
                    {
                        // Search path below the MSI path. Example: initial "D:\Setup" and
                        // "D:\Setup\Tools" with new "E:\X": the new path gets [Tools] added,
                        // giving "E:\X\Tools\".
                        int copyLength = msiSearchPathComponents.Length;
                        Logger.Instance.LogTraceMessage("initialSearchPath is contained in initialMsiSearchPath. copyLength: \"{0}\".", copyLength);
                        string[] tmp = new string[copyLength + initialSearchPathSuffix.Length];
                        Array.Copy(msiSearchPathComponents, 0, tmp, 0, copyLength);
                        Array.Copy(initialSearchPathSuffix, 0, tmp, copyLength, initialSearchPathSuffix.Length);
                        string result = string.Join(System.IO.Path.DirectorySeparatorChar.ToString(), tmp);
                        Logger.Instance.LogTraceMessage("initialSearchPath is contained in initialMsiSearchPath. Result: \"{0}\".", result);
                        return Filesystem.EndWithPathSeperator(result);
                    }
                }

                // Not contained ...
                {
                    // Diverging paths. In the running example, new path "E:\Copy\Disk1\Msi" keeps
                    // its first 4 − 2 = 2 components and gets [Tools] added, giving
                    // "E:\Copy\Tools\".
                    int copyLength = msiSearchPathComponents.Length - initialMsiSearchPathSuffix.Length;
                    Logger.Instance.LogTraceMessage("initialSearchPath and initialMsiSerarchPath have different suffixes. copyLength: \"{0}\".", copyLength);
                    string[] tmp = new string[copyLength + initialSearchPathSuffix.Length];
                    Array.Copy(msiSearchPathComponents, 0, tmp, 0, copyLength);
                    Array.Copy(initialSearchPathSuffix, 0, tmp, copyLength, initialSearchPathSuffix.Length);
                    string result = string.Join(System.IO.Path.DirectorySeparatorChar.ToString(), tmp);
                    Logger.Instance.LogTraceMessage("Return (msiSearchPath minus initialMsiSearchPathSuffix) plus initialSearchPathSuffix. Result: \"{0}\".", result);
                    return Filesystem.EndWithPathSeperator(result);
                }
            }
            catch(Exception exc)
            {
                Logger.Instance.LogErrorMessage("Failed to find the new search path. Reason: {0}", exc.Message);
                ErrorStates.ErrorState.GuiMsiErrorLevel_6 = -100000;
                return string.Empty;
            }
        }

        internal static void ClearUpBootStrapper()
        {
            // Get the install directory
            DirectoryInfo work = new DirectoryInfo(System.Windows.Forms.Application.StartupPath);
            // targetDir is the parent of the program's folder. The batch file is written one level
            // above it, so it lies outside the folder it removes.
            DirectoryInfo targetDir = work.Parent;
            string clearUpBatch = targetDir.Parent.FullName + @"\ClearUpBootStrapper.bat";
            string test = targetDir.ToString().ToUpper();
            // Only if we are in a BootStrapper (Bootstrapper MPC in install dir) ...
            if (test.Contains(Globals.Properties.GetProperty("MAINPRODUCTCODE").ToUpper()))
            {
                // Clean up the bootStrapper directory
                if (File.Exists(clearUpBatch))
                {
                    File.Delete(clearUpBatch);
                }

                using (StreamWriter createFile = File.CreateText(clearUpBatch))
                {
                    createFile.WriteLine("cd..\\..");
                    createFile.WriteLine("@echo off");
                    // Six pings to the loopback address, one second apart, give a delay of about
                    // five seconds before the first removal attempt.
                    createFile.WriteLine("ping -n 6 127.0.0.1 > nul");
                    createFile.WriteLine("set /a count=0");
                    createFile.WriteLine(":Repeat");
                    // rd runs again until the folder is gone or 120 attempts have been made. The
                    // batch then deletes itself.
                    createFile.WriteLine("rd /S /Q \"" + targetDir.FullName + "\"");
                    createFile.WriteLine("set /a count=%count% + 1");
                    createFile.WriteLine("if \"%count%\" == \"120\" goto exit");
                    createFile.WriteLine("if exist \"" + targetDir.FullName + "\" goto Repeat");
                    createFile.WriteLine(":exit");
                    createFile.WriteLine("del /F \"" + clearUpBatch + "\"");
                    createFile.Close();
                    createFile.Dispose();
                }

                // The batch is started without a window and is not waited for, so this process can
                // finish while the script keeps retrying to remove the folder that holds the
                // running program.
                Process data = new Process();
                data.StartInfo.FileName = clearUpBatch;
                data.StartInfo.CreateNoWindow = true;
                data.StartInfo.UseShellExecute = false;
                data.Start();
            }

        }

        /// <summary>
        /// Removes each listed folder recursively. Null or empty entries are skipped, and errors
        /// per folder are ignored so the remaining folders are still tried.
        /// </summary>
        internal static void RemoveDirectoriesInList(IList<string> patchInstallerDirs)
        {
            if (patchInstallerDirs.Count > 0)
            {
                foreach (string pathToRemove in patchInstallerDirs)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(pathToRemove))
                        {
                            DirectoryInfo tempDir = new DirectoryInfo(pathToRemove);
                            Logger.Instance.LogTraceMessage("Removing directory \"{0}\"", tempDir.ToString());
                            Filesystem.DeleteDirectoryRecursive(tempDir);
                        }
                    }
                    catch (Exception )
                    {
                    }
                }
            }
        
        }

        // Function that collects the PatchInstaller.exe Uninstall-Registrys and rtns the paths where the maintools of these patches are located.
        public static IList<String> GetPatchInstallerUninstallDirectories()
        {
            // Looks through the Uninstall entries whose names start with MAINPRODUCTCODE but are
            // not equal to it. An entry counts only if it has a non-empty PatchVersion and an
            // UninstallString that points to the patch installer under a folder that still holds
            // that program.
            IList<String> patchInstallerUninstallDirs = new List<String>();
            
            // Get own registry key.
            string mainProductCode = Globals.Properties.GetProperty("MAINPRODUCTCODE");

            RegistryKey regKeyUninstall = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall", false);

            if (regKeyUninstall != null)
            {
                try
                {
                    string[] arpKeys = regKeyUninstall.GetSubKeyNames();
                    if ((arpKeys != null) && (arpKeys.Length != 0))
                    {
                        foreach (string key in arpKeys)
                        {
                            // Check whether this is a patch product.
                            if (key.ToUpper().StartsWith(mainProductCode.ToUpper()) &&
                                !key.Equals(mainProductCode, StringComparison.OrdinalIgnoreCase))
                            {
                                // This is some patch
                                RegistryKey patchKey =
                                    Registry.LocalMachine.OpenSubKey(
                                        @"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + key, false);

                                if (patchKey == null)
                                {
                                    continue;
                                }

                                string patchVersion = patchKey.GetValue("PatchVersion", string.Empty).ToString();
                                if (!string.IsNullOrEmpty(patchVersion))
                                {
                                    string basePath = patchKey.GetValue("UninstallString", string.Empty).ToString();
                                    if (!string.IsNullOrEmpty(basePath))
                                    {
                                        // Example: an UninstallString
                                        // "C:\Tools\P1\PatchInstaller\MergedPatchInstaller.exe /x"
                                        // gives the text before the match, "C:\Tools\P1\".
                                        int pos = basePath.IndexOf(@"PatchInstaller\MergedPatchInstaller.exe");
                                        if (pos >= 0)
                                        {
                                            string returnString = basePath.Substring(0, pos);

                                            char[] delimiters = new char[] { '\\' };
                                            if (!string.IsNullOrEmpty(returnString) && returnString.Length > 2)
                                            {
                                                // Trim  any directory-delimiter-chars.
                                                returnString = returnString.Trim(delimiters);

                                                // Check whether the directory contains the (needed) main programs.
                                                if (File.Exists(returnString +
                                                                @"\PatchInstaller\MergedPatchInstaller.exe"))
                                                {
                                                    Logger.Instance.LogTraceMessage("Found Patch ARP at \"{0}\"", returnString);
                                                    patchInstallerUninstallDirs.Add(returnString);
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch(Exception )
                {
                }
            }

            // Any exception ends the scan quietly, and the folders found so far are returned.
            return patchInstallerUninstallDirs;
        }

        /// <summary>
        /// With setKey true, creates a volatile HKLM key and stores ActionDbData as the binary
        /// value "myAction", plus DSDOKUTARGET when that property is set. With false, the key is
        /// deleted. Returns 0 on success, 1 if the key cannot be created or opened, and 2 on any
        /// exception.
        /// </summary>
        public static int SetIsActionRequired(bool setKey)
        {
            int ret = 0;

            try
            {
                RebootRequired.SECURITY_ATTRIBUTES secAttr = new RebootRequired.SECURITY_ATTRIBUTES();
                string keyPath = @"SOFTWARE\Notepad";
                string keyAction = @"Action";
                string keyActionFull = keyPath + @"\" + keyAction;

                if (setKey)
                {
                    UIntPtr regKey = new UIntPtr();
                    RegOpenKeyEx(Microsoft.Win32.RegistryHive.LocalMachine, "Software", 0, KEY_READ, out regKey);

                    RegResult dispostion;
                    // A non-zero status from RegCreateKeyEx is a Win32 error; the native handle is
                    // closed, and the method returns 1 without writing anything.
                    int createStat = RegCreateKeyEx(Microsoft.Win32.RegistryHive.LocalMachine, keyActionFull, 0, string.Empty, RegOption.Volatile, RegSAM.AllAccess, secAttr, out regKey, out dispostion);
                    Logger.Instance.LogTraceMessage("Preparation State is: {0}", ret.ToString());

                    if (createStat != 0)
                    {
                        RegCloseKey(regKey);
                        Logger.Instance.LogTraceMessage("Cancelling function.");
                        return 1;
                    }

                    byte[] myAction = Globals.InstallerFiles.ActionDbData;
                    if (myAction != null && myAction.Length != 0)
                    {
                        // The native handle is released first, and the key is then opened again
                        // through the managed API with write access so the values can be set.
                        RegCloseKey(regKey);
                        RegistryKey actionRegKey = Registry.LocalMachine.OpenSubKey(keyActionFull, true);
                        if (actionRegKey != null)
                        {
                            actionRegKey.SetValue("myAction", myAction, RegistryValueKind.Binary);

                            string dokuTarget = Globals.Properties.GetProperty("DSDOKUTARGET");

                            if (!string.IsNullOrEmpty(dokuTarget))
                            {
                                actionRegKey.SetValue("DSDOKUTARGET", dokuTarget, RegistryValueKind.String);
                            }
                            actionRegKey.Close();
                        }
                        else
                        {
                            Logger.Instance.LogTraceMessage("No Action Key");
                            return 1;
                        }
                    }
                    else
                    {
                        // Without action data the key is still created, empty, and the method
                        // returns 0.
                        Logger.Instance.LogTraceMessage("No Action Data");
                    }
                }
                else
                {
                    RegistryKey testRegKey = Registry.LocalMachine.OpenSubKey(keyPath, true);
                    if (testRegKey != null)
                    {
                        // throwOnMissingSubKey is false, so a missing key is not an error. A key
                        // that has subkeys makes DeleteSubKey throw, which gives 2.
                        testRegKey.DeleteSubKey(keyAction, false);
                        testRegKey.Close();
                    }
                }
            }
            catch (Exception)
            {
                ret = 2;
            }

            Logger.Instance.LogTraceMessage("Return {0}", ret.ToString());

            return ret;
        }

        // Function that checks if the PatchInstaller files are required by any other torneTec Setup; if NOT remove them.
        public static void RemovePathInstallerFiles(IList<string> patchInstallerDirsToRemove)
        {
            // Removal is skipped when any Uninstall entry starts with MAINPRODUCTCODE minus its
            // last two characters. Example: "{ABC3}" becomes "{ABC", which matches every instance
            // and patch entry of the product, including this one while it is still registered.
            bool timeToClean = true;
            if (patchInstallerDirsToRemove.Count > 0)
            {
                string mainProductCode = Globals.Properties.GetProperty("MAINPRODUCTCODE");
                string mainProductCodeWithoutInstanceTransformation = mainProductCode.Substring(0, mainProductCode.Length - 2);
                Logger.Instance.LogTraceMessage("shortMpc is: {0}",mainProductCodeWithoutInstanceTransformation);
                RegistryKey regKeyUninstall = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall",false);
                if(regKeyUninstall != null)
                {
                    foreach(var key in regKeyUninstall.GetSubKeyNames())
                    {
                        if (key.ToUpper().StartsWith(mainProductCodeWithoutInstanceTransformation.ToUpper()))
                        {
                            Logger.Instance.LogTraceMessage("PatchInstaller files still required by: {0}",key );
                            timeToClean = false;
                            break;
                        }
                    }
                }

                // Remove the PatchInstaller Files.
                if (timeToClean)
                {
                    Logger.Instance.LogTraceMessage("PatchInstaller files not required any longer by any Setup.");
                    RemoveDirectoriesInList(patchInstallerDirsToRemove);
                }
            }
        }
        
        /// <summary>
        /// Replaces each "0}" in the code with this instance's digit and a brace. Example: "{X0}"
        /// with MAINPRODUCTCODE "{Y3}" gives "{X3}". Codes without "0}" are returned unchanged, and
        /// null or empty input is returned as it is.
        /// </summary>
        public static string GetInstanceTransformedProductCode(string normalProductCode)
        {
            if (string.IsNullOrEmpty(normalProductCode))
            {
                Logger.Instance.LogWarningMessage("Invalid parameter <normalProductCode> is null or empty.");
                return normalProductCode;
            }

            string installerMPC = Globals.Properties.GetProperty("MAINPRODUCTCODE");
            string different2Digit = installerMPC.Substring(installerMPC.Length - 2, 1) + "}";
            return normalProductCode.Replace("0}", different2Digit);
        }
        #endregion

        #endregion

        #region Logging

        /// <summary>
        /// Must run after LoggingDirFullName has its final value, because the log file is created
        /// there and CopyLogFiles later collects it as a *.log file. The console shows Warn and
        /// above, while the file records everything from Trace up.
        /// </summary>
        public static void InitLogfile()
        {
            // Set the correct setup logging directory
            string logFile = Path.Combine(Helpers.LoggingDirFullName, @"torneTecInstaller.log");
            // File layout: a fixed-width sequence counter, timestamp, padded upper-case level,
            // calling class and method, a tab and the message. The second layout, for the GUI,
            // shows only the time, level and message.
            string txtLayout = "${counter:sequence=LogToFile:padding=5:fixedLength=true} ${longdate} ${level:uppercase=true:padding=-5:fixedLength=true} ${callsite:className=true:fileName=false:includeSourcePath=false:methodName=true:cleanNamesOfAnonymousDelegates=false}:${literal:text=\t} ${message}";
            string gui_txtLayout = "${date:format=HH\\:mm\\:ss} ${level:uppercase=true:padding=-5:fixedLength=true} : ${message}";
            Logger.Instance.Init(Modes.Console | Modes.File, logFile, "torneTec_Setup", null,Encoding.UTF8, txtLayout, gui_txtLayout);
            Logger.Instance.SetLoglevel(Modes.Console, NLog.LogLevel.Warn);
            Logger.Instance.SetLoglevel(Modes.File, NLog.LogLevel.Trace);
            Logger.Instance.LogTraceMessage("Logger initialized.");

            // Generate meaningful logfile headers
            torneTec.SetupGen.Helpers.Logging.Log.LogExecutableVersionAndPath();
            torneTec.SetupGen.Helpers.Logging.Log.LogEnvars();
        }

        #endregion


        /// <summary>
        /// Delegates encoding detection to the shared Text helper; CopyAppendLogfiles uses the
        /// result to append in the source log's encoding.
        /// </summary>
        public static Encoding GetEncoding(string filename)
        {
            return torneTec.SetupGen.Helpers.Text.GetEncoding(filename);
        }
        
        
        
    }
}
