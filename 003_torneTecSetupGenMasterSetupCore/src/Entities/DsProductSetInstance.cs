/*
 * Holds one installable instance of a product set: its identifier, its install and selection
 * state, and the UI action chosen for it. It also derives display names and identifiers from the
 * owning set. SetSelectionState copies another instance's UI action onto this one and maps that
 * action, the current SelectionState and the configOnly and repairMode flags to a new
 * SelectionState, then pushes the result down to every product feature. CompareTo orders instances
 * by the parent's unique set name and then by InstanceId, and UiName relies on it to find the
 * set's first instance. UiName, UiIdent and CompareTo all dereference Parent, so it must be set
 * before they are used.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using torneTec.SetupGen.MasterSetup.Core.Enums;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.MasterSetup.Core.Entities
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// IsReference = true makes the data contract serializer keep object identity, so the Parent
    /// back-reference to the owning set, whose instance list points back here, can be serialized
    /// without endless recursion.
    /// </summary>
    [DataContract(Namespace = "http://torneTec.SetupGen.MasterSetup.Entities", IsReference = true)]
    public class DsProductSetInstance : IComparable<DsProductSetInstance>
    {
        [DataMember(Order = 0)]
        public string InstanceId { get; set; }

        [DataMember(Order = 1)]
        public SelectionStateEnum SelectionState { get; set; }

        [DataMember(Order = 2)]
        public bool Inaktiv { get; set; }

        [DataMember(Order = 3)]
        public List<DsProductFeature> DsProductFeatures { get; set; }

        /// <summary>
        /// Serialized after Products even though it is declared before it, because the data
        /// contract orders members by Order, not by declaration.
        /// </summary>
        [DataMember(Order = 5)]
        public DsProductSet Parent { get; set; }

        [DataMember(Order = 4)]
        public List<DsUIProduct> Products { get; set; }

        /// <summary>
        /// A new instance starts as instance "0", not installed but selected, with no UI action, no
        /// tooltip and empty feature and product lists.
        /// </summary>
        public DsProductSetInstance()
        {
            Inaktiv = false;
            SelectionState = SelectionStateEnum.NotInstalledAndSelected;
            InstanceId = "0";
            Products = new List<DsUIProduct>();
            UiActionState = InstallationActionStateEnum.NoAction;
            UiActionDefaultState = InstallationActionStateEnum.NoAction;
            UiToolTip = null;
            DsProductFeatures = new List<DsProductFeature>();
            PropagateSelectionStateToProductFeatures();
        }

        /// <summary>
        /// Overwrites SelectionStatePf on each feature with this instance's state, so features
        /// cannot keep a selection of their own; it has to run after every change to
        /// SelectionState, as both branches of SetSelectionState do.
        /// </summary>
        public void PropagateSelectionStateToProductFeatures()
        {
            foreach (DsProductFeature productFeature in DsProductFeatures)
            {
                productFeature.SelectionStatePf = SelectionState;
            }
        }

        /// <summary>
        /// XmlIgnore keeps these UI-only values out of XmlSerializer output, and they carry no
        /// DataMember, so the data contract skips them too.
        /// </summary>
        [XmlIgnore]
        public InstallationActionStateEnum UiActionState { get; set; }

        [XmlIgnore]
        public InstallationActionStateEnum UiActionDefaultState { get; set; }

        [XmlIgnore]
        public InstallationActionStateEnum? UiActionHiddenState { get; set; }


        #region GUI
        [XmlIgnore]
        public string UiName
        {
            get
            {
                // The parent's first instance is recognised by CompareTo returning 0, meaning the
                // same unique set name and InstanceId, and shows the bare set name; any other gets
                // a suffix, e.g. InstanceId "2" gives "<set name> Set 2". First() throws if the
                // parent's instance list is empty.
                if(CompareTo(Parent.DsProductSetInstances.First()) == 0)
                    return Parent.UiName;
                else
                    return Parent.UiName + " Set " + InstanceId;
            }
        }

        [XmlIgnore]
        public string UiInstancePathPostfix
        {
            get
            {
                // Instances "0" and "1" both map to no postfix, so they share the unsuffixed path;
                // "3" gives "_Set 3".
                if (InstanceId.Equals("0", StringComparison.OrdinalIgnoreCase)
                    || InstanceId.Equals("1", StringComparison.OrdinalIgnoreCase))
                    return string.Empty;
                else
                    return "_Set " + InstanceId;
            }
        }

        [XmlIgnore]
        public string UiIdent
        {
            get
            {
                // "N" formats the GUID as 32 hex digits without hyphens; after upper-casing, the
                // last digit is dropped and InstanceId appended, so instance "2" yields "_" plus
                // 31 hex digits plus "2", 33 characters in all.
                string productSetId = Parent.UiGuid.ToString("N").ToUpper();
                productSetId = productSetId.Substring(0, productSetId.Length - 1);
                return "_" + productSetId + InstanceId;
            }
        }

        [XmlIgnore]
        public object UiToolTip { get; set; }
        #endregion

        /// <summary>
        /// The passed instance supplies only its UiActionState and, outside configOnly, its
        /// Parent's lock message; this instance's own SelectionState is what most branches test, so
        /// the same action can lead to different results. configOnly maps actions almost directly
        /// to a state, while the other path mainly flips the selected part of the current state.
        /// </summary>
        public void SetSelectionState(DsProductSetInstance dsProductSetInstance, bool configOnly, bool modify, bool repairMode = false)
        {
            Logger.Instance.LogTraceMessage($"instanceID: {dsProductSetInstance.InstanceId}, UiActionState: {dsProductSetInstance.UiActionState}");
            Logger.Instance.LogTraceMessage($"SelectionState before switch: {SelectionState}");

            // Copied before any branch, so the new action is kept even when no branch changes
            // SelectionState or when the default case throws.
            UiActionState = dsProductSetInstance.UiActionState;        

            // Actions not named in this chain, such as DisabledSelected, leave SelectionState
            // unchanged, though it is still propagated.
            if (configOnly)
            {
                Logger.Instance.LogTraceMessage("SetSelectionState case: 1");

                if (dsProductSetInstance.UiActionState == InstallationActionStateEnum.Disabled)
                {
                    Logger.Instance.LogTraceMessage("SetSelectionState case: 1.1");
                    SelectionState = SelectionStateEnum.NotInstalledAndNotSelected;
                }
                else if (dsProductSetInstance.UiActionState == InstallationActionStateEnum.Repair)
                {
                    // Only the two unselected states change; a Repair of an already selected
                    // instance keeps its state.
                    if (SelectionState == SelectionStateEnum.InstalledAndNotSelected)
                    {
                        Logger.Instance.LogTraceMessage("SetSelectionState case: 1.2");
                        SelectionState = SelectionStateEnum.InstalledAndSelected;
                    }
                    else if (SelectionState == SelectionStateEnum.NotInstalledAndNotSelected)
                    {
                        Logger.Instance.LogTraceMessage("SetSelectionState case: 1.3");
                        SelectionState = SelectionStateEnum.NotInstalledAndSelected;
                    }
                }
                else if (dsProductSetInstance.UiActionState == InstallationActionStateEnum.Install)
                {
                    Logger.Instance.LogTraceMessage("SetSelectionState case: 1.4");
                    SelectionState = SelectionStateEnum.NotInstalledAndSelected;
                }
                else if (dsProductSetInstance.UiActionState == InstallationActionStateEnum.DependentInstall)
                {
                    Logger.Instance.LogTraceMessage("SetSelectionState case: 1.5");
                    SelectionState = SelectionStateEnum.NotInstalledAndSelected;
                }
				else if (dsProductSetInstance.UiActionState == InstallationActionStateEnum.Deinstall)
				{
					Logger.Instance.LogTraceMessage("SetSelectionState case: 1.6");
					SelectionState = SelectionStateEnum.NotInstalledAndNotSelected;
				}
				else if (dsProductSetInstance.UiActionState == InstallationActionStateEnum.NoAction)
                {
                    // Every state other than InstalledAndSelected, including
                    // InstalledAndNotSelected, ends as NotInstalledAndNotSelected.
                    if (SelectionState == SelectionStateEnum.InstalledAndSelected)
                    {
                        Logger.Instance.LogTraceMessage("SetSelectionState case: 1.7");
                        SelectionState = SelectionStateEnum.InstalledAndNotSelected;
                    }
                    else
                    {
                        Logger.Instance.LogTraceMessage("SetSelectionState case: 1.8");
                        SelectionState = SelectionStateEnum.NotInstalledAndNotSelected;
                    }
                }
                else if (dsProductSetInstance.UiActionState == InstallationActionStateEnum.IsInstalled)
                {
                    // With repairMode an installed instance is set to not installed and not
                    // selected; otherwise it is marked installed and selected.
                    if (repairMode)
                    {
                        Logger.Instance.LogTraceMessage("SetSelectionState case: 1.9");
                        SelectionState = SelectionStateEnum.NotInstalledAndNotSelected;
                    }
                    else
                    {
                        Logger.Instance.LogTraceMessage("SetSelectionState case: 1.10");
                        SelectionState = SelectionStateEnum.InstalledAndSelected;
                    }
                }
                Logger.Instance.LogTraceMessage("SelectionState after switch: {0}", SelectionState);

                PropagateSelectionStateToProductFeatures();
            }
            else
            {
                switch (dsProductSetInstance.UiActionState)
                {
                    case InstallationActionStateEnum.Install:
                    case InstallationActionStateEnum.DependentInstall:
                    case InstallationActionStateEnum.Repair:
                    case InstallationActionStateEnum.DisabledSelected:
                        Logger.Instance.LogTraceMessage("SetSelectionState case: 2");
                        // A lock message on the passed instance's Parent turns these selecting
                        // actions into a deselect in repair mode, e.g. InstalledAndSelected
                        // becomes InstalledAndNotSelected; the null-conditional makes a missing
                        // Parent count as unlocked.
                        if (repairMode && !string.IsNullOrEmpty(dsProductSetInstance.Parent?.UiProdSetLockMessage))
                        {
                            Logger.Instance.LogTraceMessage($"dsProductSetInstance.Parent.UiName: {dsProductSetInstance.Parent.UiName}");
                            Logger.Instance.LogTraceMessage($"dsProductSetInstance.Parent.UiProdSetLockMessage: {dsProductSetInstance.Parent.UiProdSetLockMessage}");
                            Logger.Instance.LogTraceMessage($"dsProductSetInstance.Parent.UiSelected: {dsProductSetInstance.Parent.UiSelected}");
                            if (SelectionState == SelectionStateEnum.InstalledAndSelected)
                            {
                                Logger.Instance.LogTraceMessage("SetSelectionState case: 2.1");
                                SelectionState = SelectionStateEnum.InstalledAndNotSelected;
                            }
                            else if (SelectionState == SelectionStateEnum.NotInstalledAndSelected)
                            {
                                Logger.Instance.LogTraceMessage("SetSelectionState case: 2.2");
                                SelectionState = SelectionStateEnum.NotInstalledAndNotSelected;
                            }
                        }
                        else
                        {
                            // Already selected states stay as they are; from
                            // NotInstalledAndNotSelected, Repair jumps to InstalledAndSelected,
                            // while Install, DependentInstall and DisabledSelected give
                            // NotInstalledAndSelected.
                            if (SelectionState == SelectionStateEnum.InstalledAndNotSelected)
                            {
                                Logger.Instance.LogTraceMessage("SetSelectionState case: 2.3");
                                SelectionState = SelectionStateEnum.InstalledAndSelected;
                            }
                            else if (SelectionState == SelectionStateEnum.NotInstalledAndNotSelected)
                            {
                                if (dsProductSetInstance.UiActionState == InstallationActionStateEnum.Repair)
                                {
                                    Logger.Instance.LogTraceMessage("SetSelectionState case: 2.4");
                                    SelectionState = SelectionStateEnum.InstalledAndSelected;
                                }
                                else
                                {
                                    Logger.Instance.LogTraceMessage("SetSelectionState case: 2.5");
                                    SelectionState = SelectionStateEnum.NotInstalledAndSelected;
                                }
                            }
                        }
                        break;
                    case InstallationActionStateEnum.Disabled:
                        Logger.Instance.LogTraceMessage("SetSelectionState case: 3");
                        // When locked in repair mode, Disabled clears the instance whatever its
                        // state; otherwise only InstalledAndSelected is deselected.
                        if (repairMode && !string.IsNullOrEmpty(dsProductSetInstance.Parent?.UiProdSetLockMessage))
                        {
                            Logger.Instance.LogTraceMessage($"dsProductSetInstance.Parent.UiName: {dsProductSetInstance.Parent.UiName}");
                            Logger.Instance.LogTraceMessage($"dsProductSetInstance.Parent.UiProdSetLockMessage: {dsProductSetInstance.Parent.UiProdSetLockMessage}");
                            Logger.Instance.LogTraceMessage($"dsProductSetInstance.Parent.UiSelected: {dsProductSetInstance.Parent.UiSelected}");
                            
                            Logger.Instance.LogTraceMessage("SetSelectionState case: 3.1");
                            SelectionState = SelectionStateEnum.NotInstalledAndNotSelected;
                        }
                        else
                        {
                            if (SelectionState == SelectionStateEnum.InstalledAndSelected)
                            {
                                Logger.Instance.LogTraceMessage("SetSelectionState case: 3.2");
                                SelectionState = SelectionStateEnum.InstalledAndNotSelected;
                            }
                        }
                        break;
                    case InstallationActionStateEnum.NoAction:
                    case InstallationActionStateEnum.Deinstall:
                        Logger.Instance.LogTraceMessage("SetSelectionState case: 4");
                        // NotInstalledAndSelected is cleared only outside repair mode, so in
                        // repair mode a pending install survives NoAction and Deinstall.
                        if (SelectionState == SelectionStateEnum.InstalledAndSelected)
                        {
                            Logger.Instance.LogTraceMessage("SetSelectionState case: 4.2");
                            SelectionState = SelectionStateEnum.InstalledAndNotSelected;
                        }
                        else if (SelectionState == SelectionStateEnum.NotInstalledAndSelected && !repairMode)
                        {
                            Logger.Instance.LogTraceMessage("SetSelectionState case: 4.3");
                            SelectionState = SelectionStateEnum.NotInstalledAndNotSelected;
                        }
                        
                        break;
                    case InstallationActionStateEnum.IsInstalled:
                        Logger.Instance.LogTraceMessage("SetSelectionState case: 5");
                        // Outside repair mode a deselected installed instance is reselected; in
                        // repair mode a selected installed instance drops to
                        // NotInstalledAndNotSelected; other combinations are left as they are.
                        if (!repairMode && SelectionState == SelectionStateEnum.InstalledAndNotSelected)
                        {
                            Logger.Instance.LogTraceMessage("SetSelectionState case: 5.1");
                            SelectionState = SelectionStateEnum.InstalledAndSelected;
                        }
                        else if (repairMode && SelectionState == SelectionStateEnum.InstalledAndSelected)
                        {
                            Logger.Instance.LogTraceMessage("SetSelectionState case: 5.2");
                            SelectionState = SelectionStateEnum.NotInstalledAndNotSelected;
                        }
                        break;
                    default:
                        // Reached for any action not listed above, before the features are
                        // updated, so they keep the previous state.
                        throw new ArgumentException(string.Format("UiActionState <{0}> not defined.", dsProductSetInstance.UiActionState));
                }

                PropagateSelectionStateToProductFeatures();
                Logger.Instance.LogTraceMessage($"SelectionState after switch: {SelectionState}");
            }
        }

        public int CompareTo(DsProductSetInstance other)
        {
            // Both Parents must be set. The ordinal comparison sorts by character code, so
            // instance "10" sorts before "2"; a result of 0 needs both the set name and the
            // InstanceId to match exactly.
            int result = string.Compare(Parent.UniqueProductSetName, other.Parent.UniqueProductSetName, StringComparison.Ordinal);
            if (result != 0)
                return result;
            return string.Compare(InstanceId, other.InstanceId, StringComparison.Ordinal);
        }
    }
}
