/*
 * Holds the bootstrapper's process-wide state in static fields: the installer file store, the
 * feature tree and feature sizes, the pre- and post-MSI action lists, the info and custom property
 * stores, and the global property store. The state is filled in one of two ways. InitFromMsiFiles
 * reads the MSI files in a search path for a fresh install, and LoadGlobalSettings restores a
 * saved Bootstrapper.data file for maintenance. Both set GlobalsInitialized and return early on a
 * repeat call until ClearGlobals or ClearInstanceInfos resets the flag. SaveGlobalSettings writes
 * the state through SaveToString as INI-style sections, and LoadFromString reads that same section
 * layout back. The static constructor starts every run with a fresh property store seeded with OS,
 * folder and command-line defaults.
 */
namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    #region using directives

    using System.IO;
    using System;
    using System.Text;
    using System.Xml;
    using System.Windows.Forms;
    using System.Collections.Generic;

    using torneTec.SetupGen.Bootstrapper.ErrorStates;
    using torneTec.SetupGen.Bootstrapper.Exceptions;
    using torneTec.SetupGen.Bootstrapper.DataStores.Interfaces;
    using torneTec.SetupGen.PackageDB;
    using torneTec.SetupGen.Helpers;
    using torneTec.SetupGen.Helpers.IniFile;
    using torneTec.SetupGen.Helpers.MsiFileAccess;
    using torneTec.SetupGen.Helpers.MsInstallerInterface;
    using torneTec.SetupGen.Helpers.MsiGuid;
    using torneTec.SetupGen.Helpers.SystemInfo;
    using Tornetec.SetupGen.Logging;

    #endregion

    /// <summary>
    /// A class which represents all static vars in its versions as an associative array
    /// </summary>
    internal static class  Globals
    {
        #region Fields
        /// <summary>
        /// Flag to indicate whether the globals are initialized
        /// </summary>
        private static bool m_GlobalsInitialized;

        /// <summary>
        /// MSI file information field
        /// </summary>
        private static InstallerFileStore m_InstallerFiles;

        /// <summary>
        /// FeatureStore instance field
        /// </summary>
        private static IFeatureStore m_Features;

        /// <summary>
        /// FeatureSize store
        /// </summary>
        private static Dictionary<Guid, long> m_FeatureSizes;

        /// <summary>
        /// ActionStore instance field
        /// </summary>
        private static ActionStore m_Actions;

        /// <summary>
        /// InfoStore instance field
        /// </summary>
        private static InfoStore m_InfoStore;

        /// <summary>
        /// CustomPropertyStore instance field
        /// </summary>
        private static CustomPropertyStore m_CustomPropertyStore;

        /// <summary>
        /// The summary size of the already installed features
        /// </summary>
        private static long alreadyInstalledSize = 0;

        /// <summary>
        /// The current install size in bytes.
        /// </summary>
        private static long m_CurrentInstallSize;

        /// <summary>
        /// The name of the copied settings file.
        /// </summary>
        private static string copiedSettingsFileName;
        #endregion

        #region Private Constructor
        /// <summary>
        /// Initializes static members of the <see cref="Globals"/> class.
        /// </summary>
        static Globals()
        {   m_InstallerFiles = null;
            // FeatureSizes is created only here; neither ClearGlobals nor ClearInstanceInfos
            // replaces it, so entries added by LoadFromString stay through those resets, and later
            // loads skip GUIDs already present.
            m_FeatureSizes = new Dictionary<Guid, long>();
            alreadyInstalledSize = 0;
            // ClearGlobals builds a new PropertyStore and runs AddDefaultProperties, so Properties
            // is already usable and holds the OS and folder defaults before any init or load
            // method is called.
            ClearGlobals();
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets a value indicating whether the globals are initialized.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if the globals initialized; otherwise, <c>false</c>.
        /// </value>
        internal static bool GlobalsInitialized
        {
            // InitFromMsiFiles and LoadGlobalSettings both check this flag and do nothing when it
            // is true; setting it to false from outside lets either method run again over whatever
            // stores are currently assigned.
            get { return m_GlobalsInitialized; }
            set { m_GlobalsInitialized = value; }
        }

        /// <summary>
        /// Gets or sets the installer files.
        /// </summary>
        /// <value>The installer files.</value>
        public static InstallerFileStore InstallerFiles
        {
            // Null until InitFromMsiFiles or LoadFromString assigns it; ClearGlobals and
            // ClearInstanceInfos set it back to null, so callers must not read it before one of
            // the init paths has run.
            get { return m_InstallerFiles; }
            private set { m_InstallerFiles = value; }
        }

        /// <summary>
        /// Gets or sets the global feature store.
        /// </summary>
        /// <value>The features.</value>
        internal static IFeatureStore Features
        {
            // Built either from MSI data by CreateGlobalFeatureStoreFromMsiFiles or from the saved
            // package tree in LoadFromString; it is null before that and after either clear
            // method.
            get { return m_Features; }
            private set { m_Features = value; }
        }

        /// <summary>
        /// Gets or sets the size of the feature.
        /// </summary>
        /// <value>The size of the feature.</value>
        internal static Dictionary<Guid, long> FeatureSizes
        {
            get { return m_FeatureSizes; }
            // The setter is not private, so other code can swap in a different dictionary;
            // SaveToString writes out whichever dictionary is current at that moment.
            set { m_FeatureSizes = value; }
        }

        /// <summary>
        /// Gets or sets the size of the already installed features
        /// </summary>
        internal static long AlreadyInstalledSize
        {
            // Only the static constructor resets this value, to zero; nothing else in this class
            // reads it or adds to it.
            get { return alreadyInstalledSize; }
            set { alreadyInstalledSize = value; }
        }

        /// <summary>
        /// Gets or sets the global properties.
        /// </summary>
        /// <value>The properties.</value>
        internal static PropertyStore Properties
        {
            // The store lives in the static PropertyStore.GlobalProperties rather than in a field
            // here, so any code that reads that static sees the same instance, and ClearGlobals
            // replaces the instance there.
            get { return PropertyStore.GlobalProperties; }
            private set { PropertyStore.GlobalProperties = value; }
        }

        /// <summary>
        /// Gets or sets the global action list.
        /// </summary>
        /// <value>The actions.</value>
        internal static ActionStore Actions
        {
            // Holds the pre-MSI and post-MSI action lists; on a fresh install it comes from the
            // first installer file, and on maintenance it is rebuilt from the saved pre and post
            // lines.
            get { return m_Actions; }
            private set { m_Actions = value; }
        }

        /// <summary>
        /// Gets or sets the info.
        /// </summary>
        /// <value>The info.</value>
        internal static InfoStore InfoStore
        {
            get { return m_InfoStore; }
            private set { m_InfoStore = value; }
        }

        /// <summary>
        /// Gets or sets the custom property store.
        /// </summary>
        /// <value>The custom property store.</value>
        internal static CustomPropertyStore CustomPropertyStore
        {
            // Assigned only by InitFromMsiFiles from the first installer file; neither clear
            // method resets it, so it keeps its last value after a clear.
            get { return m_CustomPropertyStore; }
            private set { m_CustomPropertyStore = value; }
        }

        /// <summary>
        /// Gets the full path name to file which contains the persistant data (persisted bootstrapper state).
        /// </summary>
        /// <value>The file path and name of the bootstrapper.</value>
        internal static string InstalledBootstrapperPathName
        {
            get
            {
                string str;
                // The path embeds the main product code, so it is built only when MAINPRODUCTCODE
                // is already in Properties; otherwise callers get an empty string, never null.
                if (Properties.Contains("MAINPRODUCTCODE"))
                {
                    // VariablePattern.ReplaceVariables expands the bracketed placeholders; the
                    // same folder holds the Bootstrapper.data file that SaveGlobalSettings writes
                    // and LoadGlobalSettings reads.
                    str = VariablePattern.ReplaceVariables("[%CommonProgramFiles]\\torneTec\\Setup\\[MAINPRODUCTCODE]\\Bootstrapper\\Bootstrapper.exe");
                }
                else
                {
                    str = string.Empty;
                }
                return str;
            }
        }

        /// <summary>
        /// Gets or sets the size of the install.
        /// </summary>
        /// <value>The size of the install.</value>
        public static long CurrentInstallSize
        {
            get { return m_CurrentInstallSize; }
            // Only code inside this assembly can change the size, while any caller can read it.
            internal set { m_CurrentInstallSize = value; }
        }
        #endregion

        #region internal Methods

        /// <summary>
        /// Inits the global data store.
        /// </summary>
        internal static void InitFromMsiFiles(string msiSearchPath)
        {
            // A second call returns at once and leaves the already loaded stores as they are; the
            // same guard also blocks this path after LoadGlobalSettings has succeeded.
            if (GlobalsInitialized)
            {
                Logger.Instance.LogTraceMessage("The Globals are already initialized. Skipping this call to InitFromMsiFiles.");
                return;
            }
            Logger.Instance.LogTraceMessage("Initializing the Globals from Msi files.");
            try
            {
                // Every *.msi file in the search path becomes an InstallerFile, and each Create
                // step below reads from this store, so it must be assigned first. Actions, info
                // and custom properties come from the first file only, while features and
                // properties are gathered from every file.
                InstallerFiles = new InstallerFileStore(msiSearchPath, "*.msi");

                Logger.Instance.LogTraceMessage("CreateGlobalActionStoreFromMsiFiles.");
                CreateGlobalActionStoreFromMsiFiles();
                Logger.Instance.LogTraceMessage("CreateGlobalFeatureStoreFromMsiFiles.");
                CreateGlobalFeatureStoreFromMsiFiles();
                Logger.Instance.LogTraceMessage("CreateGlobalPropertyStoreFromMsiFiles.");
                // The property step also sets MAINPRODUCTCODE and throws when no file carries a
                // valid one or a file lacks CreationTimestamp, which aborts the rest of the
                // sequence.
                CreateGlobalPropertyStoreFromMsiFiles();
                Logger.Instance.LogTraceMessage("CreateGlobalCustomPropertyStoreFromMsiFiles.");
                CreateGlobalCustomPropertyStoreFromMsiFiles();
                Logger.Instance.LogTraceMessage("CreateGlobalInfoStoreFromMsiFiles.");
                CreateGlobalInfoStoreFromMsiFiles();
                Logger.Instance.LogTraceMessage("ReadReleaseVersion.");
                // Runs after the property store is filled because it reads MsiSearchPath and
                // CommonFiles64Folder from Properties; it throws BootstrapperException when
                // SetupInfo.xml is missing or is not valid XML.
                ReadReleaseVersion();
				// ReadDefaultTargetDir is skipped only when the --cascaded parameter equals
				// "false" exactly; any other value, including "False", runs it.
				if (CommandLineOptions.MsCmdLineArgs.CmdParams["--cascaded"] != "false")
				{
					Logger.Instance.LogTraceMessage("ReadDefaultTargetDir.");
					ReadDefaultTargetDir();
				}
				// The custom Info pairs are merged as the last step, after the properties taken
				// from the MSI files and SetupInfo.xml are already in the store.
				if (CustomPropertyStore.Info != null)
                {
                    Properties.AddProperties(CustomPropertyStore.Info);
                }
            }
            catch (NotImplementedException)
            {
                // NotImplementedException passes through untouched, without an error state or a
                // log entry; every other exception is logged with its stack trace, marked as a
                // system failure and rethrown unchanged.
                throw;
            }
            catch (Exception exc)
            {
				ErrorState.PreMsiErrorLevel_3 = Errors.SystemFailure;
                Logger.Instance.LogErrorMessage("Can't read the MSI files in search path \"{0}\". Exception: \"{1}\".", msiSearchPath, exc.Message);
				Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(exc));

				throw;
            }
            // Reached only when every step succeeded; after a failure the flag stays false, but
            // any stores assigned before the failing step remain set.
            GlobalsInitialized = true;
        }

        /// <summary>
        /// Saves the instance infos to file. Used for installations (BootstrapperModes: Start / FromFile).
        /// </summary>
        internal static void SaveGlobalSettings()
        {
            try
            {
                // SaveToString throws InvalidOperationException on failure, which ends up in the
                // catch below; an empty result writes nothing and leaves any existing file as it
                // was.
                string data = SaveToString();
                if (!string.IsNullOrEmpty(data))
                {
                    // FileMode.Create creates the file or truncates an existing one; the
                    // Bootstrapper folder must already exist, otherwise FileStream throws
                    // DirectoryNotFoundException and the catch below reports it.
                    using (FileStream fs = new FileStream(VariablePattern.ReplaceVariables("[%CommonProgramFiles]\\torneTec\\Setup\\[MAINPRODUCTCODE]\\Bootstrapper\\Bootstrapper.data"), FileMode.Create, FileAccess.Write))
                    {
                        using (StreamWriter sw = new StreamWriter(fs))
                        {
                            sw.Write(data);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
				// A failure here is recorded at the post-MSI error level, unlike the load paths,
				// and is wrapped in InvalidOperationException with the original exception kept as
				// the inner exception.
				ErrorState.PostMsiErrorLevel_7 = Errors.BootstrapperErrorAfterMsiInstall;
                Logger.Instance.LogErrorMessage("Can't write global settings file \"[%CommonProgramFiles]\\torneTec\\Setup\\[MAINPRODUCTCODE]\\Bootstrapper\\Bootstrapper.data\": Exception: \"" + exc.Message + "\".");
                Logger.Instance.LogErrorMessage("The modify functionality of the bootstrapper will fail!");
				Logger.Instance.LogErrorMessage("Stack trace: " + Logger.Instance.GetFullStackTrace(exc));
                throw new InvalidOperationException("Error saving the bootstrapper state to file \"[%CommonProgramFiles]\\torneTec\\Setup\\[MAINPRODUCTCODE]\\Bootstrapper\\Bootstrapper.data\".", exc);
            }
        }

        /// <summary>
        /// Loads the instance infos from file. Used for maintenance (BootstrapperModes: Modify / FromFile).
        /// </summary>
		/// <param name="mainProductCode">The main product code.</param>
		internal static void LoadGlobalSettings(string mainProductCode)
        {
            if (GlobalsInitialized)
            {
                Logger.Instance.LogTraceMessage("The Globals are already initialized. Skipping this call to LoadGlobalSettings.");
                return;
            }
			Logger.Instance.LogTraceMessage("Loading the Globals from the user computer.");
			try
            {
				// The product code must be stored before the data file path is expanded, because
				// that path contains [MAINPRODUCTCODE].
				Globals.Properties.AddProperty("MAINPRODUCTCODE", mainProductCode);

				// Add a MAINPRODUCTCODE string without braces and in upper case for convenience.
				string normalizedCleanProductCode = Globals.Properties.GetProperty("MAINPRODUCTCODE");
				char[] trimCharList = new char[] { '{', '}' };
				// Trim removes only leading and trailing braces; for example "{ab-cd}" becomes
				// "ab-cd", and ToUpper below stores "AB-CD" as CLEANMAINPRODUCTCODE.
				normalizedCleanProductCode = normalizedCleanProductCode.Trim(trimCharList);
				Globals.Properties.AddProperty("CLEANMAINPRODUCTCODE", normalizedCleanProductCode.ToUpper());

				string sdFileName = VariablePattern.ReplaceVariables("[%CommonProgramFiles]\\torneTec\\Setup\\[MAINPRODUCTCODE]\\Bootstrapper\\Bootstrapper.data");
				Logger.Instance.LogInfoMessage("Reading saved data from file: {0}", sdFileName);
                string stateData;
                // File.OpenText reads the file as UTF-8; a missing file raises
                // FileNotFoundException, which the general catch below wraps in
                // InvalidOperationException.
                using (StreamReader sr = File.OpenText(sdFileName))
                {
                    stateData = sr.ReadToEnd();
                    sr.Close();
                    sr.Dispose();
                }
                // LoadFromString reports decode failures by returning false rather than throwing;
                // the InvalidOperationException thrown here is then caught by the general handler
                // below and wrapped once more.
                if (!LoadFromString(stateData))
                {
	                ErrorState.PreMsiErrorLevel_3 = Errors.SystemFailure;
					Logger.Instance.LogErrorMessage("Error restoring saved bootstrapper state from file \"" + sdFileName + "\".");
                    throw new InvalidOperationException("Error restoring saved bootstrapper state from file \"" + sdFileName + "\".");
                }
            }
            catch(MsiAccessException)
            {
				// MsiAccessException from LoadFromString is rethrown as it is, so callers can tell
				// an unreadable cached MSI file apart from a bad data file, which arrives wrapped
				// in InvalidOperationException.
				ErrorState.PreMsiErrorLevel_3 = Errors.SystemFailure;
				Logger.Instance.LogErrorMessage("Error reading local msi file");
                throw;
            }
            catch (Exception exc)
            {
				ErrorState.PreMsiErrorLevel_3 = Errors.SystemFailure;
				Logger.Instance.LogErrorMessage("Error reading saved bootstrapper state from file \"[%CommonProgramFiles]\\torneTec\\Setup\\[MAINPRODUCTCODE]\\Bootstrapper\\Bootstrapper.data\": exception \"" + exc.Message + "\"");
				Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(exc));
                throw new InvalidOperationException("Error reading saved bootstrapper state from file \"[%CommonProgramFiles]\\torneTec\\Setup\\[MAINPRODUCTCODE]\\Bootstrapper\\Bootstrapper.data\".", exc);
            }
            // Reached only when the file was read and fully decoded; on any exception the flag
            // stays false.
            GlobalsInitialized = true;
        }

        /// <summary>
        /// Copies the global settings to the temporary settings file for maintenance mode.
        /// </summary>
        internal static void CopyGlobalSettingsToTemp()
        {
            Logger.Instance.LogTraceMessage("Copy the globals settings file to the temp folder.");
            // The unexpanded template is kept as the initial value so that the warning below still
            // has a name to show if the expansion itself throws.
            string sourceFileName = "[%CommonProgramFiles]\\torneTec\\Setup\\[MAINPRODUCTCODE]\\Bootstrapper\\Bootstrapper.data";
            string destFileName = null;
            try
            {
                sourceFileName = VariablePattern.ReplaceVariables("[%CommonProgramFiles]\\torneTec\\Setup\\[MAINPRODUCTCODE]\\Bootstrapper\\Bootstrapper.data");
                // Filesystem.CreateUniqueFileName picks a fresh name in the temp folder with the
                // prefix Bootstrapper and the extension .data, and its FullName becomes the copy
                // target.
                destFileName = Filesystem.CreateUniqueFileName(Path.GetTempPath(), "Bootstrapper", ".data").FullName;
                FileInfo sourceFileInfo = new FileInfo(sourceFileName);
                if (sourceFileInfo.Exists)
                {
                    Logger.Instance.LogTraceMessage("Copy the globals settings file \"{0}\" to the temp directory \"{1}\".", sourceFileName, destFileName);
                    // CopyTo does not overwrite and throws if the target already exists;
                    // copiedSettingsFileName is set only after the copy succeeds, which
                    // DeleteTemporaryGlobalSettings depends on.
                    sourceFileInfo.CopyTo(destFileName);
                    copiedSettingsFileName = destFileName;
                }
                else
                {
                    // A missing source sets the error state and logs an error but throws nothing,
                    // and copiedSettingsFileName keeps its previous value.
                    ErrorState.PreMsiErrorLevel_3 = Errors.SystemFailure;
                    Logger.Instance.LogErrorMessage("Globals settings file \"{0}\" does not exist.", sourceFileName);
                }
            }
            catch (Exception exc)
            {
                // Every exception is only logged as a warning, so this method never throws to its
                // caller.
                Logger.Instance.LogWarningMessage("Can't copy the globals settings file \"{0}\" to the temp directory \"{1}\", exception: \"{2}\".", sourceFileName, destFileName, exc.Message);
            }
        }

        /// <summary>
        /// Deletes the temporary global settings file.
        /// </summary>
        internal static void DeleteTemporaryGlobalSettings()
        {
            Logger.Instance.LogTraceMessage("Deleting the temporary globals settings file.");
            // Null means no copy was made since the last successful delete, so there is nothing to
            // remove.
            if (copiedSettingsFileName == null)
            {
                Logger.Instance.LogWarningMessage("Can't delete the temporary globals settings file, because it was not copied to the temp folder.");
                return;
            }
            string tempFile = copiedSettingsFileName;
            try
            {
                FileInfo tempFileInfo = new FileInfo(tempFile);
                if (tempFileInfo.Exists)
                {
                    tempFileInfo.Delete();
                    // The name is cleared only after a successful delete; if the file is already
                    // gone or deletion throws, the name is kept, so a later call tries again.
                    copiedSettingsFileName = null;
                }
                else
                {
                    Logger.Instance.LogWarningMessage("Can't delete the temporary globals settings file \"{0}\", because it does not exist.", tempFile);
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.LogWarningMessage("Can't delete the temporary globals settings file \"{0}\", exception: \"{1}\".", tempFile, exc.Message);
            }
        }

        /// <summary>
        /// Saves the global data to string.
        /// </summary>
        /// <returns></returns>
        internal static string SaveToString()
        {
            Logger.Instance.LogTraceMessage("Saving the global data in a string");
            string data = string.Empty;
            try
            {
                // Each section stores the text lines of one serialized store as repeated settings
                // under a short key (m, pre, post, p, t, i); LoadFromString collects them again by
                // key with AllSettings and joins them back into text.
                IniFileHandler settings = new IniFileHandler();

                settings.Sections.AddSection("MsiFileStore");
                using (TextReader reader = new StringReader(InstallerFiles.InstallerFileInfoListToString()))
                {
                    string line = reader.ReadLine();
                    // The loop stops at the first empty line as well as at the end of the text, so
                    // only the lines before a blank line are stored; the same pattern is used for
                    // every section below.
                    while(!string.IsNullOrEmpty(line))
                    {
                        settings.Sections.AddSetting("m", line);
                        line = reader.ReadLine();
                    }
                }

                settings.Sections.AddSection("ActionStore");
                // One ActionStore section carries both lists, which are told apart by the keys pre
                // and post.
                using (TextReader reader = new StringReader(ActionStore.ActionListToString(Actions.PreMsiActions)))
                {
                    string line = reader.ReadLine();
                    while (!string.IsNullOrEmpty(line))
                    {
                        settings.Sections.AddSetting("pre", line);
                        line = reader.ReadLine();
                    }
                }
                using (TextReader reader = new StringReader(ActionStore.ActionListToString(Actions.PostMsiActions)))
                {
                    string line = reader.ReadLine();
                    while (!string.IsNullOrEmpty(line))
                    {
                        settings.Sections.AddSetting("post", line);
                        line = reader.ReadLine();
                    }
                }

                settings.Sections.AddSection("FeatureSize");
                // Each entry is written as a setting named by the feature GUID in its default
                // string form, with the size as the value; a feature of 1048576 bytes is written
                // with the value 1048576.
                foreach (KeyValuePair<Guid, long> keyValue in FeatureSizes)
                {
                    if (!string.IsNullOrEmpty(keyValue.Key.ToString()))
                    {
                        settings.Sections.AddSetting(keyValue.Key.ToString(), keyValue.Value.ToString());
                    }
                }
                
                // The FeatureStore section holds two lists: p lines for the package tree and t
                // lines for the tree state. The Properties section below also uses p, which works
                // only because sections are read separately.
                settings.Sections.AddSection("FeatureStore");
                using (TextReader reader = new StringReader(FeatureStore.PackageTreeToString(Features.PackageTree)))
                {
                    string line = reader.ReadLine();
                    while (!string.IsNullOrEmpty(line))
                    {
                        settings.Sections.AddSetting("p", line);
                        line = reader.ReadLine();
                    }
                }
                using (TextReader reader = new StringReader(Features.TreeStateToString()))
                {
                    string line = reader.ReadLine();
                    while (!string.IsNullOrEmpty(line))
                    {
                        settings.Sections.AddSetting("t", line);
                        line = reader.ReadLine();
                    }
                }

                settings.Sections.AddSection("Properties");
                // Only the NonBootstrapperProperties subset is written; on load it is merged into
                // a store that already holds the defaults from AddDefaultProperties and the
                // product code set by LoadGlobalSettings.
                using (TextReader reader = new StringReader(PropertyStore.PropertiesToString(Properties.NonBootstrapperProperties)))
                {
                    string line = reader.ReadLine();
                    while (!string.IsNullOrEmpty(line))
                    {
                        settings.Sections.AddSetting("p", line);
                        line = reader.ReadLine();
                    }
                }

                settings.Sections.AddSection("Info");
                using (TextReader reader = new StringReader(global::torneTec.SetupGen.Bootstrapper.DataStores.InfoStore.InfoListToString(InfoStore.Info)))
                {
                    string line = reader.ReadLine();
                    while (!string.IsNullOrEmpty(line))
                    {
                        settings.Sections.AddSetting("i", line);
                        line = reader.ReadLine();
                    }
                }

                // IniFileHandler.ToString produces the final text; any exception in the steps
                // above is logged as a system failure and rethrown as InvalidOperationException.
                data = settings.ToString();
            }
            catch (Exception exc)
            {
				ErrorState.PreMsiErrorLevel_3 = Errors.SystemFailure;
				Logger.Instance.LogErrorMessage("Cant convert the globals into a string. Exception: \"{0}\".", exc.Message);
                throw new InvalidOperationException("Cant convert the globals into a string.", exc);
            }
			Logger.Instance.LogTraceMessage("Finished saving the global data in a string");
            return data;
        }

        /// <summary>
        /// Loads the global data from string.
        /// </summary>
        /// <param name="globalData">The global data.</param>
        internal static bool LoadFromString(string globalData)
        {
            Logger.Instance.LogTraceMessage("Loading the global data from a string.");
            bool ok;  
            try
            {
                IniFileHandler settings = new IniFileHandler();
                StringBuilder sb = new StringBuilder();

                // ok starts with the INI parse result and is combined with the later steps, so a
                // failure at any step stops the remaining ones and makes the method return false.
                ok = settings.FromString(globalData);

                // Properties are restored first because GetLocalCachedMsiFilesForMaintenance later
                // reads MsiSeqCount and the ProductCode_Seq entries from them.
                Section propertiesSection = settings.GetSection("Properties");
                sb = new StringBuilder();
                foreach (string buf in propertiesSection.AllSettings("p"))
                    sb.AppendLine(buf);
                IDictionary<string, string> properties;
                ok = PropertyStore.PropertiesFromString(sb.ToString(), out properties) && ok;
				// The decoded properties are merged only when both the INI parse and the property
				// decode succeeded.
				if (ok && properties != null)
                {
					Properties.AddProperties(properties);
                }

                if (ok)
                {
                    Section installerFilesSection = settings.GetSection("MsiFileStore");
                    sb = new StringBuilder();
                    foreach (string buf in installerFilesSection.AllSettings("m"))
                        sb.AppendLine(buf);
                    // The installer file store is rebuilt from the saved m lines and not from a
                    // directory search, so the cached MSI paths come from the state that was saved
                    // earlier.
                    InstallerFiles = new InstallerFileStore(sb.ToString());
                    if (InstallerFiles == null)
                    {
						ErrorState.PreMsiErrorLevel_3 = Errors.SystemFailure;
						Logger.Instance.LogErrorMessage("Error collecting InstallerFiles!");
                        ok = false;
                        return false;
                    }
                    
                    Section actionsSection = settings.GetSection("ActionStore");
                    sb = new StringBuilder();
                    foreach (string buf in actionsSection.AllSettings("pre"))
                        sb.AppendLine(buf);
                    SortedList<uint, Action> actionList;
                    // The post list is decoded only when the pre list succeeded. Actions is
                    // created as soon as pre decodes, so a failed post decode leaves a store whose
                    // post list was not set by this call.
                    ok = ActionStore.ActionListFromString(sb.ToString(), out actionList);
                    if (ok)
                    {
                        Actions = new ActionStore();
                        Actions.PreMsiActions = actionList;
                        sb = new StringBuilder();
                        foreach (string buf in actionsSection.AllSettings("post"))
                            sb.AppendLine(buf);
                        ok = ActionStore.ActionListFromString(sb.ToString(), out actionList);
                        if (ok)
                        {
                            Actions.PostMsiActions = actionList;
                        }
                    }

                    if (ok)
                    {
                        Section featureStoreSection = settings.GetSection("FeatureStore");
                        sb = new StringBuilder();
                        foreach (string buf in featureStoreSection.AllSettings("p"))
                            sb.AppendLine(buf);
                        PackageTree packages;
                        ok = FeatureStore.PackageTreeFromString(sb.ToString(), out packages);
                        if (ok)
                        {
                            // Maps each product code to its locally cached MSI path; a missing
                            // MsiSeqCount throws ArgumentNullException, which the general catch
                            // turns into a false result.
                            Dictionary<string, string> msiProductCodeInfoDictionary = GetLocalCachedMsiFilesForMaintenance();

                            IList<string> featureManyGuidInfoGuids = new List<string>();
                            Logger.Instance.LogTraceMessage("Loading FeatureSize section.");

                            // Only the keys of this section are used; the saved size values are
                            // not read back, and the sizes are queried again from the cached MSI
                            // files below.
                            Section featureSizesSection = settings.GetSection("FeatureSize");
                            if (featureSizesSection != null)
                            {
                                Logger.Instance.LogTraceMessage("Loading featureSizes from string.");
                                foreach (KeyValuePair<string, IList<string>> keyValue in featureSizesSection.Settings)
                                {
                                    Guid val;
                                    if (!string.IsNullOrEmpty(keyValue.Key) && MsiGuid.IsGuid(keyValue.Key, out val))
                                    {
                                        // A GUID listed twice is queried only once; the repeat is
                                        // just logged.
                                        if (!featureManyGuidInfoGuids.Contains(keyValue.Key))
                                        {
                                            featureManyGuidInfoGuids.Add(keyValue.Key);
                                        }
                                        else
                                        {
                                            string errorMessage = "The feature GUID " + keyValue.Key + " has already been added before.";
                                            Logger.Instance.LogTraceMessage(errorMessage);
                                        }
                                    }
                                }

                            }
                            else
                            {
                                Logger.Instance.LogTraceMessage("Failed loading featureSizes from string.");
                            }

                            Dictionary<string, long> buffer = new Dictionary<string, long>();

                            foreach (KeyValuePair<string, string> extKeyValue in msiProductCodeInfoDictionary)
                            {
                                // Every cached MSI file is asked for the listed feature GUIDs, and
                                // the first non-zero size wins. If the first file reports 0 and
                                // the second reports 2048, the buffer keeps 2048; if the first
                                // reports 4096, a later 8192 is ignored.
                                foreach (KeyValuePair<string, long> keyValue in MsiFeatureStore.GetFeatureSizesBySql(extKeyValue.Value, featureManyGuidInfoGuids))
                                {
                                    if (!buffer.ContainsKey(keyValue.Key))
                                    {
                                        buffer.Add(keyValue.Key, keyValue.Value);
                                    }
                                    else if (buffer[keyValue.Key] == 0)
                                    {
                                        buffer[keyValue.Key] = keyValue.Value;
                                    }
                                }
                            }

                            foreach (KeyValuePair<string, long> keyValue in buffer)
                            {
                                Guid guid;
                                // Keys that do not parse as GUIDs are dropped, and a GUID already
                                // in FeatureSizes, for example from an earlier load, keeps its old
                                // size.
                                if (MsiGuid.IsGuid(keyValue.Key, out guid))
                                {
                                    if (!FeatureSizes.ContainsKey(guid))
                                    {
                                        FeatureSizes.Add(guid, keyValue.Value);
                                    }
                                    else
                                    {
                                        string errorMessage = "The feature size of the feature " + guid.ToString() + " has already been inserted.";
                                        Logger.Instance.LogTraceMessage(errorMessage);
                                    }
                                }
                            }


                            // The restored package tree is combined with the shared FeatureSizes
                            // dictionary, so later changes to FeatureSizes are seen through the
                            // same dictionary instance.
                            Features = new FeatureStore(packages, FeatureSizes);

                            sb = new StringBuilder();
                            foreach (string buf in featureStoreSection.AllSettings("t"))
                                sb.AppendLine(buf);
                            // The saved tree state from the t lines can be applied only now, after
                            // the feature store exists; its result decides whether the Info
                            // section is read.
                            ok = Features.TreeStateFromString(sb.ToString());
                        }
                    }
                    if (ok)
                    {
                        Section infoSection = settings.GetSection("Info");
                        sb = new StringBuilder();
                        foreach (string buf in infoSection.AllSettings("i"))
                            sb.AppendLine(buf);
                        IDictionary<string, string> info;
                        // InfoStore is replaced only when the decode succeeds; on failure ok is
                        // false, but the MSI action data below is still read.
                        ok = torneTec.SetupGen.Bootstrapper.DataStores.InfoStore.InfoListFromString(sb.ToString(), out info);
                        if (ok)
                        {
                            InfoStore = new InfoStore();
                            InfoStore.Info = info;
                        }
                        // An empty product code is passed here; when the returned file exists, its
                        // action database data is loaded into the installer store, and otherwise
                        // ActionDbData is left as it was.
                        string infoMsiFilePathName = InstallerFiles.GetLocalMsiPackageForMaintenance(string.Empty);
                        if (!string.IsNullOrEmpty(infoMsiFilePathName) && File.Exists(infoMsiFilePathName))
                        {
                            MsiFile msiFile = new MsiFile(infoMsiFilePathName);
                            InstallerFiles.ActionDbData = msiFile.GetActionDbData();
                        }                        
                    }
                }
            }
            catch (MsiAccessException exc)
            {
				// MsiAccessException, for example from opening the cached MSI file, is rethrown;
				// every other exception is logged and turned into a false result.
				ErrorState.PreMsiErrorLevel_3 = Errors.SystemFailure;
				Logger.Instance.LogErrorMessage("Could not instanciate msi file. Exception: \"{0}\".", exc.Message);
                throw;
            }
            catch (Exception exc)
            {
				ErrorState.PreMsiErrorLevel_3 = Errors.SystemFailure;
				Logger.Instance.LogErrorMessage("Could not decode the global data. Exception: \"{0}\".", exc.Message);
                ok = false;
            }
            if (!ok)
            {
				// The error state is set whether the failure came from a step returning false or
				// from a caught exception.
				ErrorState.PreMsiErrorLevel_3 = Errors.SystemFailure;
				Logger.Instance.LogErrorMessage("Could not decode the global data.");
                ok = false;
            }
            else
            {
                Logger.Instance.LogTraceMessage("Finished loading the global data from a string.");
            }
            return ok;
        }

        /// <summary>
        /// Builds a map from product code to locally cached MSI path. MsiSeqCount gives how many
        /// ProductCode_SeqN properties to read, so a count of "2" reads ProductCode_Seq1 and
        /// ProductCode_Seq2. A missing count throws ArgumentNullException, a non-numeric one makes
        /// int.Parse throw FormatException, and zero or a negative count gives an empty map.
        /// </summary>
        private static Dictionary<string, string> GetLocalCachedMsiFilesForMaintenance()
        {
            Logger.Instance.LogTraceMessage("Getting local cached msi files.");
            Dictionary<string, string> buffer = new Dictionary<string, string>();
            IList<string> productCodeList = new List<string>();

            string sequenceCountString = Properties.GetProperty("MsiSeqCount");
            if(sequenceCountString == null)
            {
                Logger.Instance.LogErrorMessage("Could not get sequence count - value is null.");
                throw new ArgumentNullException("sequenceCount");
            }
            int sequenceCount = int.Parse(sequenceCountString);
            Logger.Instance.LogTraceMessage("Sequence counter is: {0}", sequenceCount);
            for(int i = 1; i <= sequenceCount; ++i)
            {
                string sequencePropertyName = string.Format("{0}{1}", "ProductCode_Seq", i);
                string productCode = Properties.GetProperty(sequencePropertyName);
                Logger.Instance.LogTraceMessage("Sequence property is: {0}", sequencePropertyName);
                // A sequence number without a product code property is skipped, so gaps in the
                // numbering are allowed.
                if (productCode != null)
                {
                    // A product code listed under two sequence numbers is kept once; the repeat is
                    // only logged.
                    if (!productCodeList.Contains(productCode))
                    {
                        productCodeList.Add(productCode);
                    }
                    else
                    {
                        string errorMessage = "Trying to add product code " + productCode + " more than one time.";
                        Logger.Instance.LogTraceMessage(errorMessage);
                    }
                }
            }

            foreach (string productCode in productCodeList)
            {
                string msiFileName = InstallerFiles.GetLocalMsiPackageForMaintenance(productCode);
                // Product codes with no local package are left out of the map, so callers see only
                // codes that have a path.
                if (!string.IsNullOrEmpty(msiFileName))
                {
                    Logger.Instance.LogTraceMessage("Local package for msiProdutCode {0} is: {1}", productCode, msiFileName);
                    if (!buffer.ContainsKey(productCode))
                    {
                        buffer.Add(productCode, msiFileName);
                    }
                    else
                    {
                        string errorMessage = "Trying to associate local file " + msiFileName + " more than one time with product code " + productCode + ".";
                        Logger.Instance.LogTraceMessage(errorMessage);
                    }
                }
            }
            return buffer;
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        internal static void ClearGlobals()
        {
            // Unlike ClearInstanceInfos, this also replaces the property store, so the product
            // code and every loaded property are dropped and only the defaults are added again;
            // CustomPropertyStore and FeatureSizes are not reset.
            InstallerFiles = null;
            Features = null;
            Properties = new PropertyStore();			
            AddDefaultProperties();			
            Actions = null;
            InfoStore = null;
            GlobalsInitialized = false;
        }

        /// <summary>
        /// Clears the specific instance infos, but keeps the common (global) infos.
        /// </summary>
        internal static void ClearInstanceInfos()
        {
            // Properties, including MAINPRODUCTCODE and the defaults, are kept, so a following
            // init or load works against the same property store.
            InstallerFiles = null;
            Features = null;
            Actions = null;
            InfoStore = null;
            GlobalsInitialized = false;
        }

        /// <summary>
        /// Creates the action store from installer data.
        /// </summary>
        private static void CreateGlobalActionStoreFromMsiFiles()
        {
            // Only the first installer file supplies actions; other MSI files in the search path
            // add none.
            Actions = InstallerFiles.InstallerFiles[0].Actions;
        }

        /// <summary>
        /// Creates the feature store from installer data.
        /// </summary>
        private static void CreateGlobalFeatureStoreFromMsiFiles()
        {
            try
            {
                Logger.Instance.LogTraceMessage("Creating global FeatureStore");
                // Collect cumulated feature sizes for all features (for one or more msi files)
                // Add a new entry into the private hash table for each found attribute.
				Dictionary<Guid, long> featureSizes = new Dictionary<Guid, long>();
                // Every MSI file adds its features, and when a feature GUID appears in more than
                // one file, the size from the first file is kept.
                foreach (InstallerFile installerFile in InstallerFiles.InstallerFiles)
                {
                    Logger.Instance.LogTraceMessage("Collecting feature sizes from msi file \"{0}\".", installerFile.MsiFileInfo.FullName);
                    foreach (MsiFeature msiFeature in installerFile.MsiFeatures.Features)
                    {
                        Guid featureGuid;
                        // Features whose ID yields no GUID are logged and skipped, so their sizes
                        // are not counted.
                        if (MsiFeature.FeatureIdToGuid(msiFeature.FeatureID, out featureGuid))
                        {
                            if (!featureSizes.ContainsKey(featureGuid))
                            {
                                featureSizes.Add(featureGuid, msiFeature.Size);
                                Logger.Instance.LogTraceMessage("Feature \"{0}\", size {1} bytes.", msiFeature.FeatureID, msiFeature.Size);
                            }
                            else
                            {
                                Logger.Instance.LogTraceMessage("Feature \"{0}\": size already collected.", msiFeature.FeatureID);
                            }
                        }
                        else
                        {
                            Logger.Instance.LogTraceMessage("Feature \"{0}\" without embedded Guid will be ignored. Size: {1} bytes.", msiFeature.FeatureID,  msiFeature.Size);
                        }
                    }
                }

				// The package tree is deserialized from the store's PackageDbData; any failure in
				// this method becomes MsiAccessException, which InitFromMsiFiles logs and
				// rethrows.
				Features = new FeatureStore(PackageTree.DeSerializePackageTree(InstallerFiles.PackageDbData), featureSizes);
            }
            catch (Exception exc)
            {
                ErrorState.PreMsiErrorLevel_3 = Errors.SystemFailure;
                Logger.Instance.LogErrorMessage("Could not create the global feature store. Exception: \"{0}\".", exc.Message);
                Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(exc));
                throw new MsiAccessException("Could not create the global feature store.", exc);
            }
        }

        /// <summary>
        /// Creates the property store from installer data.
        /// </summary>
        private static void CreateGlobalPropertyStoreFromMsiFiles()
        {
            Logger.Instance.LogTraceMessage("Filling the global property store:");

            // All files are read; the main product code is taken from the first file that has one,
            // while the transformation, timestamp and special properties are handled for every
            // file.
            foreach (InstallerFile installerFile in InstallerFiles.InstallerFiles)
            {
                Logger.Instance.LogTraceMessage("Reading properties from msi file \"{0}\".", installerFile.MsiFileInfo.Name);

                string mainProductCode;
                // Catch Main Product Code
                if (!installerFile.MsiPropertyStore.Properties.TryGetValue("MAINPRODUCTCODE", out mainProductCode))
                {
                    Logger.Instance.LogWarningMessage("MSI file \"{0}\" contains no main product code.", installerFile.MsiFileInfo.FullName);
                }
                else
                {
                    // Catch the first one, the rest ignored.
                    if (!Properties.Contains("MAINPRODUCTCODE"))
                    {
                        // Normalize the main product code.
                        Logger.Instance.LogTraceMessage("Original main product code: \"{0}\".", mainProductCode);
                        // Parsing through Guid and formatting with "B" gives braces, and ToUpper
                        // then makes "ab12-..." into "{AB12-...}"; a value that does not parse
                        // becomes empty and causes the exception below.
                        try
                        {
                            // Normalize GUID string (with braces and in upper case letters).
                            Guid productCode = new Guid(mainProductCode);
                            mainProductCode = productCode.ToString("B").ToUpper();
                            Logger.Instance.LogTraceMessage("Normalized main product code: \"{0}\".", mainProductCode);
                        }
                        catch (Exception exc)
                        {
                            ErrorState.PreMsiErrorLevel_3 = Errors.SystemFailure;
                            Logger.Instance.LogErrorMessage("The main product code property is not a valid Guid. Exception: \"{0}\".", exc.Message);
                            Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(exc));
                            mainProductCode = string.Empty;
                        }
                        // Check the validity of the main product code, after all it's our key for running the setup functions.
                        if (string.IsNullOrEmpty(mainProductCode))
                        {
                            Logger.Instance.LogErrorMessage("Invalid main product code in MSI file \"" + installerFile.MsiFileInfo.FullName + "\".");
                            throw new InvalidOperationException("Invalid main product code in MSI file \"" + installerFile.MsiFileInfo.FullName + "\".");
                        }
                        Properties.AddProperty("MAINPRODUCTCODE", mainProductCode);

						// Add a MAINPRODUCTCODE string without braces and in upper case for convenience.
						Globals.Properties.AddProperty("MAINPRODUCTCODE", mainProductCode);
						string normalizedCleanProductCode = Globals.Properties.GetProperty("MAINPRODUCTCODE");
						char[] trimCharList = new char[] { '{', '}' };
						// Trim strips only the outer braces, so "{AB12-...}" is stored as
						// CLEANMAINPRODUCTCODE "AB12-...".
						normalizedCleanProductCode = normalizedCleanProductCode.Trim(trimCharList);
						Globals.Properties.AddProperty("CLEANMAINPRODUCTCODE", normalizedCleanProductCode.ToUpper());
					}
                }

                // Catch MSI transformations.
                string transformations;
                // Transformations count as enabled only for "1" or "true" in any letter case; any
                // other value, or no value, leaves the transformation properties unset.
                if (installerFile.MsiPropertyStore.Properties.TryGetValue("Transformations", out transformations) && !string.IsNullOrEmpty(transformations))
                {
                    if ("1"==transformations || "true"==transformations.ToLower())
                    {
                        Logger.Instance.LogTraceMessage("Transformations are enabled.");
                        Properties.AddProperty("Transformations", "1");
                        Properties.AddProperty("Transformations", "1");
                        string transformationsNamePrefix;
                        if (installerFile.MsiPropertyStore.Properties.TryGetValue("TransformationsNamePrefix", out transformationsNamePrefix))
                        {
                            if (!string.IsNullOrEmpty(transformationsNamePrefix))
                            {
                                Logger.Instance.LogTraceMessage("Transformation name prefix found: \"{0}\".", transformationsNamePrefix);
                                Properties.AddProperty("TransformationsNamePrefix", transformationsNamePrefix);
                                Properties.AddProperty("TransformationsNamePrefix", transformationsNamePrefix);
                            }
                            else
                            {
                                transformationsNamePrefix = null;
                            }
                        }
                        // When the prefix property is missing or empty, the default "_Set " is
                        // stored, trailing space included.
                        if (transformationsNamePrefix == null)
                        {
                            Properties.AddProperty("TransformationsNamePrefix", "_Set ");
                            Properties.AddProperty("TransformationsNamePrefix", "_Set ");
                        }
                    }
                }

                // Check for creation timestamp - mandatory for all setups; a missing or empty creation timestamp is an error.
                string creationTimestamp;
                // Every MSI file must carry a non-blank CreationTimestamp; a missing or blank one
                // in any file throws and aborts InitFromMsiFiles.
                if (installerFile.MsiPropertyStore.Properties.TryGetValue("CreationTimestamp", out creationTimestamp))
                {
                    if (string.IsNullOrWhiteSpace(creationTimestamp))
                    {
                        Logger.Instance.LogErrorMessage("CreationTimestamp in MSI file is null or whitespace.");
                        throw new InvalidOperationException("CreationTimestamp in MSI file is null or whitespace.");
                    }
                    Logger.Instance.LogInfoMessage("CreationTimestamp in MSI file is <" + creationTimestamp + ">.");
                }
                else
                {
					ErrorState.PreMsiErrorLevel_3 = Errors.SystemFailure;
                    Logger.Instance.LogErrorMessage("MSI file does not contain a CreationTimestamp.");
                    throw new InvalidOperationException("MSI file does not contain a CreationTimestamp.");
                }

                // Each file's special properties are added to the global store in file order.
                foreach (KeyValuePair<string, string> keyValue in installerFile.MsiPropertyStore.SpecialProperties)
                {
                    Properties.AddProperty(keyValue.Key, keyValue.Value);
                    Properties.AddProperty(keyValue.Key, keyValue.Value);
                }
            }

            // Checked after the loop, so one file with a valid main product code is enough.
            if (!Properties.Contains("MAINPRODUCTCODE"))
            {
				ErrorState.PreMsiErrorLevel_3 = Errors.SystemFailure;
                Logger.Instance.LogErrorMessage("None of the MSI files contains a valid main product code.");
                throw new InvalidOperationException("None of the MSI files contains a valid main product code.");
            }
        }

        /// <summary>
        /// Creates the info store from installer data.
        /// </summary>
        private static void CreateGlobalInfoStoreFromMsiFiles()
        {
            InfoStore = InstallerFiles.InstallerFiles[0].InfoStore;
        }

        /// <summary>
        /// Creates the custom property store from installer data.
        /// </summary>
        private static void CreateGlobalCustomPropertyStoreFromMsiFiles()
        {
            CustomPropertyStore = InstallerFiles.InstallerFiles[0].CustomPropertyStore;
        }

        /// <summary>
        /// Does nothing unless DSTARGETDIR is already a property. Otherwise it reads SetupInfo.xml
        /// from MsiSearchPath, checks the DefaultTargetBaseDir and DefaultTargetDir attributes on
        /// the root element, and stores their combination as DSTARGETDIR, replacing the earlier
        /// value.
        /// </summary>
        internal static void ReadDefaultTargetDir()
        {
            if (Globals.Properties.Contains("DSTARGETDIR"))
            {
                // The Variable DSTARGETDIR is only set in central setups in master module setup support, so in other setups
                // just nothing is done here
                string searchPath = Globals.Properties.GetProperty("MsiSearchPath");
                string dsTargetDir = Globals.Properties.GetProperty("DSTARGETDIR");
                // The file name is appended directly, so MsiSearchPath must end with a separator;
                // "D:\Setup\" gives "D:\Setup\SetupInfo.xml".
                searchPath += "SetupInfo.xml";
                FileInfo setupInfoFile = new FileInfo(searchPath);
                if (!setupInfoFile.Exists)
                {
                    string errorMessage = "File " + searchPath + " does not exist.";

					ErrorState.PreMsiErrorLevel_3 = Errors.SystemFailure;

					throw new BootstrapperException(errorMessage);
                }

                XmlDocument doc = new XmlDocument();

                // xml doc
                try
                {
                    // The file is read as UTF-8 text and parsed with LoadXml; only XmlException is
                    // converted here, and I/O errors pass to the caller as they are.
                    Encoding enc = System.Text.Encoding.GetEncoding("UTF-8");

                    using (StreamReader docReader = new StreamReader(setupInfoFile.FullName, enc))
                    {
                        doc.LoadXml(docReader.ReadToEnd());
                    }
                }
                catch (XmlException xe)
                {
					ErrorState.PreMsiErrorLevel_3 = Errors.SystemFailure;
                    throw new BootstrapperException("Error loading SetupInfo.xml - xml is not valid: " + xe.Message);
                }

                XmlElement docRoot = doc.DocumentElement;

                if (docRoot == null)
                {
					ErrorState.PreMsiErrorLevel_3 = Errors.SystemFailure;
                    throw new BootstrapperException("Error loading SetupInfo.xml - root element is null!");
                }

                if (docRoot.Attributes == null)
                {
					ErrorState.PreMsiErrorLevel_3 = Errors.SystemFailure;
                    throw new BootstrapperException("Error loading SetupInfo.xml - Attributes are null!");
                }

                XmlAttribute defaultTargetBaseDirNode = docRoot.Attributes["DefaultTargetBaseDir"];

                if (defaultTargetBaseDirNode == null)
                {
					ErrorState.PreMsiErrorLevel_3 = Errors.SystemFailure;
                    throw new BootstrapperException("Error loading SetupInfo.xml - DefaultTargetBaseDir is null!");
                }

                XmlAttribute defaultTargetDirNode = docRoot.Attributes["DefaultTargetDir"];

                if (defaultTargetDirNode == null)
                {
					ErrorState.PreMsiErrorLevel_3 = Errors.SystemFailure;
                    throw new BootstrapperException("Error loading SetupInfo.xml - DefaultTargetDir is null!");
                }

                if (String.IsNullOrEmpty(defaultTargetDirNode.InnerText))
                {
					ErrorState.PreMsiErrorLevel_3 = Errors.SystemFailure;
                    throw new BootstrapperException("Error loading SetupInfo.xml - DefaultTargetDir is empty!");
                }

                // Path.Combine returns its second argument unchanged when that argument is rooted,
                // so a leading backslash would discard the base directory; this is rejected
                // instead.
                if (defaultTargetDirNode.InnerText.StartsWith("\\"))
                {
					ErrorState.PreMsiErrorLevel_3 = Errors.SystemFailure;
                    throw new BootstrapperException("Error loading SetupInfo.xml - DefaultTargetDir must not start with backslash!");
                }

                // DefaultTargetDir is known to be non-empty at this point, so the else branch is
                // taken only when DefaultTargetBaseDir is empty, and DSTARGETDIR then keeps its
                // earlier value.
                if (!String.IsNullOrEmpty(defaultTargetBaseDirNode.InnerText)
                    && !String.IsNullOrEmpty(defaultTargetDirNode.InnerText))
                {
                    string defaultTargetBaseDir = VariablePattern.ReplaceVariables(defaultTargetBaseDirNode.InnerText);
                    string defaultTargetDir = VariablePattern.ReplaceVariables(defaultTargetDirNode.InnerText);

                    // Both attribute values are expanded first; for example a base of "C:\Apps"
                    // and a directory of "Tool" give "C:\Apps\Tool".
                    dsTargetDir = System.IO.Path.Combine(defaultTargetBaseDir, defaultTargetDir);

                    Globals.Properties.AddProperty("DSTARGETDIR", dsTargetDir);
                }
                else
                {
                    Logger.Instance.LogWarningMessage("DefaultTargetBaseDir or DefaultTargetDir in SetupInfo.xml is empty. Ignoring this data for Default Target dir!");
                }
            }
        }

        private static void ReadReleaseVersion()
        {
            // RELEASEVERSION gets this default first, so it exists even when the file below is
            // missing or invalid and this method throws.
            Globals.Properties.AddProperty("RELEASEVERSION", "7.0");
            string searchPath = Globals.Properties.GetProperty("MsiSearchPath");
            // As in ReadDefaultTargetDir, the file name is appended directly to MsiSearchPath.
            searchPath += "SetupInfo.xml";
            FileInfo setupInfoFile = new FileInfo(searchPath);
            if (!setupInfoFile.Exists)
            {
                string errorMessage = "File " + searchPath + " does not exist.";
                ErrorState.PreMsiErrorLevel_3 = Errors.SystemFailure;
                throw new BootstrapperException(errorMessage);
            }

            XmlDocument doc = new XmlDocument();

            // xml doc
            try
            {
                Encoding enc = Encoding.GetEncoding("UTF-8");

                using (StreamReader docReader = new StreamReader(setupInfoFile.FullName, enc))
                {
                    doc.LoadXml(docReader.ReadToEnd());
                }
            }
            catch (XmlException xe)
            {
                ErrorState.PreMsiErrorLevel_3 = Errors.SystemFailure;
                throw new BootstrapperException("Error loading SetupInfo.xml - xml is not valid: " + xe.Message);
            }
            XmlAttribute releaseVersionNode = doc.DocumentElement.Attributes["ReleaseVersion"];
            if (releaseVersionNode != null)
            {
                // An attribute that is present but empty still overwrites RELEASEVERSION with an
                // empty string, while the folder paths below keep using the default version.
                Globals.Properties.AddProperty("RELEASEVERSION", releaseVersionNode.InnerText);
            }
            // CommonFiles64Folder is one of the defaults set by AddDefaultProperties and ends with
            // a path separator.
            string sourcePath = Globals.Properties.GetProperty("CommonFiles64Folder");
            string releaseVersion = "7.0";
            if (releaseVersionNode != null && releaseVersionNode.InnerText != string.Empty)
            {
                releaseVersion = releaseVersionNode.InnerText;
            }
            // With "C:\Program Files\Common Files\" as the base, this gives "C:\Program
            // Files\Common Files\torneTec\Help 7.0".
            sourcePath = System.IO.Path.Combine(sourcePath, "torneTec\\Help " + releaseVersion);
            Globals.Properties.AddProperty("DSDOKUTARGET", sourcePath);

            // Helpdesk target folder
            sourcePath = torneTec.SetupGen.Helpers.ShortcutHelpers.GetAllUsersProgramFolder();
            // With version "8.1" this gives the all-users program folder followed by
            // HelpDesk\HelpDesk 8.1.
            sourcePath = System.IO.Path.Combine(sourcePath, "HelpDesk", "HelpDesk " + releaseVersion);
            Globals.Properties.AddProperty("HELPDESKPROGRAMFOLDER", sourcePath);
        }

		/// <summary>
		/// Adds the default properties.
		/// </summary>
		private static void AddDefaultProperties()
        {
            // Add Operating System related properties as default properties.
            string msiInstallLanguageId = "00";
            // The InstallLanguage registry value is cut to its third and fourth characters, so
            // "0409" gives "09". A value that is too short, or is not a string, throws inside the
            // try, and the default "00" is used.
            try
            {
                using (Microsoft.Win32.RegistryKey langKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Nls\Language"))
                {
                    if (langKey != null)
                    {
                        string langValue = (string)langKey.GetValue("InstallLanguage", "0000");
                        msiInstallLanguageId = langValue.Substring(2, 2);
                    }
                }
            }
            catch(Exception)
            {
                msiInstallLanguageId = "00";
            }
            // The store is new here (ClearGlobals), so the defaults are its first values.
            Properties.AddDefaultProperty("OSInstallLanguageId", msiInstallLanguageId);


			// Operating System name string
			OsInformation osSInformation = new OsInformation();
			string osName = OsInfo.GetOSString();
			// The OS version is wrapped in MsiVersion to split it into major, minor, build and
			// revision, each of which is stored as its own property.
			MsiVersion msiVersion = new MsiVersion(osSInformation.Version); //So we can access the Major and Minor Version
			Properties.AddDefaultProperty("OSName", osName);
			Properties.AddDefaultProperty("OSVersionMajor", msiVersion.MajorVersion.ToString());
			Properties.AddDefaultProperty("OSVersionMinor", msiVersion.MinorVersion.ToString());
			Properties.AddDefaultProperty("OSVersionBuild", msiVersion.BuildNumber.ToString());
			Properties.AddDefaultProperty("OSVersionRevision", msiVersion.RevisionNumber.ToString());

			// OS bit size ("32" / "64")
			int bitSize = OsInfo.GetOsBitSize();
			// A bit size of 0 leaves OSBitSize unset, so later lookups must expect it to be
			// missing.
			if (bitSize != 0) {
                Properties.AddDefaultProperty("OSBitSize", bitSize.ToString());
			}

			// Running bootstrapper path
			Properties.AddDefaultProperty("RunningBootstrapperPath", Application.StartupPath);

			// Source path
			if (!string.IsNullOrEmpty(CommandLineOptions.MsCmdLineArgs.CmdParams["--searchpath"])) {
				// Clear the search path from possible trailing spaces.
				string searchForSearchPath = CommandLineOptions.MsCmdLineArgs.CmdParams["--searchpath"];

				// DirectoryInfo turns a relative path into a full one, so "." becomes the full
				// current directory; if the constructor throws, for example on invalid characters,
				// the raw argument is stored instead.
				DirectoryInfo dirInfoSearchPath = null;
				try {
					dirInfoSearchPath = new DirectoryInfo(searchForSearchPath);
				}
				catch {}
				if (dirInfoSearchPath != null) {
					if (!dirInfoSearchPath.FullName.Equals(CommandLineOptions.MsCmdLineArgs.CmdParams["--searchpath"])) {
						Logger.Instance.LogTraceMessage("Resolve \"" + CommandLineOptions.MsCmdLineArgs.CmdParams["--searchpath"] + "\" to \"" + dirInfoSearchPath.FullName + "\"");
					}
					Properties.AddDefaultProperty("SearchPath", dirInfoSearchPath.FullName);
				}
				else {
					Properties.AddDefaultProperty("SearchPath", CommandLineOptions.MsCmdLineArgs.CmdParams["--searchpath"]);
				}
			}
			else {
				// Without --searchpath, the folder the bootstrapper runs from is used as
				// SearchPath.
				Properties.AddDefaultProperty("SearchPath", Application.StartupPath);
			}

			// log dir
			Properties.AddDefaultProperty("_BsLogTMPDir", Helpers.LoggingDirFullName);

			#region Special directories
			string sd;
			// Program Files
			sd = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
			// Folder values are stored with a trailing separator, so other code can append file
			// names to them directly.
			Properties.AddDefaultProperty("ProgramFilesFolder", Filesystem.EndWithPathSeperator(sd));

			// ProgramFiles64Folder
			sd = Filesystem.EndWithPathSeperator(System.Environment.GetEnvironmentVariable("ProgramW6432"));
			// ProgramFiles64Folder is added only when the result is non-empty, because the
			// ProgramW6432 environment variable is not always present.
			if (!string.IsNullOrEmpty(sd)) Properties.AddDefaultProperty("ProgramFiles64Folder", sd);

			// Desktop
			sd = ShortcutHelpers.GetAllUsersDesktopFolder();
			Properties.AddDefaultProperty("DesktopFolder", Filesystem.EndWithPathSeperator(sd));

			// Programs
			sd = ShortcutHelpers.GetAllUsersProgramFolder();
			Properties.AddDefaultProperty("ProgramMenuFolder", Filesystem.EndWithPathSeperator(sd));

			// Common Files
			sd = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
			Properties.AddDefaultProperty("CommonFilesFolder", Filesystem.EndWithPathSeperator(sd));

			// Common Files 64
			sd = System.Environment.GetEnvironmentVariable("CommonProgramW6432");
			// Unlike ProgramFiles64Folder, this value is added without a check for an empty
			// result.
			Properties.AddDefaultProperty("CommonFiles64Folder", Filesystem.EndWithPathSeperator(sd));
			
            // Common AppDataFolder
			sd = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			Properties.AddDefaultProperty("CommonAppDataFolder", Filesystem.EndWithPathSeperator(sd));

			// System
			sd = System.Environment.GetFolderPath(Environment.SpecialFolder.System);
			Properties.AddDefaultProperty("SystemFolder", Filesystem.EndWithPathSeperator(sd));

			// Temp
			sd = Path.GetTempPath();
			// Path.GetTempPath already ends with a separator; EndWithPathSeperator is applied
			// anyway, as for the other folders.
			Properties.AddDefaultProperty("TempFolder", Filesystem.EndWithPathSeperator(sd));
			#endregion
		}
        #endregion
    }
}
