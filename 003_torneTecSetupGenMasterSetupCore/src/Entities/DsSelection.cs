/*
 * Holds the product set definitions and derives from them the instances whose UI action marks them
 * for installation. One lookup filters by each set's SessionManagerIncluded flag, the other by its
 * RunSessionManagerDefault flag. Both walk the sets in list order and the instances in each set's
 * order, and build a new list on every property read.
 */
using torneTec.SetupGen.MasterSetup.Core.Enums;
using torneTec.SetupGen.MasterSetup.Core.Validation;

namespace torneTec.SetupGen.MasterSetup.Core.Entities
{
    using System.Runtime.Serialization;
    using System.Collections.Generic;

    using static torneTec.SetupGen.MasterSetup.Core.Validation.MasterSetupValidationAttributes;

    [DataContract(Namespace = "http://torneTec.SetupGen.MasterSetup.Entities")]
    public class DsSelection : DsEntityBase
    {
		#region Datamembers
        /// <summary>
        /// The attribute error messages require at least one definition and no chain of product
        /// dependencies between the sets.
        /// </summary>
        [DataMember(Order = 1)]
		[EnsureOneElement(ErrorMessage = "The <DsProductSetDefinitions> in dvd configuration file must have at least one element.")]
		[EnsureNoRecursiveProductSetDependencies(ErrorMessage = "The <DsProductSetDefinitions> in dvd configuration file must not have Product dependency chain.")]
		public List<DsProductSet> DsProductSetDefinitions { get; set; }
		#endregion
        
		#region Computed

		/// <summary>
		/// Recomputed on each access, so later changes to UiActionState show up; callers get a new
		/// list holding the same instance references.
		/// </summary>
		public List<DsProductSetInstance> SelectedProductSetsInstancesSessionManagerIncluded
        {
            get { return FindSelectedProductSetsSessionManagerIncluded(); }
        }

        public List<DsProductSetInstance> SelectedProductSetsInstancesRunSessionManagerDefault
        {
            get { return FindSelectedProductSetsInstancesRunSessionManagerDefault(); }
        }
		#endregion
        


        public DsSelection()
        {

            DsProductSetDefinitions = new List<DsProductSet>();
        }
		#region helper

		private List<DsProductSetInstance> FindSelectedProductSetsSessionManagerIncluded()
        {
			var selectedProductSetInstances = new List<DsProductSetInstance>();
			foreach (DsProductSet productSet in DsProductSetDefinitions)
            {
                // A set is skipped only when the flag holds false; otherwise its instances are
                // checked.
                if(productSet.SessionManagerIncluded is { } b && !b)
                    continue;
                foreach (DsProductSetInstance dsProductSetInstance in productSet.DsProductSetInstances)
                {
                    // Selection is read from UiActionState, not SelectionState: Install,
                    // DependentInstall and Repair count, while DisabledSelected, IsInstalled and
                    // the other actions do not.
                    if (dsProductSetInstance.UiActionState == InstallationActionStateEnum.Install
                        || dsProductSetInstance.UiActionState == InstallationActionStateEnum.DependentInstall
                        || dsProductSetInstance.UiActionState == InstallationActionStateEnum.Repair)
                        selectedProductSetInstances.Add(dsProductSetInstance);
                }
            }
            return selectedProductSetInstances;
        }

        private List<DsProductSetInstance> FindSelectedProductSetsInstancesRunSessionManagerDefault()
        {
            var selectedProductSetInstances = new List<DsProductSetInstance>();
            foreach (DsProductSet productSet in DsProductSetDefinitions)
            {
                // Same filter as above but on RunSessionManagerDefault, so a set can appear in one
                // list and not the other.
                if(productSet.RunSessionManagerDefault is { } b && !b)
                    continue;
                foreach (DsProductSetInstance dsProductSetInstance in productSet.DsProductSetInstances)
                {
                    if (dsProductSetInstance.UiActionState == InstallationActionStateEnum.Install
                        || dsProductSetInstance.UiActionState == InstallationActionStateEnum.DependentInstall
                        || dsProductSetInstance.UiActionState == InstallationActionStateEnum.Repair)
                        selectedProductSetInstances.Add(dsProductSetInstance);
                }
            }
            return selectedProductSetInstances;
        }
        #endregion
    }
}
