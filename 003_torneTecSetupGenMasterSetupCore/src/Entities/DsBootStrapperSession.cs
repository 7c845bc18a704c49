/*
 * Decides which bootstrapper action one setup instance gets, keeps that instance's feature
 * reference counts and referenced-release names in its ARP registry entry, and writes the
 * configuration file the bootstrapper reads. RefreshInstallAction calls SetInstallAction. Outside
 * precalculation, SetInstallAction first runs CalculateRefCountDependingAction, which reloads
 * counts from ARP, rewrites the SelectionStatePf of the SetupFeatures values and fills the
 * increment, decrement and restore lists. It then sorts the feature states into numbered cases.
 * ManageRefCounts and ManageReferencedReleases later apply those lists to the registry.
 * WriteBsConfigFile serializes the selected and foreign features with a target directory. Every
 * registry access builds a new ArpMainEntry from the braced, uppercase InstanceGuid, so each call
 * sees the current registry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using torneTec.SetupGen.Helpers.Arp;
using torneTec.SetupGen.Helpers.Repair;
using torneTec.SetupGen.MasterSetup.Core.CommandParameters;
using torneTec.SetupGen.MasterSetup.Core.Enums;
using torneTec.SetupGen.MasterSetup.Core.Interfaces;
using torneTec.SetupGen.MasterSetup.Core.Serialization;
using torneTec.SetupGen.MasterSetup.Helper;
using torneTec.SetupGen.MasterSetup.Helper.Errors;
using torneTec.SetupGen.MasterSetup.Helper.ObjectHelper;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.MasterSetup.Core.Entities
{
    /// <summary>
    /// Only members marked DataMember, in Order 0 to 11, take part in DataContract serialization;
    /// SetupFeatures, the four feature lists, CountForProgress and the other unmarked members stay
    /// out of the serialized form.
    /// </summary>
    [DataContract(Namespace = "http://torneTec.SetupGen.MasterSetup.Entities")]
    public class DsBootStrapperSession
    {
        /// <summary>
        /// Defaults describe an instance not yet evaluated: action Untouched, InstanceId "0" (no
        /// suffix in RepairOptimizationValueName or in the install target directory), empty GUIDs
        /// and strings, and empty dictionary and lists, so the LINQ checks and loops below start
        /// from empty collections rather than null.
        /// </summary>
        public DsBootStrapperSession()
        {
            this.RefCountCalculationDone = false;
            this.InstallActionResult = 0;
            this.InstallSkipped = false;
            this.IsInstalledInstance = false;
            this.FoundInReferencedReleases = false;
            this.CountForProgress = true;
            this.UseUnchangedInstallPath = false;

            this.CpForcetargetDir = false;

            this.SetupFeatures = new Dictionary<string, DsProductFeature>();

            this.DecrementList = new List<string>();
            this.IncrementList = new List<string>();
            this.RestoreList = new List<string>();
            this.InstalledAndSelectedList = new List<string>();

            this.InstanceGuid = Guid.Empty;
            this.InstanceId = "0";
            this.BsInstallAction = BsInstallActionEnum.Untouched;

            this.MainProductCode = Guid.Empty;
            // NotOnMedia starts true, so case 2 in SetInstallAction keeps an installed instance
            // Untouched until this is set to false.
            this.NotOnMedia = true;
            this.IsGrSetup = false;
            this.MsiProductCode = Guid.Empty;
            this.MsiProductVersion = string.Empty;
            this.MediaLocationMsi = string.Empty;
        }

        /// <summary>
        /// Each precalculation in SetInstallAction resets this to true; branches that leave the
        /// instance as it is set it to false, and case 2.2 does so outside precalculation as well.
        /// </summary>
        public bool CountForProgress;
        /// <summary>
        /// Set by the first CalculateRefCountDependingAction; a later call sees true, logs an
        /// error, increments DsErrorState's error count and returns without recalculating.
        /// </summary>
        internal bool RefCountCalculationDone { get; set; }
        /// <summary>
        /// Set to true by the GR version comparison branches (1.3.1, 1.3.2, 2.4.1, 5.1) and never
        /// set back to false in this class.
        /// </summary>
        public bool UseUnchangedInstallPath { get; set; }
        /// <summary>
        /// Refreshed on each SetInstallAction from whether the instance's ARP key exists.
        /// </summary>
        private bool IsInstalledInstance { get; set; }
        /// <summary>
        /// Only ever switched to true, in SetInstallAction, when the installed instance lists
        /// DsBasicInformation.DvdArpNameConverted among its referenced releases;
        /// CalculateRefCountDependingAction reads it, so SetInstallAction sets it before calling
        /// that method.
        /// </summary>
        private bool FoundInReferencedReleases { get; set; }
        [DataMember(Order = 0)]
        public Guid MainProductCode { get; set; }

        [DataMember(Order = 1)]
        public BsInstallActionEnum BsInstallAction { get; set; }

        [DataMember(Order = 2)]
        public string InstanceId { get; set; }
        [DataMember(Order = 3)]
        public Guid InstanceGuid { get; set; }
        [DataMember(Order = 4)]
        public int InstallActionResult { get; set; }
        [DataMember(Order = 5)]
        public bool InstallSkipped { get; set; }
        [DataMember(Order = 6)]
        public bool NotOnMedia { get; set; }
        [DataMember(Order = 7)]
        public bool IsGrSetup { get; set; }
        [DataMember(Order = 8)]
        public Guid MsiProductCode { get; set; }
        [DataMember(Order = 9)]
        public string MsiProductVersion { get; set; }
        [DataMember(Order = 10)]
        public string MediaLocationMsi { get; set; }
        [DataMember(Order = 11)]
        public bool CpForcetargetDir { get; set; }
        /// <summary>
        /// Registry value name for the repair optimization level; instance "0" uses
        /// MediaLocationMsi alone, any other id appends "#_Set" and the id, e.g. "a.msi" with
        /// InstanceId "2" gives "a.msi#_Set2".
        /// </summary>
        public string RepairOptimizationValueName
        {
            get
            {
                return this.InstanceId == "0" ? this.MediaLocationMsi : this.MediaLocationMsi + "#_Set" + this.InstanceId;
            }
        }

        /// <summary>
        /// Keys are compared with the feature names of the ARP ref count entries in ReloadRefCounts
        /// and FindForeignRefCounts, and are what GetCheckedFeatures returns, while the four lists
        /// hold each value's FeaturePath.
        /// </summary>
        public Dictionary<string, DsProductFeature> SetupFeatures { get; set; }  // inc/dec/check features of this setup instance
        /// <summary>
        /// Each read queries the registry again, so two reads can differ and each one costs a
        /// registry access; SetInstallAction keeps its first reading in
        /// setupContainsFeaturesThatCantBeRemovedOnMedia.
        /// </summary>
        public List<string> SetupForeignFeatures
        {
            get
            {
                return this.FindForeignRefCounts();
            }
        }

        /// <summary>
        /// Filled with FeaturePath values by CalculateRefCountDependingAction, or by the repair
        /// optimization branch for RestoreList, and applied by ManageRefCounts: decrements come
        /// from deselected installed features, increments from newly selected features and from
        /// installed ones whose counts do not yet include this release.
        /// </summary>
        public List<string> DecrementList { get; set; }
        public List<string> IncrementList { get; set; }
        public List<string> RestoreList { get; set; }

        /// <summary>
        /// Appended to by each calculation but never reset in this class; ManageReferencedReleases
        /// treats any entry as a reason to keep the release name.
        /// </summary>
        internal List<string> InstalledAndSelectedList { get; set; }

        /// <summary>
        /// Maps the instance's registry state and the feature selection states to the action that
        /// RefreshInstallAction stores. With preCalculate, most branches return the current
        /// BsInstallAction and only adjust CountForProgress. Cases 4.2 and 11.1 still return
        /// Untouched and Repair, and 5.1 still sets UseUnchangedInstallPath. Without preCalculate,
        /// the ref count calculation runs first and rewrites the selection states, so the cases
        /// below see the adjusted states. The first matching case returns.
        /// </summary>
        private BsInstallActionEnum SetInstallAction(bool preCalculate = false, bool masterSetupRepairSession = false)
        {
            Logger.Instance.LogTraceMessage(string.Format("this.IsGrSetup: {0}", this.IsGrSetup));
            string preCalculateString = string.Empty;
            // The key is the braced, uppercase instance GUID, the same format every registry
            // access in this class uses.
            ArpMainEntry arpEntry = new ArpMainEntry(this.InstanceGuid.ToString("B").ToUpper());
            this.IsInstalledInstance = arpEntry.RegKeyExists;
            Logger.Instance.LogTraceMessage(string.Format("isInstalledInstance: {0}", this.IsInstalledInstance));

            if (this.IsInstalledInstance && arpEntry.GetReferencedRelasesFromRegistry().Contains(DsBasicInformation.DvdArpNameConverted))
            {
                this.FoundInReferencedReleases = true;
            }

            // A precalculation starts by counting the instance for progress; later branches may
            // switch that off.
            if (preCalculate)
            {
                preCalculateString = " (precalculation only - state will not be changed)";
                this.CountForProgress = true;
            }

            // This must come before every case check: it reloads ARP ref counts and may turn
            // NotInstalledAndSelected, NotInstalledAndNotSelected or InstalledAndNotSelected
            // features into InstalledAndSelected, which changes the case that matches.
            if (!preCalculate)
            {
                this.CalculateRefCountDependingAction(masterSetupRepairSession);
            }

            // One reading of the foreign features; FindForeignRefCounts returns an empty list on
            // any registry failure, so the flag is false then.
            bool setupContainsFeaturesThatCantBeRemovedOnMedia = (this.SetupForeignFeatures.Count > 0);

            // Case 1: an action already set to Repair. Every path in this block returns, so the
            // later cases never see Repair.
            if (this.BsInstallAction == BsInstallActionEnum.Repair) // REPAIR SPECIFIC--------------------------------------------------------------------------------------------------------
            {
                if (this.IsInstalledInstance)
                {
                    if (preCalculate)
                    {
                        // Precalculation keeps Repair for an installed instance without reading
                        // the repair optimization value or the MSI version.
                        Logger.Instance.LogTraceMessage("case 1.1" + preCalculateString);
                        return this.BsInstallAction;
                    }

                    // optimization 
                    ActionLevel currentActionLevel = RepairOptimization.GetRegValue(this.RepairOptimizationValueName);
                    Logger.Instance.LogTraceMessage(string.Format("Repair optimization ActionLevel: {0}", currentActionLevel));
                    // A stored action level other than Untouched for this MSI and instance skips
                    // the repair. For OnlyUpdateRefCount, the installed and selected feature paths
                    // go to RestoreList so ManageRefCounts increments them again; the calculation
                    // just cleared RestoreList, so it holds only this selection.
                    if (currentActionLevel != ActionLevel.Untouched)
                    {
                        if (currentActionLevel == ActionLevel.OnlyUpdateRefCount)
                        {
                            Logger.Instance.LogTraceMessage("case 1.2" + preCalculateString);
                            // These are the features the calculation left or made
                            // InstalledAndSelected, including deselected ones whose count was
                            // above 1.
                            List<string> currentSelection = SetupFeatures.Where(curFeature => curFeature.Value.SelectionStatePf.Equals(SelectionStateEnum.InstalledAndSelected)).Select(curFeature => curFeature.Value.FeaturePath).ToList();

                            Logger.Instance.LogTraceMessage("Saving feature paths for later RefCount restore.");
                            this.RestoreList = new List<string>();
                            this.RestoreList.AddRange(currentSelection);
                        }

                        Logger.Instance.LogTraceMessage("case 1.2" + preCalculateString);
                        return BsInstallActionEnum.Untouched;
                    }

                    // For a GR setup, the installed MSI is looked up by a product code derived
                    // from MsiProductCode: in the braced, uppercase string, a trailing "0}" is
                    // replaced by InstanceId plus "}", e.g. "…AB0}" with InstanceId "3" becomes
                    // "…AB3}". A code that does not end in 0 is used unchanged. Any exception
                    // while building the GUID or reading the version is logged and leaves version
                    // empty.
                    if (this.IsGrSetup)
                    {
                        string searchProductCode = string.Empty;
                        string version = string.Empty;

                        try
                        {
                            Logger.Instance.LogTraceMessage(string.Format("this.MsiProductCode: {0}", this.MsiProductCode));

                            searchProductCode = this.MsiProductCode.ToString("B").ToUpper().Replace("0}",this.InstanceId + "}");
                            Guid searchGuid = new Guid(searchProductCode);
                            Logger.Instance.LogTraceMessage(string.Format("searchGuid: {0}", searchGuid));

                            version = torneTec.SetupGen.MasterSetup.Helper.MsiHelper.InternalMsiHelper.GetInstalledProductVersion(searchGuid);
                        }
                        catch (Exception e)
                        {
                            Logger.Instance.LogWarningMessage(": " + e.Message);
                            version = string.Empty;
                        }

                        // An empty version skips the comparison, and the branch ends in case 1.4
                        // with Repair kept.
                        if (!string.IsNullOrEmpty(version))
                        {
                            Logger.Instance.LogTraceMessage("Comparing installed version <" + version + "> with version on media <" +
                                                           this.MsiProductVersion + ">.");
                            Logger.Instance.LogTraceMessage("Installed MSI file version: {0}", version);

                            // CompareTo above zero means the media version is newer, e.g. media
                            // 2.1.0 against installed 2.0.5 gives Install on the unchanged install
                            // path. The reverse gives Untouched. Equal versions pass both checks
                            // and keep Repair.
                            if (new Version(this.MsiProductVersion).CompareTo(new Version(version)) > 0)
                            {
                                Logger.Instance.LogTraceMessage("Older version <" + version +
                                                               "> installed. Update required to newer version <" +
                                                               this.MsiProductVersion + ">.");
                                Logger.Instance.LogTraceMessage("case 1.3.1" + preCalculateString);
                                this.UseUnchangedInstallPath = true;
                                return BsInstallActionEnum.Install;
                            }

                            if (new Version(this.MsiProductVersion).CompareTo(new Version(version)) < 0)
                            {
                                Logger.Instance.LogTraceMessage("Newer version <" + version +
                                                               "> installed. Older version on media <" +
                                                               this.MsiProductVersion + ">.");
                                Logger.Instance.LogTraceMessage("Skip repair of <" + version + ">");
                                Logger.Instance.LogTraceMessage("case 1.3.2" + preCalculateString);
                                this.UseUnchangedInstallPath = true;
                                return BsInstallActionEnum.Untouched;
                            }
                        }
                    }

                    Logger.Instance.LogTraceMessage("case 1.4" + preCalculateString);
                    return this.BsInstallAction;
                }
                else
                {
                    // A Repair for an instance with no ARP key becomes Install, except in
                    // precalculation.
                    Logger.Instance.LogTraceMessage("Should be already installed but was not found in ARP -> Install");
                    Logger.Instance.LogTraceMessage("case 1.5" + preCalculateString);
                    return preCalculate ? this.BsInstallAction : BsInstallActionEnum.Install;
                }
            }
            else if (this.SetupFeatures.All(curFeatureState => curFeatureState.Value.SelectionStatePf.Equals(SelectionStateEnum.InstalledAndSelected))) // case 2.x features are installed and are currently checked BUT in main setup GUI setup was unchecked (i.e. ARP Category = install)------------------------------------
            {
                // Case 2 also catches an empty SetupFeatures, since All is true when there are no
                // elements.
                if (this.IsInstalledInstance)
                {
                    if (preCalculate)
                    {
                        Logger.Instance.LogTraceMessage("case 2.1" + preCalculateString);
                        this.CountForProgress = false;
                        return this.BsInstallAction;
                    }

                    // --------------------------------------------------------------------------------
                    // In any case we have to check if we are on the CD
                    // that`s the reason why we have to start BootStrapper, if not, we are not aware of moved media
                    // in any of these cases we neither can decrement a RefCount
                    // If we are not on the media and every ReferenceCount is 1 now
                    // we should NOT REMOVE the instance, because we could destroy
                    // features of another instance of this setup
                    if (this.NotOnMedia)
                    {
                        Logger.Instance.LogTraceMessage("case 2.2" + preCalculateString);
                        this.CountForProgress = false;
                        return BsInstallActionEnum.Untouched;
                    }
                    else
                    {
                        // Each feature adds at most one DecrementList entry, and only from
                        // InstalledAndNotSelected. Equal counts here therefore mean every feature
                        // was deselected but is still referenced elsewhere (count above 1, so it
                        // was turned back to InstalledAndSelected). With 3 features and 3
                        // decrements, the instance stays Untouched and only the counts drop. With
                        // no features, both counts are 0 and this also holds.
                        if (this.DecrementList.Count == this.SetupFeatures.Count)
                        {
                            Logger.Instance.LogTraceMessage("case 2.3" + preCalculateString);
                            return BsInstallActionEnum.Untouched;
                        }

                        // This is the same GR version lookup as in case 1, but only a newer media
                        // version changes the result, to Install; an older, equal or unreadable
                        // one ends in case 2.5.
                        if (this.IsGrSetup)
                        {
                            string searchProductCode = string.Empty;
                            string version = string.Empty;

                            try
                            {
                                Logger.Instance.LogTraceMessage(string.Format("this.MsiProductCode: {0}", this.MsiProductCode));

                                searchProductCode = this.MsiProductCode.ToString("B").ToUpper().Replace("0}", this.InstanceId + "}");
                                Guid searchGuid = new Guid(searchProductCode);
                                Logger.Instance.LogTraceMessage(string.Format("searchGuid: {0}", searchGuid));

                                version = torneTec.SetupGen.MasterSetup.Helper.MsiHelper.InternalMsiHelper.GetInstalledProductVersion(searchGuid);
                            }
                            catch (Exception e)
                            {
                                Logger.Instance.LogWarningMessage(": " + e.Message);
                                version = string.Empty;
                            }

                            if (!string.IsNullOrEmpty(version))
                            {
                                Logger.Instance.LogTraceMessage("Comparing installed version <" + version + "> with version on media <" +
                                this.MsiProductVersion + ">.");
                                Logger.Instance.LogTraceMessage("Installed MSI file version: {0}", version);

                                if (new Version(this.MsiProductVersion).CompareTo(new Version(version)) > 0)
                                {
                                    Logger.Instance.LogTraceMessage("Older version <" + version +
                                                                   "> installed. Update required to newer version <" +
                                                                   this.MsiProductVersion + ">.");
                                    Logger.Instance.LogTraceMessage("case 2.4.1" + preCalculateString);
                                    this.UseUnchangedInstallPath = true;
                                    return BsInstallActionEnum.Install;
                                }
                            }
                        }

                        Logger.Instance.LogTraceMessage("case 2.5" + preCalculateString);
                        return BsInstallActionEnum.Untouched;
                    }
                }
                
                // Reached only when the ARP key is missing: outside precalculation, features
                // marked installed and selected with no registry entry are installed again.
                Logger.Instance.LogTraceMessage("Should be already installed but was not found in ARP -> Install");
                Logger.Instance.LogTraceMessage("case 2.6" + preCalculateString);
                return preCalculate ? this.BsInstallAction : BsInstallActionEnum.Install;
            }
            else if (this.SetupFeatures.All(curFeatureState => curFeatureState.Value.SelectionStatePf.Equals(SelectionStateEnum.NotInstalledAndNotSelected))) // case 3.x do not install and are not installed----------------------------------------------------------------------------
            {
                // Nothing is selected and nothing is installed; an existing ARP entry is only
                // logged, and this branch keeps the instance rather than uninstalling it.
                if (this.IsInstalledInstance)
                {
                    Logger.Instance.LogInfoMessage(string.Format("Keep torneTec Setup installed, even if all features are SelectionStateEnum.NotInstalledAndNotSelected: <{0}> with InstanceId: {1}", this.MainProductCode, this.InstanceId));
                }

                Logger.Instance.LogTraceMessage("case 3.1" + preCalculateString);
                if (preCalculate)
                {
                    this.CountForProgress = false;
                    return this.BsInstallAction;
                }

                Logger.Instance.LogTraceMessage("case 3.2" + preCalculateString);
                return BsInstallActionEnum.Untouched;
            }
            else if (this.SetupFeatures.All(curFeatureState => curFeatureState.Value.SelectionStatePf.Equals(SelectionStateEnum.InstalledAndNotSelected))) // case 4.x features are installed but are currently unchecked----------------------------------------------
            {
                // After the calculation, a feature still InstalledAndNotSelected had a count of at
                // most 1, so every feature is about to lose its last reference. Uninstall is
                // chosen only if the instance exists and this release is among its referenced
                // releases. Foreign ref counts (features the ARP entry counts that this setup does
                // not list) give Modify instead, so the instance is not removed.
                if (this.IsInstalledInstance && this.FoundInReferencedReleases)
                {
                    if (setupContainsFeaturesThatCantBeRemovedOnMedia)
                    {
                        Logger.Instance.LogTraceMessage("case 4.1" + preCalculateString);
                        return preCalculate ? this.BsInstallAction : BsInstallActionEnum.Modify;
                    }
                    else
                    {
                        Logger.Instance.LogTraceMessage("case 4.2" + preCalculateString);
                        // If all features should be removed and this setup is taken as part of master setup
                        // consider the whole instance as untouched a priori.
                        // This is required to keep refcounts consistent for all insertion sequences.
                        if (masterSetupRepairSession && !string.IsNullOrEmpty(MsCmdLineStates.LoadFileName))
                        {
                            Logger.Instance.LogTraceMessage("case 4.2" + preCalculateString);
                            return BsInstallActionEnum.Untouched;
                        }

                        Logger.Instance.LogTraceMessage("case 4.3" + preCalculateString);
                        return preCalculate ? this.BsInstallAction : BsInstallActionEnum.Uninstall;
                    }
                }
                else
                {
                    // The instance is not installed or not referenced by this release, so there is
                    // nothing to remove.
                    Logger.Instance.LogTraceMessage("case 4.4" + preCalculateString);
                    if (preCalculate)
                    {
                        this.CountForProgress = false;
                        return this.BsInstallAction;
                    }

                    return BsInstallActionEnum.Untouched;
                }
            }
            else if (this.SetupFeatures.All(curFeatureState => curFeatureState.Value.SelectionStatePf.Equals(SelectionStateEnum.NotInstalledAndSelected))) // case 5.x features are uninstalled but should be installed-------------------------------------------------
            {
                // After the calculation, a feature still NotInstalledAndSelected had a count of 0.
                // An existing instance is modified rather than installed again, unless the GR
                // version check finds a newer media version.
                if (this.IsInstalledInstance)
                {
                    if (this.IsGrSetup)
                    {
                        string searchProductCode = string.Empty;
                        string version = string.Empty;

                        try
                        {
                            Logger.Instance.LogTraceMessage(string.Format("this.MsiProductCode: {0}", this.MsiProductCode));

                            searchProductCode = this.MsiProductCode.ToString("B").ToUpper().Replace("0}", this.InstanceId + "}");
                            Guid searchGuid = new Guid(searchProductCode);
                            Logger.Instance.LogTraceMessage(string.Format("searchGuid: {0}", searchGuid));

                            version = torneTec.SetupGen.MasterSetup.Helper.MsiHelper.InternalMsiHelper.GetInstalledProductVersion(searchGuid);
                        }
                        catch (Exception e)
                        {
                            Logger.Instance.LogWarningMessage(": " + e.Message);
                            version = string.Empty;
                        }

                        if (!string.IsNullOrEmpty(version))
                        {
                            Logger.Instance.LogTraceMessage("Comparing installed version <" + version + "> with version on media <" +
                                                           this.MsiProductVersion + ">.");
                            Logger.Instance.LogTraceMessage("Installed MSI file version: {0}", version);

                            if (new Version(this.MsiProductVersion).CompareTo(new Version(version)) > 0)
                            {
                                Logger.Instance.LogTraceMessage("Older version <" + version +
                                                               "> installed. Update required to newer version <" +
                                                               this.MsiProductVersion + ">.");
                                Logger.Instance.LogTraceMessage("case 5.1" + preCalculateString);
                                this.UseUnchangedInstallPath = true;
                                return preCalculate ? this.BsInstallAction : BsInstallActionEnum.Install;
                            }
                        }
                    }

                    // Modify is chosen when foreign features exist, or when fewer foreign features
                    // are found than features to add. Each SetupForeignFeatures access here reads
                    // the registry again.
                    if (setupContainsFeaturesThatCantBeRemovedOnMedia)
                    {
                        Logger.Instance.LogTraceMessage("case 5.2" + preCalculateString);
                        return preCalculate ? this.BsInstallAction : BsInstallActionEnum.Modify;
                    }
                    else if (this.SetupForeignFeatures.Count < this.SetupFeatures.Count(curFeatureState => curFeatureState.Value.SelectionStatePf.Equals(SelectionStateEnum.NotInstalledAndSelected)))
                    {
                        Logger.Instance.LogTraceMessage("case 5.3" + preCalculateString);
                        return preCalculate ? this.BsInstallAction : BsInstallActionEnum.Modify;
                    }
                    else
                    {
                        // Reached when the foreign feature count, as read at this moment, is not
                        // below the number of features to add.
                        Logger.Instance.LogTraceMessage("case 5.4" + preCalculateString);
                        if (preCalculate)
                        {
                            this.CountForProgress = false;
                            return this.BsInstallAction;
                        }

                        return BsInstallActionEnum.Untouched;
                    }
                }
                
                // There is no ARP key, so the instance is installed fresh.
                Logger.Instance.LogTraceMessage("case 5.5" + preCalculateString);
                return preCalculate ? this.BsInstallAction : BsInstallActionEnum.Install;
            }
            else if (this.SetupFeatures.Any(curFeatureState => curFeatureState.Value.SelectionStatePf.Equals(SelectionStateEnum.InstalledAndNotSelected))) // case 6.x mixed installed/uninstalled features----------------------------------------------------------------------------------------
            {
                // Case 6 returns only for a mix of InstalledAndNotSelected and
                // NotInstalledAndNotSelected features; anything selected falls through to the
                // later cases. Example: one InstalledAndNotSelected feature with count 1 and one
                // NotInstalledAndNotSelected feature with count 0, on a referenced instance
                // without foreign counts, gives Uninstall outside a master setup repair session.
                if (!this.SetupFeatures.Any(curFeatureState => curFeatureState.Value.SelectionStatePf.Equals(SelectionStateEnum.InstalledAndSelected)))
                {
                    if (!this.SetupFeatures.Any(curFeatureState => curFeatureState.Value.SelectionStatePf.Equals(SelectionStateEnum.NotInstalledAndSelected)))
                    {
                        if (this.IsInstalledInstance && this.FoundInReferencedReleases)
                        {
                            if (setupContainsFeaturesThatCantBeRemovedOnMedia)
                            {
                                Logger.Instance.LogTraceMessage("case 6.1" + preCalculateString);
                                return preCalculate ? this.BsInstallAction : BsInstallActionEnum.Modify;
                            }
                            else
                            {
                                // In a master setup repair session the current action comes back
                                // unchanged, even outside precalculation, and the calculation
                                // recorded no decrements.
                                if (!masterSetupRepairSession)
                                {
                                    Logger.Instance.LogTraceMessage("case 6.2" + preCalculateString);
                                    return preCalculate ? this.BsInstallAction : BsInstallActionEnum.Uninstall;
                                }
                                else
                                {
                                    Logger.Instance.LogTraceMessage("case 6.3" + preCalculateString);
                                    return this.BsInstallAction;
                                }
                            }
                        }
                        else
                        {
                            if (preCalculate)
                            {
                                Logger.Instance.LogTraceMessage("case 6.4" + preCalculateString);
                                this.CountForProgress = false;
                                return this.BsInstallAction;
                            }

                            Logger.Instance.LogTraceMessage("case 6.5" + preCalculateString);
                            return BsInstallActionEnum.Untouched;
                        }
                    }
                }
            }

            // Any feature still to be installed decides the action: Modify for an existing
            // instance, Install otherwise. Both branches return.
            if (this.SetupFeatures.Any(curFeatureState => curFeatureState.Value.SelectionStatePf.Equals(SelectionStateEnum.NotInstalledAndSelected))) // case 7.x mixed uninstalled and not selected / selected features---------------------------------------------------------------------- 
            {
                if (this.IsInstalledInstance)
                {
                    Logger.Instance.LogTraceMessage("case 7.1" + preCalculateString);
                    return preCalculate ? this.BsInstallAction : BsInstallActionEnum.Modify;
                }
                else
                {
                    Logger.Instance.LogTraceMessage("case 7.2" + preCalculateString);
                    return preCalculate ? this.BsInstallAction : BsInstallActionEnum.Install;
                }
            }

            else if (!this.SetupFeatures.Any(curFeatureState => curFeatureState.Value.SelectionStatePf.Equals(SelectionStateEnum.NotInstalledAndNotSelected))) // case 8.x mixed uninstalled features-----------------------------------------------------------------------------------------------
            {
                // Case 8 is an else of case 7, so no feature is NotInstalledAndSelected; it also
                // requires none NotInstalledAndNotSelected and, here, none
                // InstalledAndNotSelected.
                if (!this.SetupFeatures.Any(curFeatureState => curFeatureState.Value.SelectionStatePf.Equals(SelectionStateEnum.InstalledAndNotSelected)))
                {
                    if (this.IsInstalledInstance)
                    {
                        if (preCalculate)
                        {
                            Logger.Instance.LogTraceMessage("case 8.1" + preCalculateString);
                            this.CountForProgress = false;
                            return this.BsInstallAction;
                        }

                        if (this.SetupFeatures.Any(curFeatureState => curFeatureState.Value.SelectionStatePf.Equals(SelectionStateEnum.NotInstalledAndSelected)))
                        {
                            if (this.SetupFeatures.Any(curFeatureState => curFeatureState.Value.SelectionStatePf.Equals(SelectionStateEnum.InstalledAndSelected)))
                            {
                                Logger.Instance.LogTraceMessage("case 8.2" + preCalculateString);
                                return BsInstallActionEnum.Modify;
                            }
                        }
                        
                        Logger.Instance.LogTraceMessage("case 8.3" + preCalculateString);
                        return BsInstallActionEnum.Untouched;
                    }
                    else
                    {
                        Logger.Instance.LogTraceMessage("case 8.4" + preCalculateString);
                        return preCalculate ? this.BsInstallAction : BsInstallActionEnum.Install;
                    }
                }
            }

            // Case 9 requires that no feature is selected in either way. It chooses like case 6:
            // Uninstall for a referenced instance without foreign counts, Modify with them,
            // Untouched otherwise.
            if (!this.SetupFeatures.Any(curFeatureState => curFeatureState.Value.SelectionStatePf.Equals(SelectionStateEnum.NotInstalledAndSelected))) // case 9.x  mixed uninstalled features-------------------------------------------------------------------
            {
                if (!this.SetupFeatures.Any(curFeatureState => curFeatureState.Value.SelectionStatePf.Equals(SelectionStateEnum.InstalledAndSelected)))
                {
                    if (this.IsInstalledInstance && this.FoundInReferencedReleases)
                    {
                        if (setupContainsFeaturesThatCantBeRemovedOnMedia)
                        {
                            Logger.Instance.LogTraceMessage("case 9.1" + preCalculateString);
                            return preCalculate ? this.BsInstallAction : BsInstallActionEnum.Modify;
                        }
                        else
                        {
                            Logger.Instance.LogTraceMessage("case 9.2" + preCalculateString);
                            return preCalculate ? this.BsInstallAction : BsInstallActionEnum.Uninstall;
                        }
                    }
                    else
                    {
                        if (preCalculate)
                        {
                            Logger.Instance.LogTraceMessage("case 9.3" + preCalculateString);
                            this.CountForProgress = false;
                            return this.BsInstallAction;
                        }

                        Logger.Instance.LogTraceMessage("case 9.4" + preCalculateString);
                        return BsInstallActionEnum.Untouched;
                    }
                }
            }

            // Among the four states the calculation handles, what reaches this point is
            // InstalledAndSelected features alongside NotInstalledAndNotSelected ones. Example:
            // one of each fails cases 2 to 9 and ends here as Untouched.
            if (!this.SetupFeatures.Any(curFeatureState => curFeatureState.Value.SelectionStatePf.Equals(SelectionStateEnum.NotInstalledAndSelected))) // case 10.x  no installed features but all uninstalled are not selected---------------------------------
            {
                if (!this.SetupFeatures.Any(curFeatureState => curFeatureState.Value.SelectionStatePf.Equals(SelectionStateEnum.InstalledAndNotSelected)))
                {
                    Logger.Instance.LogTraceMessage("case 10.1" + preCalculateString);
                    if (preCalculate)
                    {
                        this.CountForProgress = false;
                        return this.BsInstallAction;
                    }

                    return BsInstallActionEnum.Untouched;
                }
            }

            // Example: one InstalledAndSelected feature and one InstalledAndNotSelected feature
            // with count 1 pass cases 2 to 10 and yield Modify for an existing instance. This is
            // the only case outside the Repair block that returns Repair; it needs a master setup
            // repair session with a non-empty MsCmdLineStates.LoadFileName, and it applies during
            // precalculation too.
            if (this.SetupFeatures.Any(curFeatureState => curFeatureState.Value.SelectionStatePf.Equals(SelectionStateEnum.InstalledAndSelected))) // case 11.x mixed installed/uninstalled features----------------------------------------------------------------------------------------
            {
                if (this.IsInstalledInstance)
                {
                    if (masterSetupRepairSession && !string.IsNullOrEmpty(MsCmdLineStates.LoadFileName))
                    {
                        Logger.Instance.LogTraceMessage("case 11.1" + preCalculateString);
                        return BsInstallActionEnum.Repair;
                    }

                    Logger.Instance.LogTraceMessage("case 11.2" + preCalculateString);
                    return preCalculate ? this.BsInstallAction : BsInstallActionEnum.Modify;
                }
                else
                {
                    Logger.Instance.LogTraceMessage("case 11.3" + preCalculateString);
                    return preCalculate ? this.BsInstallAction : BsInstallActionEnum.Install;
                }
            }

            // Fallback when no case returned: Untouched, or in precalculation the current action
            // with progress counting off.
            Logger.Instance.LogTraceMessage("case 11.4" + preCalculateString);
            if (preCalculate)
            {
                this.CountForProgress = false;
                return this.BsInstallAction;
            }
            return BsInstallActionEnum.Untouched;
        }

        /// <summary>
        /// Stores SetInstallAction's result in BsInstallAction and logs the action before and
        /// after. Call it with preCalculate false only once per instance. A second such call finds
        /// RefCountCalculationDone set, records an error, and then decides using the states and
        /// lists from the first calculation.
        /// </summary>
        public void RefreshInstallAction(bool preCalculate = false, bool masterSetupRepairSession = false)
        {
            Logger.Instance.LogTraceMessage(string.Format("----------------------Start-<{0}>-----------------", this.InstanceGuid));
            Logger.Instance.LogTraceMessage(string.Format("Before refresh: <{0}> instance ID <{1}> instance InstanceGuid <{2}> : {3}",
                this.MainProductCode, this.InstanceId, this.InstanceGuid, this.BsInstallAction));

            this.BsInstallAction = this.SetInstallAction(preCalculate, masterSetupRepairSession);

            Logger.Instance.LogTraceMessage(string.Format("After refresh : <{0}> instance ID <{1}> instance InstanceGuid <{2}> : {3}",
                this.MainProductCode, this.InstanceId, this.InstanceGuid, this.BsInstallAction));
            Logger.Instance.LogTraceMessage(string.Format("--------------------- End -<{0}>------------------", this.InstanceGuid));
        }

        /// <summary>
        /// Returns dictionary keys, not FeaturePath values, of features in either selected state.
        /// After the calculation this includes features it switched to InstalledAndSelected, such
        /// as deselected ones still referenced elsewhere.
        /// </summary>
        public List<string> GetCheckedFeatures()
        {
            return this.SetupFeatures.Where(curFeatureState => curFeatureState.Value.SelectionStatePf.Equals(SelectionStateEnum.NotInstalledAndSelected) || curFeatureState.Value.SelectionStatePf.Equals(SelectionStateEnum.InstalledAndSelected)).Select(curFeatureState => curFeatureState.Key).ToList();
        }

        /// <summary>
        /// Loads the current ref counts, then, per feature, sets SelectionStatePf to what the
        /// counts imply and records which FeaturePaths ManageRefCounts must increment or decrement.
        /// Setting properties on the value objects inside the foreach does not change the
        /// dictionary, so the enumeration stays valid. A state outside the four handled ones throws
        /// ArgumentOutOfRangeException after the done flag is already set.
        /// </summary>
        internal void CalculateRefCountDependingAction(bool masterSetupRepairSession = false)
        {
            if (this.RefCountCalculationDone)
            {
                Logger.Instance.LogErrorMessage("Method CalculateRefCountDependingAction must not be called twice!");
                DsErrorState.IncrementErrorCount();
                return;
            }

            // The flag is set after the reload whatever it returned, so a reload that fails still
            // counts as done. The lists are then replaced by new instances, so earlier references
            // to the old lists keep their old content.
            bool refCountsReloadedFromArp = this.ReloadRefCounts();
            this.RefCountCalculationDone = true;

            // reset previous results to be on the save side
            this.DecrementList = new List<string>();
            this.IncrementList = new List<string>();
            this.RestoreList = new List<string>();

            Logger.Instance.LogTraceMessage(string.Format("Calculating Setup InstanceGuid: {0}", this.InstanceGuid));
            foreach (KeyValuePair<string, DsProductFeature> curFeatureKeyValuePair in this.SetupFeatures)
            {
                Logger.Instance.LogTraceMessage("Before attending refcount of feature: <"
                    + curFeatureKeyValuePair.Value.FeaturePath + "> SelectionStatePf is:"
                    + string.Format(" <{0}>", curFeatureKeyValuePair.Value.SelectionStatePf)
                    + string.Format(" (current RefCount is: {0})", curFeatureKeyValuePair.Value.ReferenceCount));

                switch (curFeatureKeyValuePair.Value.SelectionStatePf)
                {
                    case SelectionStateEnum.NotInstalledAndNotSelected:
                        {
                            Logger.Instance.LogTraceMessage("uc 1");

                            // A feature this setup did not select but another setup keeps
                            // referenced is treated as installed and selected, and it is neither
                            // removed nor counted again.
                            if (curFeatureKeyValuePair.Value.ReferenceCount > 0)
                            {
                                if (this.IsGrSetup && !this.FoundInReferencedReleases)
                                {
                                    // The state stays NotInstalledAndNotSelected, so a GR setup
                                    // whose release is not referenced ignores counts held by other
                                    // setups.
                                    curFeatureKeyValuePair.Value.SelectionStatePf = SelectionStateEnum.NotInstalledAndNotSelected;
                                    Logger.Instance.LogTraceMessage("No ReferencedReleases entry for this GR Setup. Ignoring this feature");

                                    Logger.Instance.LogTraceMessage("uc 1.1");
                                }
                                else
                                {
                                    Logger.Instance.LogTraceMessage("uc 1.2");
                                    curFeatureKeyValuePair.Value.SelectionStatePf = SelectionStateEnum.InstalledAndSelected;
                                }
                            }

                            break;
                        }

                    case SelectionStateEnum.NotInstalledAndSelected:
                        {
                            Logger.Instance.LogTraceMessage("uc 2");

                            // A newly selected feature is always counted. If others already
                            // reference it, it is marked installed, so the later cases do not
                            // treat it as new. Example: a count of 2 becomes InstalledAndSelected
                            // with one increment, to 3.
                            if (curFeatureKeyValuePair.Value.ReferenceCount > 0)
                            {
                                Logger.Instance.LogTraceMessage("uc 2.1");
                                curFeatureKeyValuePair.Value.SelectionStatePf = SelectionStateEnum.InstalledAndSelected;
                            }
                            this.IncrementList.Add(curFeatureKeyValuePair.Value.FeaturePath);
                            break;
                        }

                    case SelectionStateEnum.InstalledAndSelected:
                        {
                            Logger.Instance.LogTraceMessage("uc 3");
                            // An installed selection is counted again only when the counts did not
                            // come from ARP (no key or a read failure) or this release is not
                            // among the referenced releases; otherwise its count already holds
                            // this release.
                            if (!refCountsReloadedFromArp)
                            {
                                Logger.Instance.LogTraceMessage("uc 3.1");
                                this.IncrementList.Add(curFeatureKeyValuePair.Value.FeaturePath);
                            }
                            else if (!this.FoundInReferencedReleases)
                            {
                                Logger.Instance.LogTraceMessage("uc 3.2");
                                this.IncrementList.Add(curFeatureKeyValuePair.Value.FeaturePath);
                            }
                            // Every installed and selected feature is recorded here, whether it
                            // was counted or not.
                            this.InstalledAndSelectedList.Add(curFeatureKeyValuePair.Value.FeaturePath);
                            break;
                        }

                    case SelectionStateEnum.InstalledAndNotSelected:
                        {
                            Logger.Instance.LogTraceMessage("uc 4");

                            // A count above 1 means another reference remains after the decrement,
                            // so the feature stays installed: 2 becomes InstalledAndSelected and
                            // drops to 1, while a count of 1 stays InstalledAndNotSelected and
                            // drops to 0. A master setup repair session records no decrement, so
                            // the count stays as it is.
                            if (curFeatureKeyValuePair.Value.ReferenceCount > 1)
                            {
                                Logger.Instance.LogTraceMessage("uc 4.1");
                                curFeatureKeyValuePair.Value.SelectionStatePf = SelectionStateEnum.InstalledAndSelected;
                            }

                            if (!masterSetupRepairSession)
                            {
                                this.DecrementList.Add(curFeatureKeyValuePair.Value.FeaturePath);
                            }
                            break;
                        }

                    default:
                        Logger.Instance.LogTraceMessage("uc -99");
                        throw new ArgumentOutOfRangeException(string.Format("curFeatureKeyValuePair.Value.SelectionStatePf has unsupported state: <{0}>", curFeatureKeyValuePair.Value.SelectionStatePf));
                }

                Logger.Instance.LogTraceMessage(string.Format("After attending refcount of feature : <{0}> SelectionStatePf is: <{1}>", curFeatureKeyValuePair.Value.FeaturePath, curFeatureKeyValuePair.Value.SelectionStatePf));
            }
        }

        // true, if refcounts have been read from ARP    false, if all refcounts are 0
        private bool ReloadRefCounts()
        {
            // Returns true whenever the ARP key exists, even if it holds no counts. Registry
            // entries whose names are not keys of SetupFeatures are skipped, and
            // FindForeignRefCounts reports those. Features missing from the registry keep their
            // previous ReferenceCount. Without a key, all counts become 0. On an exception, counts
            // copied before the failure stay and false is returned.
            bool refCountsListHasEntries = false;
            try
            {
                ArpMainEntry arpEntry = new ArpMainEntry(this.InstanceGuid.ToString("B").ToUpper());
                if (arpEntry.RegKeyExists)
                {
                    refCountsListHasEntries = true;
                    var refCounts = arpEntry.GetAllFeatureRefCountsFromRegistry();

                    foreach (KeyValuePair<string, int> curRefCountsEntry in refCounts)
                    {
                        if (this.SetupFeatures.ContainsKey(curRefCountsEntry.Key))
                        {
                            // The count overwrites any value from an earlier reload of the same
                            // feature.
                            this.SetupFeatures[curRefCountsEntry.Key].ReferenceCount = curRefCountsEntry.Value;
                        }
                    }
                }
                else
                {
                    foreach (KeyValuePair<string, DsProductFeature> curFeatureKeyValuePair in this.SetupFeatures)
                    {
                        curFeatureKeyValuePair.Value.ReferenceCount = 0;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.LogWarningMessage("Could not read actual RefCounts. Reason: " + e.Message);
                refCountsListHasEntries = false;
            }

            return refCountsListHasEntries;
        }

        /// <summary>
        /// Writes the lists from the calculation to the instance's ARP entry, in the order
        /// decrement, increment, restore. The lists are not cleared, so a second call applies the
        /// same changes again. Without the key nothing changes and a warning is logged.
        /// </summary>
        public void ManageRefCounts()
        {
            Logger.Instance.LogTraceMessage("----------- Start managing RefCounts for " + this.InstanceGuid.ToString("B").ToUpper() + " -----------");
            ArpMainEntry arpEntry = new ArpMainEntry(this.InstanceGuid.ToString("B").ToUpper());
            if (arpEntry.RegKeyExists)
            {
                Logger.Instance.LogTraceMessage(string.Format("DecrementList.count: {0}", this.DecrementList.Count));
                Logger.Instance.LogTraceMessage(string.Format("IncrementList.count: {0}", this.IncrementList.Count));
                Logger.Instance.LogTraceMessage(string.Format("RestoreList.count  : {0}", this.RestoreList.Count));

                // Decrements apply only when this DVD's converted ARP name is already a referenced
                // release; increments and restores apply either way.
                if (arpEntry.GetReferencedRelasesFromRegistry().Contains(DsBasicInformation.DvdArpNameConverted))  // release is normally on dvd (causes decrement on install action other than untouched) 
                {
                    foreach (string curFeaturePath in this.DecrementList)
                    {
                        Logger.Instance.LogTraceMessage("Decrement refcount for feature: " + curFeaturePath);
                        arpEntry.DecrementFeatureRefCountRegistry(curFeaturePath);
                    }
                }
                else
                {
                    Logger.Instance.LogTraceMessage("Omit RefCount decrement because this DVDArpName <" + DsBasicInformation.DvdArpNameConverted + "> not in ARP referenced releases of this Setup");
                }

                foreach (string curFeaturePath in this.IncrementList)
                {
                    Logger.Instance.LogTraceMessage("Increment refcount for feature: " + curFeaturePath);
                    arpEntry.IncrementFeatureRefCountRegistry(curFeaturePath);
                }

                // RestoreList entries are increments too; they re-add the counts for the selection
                // saved by the repair optimization branch of case 1.
                foreach (string curFeaturePath in this.RestoreList)
                {
                    Logger.Instance.LogTraceMessage("Increment (restore) refcount for feature: " + curFeaturePath);
                    arpEntry.IncrementFeatureRefCountRegistry(curFeaturePath);
                }
            }
            else
            {
                Logger.Instance.LogWarningMessage("No RefCount changed. Reason: ARP does not exist " + this.InstanceGuid.ToString("B").ToUpper());
            }

            Logger.Instance.LogTraceMessage("----------- End managing RefCounts for " + this.InstanceGuid.ToString("B").ToUpper() + " -----------");
        }

        /// <summary>
        /// Adds or removes name in the instance's referenced releases, based on the action and the
        /// lists the calculation left. A null or empty name only logs an error and does not touch
        /// DsErrorState; a missing key does nothing.
        /// </summary>
        public void ManageReferencedReleases(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                Logger.Instance.LogErrorMessage("Parameter name must not be null or empty!");
                return;
            }

            ArpMainEntry mainEntry = new ArpMainEntry(this.InstanceGuid.ToString("B").ToUpper());

            if (mainEntry.RegKeyExists)
            {
                // Setup other than unchanged   --->  remove only release if DecrementList is not empty   
                // Setup independent of action  --->  remove release in any case for Uninstall, since we won't do it in normal maintenance
                if ((this.BsInstallAction.Equals(BsInstallActionEnum.Uninstall)) ||
                    (this.BsInstallAction.Equals(BsInstallActionEnum.Untouched) ||
                     this.BsInstallAction.Equals(BsInstallActionEnum.Modify)) && !InstalledAndSelectedList.Any() && this.DecrementList.Any() && !this.IncrementList.Any())
                {
                    // Because && binds tighter than ||, this branch runs for Uninstall whatever
                    // the lists hold. For Untouched or Modify it runs only when nothing is
                    // installed and selected, something is decremented and nothing is incremented.
                    // Example: Modify with two decrements, no increments and an empty
                    // InstalledAndSelectedList clears the name; the same with one increment goes
                    // on and sets it.
                    Logger.Instance.LogTraceMessage("Clearing up referenced Release Name: <" + name +
                                                           ">");
                    mainEntry.ClearReferencedReleaseFromRegistry(name);
                }
                else if (this.IncrementList.Any() || this.RestoreList.Any())
                {
                    // Any increment or restore makes this release a referencing release; when
                    // neither list has entries and the clear condition failed, the registry is
                    // left as is.
                    Logger.Instance.LogTraceMessage("Setting referenced Release Name: <" + name +
                                                           ">");
                    mainEntry.SetReferencedReleaseToRegistry(name);
                }
            }
        }

        /// <summary>
        /// Lists the feature names the ARP entry counts that SetupFeatures does not contain, e.g.
        /// registry counts for A, B and C with SetupFeatures holding A and B give [C]. No key or
        /// any exception gives an empty list, which SetInstallAction reads as no foreign features.
        /// </summary>
        private List<string> FindForeignRefCounts()
        {
            var result = new List<string>();
            try
            {
                ArpMainEntry arpEntry = new ArpMainEntry(this.InstanceGuid.ToString("B").ToUpper());
                if (arpEntry.RegKeyExists)
                {
                    var refCounts = arpEntry.GetAllFeatureRefCountsFromRegistry();

                    foreach (KeyValuePair<string, int> curRefCountsEntry in refCounts)
                    {
                        if (!this.SetupFeatures.ContainsKey(curRefCountsEntry.Key))
                        {
                            result.Add(curRefCountsEntry.Key);
                            Logger.Instance.LogTraceMessage("Foreign RefCount: " + curRefCountsEntry.Key);
                        }
                    }
                }
            }
            catch (Exception)
            {
                return new List<string>();
            }

            return result;
        }

        /// <summary>
        /// Returns the ARP entry's InstallLocation, or an empty string when the key is missing or
        /// reading it throws.
        /// </summary>
        public string FindInstallLocation()
        {
            string result = string.Empty;
            try
            {
                ArpMainEntry arpEntry = new ArpMainEntry(this.InstanceGuid.ToString("B").ToUpper());
                if (arpEntry.RegKeyExists)
                {
                    result = arpEntry.InstallLocation;
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Builds the bootstrapper input for this instance, serializes it to the instance's config
        /// file in dataDir, and records that path as the product's ProductUnattendedFile on the
        /// DVD. Untouched, Uninstall and Repair need no file and return true. Any exception,
        /// including a failed product lookup, is logged, increments DsErrorState's error count and
        /// returns false, so callers get a result instead of an exception.
        /// </summary>
        public bool WriteBsConfigFile(List<DsUserInputProduct> userInputProducts, DsReleaseDvd dvd, string dataDir)
        {
            try
            {
                Logger.Instance.LogTraceMessage(string.Format("cv.InstanceGuid <{0}>: cv.BsInstallAction <{1}>", this.InstanceGuid, this.BsInstallAction));

                if (BsInstallActionEnum.Untouched != this.BsInstallAction &&
                    BsInstallActionEnum.Uninstall != this.BsInstallAction &&
                    BsInstallActionEnum.Repair != this.BsInstallAction)
                {
                    Logger.Instance.LogTraceMessage("Writing BS config file.");

                    IDsBootStrapperInput bootStrapperInput = new DsBootStrapperInput();
                    bootStrapperInput.MainProductCode = this.MainProductCode;

                    // userInputProducts must hold an entry with this MainProductCode; otherwise
                    // the thrown IndexOutOfRangeException ends in the catch below.
                    int index = userInputProducts.FindIndex(x => x.MainProductCode.Equals(bootStrapperInput.MainProductCode));
                    if (index < 0)
                    {
                        throw new IndexOutOfRangeException(
                            string.Format("User Input data not found in <InstallSession.DsUserInputProducts> for: {0}", bootStrapperInput.MainProductCode));
                    }

                    // The properties below are set on the object returned by
                    // ObjectCopier.CloneClass, not on the entry in userInputProducts.
                    bootStrapperInput.DsUserInputProduct = ObjectCopier.CloneClass(userInputProducts[index]);
                    bootStrapperInput.Features = this.GetCheckedFeatures();

                    // Foreign features from the ARP entry are appended to the selected keys; the
                    // property reads the registry again, and a failure adds nothing.
                    bootStrapperInput.Features.AddRange(this.SetupForeignFeatures);

                    // add bootstrapper specific properties
                    bootStrapperInput.DsUserInputProduct.DsBootStrapperProperties["_BsMsiInstallSuccessful"] = "1";
                    bootStrapperInput.DsUserInputProduct.DsBootStrapperProperties["_BS_INSTANCE_ID"] = this.InstanceId;

                    string resultTargetDir = string.Empty;
                    // A fresh install builds the target from DSTARGETDIR and adds "_Set " plus the
                    // InstanceId for ids other than "0" and "1": D with InstanceId "2" gives
                    // "D_Set 2", while "1" keeps D. Other actions reuse the InstallLocation
                    // recorded in the ARP entry.
                    if (this.BsInstallAction == BsInstallActionEnum.Install)
                    {
                        StringBuilder sbTargetDir = new StringBuilder();
                        sbTargetDir.Append(bootStrapperInput.DsUserInputProduct.DsBootStrapperProperties["DSTARGETDIR"]);
                        if (!this.InstanceId.Equals("0", StringComparison.OrdinalIgnoreCase) &&
                            !this.InstanceId.Equals("1", StringComparison.OrdinalIgnoreCase))
                        {
                            sbTargetDir.Append("_Set ");
                            sbTargetDir.Append(this.InstanceId);
                        }

                        resultTargetDir = sbTargetDir.ToString();
                    }
                    else
                    {
                        ArpMainEntry arpMainEntry = new ArpMainEntry(this.InstanceGuid.ToString("B").ToUpper());
                        resultTargetDir = arpMainEntry.InstallLocation;
                    }

                    bootStrapperInput.DsUserInputProduct.DsBootStrapperProperties["DSTARGETDIR"] = resultTargetDir;

                    // The DVD must list this MainProductCode among its MsiSetups; key is that
                    // entry's code and indexes DsProductSetupsOnDvd below.
                    int productSetupsOnDvdIndex = dvd.DsReleaseDvDConfig.MsiSetups.FindIndex(x => x.MainProductCode.Equals(this.MainProductCode));
                    if (productSetupsOnDvdIndex < 0)
                    {
                        throw new IndexOutOfRangeException(string.Format("MainProductCode <{0}> not found in <DsReleaseDvd.DsReleaseDvDConfig.MsiSetups> in DVDInfo.", this.MainProductCode));
                    }

                    Guid key = dvd.DsReleaseDvDConfig.MsiSetups[productSetupsOnDvdIndex].MainProductCode;

                    // CreateDirectory also creates missing parent folders, so a nested dataDir
                    // works.
                    if (!Directory.Exists(dataDir))
                    {
                        Directory.CreateDirectory(dataDir);
                    }

                    // The file name is the braced, uppercase instance GUID plus "_config.xml". An
                    // existing file gets Normal attributes first, so a read-only copy can still be
                    // deleted.
                    string file = Path.Combine(dataDir, this.InstanceGuid.ToString("B").ToUpper() + "_config.xml");
                    if (File.Exists(file))
                    {
                        Logger.Instance.LogInfoMessage("Deleting old setup configuration file: <" + file + ">");
                        File.SetAttributes(file, FileAttributes.Normal);
                        File.Delete(file);
                    }

                    Logger.Instance.LogInfoMessage("Creating new setup configuration file: <" + file + ">");
                    // A false result from serialization becomes an exception and takes the same
                    // error path, so ProductUnattendedFile is set only after a successful write.
                    if (!this.SerializeBootStrapperInput(file, bootStrapperInput))
                    {
                        throw new SerializationException();
                    }

                    dvd.DsProductSetupsOnDvd[key].ProductUnattendedFile = file;
                }
                else
                {
                    Logger.Instance.LogTraceMessage("No BS config file required.");
                }
            }
            catch (Exception e)
            {
                DsErrorState.IncrementErrorCount();
                Logger.Instance.LogErrorMessage("Error saving configurations! Reason: " + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Passes the object to DsEntitySerialization with DsBootStrapperInput as the type argument
        /// and returns its success result.
        /// </summary>
        private bool SerializeBootStrapperInput(string file, object serObj)
        {
            return DsEntitySerialization.SerializeEntity<DsBootStrapperInput>(file, serObj);
        }
    }
}
