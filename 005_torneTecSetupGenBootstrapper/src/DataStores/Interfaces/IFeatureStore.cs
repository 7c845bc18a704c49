/*
 * Holds the feature tree behind the setup, with top-level and full feature collections, the Guids
 * of selected packages, a size for the selection, conversion of the tree state to and from text,
 * and calls that reset or change selection states.
 */
using System;
using System.Collections.Generic;

using torneTec.SetupGen.PackageDB;

namespace torneTec.SetupGen.Bootstrapper.DataStores.Interfaces
{
    public interface IFeatureStore
    {
        ICollection<Feature> TopLevelFeatures { get; }
        ICollection<Feature> Features { get; }
        Int64 InstallSizeOfSelectedFeature { get; }

        /// <summary>
        /// Features are found by package Guid, by package object or by an id string.
        /// </summary>
        Feature GetFeature(Guid packageGuid);
        Feature GetFeature(Package package);
        Feature GetFeature(String featureId);

        ICollection<Guid> SelectedPackageGuids { get; }

        String TreeStateToString();
        Boolean TreeStateFromString(String treeStateInfo);
        void resetToBeInstalled();
        void syncNewSelectionStateWithOldState();
        void changeNewSelectionStateToUninstall();
        void setNewSelectionState();
        PackageTree PackageTree {get;}
    }
}
