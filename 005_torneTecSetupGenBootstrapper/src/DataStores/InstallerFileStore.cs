/*
 * Finds the MSI packages of a setup, orders them by the install sequence stored in each package,
 * and drives installs, uninstalls and repairs of them inside one Windows Installer transaction.
 * The constructor that scans a folder fills two parallel lists indexed by sequence minus one, and
 * also publishes product codes and database data through Globals.Properties. The static Install,
 * Uninstall and RepairInstalledFeatures methods read Globals.InstallerFiles rather than the
 * instance they belong to, so that global must already hold a populated store. Each of the three
 * begins a transaction, runs one MSI call per package with a background progress ticker, then
 * commits or rolls back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;

using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.Arp;
using torneTec.SetupGen.Helpers.Communication;
using torneTec.SetupGen.Helpers.MsiFileAccess;
using torneTec.SetupGen.Helpers.MsInstallerInterface;
using torneTec.SetupGen.Helpers.Parser;
using torneTec.SetupGen.Helpers.Progress;

using Tornetec.SetupGen.Logging;

using torneTec.SetupGen.Bootstrapper.ErrorStates;

namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    public class InstallerFileStore
    {
        /// <summary>
        /// Per-package data kept after the MSI file is closed. It is what
        /// InstallerFileInfoListToString serialises and what Install iterates, so it must hold
        /// everything the install step needs without reopening the database.
        /// </summary>
        public class InstallerFileInfo
        {
            private String pathName;
            private String productCode;
            private UInt32 installSequence;
            /// <summary>
            /// FeatureGuids and FeatureIds are read as parallel lists: CollectFeaturesToInstall
            /// takes a GUID's index and reads the feature id at that same index. The
            /// folder-scanning constructor adds to both in the same step, which keeps them aligned.
            /// </summary>
            private IList<Guid> featureGuids;
            private IList<String> featureIds;

            internal String PathName
            {
                get
                {
                    return pathName;
                }
                set
                {
                    pathName = value;
                }
            }
            internal String ProductCode
            {
                get
                {
                    return productCode;
                }
                set
                {
                    productCode = value;
                }
            }
            internal UInt32 InstallSequence
            {
                get
                {
                    return installSequence;
                }
                set
                {
                    installSequence = value;
                }
            }
            internal IList<Guid> FeatureGuids
            {
                get
                {
                    return featureGuids;
                }
                set
                {
                    featureGuids = value;
                }
            }
            internal IList<String> FeatureIds
            {
                get
                {
                    return featureIds;
                }
                set
                {
                    featureIds = value;
                }
            }
        }

        /// <summary>
        /// Slot N-1 holds the package whose install sequence is N. The scanning constructor
        /// pre-fills every slot with null so that packages found in any order can be dropped
        /// straight into their slot.
        /// </summary>
        private IList<InstallerFile> m_InstallerFiles = new List<InstallerFile>();
        /// <summary>
        /// Kept index-aligned with m_InstallerFiles by the scanning constructor; the string
        /// constructor instead appends entries in the order of the serialised lines.
        /// </summary>
        private IList<InstallerFileInfo> m_InstallerFileInfos = new List<InstallerFileInfo>();

        /// <summary>
        /// Filled only from the package with install sequence 1, by calls on that InstallerFile
        /// while it is still open.
        /// </summary>
        private byte[] m_PackageDbData;
        private byte[] m_ActionDbData;

        internal IList<InstallerFile> InstallerFiles
        {
            get
            {
                return m_InstallerFiles;
            }
        }
        internal IList<InstallerFileInfo> InstallerFileInfos
        {
            get
            {
                return m_InstallerFileInfos;
            }
            private set
            {
                m_InstallerFileInfos = value;
            }
        }
        internal byte[] PackageDbData
        {
            get
            {
                return m_PackageDbData;
            }
            private set
            {
                m_PackageDbData = value;
            }
        }
        internal byte[] ActionDbData
        {
            get
            {
                return m_ActionDbData;
            }
            set
            {
                m_ActionDbData = value;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="searchPath"></param>
        /// <param name="wildcard"></param>
        internal InstallerFileStore(String searchPath, String wildcard)
        {
            // Both checks run before any logging or file access, so an empty argument never leaves
            // a half-built store behind.
            if (String.IsNullOrEmpty(searchPath))
            {
                throw new ArgumentNullException("searchPath", "searchPath must not be empty.");
            }
            if (String.IsNullOrEmpty(wildcard))
            {
                throw new ArgumentNullException("wildcard", "wildcard must not be empty.");
            }

            Logger.Instance.LogTraceMessage("Collecting MSI files from path \"{0}\", MSI wildcard: \"{1}\"", searchPath, wildcard);
            String[] msiPathFileNames;
            try
            {
                // SearchOption.AllDirectories makes the scan recursive, so packages in subfolders
                // also count towards the total that limits valid sequence numbers.
                msiPathFileNames = Directory.GetFiles(searchPath, wildcard, SearchOption.AllDirectories);
                // One null placeholder per file found in each list. Because of this the list count
                // equals the number of files from the start, which is what the range check and the
                // MsiSeqCount property rely on.
                for (int i = 0; i < msiPathFileNames.Length; i++)
                {
                    InstallerFiles.Add(null);
                    InstallerFileInfos.Add(null);
                }
                Logger.Instance.LogTraceMessage("Found the following MSI files:");
                foreach (var fileName in msiPathFileNames)
                {
                    Logger.Instance.LogTraceMessage("    {0}", fileName);
                }
            }
            catch (Exception ex)
            {
                // Any failure of the directory scan, such as a missing folder, is logged with its
                // stack trace and rethrown as an MsiAccessException that keeps the original
                // exception as its inner exception.
                ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage("Error collecting MSI files in path \"{0}{1}\", exception: \"{2}\".", searchPath, wildcard, ex.Message);
                Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
                throw new torneTec.SetupGen.Helpers.MsInstallerInterface.MsiAccessException("Error collecting MSI files in path \"" + searchPath + wildcard + "\".", ex);
            }

            // Files are processed in the order GetFiles returns them, not in sequence order;
            // sequence order comes only from the slot each file is stored in.
            foreach (var pathFileName in msiPathFileNames)
            {
                Logger.Instance.LogTraceMessage("Processing MSI file \"{0}\".", pathFileName);

                InstallerFile installerFile = null;

                try
                {
                    // NotImplementedException is logged and rethrown unchanged. Any other failure
                    // to open a package disposes the InstallerFile objects already stored, clears
                    // InstallerFiles and rethrows as MsiAccessException.
                    installerFile = new InstallerFile(pathFileName);
                }
                catch (NotImplementedException ex)
                {
                    Logger.Instance.LogErrorMessage(ex.Message);
                    throw;
                }
                catch (Exception ex)
                {
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    Logger.Instance.LogErrorMessage("Error opening MSI file \"{0}\", exception: \"{1}\".", pathFileName, ex.Message);
                    Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
                    foreach (InstallerFile installerFile2 in InstallerFiles)
                    {
                        if (null != installerFile2) installerFile2.Dispose();
                    }
                    InstallerFiles.Clear();
                    throw new MsiAccessException("Error opening MSI file \"" + pathFileName + "\".", ex);
                }

                String tmpSeqInfo;
                Int32 sequenceNumber;
                // Each package must carry an MsiInstallSequence entry in the info store that the
                // InstallerFile exposes. Without it the whole constructor fails, because the
                // package has no slot to go into.
                if (!installerFile.InfoStore.Info.TryGetValue("MsiInstallSequence", out tmpSeqInfo))
                {
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    string errorMessage = "No msi install sequence found in MSI file \"" + pathFileName + "\".";
                    Logger.Instance.LogErrorMessage(errorMessage);
                    throw new MsiAccessException();
                }
                try
                {
                    // The MsiAccessException thrown for values below 1 is caught by the catch
                    // below and wrapped again. For example "0" and "abc" both end up as an
                    // "Invalid msi install sequence value" exception, the first with the range
                    // message inside and the second with a FormatException inside.
                    sequenceNumber = Int32.Parse(tmpSeqInfo);
                    if (sequenceNumber < 1)
                    {
                        throw new MsiAccessException("Invalid msi install sequence value in Table CT_BS_Info: must not be less than 1");
                    }
                }
                catch (Exception ex)
                {
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    Logger.Instance.LogErrorMessage("Invalid msi install sequence value \"{0}\" found in MSI file \"{1}\", exception: \"{2}\".", tmpSeqInfo, pathFileName, ex.Message);
                    Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
                    throw new MsiAccessException("Invalid msi install sequence value \"" + tmpSeqInfo + "\" found in MSI file \"" + pathFileName + "\".", ex);
                }

                // The sequence may not exceed the number of files found. With three packages,
                // sequence 4 is rejected, and the message hints that a package may be missing. The
                // lower bound was already enforced by the parse step.
                if ((0 > sequenceNumber) || (msiPathFileNames.Length < sequenceNumber))
                {
                    string errorMessage = string.Format("Msi install sequence value (\"{1}\") out of range in MSI file \"{0}\". Maybe one or more recommended .msi files are missing!", pathFileName, tmpSeqInfo);
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    Logger.Instance.LogErrorMessage(errorMessage);
                    throw new MsiAccessException(errorMessage);
                }
                // A slot that is already non-null means two packages claim the same sequence
                // number. The second one found triggers the error.
                if (InstallerFiles[sequenceNumber - 1] != null)
                {
                    string errorMessage = String.Format("Duplicate sequence number \"{0}\" found in MSI file \"{1}\".", sequenceNumber, pathFileName);
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    Logger.Instance.LogErrorMessage(errorMessage);
                    throw new MsiAccessException(errorMessage);
                }

                // Store the result.
                InstallerFiles[sequenceNumber - 1] = installerFile;

                // Store the first product code in the globals properties store.
                if (1 == sequenceNumber)
                {
                    Globals.Properties.AddProperty("ProductCode", InstallerFiles[0].ProductCode);
                    Globals.Properties.AddProperty("UpgradeCode", InstallerFiles[0].UpgradeCode);
                    PackageDbData = InstallerFiles[0].GetPackageDbData();
                    ActionDbData = InstallerFiles[0].GetActionDbData();

                    Globals.Properties.AddProperty("CreationTimestamp", InstallerFiles[0].CreationTimeStamp);
                    // InstallerFiles.Count here is the number of files found, because of the
                    // pre-filled null slots, not the number processed so far.
                    Globals.Properties.AddProperty("MsiSeqCount", InstallerFiles.Count.ToString());
                }
                // Each package also publishes its own codes under suffixed names. For example, the
                // package with sequence 2 sets ProductCode_Seq2 and UpgradeCode_Seq2.
                Globals.Properties.AddProperty("ProductCode_Seq" + sequenceNumber.ToString(), InstallerFiles[sequenceNumber - 1].ProductCode);
                Globals.Properties.AddProperty("UpgradeCode_Seq" + sequenceNumber.ToString(), InstallerFiles[sequenceNumber - 1].UpgradeCode);

                // Collect file infos
                InstallerFileInfo installerFileInfo = new InstallerFileInfo();
                installerFileInfo.PathName = pathFileName;
                installerFileInfo.ProductCode = installerFile.ProductCode;
                installerFileInfo.InstallSequence = (UInt32)sequenceNumber;
                installerFileInfo.FeatureGuids = new List<Guid>();
                installerFileInfo.FeatureIds = new List<string>();

                Logger.Instance.LogTraceMessage("Collecting installable features from the msi-features.");

                // Only features whose FeatureID converts to a GUID through
                // MsiFeature.FeatureIdToGuid are recorded, and each is added to both lists
                // together so the index pairing holds. Features that do not convert are traced and
                // left out, so Install can neither select nor remove them.
                foreach (MsiFeature msiFeature in installerFile.MsiFeatures.Features)
                {
                    Guid featureGuid;
                    if (MsiFeature.FeatureIdToGuid(msiFeature.FeatureID, out featureGuid))
                    {
                        Logger.Instance.LogTraceMessage("Found feature \"{0}\", ID \"{1}\".", featureGuid, msiFeature.FeatureID);
                        installerFileInfo.FeatureGuids.Add(featureGuid);
                        installerFileInfo.FeatureIds.Add(msiFeature.FeatureID);
                    }
                    else
                    {
                        Logger.Instance.LogTraceMessage("MsiFileStore: Ignoring feature \"{0}\" that does not have a valid Guid in its name.", msiFeature.FeatureID);
                    }
                }

                Logger.Instance.LogTraceMessage("Finished collecting installable features from the msi-features.");

                InstallerFileInfos[sequenceNumber - 1] = installerFileInfo;

                Logger.Instance.LogTraceMessage("Finished processing MSI file \"{0}\".", pathFileName);
                Logger.Instance.LogTraceMessage("Disposing the msi database interface.");
                // All data needed later has now been copied into installerFileInfo and the
                // globals, so the MSI file opened for reading is closed before the next package is
                // handled.
                installerFile.CloseMsiFile();
            }

            // The lists were pre-sized to the file count, so a count of zero here means the scan
            // found no matching file at all.
            if (InstallerFiles.Count == 0)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage("No MSI file found in path \"" + searchPath + wildcard + "\".");
                throw new MsiAccessException("No MSI file found in path \"" + searchPath + wildcard + "\".");
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="msiFileInfoString"></param>
        internal InstallerFileStore(String msiFileInfoString)
        {
            // Rebuilds only InstallerFileInfos from a string made by
            // InstallerFileInfoListToString. InstallerFiles stays empty and the database blobs
            // stay null in this case.
            InstallerFileInfoListFromString(msiFileInfoString);
        }

        private InstallerFileStore()
        {
        }

        /// <summary>
        /// Installs the selected features of every package in sequence order inside one MSI
        /// transaction. If all steps succeed and a non-empty bootstrapper path is given, it writes
        /// the ARP entry and returns the path that WriteArpEntryToRegistry reports; otherwise it
        /// returns an empty string. On failure it ends the transaction with a rollback.
        /// </summary>
        internal static String Install(String mainProductCode, String transactionName, IDictionary<String, String> installProperties, ICollection<Guid> installFeatureGuids, String bootstrapperPathName)
        {
            // This is the caller's dictionary, not a copy, so the two Remove calls also take
            // ProductCode and UpgradeCode out of the caller's installProperties.
            var nonBootstrapperProperties = installProperties;
            nonBootstrapperProperties.Remove("ProductCode");
            nonBootstrapperProperties.Remove("UpgradeCode");

            // The failure marker is set before validation, so it stays set if any check below
            // throws. It is removed only at the very end, when both the installs and the
            // transaction end succeed.
            Globals.Properties.AddProperty("_BsMsiInstallFailed", "1");

            if (String.IsNullOrEmpty(mainProductCode))
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                throw new ArgumentNullException("mainProductCode", "mainProductCode must not be empty.");
            }
            // The package list is read from Globals.InstallerFiles. An empty list is refused here,
            // before any transaction is begun.
            if ((null == Globals.InstallerFiles.InstallerFileInfos) || (0 == Globals.InstallerFiles.InstallerFileInfos.Count))
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                throw new ArgumentNullException("transactionName", "transactionName must not be empty.");
            }
            if (String.IsNullOrEmpty(transactionName))
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                throw new ArgumentNullException("transactionName", "transactionName must not be empty.");
            }
            if (null == bootstrapperPathName)
            {
                throw new ArgumentNullException("bootstrapperPathName", "bootstrapperPathName must not be null.");
            }

            bool doArpEntry = false;
            bool msiInstallSucceeded = true;
            bool msiTransactionSuccess = true;
            // bootstrapperPathName is known to be non-null at this point, so this is true exactly
            // when the path is non-empty. That same condition later also gates writing the ARP
            // entry.
            bool newInstanceRequested = (bootstrapperPathName != null) && (bootstrapperPathName.Length != 0);
            // A result of '\0' or '0' means no instance handling. Any other character turns on the
            // instance command-line properties and the last-digit replacement of product codes
            // below.
            char instanceChar = InstanceGuids.GetLastDigit(mainProductCode);
            // Built once and reused for every package and for the InstallProperties ARP value, so
            // all packages receive the same property assignments.
            StringBuilder propertiesString = PropertiesToString(nonBootstrapperProperties, mainProductCode);

            UInt32 msiResult, transactionId;

            // Start the msi transaction.
            msiResult = MsiBeginTransaction(transactionName, out transactionId);
            if (msiResult != 0)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage("Can't begin MSI installation sequence. The returned error was: {0} (0x{0:x8}).", msiResult);
                Logger.Instance.LogErrorMessage("MSI Message: {0}.", Msi.MsiErrorMessage(msiResult));
                throw new torneTec.SetupGen.Helpers.MsInstallerInterface.MsiInstallException(String.Format("Can't begin MSI installation sequence. The returned error was: {0} (0x{0:x8}).", msiResult));
            }

            // Set before the try block. The finally below removes it whether the installs succeed,
            // fail or throw.
            Helpers.SetPathExtensionRegistryValue();

            try
            {
                // Do the installation.
                ICollection<string> allInstalledFeatures = new Collection<String>();

                // The remaining progress range up to 1000, less a reserve of 30, is split evenly
                // across packages. Example: current progress 100 and 3 packages give (1000 - 100 -
                // 20 - 10) / 3 = 290 units per package.
                int progressIncrementPerMsi = 1;
                if (Globals.InstallerFiles.InstallerFileInfos.Count > 0)
                {
                    progressIncrementPerMsi = (1000 - Progress.CurrentOverAllProgress - 20 - 10) / (Globals.InstallerFiles.InstallerFileInfos.Count);
                }

                Logger.Instance.LogTraceMessage(string.Format("progressIncrementPerMsi is: {0}", progressIncrementPerMsi));

                Int32 i = 0;
                // InstallerFileInfos is in sequence order when built by the scanning constructor
                // and in line order when rebuilt from a string. i is a 1-based counter used only
                // in progress messages.
                foreach (InstallerFileInfo msiInfo in Globals.InstallerFiles.InstallerFileInfos)
                {
                    i++;
                    int currentProgressOffset = Progress.CurrentOverAllProgress;
                    String msiName = msiInfo.PathName;
                    String displayName = msiInfo.PathName;
                    try
                    {
                        displayName = Path.GetFileName(msiInfo.PathName);
                    }
                    catch (Exception e)
                    {
                        /* ignore, if an exception occurs displayName contains msiInfo.PathName */
                    }

                    Logger.Instance.LogInfoMessage("Processing msi file \"" + msiName + "\".");

                    {
                        // Progress messages have the form "progress#text". A leading 0 here
                        // announces the package without moving the progress bar.
                        PipeCommunication.Instance.SendMessage(string.Format("0{0}Processing MSI file {1} ...", "#", i), false, false);
                    }

                    StringBuilder msiProperties = new StringBuilder();
                    // A new builder is created for every package, so instance properties never
                    // carry over from the previous package. With no new instance requested, the
                    // package's product code with its last digit replaced by instanceChar is
                    // passed as the instance GUID.
                    if (instanceChar != '\0' && instanceChar != '0')
                    {
                        String replacedProductCode = null;
                        if (newInstanceRequested == false)
                        {
                            replacedProductCode = InstanceGuids.ReplaceLastDigit(msiInfo.ProductCode, instanceChar);
                        }
                        CreateInstanceCommandLineProperties(msiProperties, instanceChar, newInstanceRequested, replacedProductCode);
                    }

                    ICollection<String> msiFeaturesToInstall = new Collection<string>();
                    ICollection<String> msiFeaturesToUninstall = new Collection<string>();

                    // Returns false when a selection is given but the package has no recorded
                    // feature to add or remove; such packages are skipped without any MSI call.
                    // allInstalledFeatures grows across all packages for the final report.
                    if (CollectFeaturesToInstall(msiInfo, installFeatureGuids, ref msiFeaturesToInstall, ref msiFeaturesToUninstall, ref allInstalledFeatures))
                    {
                        Logger.Instance.LogInfoMessage("Installing msi file \"" + msiName + "\".");
                        // Set as soon as any package is submitted to MSI. It decides, together
                        // with the success flags, whether the ARP entry is written.
                        doArpEntry = true;
                        CancellationTokenSource tokenSource = new CancellationTokenSource();
                        CancellationToken ct = tokenSource.Token;
                        try
                        {
                            int nameForProgressMsg = i;
                            // Ticker task: it advances the shown progress by 10 units for each
                            // full minute the MSI call runs, up to 90 percent of this package's
                            // share. With a share of 290 it can send offsets 0, 10, ... 260. Any
                            // exception from creating or starting it is swallowed, so progress
                            // reporting cannot stop the install.
                            var task = new System.Threading.Tasks.Task(() =>
                            {
                                int localProgress = (int)((float)progressIncrementPerMsi * 0.9);
                                for (int progress = 0; progress < localProgress; progress += 10)
                                {
                                    for (int sec = 0; sec < 60; sec++)
                                    {
                                        if (!ct.IsCancellationRequested)
                                        {
                                            System.Threading.Thread.Sleep(new System.TimeSpan(0, 0, 1));
                                        }
                                        else
                                        {
                                            return;
                                        }
                                    }
                                    if (!ct.IsCancellationRequested)
                                    {
                                        PipeCommunication.Instance.SendMessage(string.Format("{0}{1}Processing MSI file {2} ...", currentProgressOffset + progress, "#", nameForProgressMsg), false, false);
                                    }
                                    else
                                    {
                                        return;
                                    }
                                }
                                return;
                            }, ct);
                            task.Start();
                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            try
                            {
                                // The instance properties come first, followed by the shared
                                // property string. MsiInstall builds the feature part of the
                                // command line itself.
                                msiResult = MsiInstall(msiInfo, msiProperties.ToString() + propertiesString.ToString(), msiFeaturesToInstall, msiFeaturesToUninstall);        // 3) call to MSI
                            }
                            catch (Exception e)
                            {
                                ErrorState.PreMsiErrorLevel_3 = -100;
                                Logger.Instance.LogErrorMessage("Could not call MsiInstall. Reason: {0}", e.Message);
                                throw;
                            }
                        }
                        finally
                        {
                            try
                            {
                                // Cancelling in finally stops the ticker whether MsiInstall
                                // returned or threw. Exceptions from Cancel or Dispose are ignored
                                // so they cannot hide the install result.
                                tokenSource.Cancel();
                                tokenSource.Dispose();
                            }
                            catch (Exception e)
                            {

                            }
                        }

                        if (msiResult == 0)
                        {
                            Logger.Instance.LogInfoMessage("MsiInstallProduct(): successful");
                        }
                        else
                        {
                            msiInstallSucceeded = false;

                            // The first failing package stops the loop, so no later package is
                            // installed. The synthetic code returned when the MsiInstallProduct
                            // call itself threw was already logged inside MsiInstall, so that case
                            // breaks without logging again.
                            if (0xA0000003u == msiResult)
                            {
                                break;
                            }
                            ErrorState.PreMsiErrorLevel_3 = -100;
                            Logger.Instance.LogErrorMessage("MsiInstallProduct() for MSI file \"{0}\" returned error code: {1} (0x{1:x8})", msiInfo.PathName, msiResult);
                            Logger.Instance.LogErrorMessage("MSI Message: {0}.", Msi.MsiErrorMessage(msiResult));
                            Logger.Instance.LogErrorMessage("See msi logs for more details.");
                            break;
                        }
                    }
                    else
                    {
                        Logger.Instance.LogInfoMessage("Skipping msi file \"{0}\", because no feature needs to be installed or uninstalled.", msiInfo.PathName);
                    }
                    // Moves progress to the end of this package's share, for example offset + 290,
                    // whether the package was installed or skipped.
                    PipeCommunication.Instance.SendMessage(string.Format("{0}{1}Processing MSI file {2} ...", currentProgressOffset + progressIncrementPerMsi, "#", i), false, false);
                }

                // Log the requested installation features not installed by the above actions.
                LogNotInstalledRequestedFeatures(installFeatureGuids, allInstalledFeatures);

                // Commits when every package succeeded and rolls back otherwise. Reboot-pending
                // results are mapped to 0 by MsiEndTransaction.
                msiResult = MsiEndTransaction(msiInstallSucceeded);
            }
            catch (Exception ex)
            {

                ErrorState.PreMsiErrorLevel_3 = -100;

                Logger.Instance.LogErrorMessage("Could not install. Reason: {0}", ex.Message);
                Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
                msiInstallSucceeded = false;
                // An exception anywhere in the loop leads to a rollback here instead of
                // propagating, so Install reports failure through the flags and the global
                // properties rather than by throwing.
                msiResult = MsiEndTransaction(msiInstallSucceeded);
            }
            finally
            {
                // msiResult holds the value from whichever MsiEndTransaction call ran last.
                msiTransactionSuccess = (msiResult == 0);
                Helpers.RemovePathExtensionRegistryValue();
            }

            String arpPathFilename = String.Empty;

            // The ARP entry is written only when at least one package was submitted, all installs
            // and the transaction end succeeded, and a non-empty bootstrapper path was passed.
            if (doArpEntry && msiInstallSucceeded && msiTransactionSuccess && (0 != bootstrapperPathName.Length))
            {
                Logger.Instance.LogTraceMessage("Create ARP entry.");

                // The values below are copied into Globals.InfoStore.Info, which is handed as a
                // whole to the ArpMainEntry constructor further down, so they must be set before
                // that constructor runs.
                string releaseVersionString = Globals.Properties.GetProperty("RELEASEVERSION");
                if (null != releaseVersionString)
                {
                    Logger.Instance.LogInfoMessage("Setting the ARP \"ReleaseVersion\" property to \"" + releaseVersionString + "\".");
                    Globals.InfoStore.Info["ReleaseVersion"] = releaseVersionString;
                }

                string creationTimestamp = Globals.Properties.GetProperty("CreationTimestamp");
                if (!String.IsNullOrEmpty(creationTimestamp))
                {
                    Logger.Instance.LogInfoMessage("Setting the ARP \"CreationTimestamp\" property.");
                    Globals.InfoStore.Info["CreationTimestamp"] = creationTimestamp;
                }

                // PreRelease is written only when the PRERELEASE property equals "1".
                string preReleaseBoolString = Globals.Properties.GetProperty("PRERELEASE");
                if (preReleaseBoolString.Equals("1", StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Instance.LogInfoMessage("Setting the ARP \"PreRelease\" property.");
                    Globals.InfoStore.Info["PreRelease"] = preReleaseBoolString;
                }

                Logger.Instance.LogInfoMessage("Setting the ARP \"SystemComponent\" property to \"1\".");
                // SystemComponent is always set to "1" for the ARP entry written here.
                Globals.InfoStore.Info["SystemComponent"] = "1";

                string installedBootstrapperPath = Globals.Properties.GetProperty("InstalledBootstrapperPath");
                if (!String.IsNullOrEmpty(installedBootstrapperPath))
                {
                    // DisplayIcon points to BootStrapper.exe inside the InstalledBootstrapperPath
                    // folder; it is left unset when that property is empty.
                    installedBootstrapperPath = Path.Combine(installedBootstrapperPath, "BootStrapper.exe");
                    Logger.Instance.LogInfoMessage("Setting the ARP \"DisplayIcon\" property to \"" + installedBootstrapperPath + "\".");
                    Globals.InfoStore.Info["DisplayIcon"] = installedBootstrapperPath;
                }

                string instanceString = Globals.Properties.GetProperty("INSTANCE");
                if (!String.IsNullOrEmpty(instanceString))
                {
                    Logger.Instance.LogInfoMessage("Setting the ARP \"INSTANCE\" property to \"" + instanceString + "\".");
                    Globals.InfoStore.Info["INSTANCE"] = instanceString;
                }

                // A missing DSTARGETDIR is logged and raises the error level but does not stop the
                // ARP entry from being written.
                string installLocation = Globals.Properties.GetProperty("DSTARGETDIR");
                if (!String.IsNullOrEmpty(installLocation))
                {
                    Logger.Instance.LogInfoMessage("Setting the ARP \"InstallLocation\" property to \"" + installLocation + "\".");
                    Globals.InfoStore.Info["InstallLocation"] = installLocation;
                }
                else
                {
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    Logger.Instance.LogErrorMessage("The global \"DSTARGETDIR\" property is not set. Can't set the \"InstallLocation\" value in the ARP entry.");
                }

                Logger.Instance.LogTraceMessage(string.Format("Setting the ARP \"{0}\" property to \"{1}\".", "InstallProperties", propertiesString));
                // Stores the same property string that was passed to every package.
                Globals.InfoStore.Info["InstallProperties"] = propertiesString.ToString();

                // For instance installs, the display name gets the postfix from
                // Helpers.GetDisplayInstanceName appended, and MAINPRODUCTCODE is stored so the
                // entry can be linked to its main product code.
                if (instanceChar != '\0' && instanceChar != '0')
                {
                    String displayName;
                    if (false == Globals.InfoStore.Info.TryGetValue("DisplayName", out displayName))
                    {
                        Logger.Instance.LogInfoMessage("No \"DisplayName\" value found. Can't adjust for instance installation.");
                    }
                    else
                    {
                        string postFix = Helpers.GetDisplayInstanceName(mainProductCode);

                        if (!string.IsNullOrEmpty(postFix))
                        {
                            displayName += " " + postFix;
                        }

                        Globals.InfoStore.Info["DisplayName"] = displayName;
                    }

                    Globals.InfoStore.Info["MAINPRODUCTCODE"] = mainProductCode;
                }

                // Collects package product codes in InstallerFileInfos order for the ArpMainEntry
                // constructor. For instance installs each stored code has its last digit replaced
                // by instanceChar. The Contains check looks up the unmodified product code.
                List<String> msiProductCodes = new List<string>();
                foreach (InstallerFileInfo msiInfo in Globals.InstallerFiles.InstallerFileInfos)
                {
                    if (false == msiProductCodes.Contains(msiInfo.ProductCode))
                    {
                        String productCode = msiInfo.ProductCode;
                        if (instanceChar != '\0' && instanceChar != '0')
                        {
                            productCode = InstanceGuids.ReplaceLastDigit(productCode, instanceChar);
                        }
                        msiProductCodes.Add(productCode);
                    }
                }

                ArpMainEntry arpEntry = new ArpMainEntry(mainProductCode, Globals.InfoStore.Info, msiProductCodes);

                {
                    {
                        // Only when _BsKeepInstallRefCounterKey is non-empty: the counter is
                        // parsed with Int32.Parse and stored as a DWORD named "RefCount#" followed
                        // by the key.
                        String refCountKey = Globals.Properties.GetProperty("_BsKeepInstallRefCounterKey");
                        if ((null != refCountKey) && (0 != refCountKey.Length))
                        {
                            Logger.Instance.LogInfoMessage("Setting the ARP \"" + refCountKey + "\" property to \"" + Globals.Properties.GetProperty("_BsKeepInstallRefCounter") + "\".");
                            RegistryData refCountValue = new RegistryData(RegistryValueKind.DWord, Int32.Parse(Globals.Properties.GetProperty("_BsKeepInstallRefCounter")));
                            ((ArpEntry)arpEntry).Values.Add("RefCount#" + refCountKey, refCountValue);
                        }
                    }

                    {
                        String referencedReleases = Globals.Properties.GetProperty("ReferencedReleases");
                        if ((null != referencedReleases) && (0 != referencedReleases.Length))
                        {
                            Logger.Instance.LogInfoMessage("Setting the ARP \"ReferencedReleases\" property to \"" + referencedReleases + "\".");
                            RegistryData referencedReleasesValue = new RegistryData(RegistryValueKind.String, referencedReleases);
                            ((ArpEntry)arpEntry).Values.Add("ReferencedReleases", referencedReleasesValue);
                        }
                    }
                }

                // The return value of Install is this path, or an empty string when no entry was
                // written.
                arpPathFilename = arpEntry.WriteArpEntryToRegistry(bootstrapperPathName);
                Logger.Instance.LogInfoMessage("ARP entry created in {0}.", arpPathFilename);
            }
            else
            {
                Logger.Instance.LogInfoMessage("Nothing installed, install failed or no entry requested: skipping creation of ARP entry.");
            }

            // Swaps the failure marker for the success marker only when both the per-package
            // installs and the transaction end succeeded.
            if (msiInstallSucceeded && msiTransactionSuccess)
            {
                Globals.Properties.DeleteProperty("_BsMsiInstallFailed");
                Globals.Properties.AddProperty("_BsMsiInstallSuccessful", "1");
            }

            return arpPathFilename;
        }

        /// <summary>
        /// Log requested features that are not installed
        /// </summary>
        /// <param name="installGuids">Features that shall be installed</param>
        /// <param name="allInstalledFeatures">all features that are installed</param>
        private static void LogNotInstalledRequestedFeatures(ICollection<Guid> installGuids, ICollection<String> allInstalledFeatures)
        {
            if (null != installGuids && 0 != installGuids.Count)
            {
                // Collect installed feature Guids by converting the string based featureIds that the MSI database returns to Guids.
                ICollection<Guid> allInstalledGuids = new Collection<Guid>();
                // Installed features are stored as MSI feature ids, so they are converted back to
                // GUIDs with the same FeatureIdToGuid rule used when the packages were read. Ids
                // that do not convert are not counted.
                foreach (String id in allInstalledFeatures)
                {
                    Guid convertedGuid;
                    if (MsiFeature.FeatureIdToGuid(id, out convertedGuid))
                    {
                        allInstalledGuids.Add(convertedGuid);
                    }
                }

                // Compare all to be installed features to the list of installed features
                // and log those that were not contained in the list.
                bool written = false;
                // The header line is written and the error level raised at most once, on the first
                // missing GUID; each further missing GUID adds one line.
                foreach (Guid rg in installGuids)
                {
                    if (!allInstalledGuids.Contains(rg))
                    {
                        if (!written)
                        {
                            ErrorState.PreMsiErrorLevel_3 = -100;
                            Logger.Instance.LogErrorMessage("The following feature GUDs where not found in any msi file and therefore are not installed:");
                            written = true;
                        }
                        Logger.Instance.LogErrorMessage("  {0}", rg);
                    }
                }
            }
        }

        /// <summary>
        /// Converts an installProperties dictionary to a string.
        /// </summary>
        /// <param name="installProperties"></param>
        /// <param name="mainProductCode"></param>
        /// <returns></returns>
        private static StringBuilder PropertiesToString(IDictionary<String, String> installProperties, String mainProductCode)
        {
            StringBuilder propertiesString = new StringBuilder(" ");

            propertiesString.Append("MAINPRODUCTCODE");
            propertiesString.Append("=");
            propertiesString.Append(mainProductCode);
            propertiesString.Append(" ");

            try
            {
                if ((null != installProperties) && (0 != installProperties.Count))
                {
                    foreach (var installProperty in installProperties)
                    {
                        // Variables in each value are replaced here, each time this method is
                        // called.
                        String value = VariablePattern.ReplaceVariables(installProperty.Value);
                        propertiesString.Append(installProperty.Key);
                        propertiesString.Append("=\"");
                        propertiesString.Append(value);
                        propertiesString.Append("\" ");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogErrorMessage("Error while processing properties: {0}", ex.Message);
                // An error while building the string raises GuiMsiErrorLevel_6 and is rethrown to
                // the caller.
                ErrorState.GuiMsiErrorLevel_6 = -100000;
                throw;
            }
            return propertiesString;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="specifiedProductCode"></param>
        /// <returns></returns>
        internal String GetLocalMsiPackageForMaintenance(string specifiedProductCode)
        {
            string pathFileName = string.Empty;
            string localPackage = String.Empty;

            String transformedMsiProductCode = String.Empty;
            if (String.IsNullOrEmpty(specifiedProductCode))
            {
                transformedMsiProductCode = Globals.Properties.GetProperty("ProductCode");
            }
            else
            {
                transformedMsiProductCode = specifiedProductCode;
            }
            if (!String.IsNullOrEmpty(transformedMsiProductCode))
            {
                // The code is passed through Helpers.GetInstanceTransformedProductCode before the
                // query is made with it.
                string productCode = Helpers.GetInstanceTransformedProductCode(transformedMsiProductCode);

                // The return code of MsiGetProductInfo is only logged; the File.Exists check below
                // decides the result.
                uint res = MsInstallerComInterop.MsiGetProductInfo(productCode, "LocalPackage", out localPackage);
                Logger.Instance.LogInfoMessage("MsiGetProductInfo returns: {0}", res.ToString());
                Logger.Instance.LogInfoMessage("LocalPackage of transformedMsiProductCode: {0} is <{1}>", productCode, localPackage);

                if (File.Exists(localPackage))
                {
                    pathFileName = localPackage;
                }
                else
                {
                    Logger.Instance.LogWarningMessage("LocalPackage not found for transformedMsiProductCode: {0}", productCode);
                }
            }
            else
            {
                Logger.Instance.LogWarningMessage("ProductCode not found in Property store!");
            }
            return pathFileName;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="msiProperties"></param>
        /// <param name="instanceChar"></param>
        private static void CreateInstanceCommandLineProperties(StringBuilder msiProperties, char instanceChar, bool newInstall, String productCode)
        {
            // The TRANSFORMS property is added only if the builder does not already contain it.
            if (!msiProperties.ToString().Contains(" TRANSFORMS="))
            {
                String actualInstanceName = Helpers.GetDSActualInstanceName();
                msiProperties.Append(" TRANSFORMS=\":");
                msiProperties.Append(actualInstanceName + "\"");
            }

            msiProperties.Append(" ");
            if (newInstall == true)
            {
                msiProperties.Append("MSINEWINSTANCE=1 ");
            }
            else
            {
                msiProperties.Append("MSIINSTANCEGUID=" + productCode + " ");
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="msiInfo"></param>
        /// <param name="installGuids"></param>
        /// <param name="msiFeaturesToInstall"></param>
        /// <param name="msiFeaturesToUninstall"></param>
        /// <param name="globalFeaturesToInstall"></param>
        /// <returns></returns>
        private static Boolean CollectFeaturesToInstall(InstallerFileInfo msiInfo, ICollection<Guid> installGuids, ref ICollection<String> msiFeaturesToInstall, ref ICollection<String> msiFeaturesToUninstall, ref ICollection<String> globalFeaturesToInstall)
        {
            // A null selection means install everything. Every recorded feature id is added, and
            // true is returned even if the package has no recorded features.
            if (null == installGuids)
            {
                foreach (var fid in msiInfo.FeatureIds)
                {
                    msiFeaturesToInstall.Add(fid);
                    globalFeaturesToInstall.Add(fid);
                }
                return true;
            }

            // With a selection, every recorded feature is either added or removed; there is no
            // keep-as-is case. Example: features A, B and selection {A} give install A and remove
            // B. An empty selection removes all recorded features.
            foreach (Guid fGuid in msiInfo.FeatureGuids)
            {
                int index = msiInfo.FeatureGuids.IndexOf(fGuid);
                if (installGuids.Contains(fGuid))
                {
                    msiFeaturesToInstall.Add(msiInfo.FeatureIds[index]);
                    globalFeaturesToInstall.Add(msiInfo.FeatureIds[index]);
                }
                else
                {
                    msiFeaturesToUninstall.Add(msiInfo.FeatureIds[index]);
                }
            }
            if ((0 != msiFeaturesToInstall.Count) || (0 != msiFeaturesToUninstall.Count))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="transactionName"></param>
        /// <param name="transactionId"></param>
        /// <returns></returns>
        private static UInt32 MsiBeginTransaction(String transactionName, out UInt32 transactionId)
        {
            Logger.Instance.LogTraceMessage("Begin transaction.");

            // Announces the transaction start to the pipe listener with progress value 0.
            PipeCommunication.Instance.SendMessage(string.Format("0#Starting msi transaction ..."), false, false);

            UInt32 msiResult;
            try
            {
                Logger.Instance.LogTraceMessage("MsiBeginTransaction(): TransactionName={0}", transactionName);

                IntPtr hWndPtr;
                msiResult = MsInstallerComInterop.MsiBeginTransaction(transactionName, MsInstallerComInterop.MsiTransactionAttributes.Default, out transactionId, out hWndPtr);
            }
            catch (Exception e)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage("Could not call MsiBeginTransaction(). Reason: \"{0}\".", e.Message);
                Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(e));
                transactionId = 0;
                return 0xA0000001u;
            }
            Logger.Instance.LogTraceMessage("Begin transaction result: {0} (0x{0:x8})", msiResult);
            return msiResult;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="msiFile"></param>
        /// <param name="properties"></param>
        /// <param name="msiFeaturesToInstall"></param>
        /// <param name="msiFeaturesToUninstall"></param>
        /// <returns></returns>
        private static UInt32 MsiInstall(InstallerFileInfo msiFile, String properties, ICollection<String> msiFeaturesToInstall, ICollection<String> msiFeaturesToUninstall)
        {
            //***************************************************************************************
            // Enable a better file source network movement
            String ps = "";
            // ps is MsiSearchPath without its drive or server part. "C:\Setup\Media" gives
            // "\Setup\Media"; "\\srv\share\dir" first gives "srv\share\dir", then "\share\dir". A
            // path with neither form leaves ps empty.
            String psRoot = Globals.Properties.GetProperty("MsiSearchPath");

            if ((psRoot.IndexOf(":") == 1) || (psRoot.IndexOf(@"\\") == 0))
                ps = psRoot.Substring(2);

            if (ps.IndexOf(@"\") > 0)
                ps = ps.Substring(ps.IndexOf(@"\"));
            //***************************************************************************************

            UInt32 msiResult;

            // Only in modify mode: the source list is pointed at the current MsiSearchPath before
            // installing, with the fixed arguments shown. Any failure is only logged as a warning.
            if (Globals.Properties.GetProperty("_BsModify") == "1")
            {
                String trProductCode = Helpers.GetInstanceTransformedProductCode(Globals.Properties.GetProperty("ProductCode"));

                uint resex = 0;
                try
                {
                    Logger.Instance.LogTraceMessage("Setting MsiSourceListSetInfo for MSIProductCode: {0}.", trProductCode);
                    resex = Msi.MsiSourceListSetInfo(trProductCode, null, 4, 1u, "LastUsedSource", Globals.Properties.GetProperty("MsiSearchPath"));
                }
                catch (Exception ex)
                {
                    Logger.Instance.LogWarningMessage("Could not set MsiSourceListSetInfo. Return value is: {0}. Reason: {1}. MSI will ask for source Media.", resex, ex.Message);
                }

                if (resex != 0)
                {
                    Logger.Instance.LogWarningMessage("Could not set MsiSourceListSetInfo. Return value is: {0}. MSI will ask for source Media.", resex);
                }
            }

            StringBuilder fNameAddlocal = new StringBuilder();
            StringBuilder fNameAddremove = new StringBuilder();
            // Feature ids are comma-joined and wrapped. Example: A, B give " Addlocal=\"A,B\"".
            // The Remove part is built the same way.
            foreach (String fName in msiFeaturesToInstall)
            {
                fNameAddlocal.Append(fName);
                fNameAddlocal.Append(",");
            }
            if (0 != fNameAddlocal.Length)
            {
                fNameAddlocal.Remove(fNameAddlocal.Length - 1, 1);
                fNameAddlocal.Insert(0, " Addlocal=\"");
                fNameAddlocal.Append("\"");
            }
            foreach (String fName in msiFeaturesToUninstall)
            {
                fNameAddremove.Append(fName);
                fNameAddremove.Append(",");
            }
            if (0 != fNameAddremove.Length)
            {
                fNameAddremove.Remove(fNameAddremove.Length - 1, 1);
                fNameAddremove.Insert(0, " Remove=\"");
                fNameAddremove.Append("\"");
            }

            StringBuilder cmdLineStr = new StringBuilder();
            if (0 != fNameAddlocal.Length)
            {
                cmdLineStr.Append(fNameAddlocal);
                cmdLineStr.Append(" ");
            }
            // if modify, because we don't need to remove features
            if ("1" != Globals.Properties.GetProperty("_BsInstall"))
            {
                if (0 != fNameAddremove.Length)
                {
                    cmdLineStr.Append(fNameAddremove);
                    cmdLineStr.Append(" ");
                }
            }

            // An empty feature part skips the MSI call entirely and reports success.
            if (0 != cmdLineStr.Length)
            {
                if (0 != properties.Length)
                {
                    // Each Insert goes to position 0, so the final order is MEDIAPACKAGEPATH,
                    // ALLUSERS and DSBOOTSTRAP, the caller's properties, then the feature lists.
                    // The Trim below removes the outer spaces.
                    cmdLineStr.Insert(0, properties + " ");
                }

                cmdLineStr.Insert(0, "ALLUSERS=1 DSBOOTSTRAP=1 ");
                cmdLineStr.Insert(0, "MEDIAPACKAGEPATH=\"" + ps + "\" ");

                try
                {
                    // Writes MediaPackage under the product's SourceList\Media key in HKLM, found
                    // through the compressed form of the instance-transformed product code. If the
                    // key does not exist nothing is written, and any error is only traced.
                    string compressedGUID = torneTec.SetupGen.Helpers.MsiGuid.MsiGuid.GetCompressedGUID(Helpers.GetInstanceTransformedProductCode(msiFile.ProductCode));
                    Logger.Instance.LogTraceMessage("Transform GUID: \"{0}\" to compressed GUID \"{1}\"", Helpers.GetInstanceTransformedProductCode(msiFile.ProductCode), compressedGUID);
                    Microsoft.Win32.RegistryKey g = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Classes\\Installer\\Products\\" + compressedGUID + "\\SourceList\\Media", true);
                    if (g != null)
                    {
                        g.SetValue("MediaPackage", ps, Microsoft.Win32.RegistryValueKind.String);
                        g.Close();
                    }
                }
                catch (Exception e)
                {
                    Logger.Instance.LogTraceMessage(e.Message);
                    Logger.Instance.LogTraceMessage(e.StackTrace);
                }

                Logger.Instance.LogTraceMessage("Install msi file: \"{0}\"", msiFile.PathName);
                Logger.Instance.LogTraceMessage("command line           : \"{0}\"", cmdLineStr);
                Logger.Instance.LogTraceMessage("command line ToString(): \"{0}\"", cmdLineStr.ToString());
                String commandLine = cmdLineStr.ToString();
                commandLine = commandLine.Trim();

                // The package path is rewritten in the shared InstallerFileInfo object itself, so
                // the rewritten path remains for later readers of that entry.
                msiFile.PathName = Helpers.ReplaceMsiSearchPathInPathFileName(msiFile.PathName);

                try
                {
                    // Do not show interal UI
                    IntPtr hWnd = IntPtr.Zero;
                    // Windows Installer is told to show no internal UI, apart from the
                    // source-resolution level that is combined into the flags.
                    MsInstallerComInterop.MsiSetInternalUI(MsInstallerComInterop.INSTALLUILEVEL.INSTALLUILEVEL_NONE | MsInstallerComInterop.INSTALLUILEVEL.INSTALLUILEVEL_SOURCERESONLY, ref hWnd);

                    // The action-required flag is set around the install call and cleared again in
                    // both the success path and the catch path.
                    if (0 != Helpers.SetIsActionRequired(true))
                    {
                        Logger.Instance.LogTraceMessage("Warning in ActionRequired");
                    }
                    msiResult = MsInstallerComInterop.MsiInstallProduct(msiFile.PathName, commandLine);
                    Helpers.SetIsActionRequired(false);
                }
                catch (Exception e)
                {
                    Helpers.SetIsActionRequired(false);
                    ErrorState.ExecuteErrorLevel_4 = -1000;
                    Logger.Instance.LogErrorMessage("Could not call MsiInstallProduct() for MSI file \"{0}\". Reason: {1}", msiFile.PathName, e.Message);
                    Logger.Instance.LogErrorMessage("See msi logs for more details.");
                    Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(e));
                    // Install compares the result with this code to break out of its loop without
                    // logging the failure a second time.
                    msiResult = 0xA0000003u;
                }
                Logger.Instance.LogTraceMessage("MsiInstallProduct() result: \"{0}\" (0x{0:x8})", msiResult);
                Logger.Instance.LogTraceMessage("MSI Message: {0}.", Msi.MsiErrorMessage(msiResult));

                // Per the log text, these two results mean a reboot was initiated or is required.
                // The need is recorded in _BsMsiRebootNeeded and the package counts as successful.
                if (0x00000669 == msiResult || 0xBC2 == msiResult)
                {
                    Logger.Instance.LogTraceMessage("MsiInstallProduct returned ERROR_SUCCESS_REBOOT_INITIATED or ERROR_SUCCESS_REBOOT_REQUIRED. Setting the RebootNeeded property.");
                    Globals.Properties.AddProperty("_BsMsiRebootNeeded", "1");
                    Logger.Instance.LogTraceMessage("Later restart required");
                    msiResult = 0;
                }
            }
            else
            {
                Logger.Instance.LogTraceMessage("Skipping msi file: \"{0}\". Nothing to install or uninstall.", msiFile.PathName);
                msiResult = 0;
            }

            return msiResult;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="installSuccessfull"></param>
        /// <returns></returns>
        private static UInt32 MsiEndTransaction(Boolean installSuccessfull)
        {
            PipeCommunication.Instance.SendMessage(string.Format("0#Finishing msi transaction..."), false, false);

            UInt32 msiResult;
            // After a commit, reboot-pending results are mapped to 0 and recorded in
            // _BsMsiRebootNeeded. Other non-zero results raise the execute error level and are
            // returned.
            if (installSuccessfull)
            {
                Logger.Instance.LogTraceMessage("Doing MsiEndTransaction(commit)");
                try
                {
                    msiResult = MsInstallerComInterop.MsiEndTransaction(MsInstallerComInterop.MsiTransactionState.Commit);
                }
                catch (Exception ex)
                {
                    ErrorState.ExecuteErrorLevel_4 = -1000;
                    Logger.Instance.LogErrorMessage("Could not call MsiEndTransaction(commit). Reason: {0}", ex.Message);
                    Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
                    msiResult = 0xA0000002u;
                }
                if (0x0 == msiResult)
                {
                    Logger.Instance.LogTraceMessage("MsiEndTransaction: commit successful");
                }
                else if ((0x00000669 == msiResult) || (0xBC2 == msiResult))
                {
                    Logger.Instance.LogTraceMessage("MsiEndTransaction returned ERROR_SUCCESS_REBOOT_INITIATED or ERROR_SUCCESS_REBOOT_REQUIRED. Setting the RebootNeeded property.");
                    Globals.Properties.AddProperty("_BsMsiRebootNeeded", "1");
                    Logger.Instance.LogTraceMessage("Later restart required");
                    msiResult = 0;
                }
                else if (0x0 != msiResult)
                {
                    ErrorState.ExecuteErrorLevel_4 = -1000;
                    Logger.Instance.LogErrorMessage("Error on MsiEndTransaction(): commit: {0} (0x{0:x8})", msiResult);
                    Logger.Instance.LogErrorMessage("MSI Message: {0}.", Msi.MsiErrorMessage(msiResult));

                }
            }
            else
            {
                // On rollback, non-zero results are logged first as errors. Reboot-pending results
                // are afterwards still mapped to 0 and recorded.
                try
                {
                    Logger.Instance.LogTraceMessage("MsiEndTransaction: initiating a rollback");
                    msiResult = MsInstallerComInterop.MsiEndTransaction(MsInstallerComInterop.MsiTransactionState.Rollback);
                }
                catch (Exception ex)
                {
                    ErrorState.ExecuteErrorLevel_4 = -1000;

                    Logger.Instance.LogErrorMessage("Ignoring exception on install end transaction: {0}", ex.Message);
                    Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
                    msiResult = 0xA0000002u;
                }
                if (0x0 == msiResult)
                {
                    Logger.Instance.LogTraceMessage("MsiEndTransaction: successful");
                }
                else
                {
                    ErrorState.ExecuteErrorLevel_4 = -1000;
                    Logger.Instance.LogErrorMessage("Error on MsiEndTransaction(): {0} (0x{0:x8})", msiResult);
                    Logger.Instance.LogErrorMessage("MSI Message: {0}.", Msi.MsiErrorMessage(msiResult));
                    if ((0x00000669 == msiResult) || (0xBC2 == msiResult))
                    {
                        Logger.Instance.LogTraceMessage("MsiEndTransaction returned ERROR_SUCCESS_REBOOT_INITIATED or ERROR_SUCCESS_REBOOT_REQUIRED. Setting the RebootNeeded property.");
                        Globals.Properties.AddProperty("_BsMsiRebootNeeded", "1");
                        Logger.Instance.LogTraceMessage("Later restart required");
                        msiResult = 0;
                    }
                }
                Logger.Instance.LogTraceMessage("Install end transaction: end");
            }
            return msiResult;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="mainProductCode"></param>
        /// <param name="transactionName"></param>
        /// <returns></returns>
        internal static String Uninstall(String mainProductCode, String transactionName)
        {
            ArpMainEntry arpEntry = null;

            Logger.Instance.LogTraceMessage("Uninstall: read arp entry {0}.", mainProductCode);
            try
            {
                // An unreadable ARP entry is logged and rethrown before any transaction is
                // started.
                arpEntry = new ArpMainEntry(mainProductCode);
            }
            catch (Exception e)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage("Can't read arp entry for product \"{0}\", Exception: \"{1}\".", mainProductCode, e.Message);
                Logger.Instance.LogErrorMessage(Logger.Instance.GetFullStackTrace(e));
                throw e;
            }

            List<String> installedMsiProductCodes = arpEntry.InstalledMsiProductCodes;
            Logger.Instance.LogInfoMessage("Found {0} product codes to uninstall.", installedMsiProductCodes.Count);
            foreach (string pc in installedMsiProductCodes)
            {
                Logger.Instance.LogInfoMessage("  product code: \"{0}\"", pc);
            }

            // The first listed code is taken as the bootstrapper's own product. An empty list
            // fails on this index before any transaction begins.
            string firstMsiProductCodeFromBootstrapper = installedMsiProductCodes[0];
            Logger.Instance.LogTraceMessage("First MSI product code from Bootstrapper itself is: {0}.", firstMsiProductCodeFromBootstrapper);

            // Reverses the list in place, so the packages are uninstalled last-first. Example: A,
            // B, C are removed as C, B, A, and A, the bootstrapper's own product, is handled last.
            installedMsiProductCodes.Reverse();

            Helpers.SetPathExtensionRegistryValue();

            UInt32 msiResult;
            // Start the msi transaction.
            UInt32 transactionId;
            try
            {
                Logger.Instance.LogTraceMessage("Uninstall begin MsiBeginTransaction. TransactionName={0}", transactionName);

                IntPtr hWndPtr;
                msiResult = MsInstallerComInterop.MsiBeginTransaction(transactionName, MsInstallerComInterop.MsiTransactionAttributes.Default, out transactionId, out hWndPtr);
                Logger.Instance.LogTraceMessage("Uninstall begin transaction result: {0} (0x{0:x8})", msiResult);
            }
            catch (Exception ex)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage("Could not call MsiBeginTransaction(). Reason: \"{0}\"", ex.Message);
                Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
                throw new MsiInstallException("Can't begin MSI installation sequence.", ex);
            }
            if (msiResult != 0)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage("MsiBeginTransaction() returned the following error: {0} (0x{0:x8})", msiResult);
                Logger.Instance.LogErrorMessage("MSI Message: {0}.", Msi.MsiErrorMessage(msiResult));
                throw new MsiInstallException(String.Format("Can't begin MSI uninstall sequence. The returned error was: {0} (0x{0:x8})", msiResult));
            }

            // Remove the Bootstrapper specific properties items.
            IDictionary<string, string> nonBootstrapperProperties = Globals.Properties.NonBootstrapperProperties;
            nonBootstrapperProperties.Remove("ProductCode");
            nonBootstrapperProperties.Remove("UpgradeCode");

            // Uninstall MSI product codes.
            Int32 i = 0;

            // The share is computed from the count of Globals.InstallerFiles.InstallerFileInfos,
            // not from the number of product codes being removed.
            int progressIncrementPerMsi = 1;
            if (Globals.InstallerFiles.InstallerFileInfos.Count > 0)
            {
                progressIncrementPerMsi = (1000 - Progress.CurrentOverAllProgress - 20 - 10) / (Globals.InstallerFiles.InstallerFileInfos.Count);
            }

            Logger.Instance.LogTraceMessage(string.Format("progressIncrementPerMsi is: {0}", progressIncrementPerMsi));

            StringBuilder propertiesString = PropertiesToString(nonBootstrapperProperties, mainProductCode);

            foreach (string currentMsiProductCode in installedMsiProductCodes)
            {
                i++;
                int currentProgressOffset = Progress.CurrentOverAllProgress;
                Logger.Instance.LogTraceMessage("Processing: {0}", currentMsiProductCode);
                PipeCommunication.Instance.SendMessage(string.Format("0{0}Processing MSI file {1} ...", "#", i), false, false);

                // Same ticker as in Install: 10 progress units per minute of MSI work, capped at
                // 90 percent of the share, and stopped in the finally below.
                CancellationTokenSource tokenSource = new CancellationTokenSource();
                CancellationToken ct = tokenSource.Token;
                try
                {
                    try
                    {
                        int nameForProgressMsg = i;
                        var task = new System.Threading.Tasks.Task(() =>
                        {
                            int localProgress = (int)((float)progressIncrementPerMsi * 0.9);
                            for (int progress = 0; progress < localProgress; progress += 10)
                            {
                                for (int sec = 0; sec < 60; sec++)
                                {
                                    if (!ct.IsCancellationRequested)
                                    {
                                        System.Threading.Thread.Sleep(new System.TimeSpan(0, 0, 1));
                                    }
                                    else
                                    {
                                        return;
                                    }
                                }
                                if (!ct.IsCancellationRequested)
                                {
                                    PipeCommunication.Instance.SendMessage(string.Format("{0}{1}Processing MSI file {2} ...", currentProgressOffset + progress, "#", nameForProgressMsg), false, false);
                                }
                                else
                                {
                                    return;
                                }
                            }
                            return;
                        }, ct);
                        task.Start();
                    }
                    catch (Exception)
                    {
                    }

                    // Codes other than the bootstrapper's own are set absent with the
                    // target-directory properties plus the shared property string.
                    if (!currentMsiProductCode.Equals(firstMsiProductCodeFromBootstrapper, StringComparison.OrdinalIgnoreCase))
                    {
                        Logger.Instance.LogTraceMessage("Uninstall: MsiConfigureProduct(INSTALLSTATE_ABSENT): {0}", currentMsiProductCode);
                        String cmdLine = "ALLUSERS=1 DSBOOTSTRAP=1 DSTARGETDIR=\"" + Globals.Properties.GetProperty("DSTARGETDIR") + "\" DSDOKUTARGET=\"" + Globals.Properties.GetProperty("DSDOKUTARGET") + "\" ROOT=\"" + Globals.Properties.GetProperty("DSTARGETDIR") + "\" TARGETDIR=\"" + Globals.Properties.GetProperty("DSTARGETDIR") + "\"";
                        if (0 != propertiesString.ToString().Length)
                        {
                            cmdLine += " " + propertiesString.ToString();
                        }
                        Logger.Instance.LogTraceMessage("Uninstall: MsiConfigureProductEx({0} msiProductCode: {1})", cmdLine, currentMsiProductCode);

                        IntPtr hWnd = IntPtr.Zero;
                        MsInstallerComInterop.MsiSetInternalUI(MsInstallerComInterop.INSTALLUILEVEL.INSTALLUILEVEL_NONE | MsInstallerComInterop.INSTALLUILEVEL.INSTALLUILEVEL_SOURCERESONLY, ref hWnd);
                        msiResult = MsInstallerComInterop.MsiConfigureProductEx(currentMsiProductCode, MsInstallerComInterop.InstallLevel.Default, MsInstallerComInterop.MsiInstallState.Absent, cmdLine);
                        Logger.Instance.LogTraceMessage("Uninstall: MsiConfigureProductEx done");
                    }
                    else
                    {
                        // The bootstrapper's own product is also set absent, but with ADDLOCAL of
                        // the REGTOOLS feature and the current NOTLASTINSTANCE value, and with the
                        // action-required flag set around the call.
                        String defaultFeatures = "REGTOOLS";
                        String cmdLine = "ALLUSERS=1 DSBOOTSTRAP=1 ADDLOCAL=\"" + defaultFeatures + "\" DSTARGETDIR=\"" + Globals.Properties.GetProperty("DSTARGETDIR") + "\" DSDOKUTARGET=\"" + Globals.Properties.GetProperty("DSDOKUTARGET") + "\" ROOT=\"" + Globals.Properties.GetProperty("DSTARGETDIR") + "\" TARGETDIR=\"" + Globals.Properties.GetProperty("DSTARGETDIR") + "\"";
                        cmdLine += " NOTLASTINSTANCE=\"" + Globals.Properties.GetProperty("NOTLASTINSTANCE") + "\"";
                        if (0 != propertiesString.ToString().Length)
                        {
                            cmdLine += " " + propertiesString.ToString();
                        }

                        Logger.Instance.LogTraceMessage("Uninstall firstproductcode: MsiConfigureProductEx({0} msiProductCode: {1})", cmdLine, currentMsiProductCode);

                        IntPtr hWnd = IntPtr.Zero;

                        MsInstallerComInterop.MsiSetInternalUI(MsInstallerComInterop.INSTALLUILEVEL.INSTALLUILEVEL_NONE | MsInstallerComInterop.INSTALLUILEVEL.INSTALLUILEVEL_SOURCERESONLY, ref hWnd);
                        if (0 != Helpers.SetIsActionRequired(true))
                        {
                            Logger.Instance.LogTraceMessage("Warning in ActionRequired");
                        }
                        msiResult = MsInstallerComInterop.MsiConfigureProductEx(currentMsiProductCode, MsInstallerComInterop.InstallLevel.Default, MsInstallerComInterop.MsiInstallState.Absent, cmdLine);
                        Logger.Instance.LogTraceMessage("Uninstall firstproductcode: MsiConfigureProductEx({0}) done", cmdLine);
                        Helpers.SetIsActionRequired(false);
                    }
                }
                catch (Exception ex)
                {
                    Helpers.SetIsActionRequired(false);
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    Logger.Instance.LogErrorMessage("Could not call MsiConfigureProductEx ({0}): \"{1}\".", currentMsiProductCode, ex.Message);
                    Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
                    // A throwing call is turned into a synthetic failure code so that it follows
                    // the same rollback and throw path as an MSI error.
                    msiResult = 0xA0000005u;
                }
                finally
                {
                    try
                    {
                        tokenSource.Cancel();
                        tokenSource.Dispose();
                    }
                    catch (Exception e)
                    {

                    }
                }

                Logger.Instance.LogTraceMessage("Uninstall MsiConfigureProduct result: {0} (0x{0:x8})", msiResult);
                // Reboot-pending results are recorded and treated as success, so removal continues
                // with the next code.
                if ((0x00000669 == msiResult) || (0xBC2 == msiResult))
                {
                    Logger.Instance.LogTraceMessage("MsiConfigureProduct returned ERROR_SUCCESS_REBOOT_INITIATED or ERROR_SUCCESS_REBOOT_REQUIRED. Setting the RebootNeeded property.");
                    Globals.Properties.AddProperty("_BsMsiRebootNeeded", "1");
                    Logger.Instance.LogTraceMessage("Later restart required");
                    msiResult = 0;
                }

                // The first failure rolls back the whole transaction, including codes already
                // removed in it, then throws. The result of the rollback is ignored; any exception
                // from it is only logged.
                if (msiResult != 0)
                {
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    Logger.Instance.LogErrorMessage("Error uninstalling product \"{0}\". Returned error code: {1} (0x{1:x8}). Initiate rollback.", currentMsiProductCode, msiResult);
                    Logger.Instance.LogErrorMessage("MSI Message: {0}.", Msi.MsiErrorMessage(msiResult));
                    try
                    {
                        // Responding to an error with a rollback. Ignore return and go to the exception from the next call.
                        MsInstallerComInterop.MsiEndTransaction(MsInstallerComInterop.MsiTransactionState.Rollback);
                    }
                    catch (Exception ex)
                    {
                        ErrorState.PreMsiErrorLevel_3 = -100;
                        Logger.Instance.LogErrorMessage("Got exception during rollback: \"{0}\".", ex.Message);
                        Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
                    }
                    throw new MsiInstallException("Can't uninstall MSI product \"" + currentMsiProductCode + "\". The returned error was: 0x" + msiResult.ToString("x8"));
                }

                PipeCommunication.Instance.SendMessage(string.Format("{0}{1}Processing MSI file {2} ...", currentProgressOffset + progressIncrementPerMsi, "#", i), false, false);
            }

            // End the msi transaction with 'commit'.
            Logger.Instance.LogTraceMessage("Uninstall end transaction: commit");
            try
            {
                // The commit must succeed, possibly with a pending reboot, before the ARP entry is
                // removed; any other result throws.
                msiResult = MsInstallerComInterop.MsiEndTransaction(MsInstallerComInterop.MsiTransactionState.Commit);
            }
            catch (Exception ex)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage("Could not perform uninstall end transaction: commit. Reason: {0}", ex.Message);
                Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
                throw new MsiInstallException("Error on ending the MSI uninstall sequence.", ex);
            }
            if (0x0 == msiResult)
            {
                Logger.Instance.LogTraceMessage("MsiEndTransaction: commit successful");
            }
            else if ((0x00000669 == msiResult) || (0xBC2 == msiResult))
            {
                Logger.Instance.LogTraceMessage("MsiEndTransaction returned ERROR_SUCCESS_REBOOT_INITIATED or ERROR_SUCCESS_REBOOT_REQUIRED. Setting the RebootNeeded property.");
                Globals.Properties.AddProperty("_BsMsiRebootNeeded", "1");
                Logger.Instance.LogTraceMessage("Later restart required");
                msiResult = 0;
            }
            else if (0x0 != msiResult)
            {
                ErrorState.ExecuteErrorLevel_4 = -1000;
                Logger.Instance.LogErrorMessage("Error on MsiEndTransaction(): commit: {0} (0x{0:x8})", msiResult);
                Logger.Instance.LogErrorMessage("MSI Message: {0}.", Msi.MsiErrorMessage(msiResult));
                throw new MsiInstallException("Error on ending the MSI uninstall sequence: 0x" + msiResult.ToString("x8"));
            }

            Helpers.RemovePathExtensionRegistryValue();

            Logger.Instance.LogTraceMessage("Uninstall: removing arp entry.");
            arpEntry.RemoveArpEntryFromRegistry();

            // Marks the bootstrapper for deletion only after the uninstall is committed and the
            // ARP entry is removed.
            Globals.Properties.AddProperty("_BSDeleteBootstrapper", "1");
            return firstMsiProductCodeFromBootstrapper;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="mainProductCode"></param>
        /// <param name="transactionName"></param>
        internal static void RepairInstalledFeatures(String mainProductCode, String transactionName)
        {
            Logger.Instance.LogTraceMessage("Repairing installed products for product \"{0}\". Using transaction name \"{1}\".", mainProductCode, transactionName);

            // Check the parameters.
            if (String.IsNullOrEmpty(mainProductCode))
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                throw new ArgumentNullException("mainProductCode", "mainProductCode must not be empty.");
            }
            if (String.IsNullOrEmpty(transactionName))
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                throw new ArgumentNullException("transactionName", "transactionName must not be empty.");
            }

            UInt32 msiResult;

            // beginTransactionCalled is cleared when the begin call fails, so the finally does not
            // end a transaction that was never begun. allOk selects commit or rollback.
            bool beginTransactionCalled = true;
            bool allOk = true;
            try
            {
                ArpMainEntry arpEntry = null;

                try
                {
                    arpEntry = new ArpMainEntry(mainProductCode);
                }
                catch (Exception e)
                {
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    Logger.Instance.LogErrorMessage("Can't read arp entry for product \"{0}\", Exception: \"{1}\".", mainProductCode, e.Message);
                    Logger.Instance.LogErrorMessage(Logger.Instance.GetFullStackTrace(e));
                    throw e;
                }

                List<String> installedMsiProductCodes = arpEntry.InstalledMsiProductCodes;
                Logger.Instance.LogTraceMessage("Found {0} product codes to repair.", installedMsiProductCodes.Count);

                foreach (string pc in installedMsiProductCodes)
                {
                    Logger.Instance.LogTraceMessage("  product code: \"{0}\"", pc);
                }

                // Start the msi transaction.
                UInt32 transactionId;
                msiResult = MsiBeginTransaction(transactionName, out transactionId);
                if (msiResult != 0)
                {
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    beginTransactionCalled = false;
                    throw new torneTec.SetupGen.Helpers.MsInstallerInterface.MsiInstallException(String.Format("Can't begin MSI installation sequence. The returned error was: {0} (0x{0:x8}).", msiResult));
                }

                Helpers.SetPathExtensionRegistryValue();

                Int32 i = 0;

                int progressIncrementPerMsi = 1;
                if (Globals.InstallerFiles.InstallerFileInfos.Count > 0)
                {
                    progressIncrementPerMsi = (1000 - Progress.CurrentOverAllProgress - 20 - 10) / (Globals.InstallerFiles.InstallerFileInfos.Count);
                }

                Logger.Instance.LogTraceMessage(string.Format("progressIncrementPerMsi is: {0}", progressIncrementPerMsi));

                foreach (string currentMsiProductCode in installedMsiProductCodes)
                {
                    int currentProgressOffset = Progress.CurrentOverAllProgress;
                    i++;
                    Logger.Instance.LogInfoMessage("Processing MSI file \"" + currentMsiProductCode + "\".");
                    PipeCommunication.Instance.SendMessage(string.Format("0{0}Processing MSI file {1} ...", "#", i), false, false);

                    // A fresh property string is built for each product, then the reinstall and
                    // target-directory properties are appended to it.
                    StringBuilder fillMsiPropertiesCommandLine = PropertiesToString(Globals.Properties.NonBootstrapperProperties, mainProductCode);

                    // REINSTALL=ALL makes every installed feature part of the reinstall, using the
                    // reinstall mode given in this string.
                    string reinstallValue = "REINSTALLMODE=emusv";
                    fillMsiPropertiesCommandLine.Append(" REINSTALL=ALL " + reinstallValue + " ALLUSERS=1 DSBOOTSTRAP=1");
                    fillMsiPropertiesCommandLine.Append(" DSTARGETDIR=\"" + Globals.Properties.GetProperty("DSTARGETDIR") + "\"");
                    fillMsiPropertiesCommandLine.Append(" DSDOKUTARGET=\"" + Globals.Properties.GetProperty("DSDOKUTARGET") + "\"");
                    fillMsiPropertiesCommandLine.Append(" ROOT=\"" + Globals.Properties.GetProperty("DSTARGETDIR") + "\"");
                    fillMsiPropertiesCommandLine.Append(" TARGETDIR=\"" + Globals.Properties.GetProperty("DSTARGETDIR") + "\"");

                    //***************************************************************************************
                    // Enable a better file source network movement
                    String ps = "";
                    // Same derivation of the media path as in MsiInstall: the drive letter or
                    // server part of MsiSearchPath is removed.
                    String psRoot = Globals.Properties.GetProperty("MsiSearchPath");
                    if ((psRoot.IndexOf(":") == 1) || (psRoot.IndexOf(@"\\") == 0))
                        ps = psRoot.Substring(2);
                    if (ps.IndexOf(@"\") > 0)
                        ps = ps.Substring(ps.IndexOf(@"\"));

                    fillMsiPropertiesCommandLine.Append(" MEDIAPACKAGEPATH=\"" + ps + "\"");
                    //***************************************************************************************

                    try
                    {
                        // Updates MediaPackage in the product's HKLM source list using the listed
                        // product code itself; any error here is only traced.
                        string compressedGUID = torneTec.SetupGen.Helpers.MsiGuid.MsiGuid.GetCompressedGUID(currentMsiProductCode);
                        Logger.Instance.LogTraceMessage("Transform GUID: \"{0}\" to compressed GUID \"{1}\"", currentMsiProductCode, compressedGUID);
                        Microsoft.Win32.RegistryKey g = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Classes\\Installer\\Products\\" + compressedGUID + "\\SourceList\\Media", true);
                        g.SetValue("MediaPackage", ps, Microsoft.Win32.RegistryValueKind.String);
                        g.Close();
                    }
                    catch (Exception e)
                    {
                        Logger.Instance.LogTraceMessage(e.Message);
                        Logger.Instance.LogTraceMessage(e.StackTrace);
                    }


                    //***************************************************************************************
                    uint resex = 0;
                    try
                    {
                        Logger.Instance.LogTraceMessage("Setting MsiSourceListSetInfo for MSIProductCode: {0}.", currentMsiProductCode);
                        // Points the product's last used source at the current MsiSearchPath; a
                        // failure is only logged as a warning.
                        resex = Msi.MsiSourceListSetInfo(currentMsiProductCode, null, 4, 1u, "LastUsedSource", Globals.Properties.GetProperty("MsiSearchPath"));
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.LogWarningMessage("Could not set MsiSourceListSetInfo. Return value is: {0}. Reason: {1}. MSI will ask for source Media.", resex, ex.Message);
                    }

                    if (resex != 0)
                    {
                        Logger.Instance.LogWarningMessage("Could not set MsiSourceListSetInfo. Return value is: {0}. MSI will ask for source Media.", resex);
                    }
                    //***************************************************************************************


                    // Do not show interal UI
                    IntPtr hWnd = IntPtr.Zero;
                    MsInstallerComInterop.MsiSetInternalUI(MsInstallerComInterop.INSTALLUILEVEL.INSTALLUILEVEL_NONE | MsInstallerComInterop.INSTALLUILEVEL.INSTALLUILEVEL_SOURCERESONLY, ref hWnd);

                    Logger.Instance.LogTraceMessage("Start Repair: MsiConfigureProductEx, ProductCode is: \"{0}\"", currentMsiProductCode);

                    Logger.Instance.LogTraceMessage("Start Repair commandLine is: \"{0}\"", fillMsiPropertiesCommandLine.ToString());

                    CancellationTokenSource tokenSource = new CancellationTokenSource();
                    CancellationToken ct = tokenSource.Token;
                    try
                    {
                        int nameForProgressMsg = i;
                        var task = new System.Threading.Tasks.Task(() =>
                        {
                            int localProgress = (int)((float)progressIncrementPerMsi * 0.9);
                            for (int progress = 0; progress < localProgress; progress += 10)
                            {
                                for (int sec = 0; sec < 60; sec++)
                                {
                                    if (!ct.IsCancellationRequested)
                                    {
                                        System.Threading.Thread.Sleep(new System.TimeSpan(0, 0, 1));
                                    }
                                    else
                                    {
                                        return;
                                    }
                                }
                                if (!ct.IsCancellationRequested)
                                {
                                    PipeCommunication.Instance.SendMessage(string.Format("{0}{1}Processing MSI file {2} ...", currentProgressOffset + progress, "#", nameForProgressMsg), false, false);
                                }
                                else
                                {
                                    return;
                                }
                            }
                            return;
                        }, ct);
                        task.Start();
                    }
                    catch (Exception)
                    {
                    }

                    try
                    {
                        if (0 != Helpers.SetIsActionRequired(true))
                        {
                            Logger.Instance.LogTraceMessage("Warning in ActionRequired");
                        }
                        // Called with the default install state, so this is a reinstall driven by
                        // the REINSTALL properties and not an install-state change.
                        msiResult = MsInstallerComInterop.MsiConfigureProductEx(currentMsiProductCode, MsInstallerComInterop.InstallLevel.Default, MsInstallerComInterop.MsiInstallState.Default, fillMsiPropertiesCommandLine.ToString());
                        Helpers.SetIsActionRequired(false);
                    }
                    catch (Exception e)
                    {
                        Helpers.SetIsActionRequired(false);
                        ErrorState.PreMsiErrorLevel_3 = -100;
                        Logger.Instance.LogErrorMessage("Could not call MsiReinstallProduct() for product \"{0}\". Exception: \"{1}\". Return Code is: {2} (0x{2:x8})", currentMsiProductCode, e.Message, msiResult);
                        Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(e));
                        msiResult = 0xA0000004u;
                    }

                    // Stops the ticker after the call. The result is then checked for reboot codes
                    // before success is judged.
                    try
                    {
                        tokenSource.Cancel();
                        tokenSource.Dispose();
                    }
                    catch (Exception e)
                    {

                    }



                    Logger.Instance.LogTraceMessage("MsiReinstallProduct() result: \"{0}\" (0x{0:x8})", msiResult);
                    if ((0x00000669 == msiResult) || (0xBC2 == msiResult))
                    {
                        Logger.Instance.LogTraceMessage("MsiReinstallProduct returned ERROR_SUCCESS_REBOOT_INITIATED or ERROR_SUCCESS_REBOOT_REQUIRED. Setting the RebootNeeded property.");
                        Globals.Properties.AddProperty("_BsMsiRebootNeeded", "1");
                        Logger.Instance.LogTraceMessage("Later restart required");
                        msiResult = 0;
                    }
                    if (msiResult == 0)
                    {
                        Logger.Instance.LogTraceMessage("MsiReinstallProduct(): successful");
                    }
                    else
                    {
                        allOk = false;

                        // The synthetic code marks a call that threw and was already logged; both
                        // branches stop further repairs.
                        if (0xA0000004u == msiResult)
                        {
                            break;
                        }
                        ErrorState.PreMsiErrorLevel_3 = -100;
                        Logger.Instance.LogErrorMessage("Could not repair installation for product \"{0}\". Returned error code: {1} (0x{1:x8}).", currentMsiProductCode, msiResult);
                        Logger.Instance.LogErrorMessage("MSI Message: {0}.", Msi.MsiErrorMessage(msiResult));
                        break;
                    }

                    PipeCommunication.Instance.SendMessage(string.Format("{0}{1}Processing MSI file {2} ...", currentProgressOffset + progressIncrementPerMsi, "#", i), false, false);
                }
            }
            catch (Exception ex)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage("Could not repair. Reason: {0}", ex.Message);
                Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
                allOk = false;
            }
            finally
            {
                // Runs even when reading the ARP entry or a repair threw, ending with rollback
                // whenever allOk is false.
                if (beginTransactionCalled)
                {
                    msiResult = MsiEndTransaction(allOk);
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        internal String InstallerFileInfoListToString()
        {
            StringBuilder infoListString = new StringBuilder();
            try
            {
                foreach (InstallerFileInfo info in InstallerFileInfos)
                {
                    infoListString.Append("<");
                    infoListString.Append(info.InstallSequence);
                    infoListString.Append("><");
                    infoListString.Append(info.PathName);
                    infoListString.Append("><");
                    infoListString.Append(info.ProductCode);
                    infoListString.Append("><");
                    if (0 != info.FeatureIds.Count)
                    {
                        foreach (String id in info.FeatureIds)
                        {
                            // Each id is passed through Parser.EscapeSaveString, and
                            // InstallerFileInfoListFromString reverses it with UnescapeSaveString.
                            infoListString.Append(Parser.EscapeSaveString(id));
                            infoListString.Append(",");
                        }
                        // Drops the trailing comma after the last id. Empty lists leave the field
                        // empty, as in "<>".
                        infoListString.Remove(infoListString.Length - 1, 1);
                    }
                    infoListString.Append("><");
                    if (0 != info.FeatureGuids.Count)
                    {
                        foreach (Guid guid in info.FeatureGuids)
                        {
                            infoListString.Append(Parser.EscapeSaveString(guid.ToString()));
                            infoListString.Append(",");
                        }
                        infoListString.Remove(infoListString.Length - 1, 1);
                    }
                    infoListString.AppendLine(">");
                }
            }
            catch (Exception ex)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage("Can't save the msiFileInfo list to a string: exception \"{0}\".", ex);
                throw new InvalidOperationException("Can't save the msiFileInfo list to a string.", ex);
            }

            return Helpers.Compact(infoListString.ToString());
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="installerFileInfoString"></param>
        internal void InstallerFileInfoListFromString(String installerFileInfoString)
        {
            Logger.Instance.LogTraceMessage("Loading installer file info list from string.");
            InstallerFileInfo info = new InstallerFileInfo();
            bool success = true;
            try
            {
                // The input is passed through Helpers.Expand before it is read line by line.
                using (TextReader reader = new StringReader(Helpers.Expand(installerFileInfoString)))
                {
                    // Read info line by line
                    String infoLine = reader.ReadLine();
                    // Reading stops at the first empty line or at the end of the text, so entries
                    // after a blank line are not loaded.
                    while (!String.IsNullOrEmpty(infoLine) && success)
                    {
                        // Read each line as info element
                        info = new InstallerFileInfo();
                        // Sequence, path and product code must be non-empty and free of '>'; the
                        // id and GUID lists may be empty. Text before or after the match on the
                        // line is not checked.
                        Match m = Regex.Match(infoLine, @"<(?<InstallSequence>[^>]+)><(?<PathName>[^>]+)><(?<ProductCode>[^>]+)><(?<FeatureIds>[^>]*)><(?<FeatureGuids>[^>]*)>");
                        if (!m.Success)
                        {
                            ErrorState.PreMsiErrorLevel_3 = -100;
                            Logger.Instance.LogErrorMessage("Error parsing feature info line: \"{0}\".", infoLine);
                            success = false;
                            break;
                        }
                        String iSequence = m.Groups["InstallSequence"].Captures[0].ToString();
                        String pName = m.Groups["PathName"].Captures[0].ToString();
                        String prodCode = m.Groups["ProductCode"].Captures[0].ToString();
                        String featureIds = m.Groups["FeatureIds"].Captures[0].ToString();
                        String featureGuids = m.Groups["FeatureGuids"].Captures[0].ToString();
                        info.InstallSequence = Convert.ToUInt32(iSequence);
                        info.PathName = pName;
                        info.ProductCode = prodCode;
                        info.FeatureIds = new List<string>();
                        info.FeatureGuids = new List<Guid>();
                        // Split featureids string into items and add them to the list
                        String tmpFeatureIds = featureIds;
                        // Items are split at each comma and unescaped. "F1,F2" gives F1 and F2;
                        // "F1,,F2" fails on the empty middle item; "F1," gives F1 only, because
                        // the loop ends once nothing is left after the comma.
                        while (0 != tmpFeatureIds.Length && success)
                        {
                            String readFeatureId;
                            Int32 i = tmpFeatureIds.IndexOf(",", StringComparison.OrdinalIgnoreCase);
                            if (-1 != i)
                            {
                                readFeatureId = Parser.UnescapeSaveString(tmpFeatureIds.Substring(0, i));
                                tmpFeatureIds = tmpFeatureIds.Remove(0, i + 1);
                            }
                            else
                            {
                                readFeatureId = Parser.UnescapeSaveString(tmpFeatureIds);
                                tmpFeatureIds = String.Empty;
                            }
                            if (0 == readFeatureId.Length)
                            {
                                ErrorState.PreMsiErrorLevel_3 = -100;
                                Logger.Instance.LogErrorMessage("Illegal or empty featureId in featureId list: \"{0}\".", featureIds);
                                success = false;
                                break;
                            }
                            info.FeatureIds.Add(readFeatureId);

                        }
                        // Split featureguids string into items and add them to the list
                        String tmpFeatureGuids = featureGuids;
                        while (0 != tmpFeatureGuids.Length && success)
                        {
                            String readFeatureGuid;
                            Int32 i = tmpFeatureGuids.IndexOf(",", StringComparison.OrdinalIgnoreCase);
                            if (-1 != i)
                            {
                                readFeatureGuid = Parser.UnescapeSaveString(tmpFeatureGuids.Substring(0, i));
                                tmpFeatureGuids = tmpFeatureGuids.Remove(0, i + 1);
                            }
                            else
                            {
                                readFeatureGuid = Parser.UnescapeSaveString(tmpFeatureGuids);
                                tmpFeatureGuids = String.Empty;
                            }
                            if (0 == readFeatureGuid.Length)
                            {
                                ErrorState.PreMsiErrorLevel_3 = -100;
                                Logger.Instance.LogErrorMessage("Illegal or empty featureGuid in featureGuid list: \"{0}\".", featureGuids);
                                success = false;
                                break;
                            }
                            Guid gd;
                            try
                            {
                                // The Guid constructor parses the string; a parse error stops
                                // loading and the list is cleared below.
                                gd = new Guid(readFeatureGuid);
                            }
                            catch (Exception ex)
                            {
                                ErrorState.PreMsiErrorLevel_3 = -100;
                                Logger.Instance.LogErrorMessage("Error creating featureGuid from string: \"{0}\". Exception \"{1}\".", readFeatureGuid, ex.Message);
                                success = false;
                                break;
                            }
                            info.FeatureGuids.Add(gd);
                        }

                        // Add feature info to collection
                        Logger.Instance.LogTraceMessage("Adding to InstallerFileInfos: {0} {1}", info.InstallSequence, info.PathName);
                        // Reached even after a failed item. Such an entry is removed again by the
                        // Clear that follows when success is false.
                        InstallerFileInfos.Add(info);

                        // Read next line
                        infoLine = reader.ReadLine();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogErrorMessage("Can't reconstruct feature info list. Exception: \"{0}\".", ex.Message);
                InstallerFileInfos.Clear();
                throw;
            }
            Logger.Instance.LogTraceMessage("Finished loading msi file info list from string. Success: {0}", success);
            if (success == false)
            {
                InstallerFileInfos.Clear();
            }
        }

        /// <summary>
        /// Sets up MSI logging for the calls that follow: reduced mode unless BsVerboseMsiLog is
        /// exactly "1", in which case all modes are used. The log goes to a new uniquely named file
        /// in the _BsLogTMPDir folder. Every failure, returned or thrown, is only logged as a
        /// warning.
        /// </summary>
        internal static void SetMSILogMode()
        {
            try
            {
                String stringValue = Globals.Properties.GetProperty("BsVerboseMsiLog");

                MsInstallerComInterop.MsiEnableLogMode eMode;
                if (String.IsNullOrEmpty(stringValue) || ("1" != stringValue))
                {
                    // First try to use reduced log mode to minimize the logs.
                    Logger.Instance.LogTraceMessage("LogMode: set reduced msi log mode.");
                    eMode = MsInstallerComInterop.MsiEnableLogMode.Reduced;
                }
                else
                {
                    // Use verbose log mode if specified.
                    Logger.Instance.LogTraceMessage("Install: set verbose msi log mode.");
                    eMode = MsInstallerComInterop.MsiEnableLogMode.All;
                }

                MsInstallerComInterop.LogAttributes logAttributes = MsInstallerComInterop.LogAttributes.Flush;
                // Filesystem.CreateUniqueFileName creates the name from the folder, the "MSI"
                // prefix and the ".log" extension.
                String logFile = Filesystem.CreateUniqueFileName(Globals.Properties.GetProperty("_BsLogTMPDir"), "MSI", ".log").FullName;

                logAttributes |= MsInstallerComInterop.LogAttributes.Off;

                // MsiEnableLog gets the chosen mode, the log file and the combined attribute
                // flags. A non-zero return is logged as a warning and nothing else changes.
                uint ret = MsInstallerComInterop.MsiEnableLog(eMode, logFile, logAttributes);
                if (ret == 0)
                {
                    Logger.Instance.LogInfoMessage("Setting the msi logfile to \"" + logFile + "\".");
                }
                else
                {
                    Logger.Instance.LogWarningMessage(String.Format("Setting the msi loglevel failed. The returned error was: {0} (0x{0:x8}).", ret));
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogWarningMessage("Setting the msi loglevel failed. Exception: \"" + ex.Message + "\"");
                Logger.Instance.LogWarningMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
            }
        }
    }
}
