using System;
using System.Xml.Serialization;
using System.Collections.Generic;

using torneTec.SetupGen.PackageDB;
using torneTec.SetupGen.Bootstrapper.DataStores.Interfaces;


namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    /// <summary>
    /// Implementation of the feature interface for the Bootstrapper.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Package}")]
    public class Feature : IFeature
    {
        #region member variables

        /// <summary>
        /// Never null once set through the public constructor; the parameterless constructor used
        /// for XML leaves it null.
        /// </summary>
        private Package m_Package;

        private bool m_LicenseOk;
        private bool m_ToBeInstalled;
        private long m_Size;

        /// <summary>
        /// Feature flags are kept separately: ToBeInstalled is overwritten for the UI, while
        /// OldInstallationState and NewSelectionState keep the loaded and the newly chosen states.
        /// </summary>
        private bool m_InitialSelectedOrTwinSelectedState;
        private bool m_OldInstallationState;
        private bool m_NewSelectionState;

        #endregion

        #region accessing members

        /// <summary>
        /// Gets/sets the package represented by this feature.
        ///
        ///An XML serializer requires a default constructor, a writable property to serialize, and a   
        ///public read/write accessor method to deserialize. Any public fields or read/write properties  
        ///of the object being deserialized must have corresponding members in the XML stream. 
        /// 
        /// Note that the read accessor is needed for the BootstrapperApplication
        /// 
       /// </summary>
        [XmlIgnore]
        public Package Package
        {
            get
            {
                return m_Package;
            }
            private set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value", "value must not be null.");
                }
                m_Package = value;
            }
        }

        /// <summary>
        /// Convenience property "bridging" the package object and Guid.
        /// 
        /// The Bootstrapper works with the guids of the packages (because of msi), but 
        /// the features of the Bootstrapper know the packages. Thus it makes sense
        /// to provide this service accessor.
        /// 
        /// </summary>
        [XmlIgnore]
        public Guid PackageGuid
        {
            get
            {
                // Package is null only on an instance made by the parameterless constructor;
                // Guid.Empty is returned then.
                if (null != Package)
                {
                    return Package.GUID;
                }
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Gets the required features.
        /// 
        /// Only used by the Bootstrapper engine. Only read accessor needed.
        /// 
        ///Note that the Code Analysis check complains about that fact and wants overloads
        ///of the methods used for that purpose. Just ignore the message.
        ///
        /// </summary>
        ///
        [XmlIgnore]
        public ICollection<Feature> RequiredFeatures
        {
            get
            {
                return m_RequiredFeatures;
            }
        }
        /// <summary>
        /// Does not check for duplicates; FeatureStore.AddChildrenAndRelations checks Contains
        /// before calling this.
        /// </summary>
        public void addRequiredFeature(Feature value)
        {
            m_RequiredFeatures.Add(value);
        }
        /// <summary>
        /// Gets the optional features.
        /// 
        /// Only used by the Bootstrapper engine. Only read accessor needed.
        /// 
        ///Note that the Code Analysis check complains about that fact and wants overloads
        ///of the methods used for that purpose. Just ignore the message.
        ///
        /// </summary>
        [XmlIgnore]
        public ICollection<Feature> OptionalFeatures
        {
            get
            {
                return m_OptionalFeatures;
            }
        }
        /// <summary>
        /// Does not check for duplicates; FeatureStore.AddChildrenAndRelations checks Contains
        /// before calling this.
        /// </summary>
        public void addOptionalFeature(Feature value)
        {
            m_OptionalFeatures.Add(value);
        }

        /// <summary>
        /// Indciates that the Visible state of the package must be forced.
        /// 
        /// This is equivalent to the Package.Visible. It is only here to provide the capability
        /// to set that flag in constructors.
        /// 
        /// Don't use it, use the Package.Visible flag instead!

        /// </summary>
        [XmlIgnore]
        public bool? ForceByPackageData
        {
            get
            {
                // Unlike PackageGuid, this does not guard against a null Package and throws
                // NullReferenceException in that case.
                if (Package.Visible.HasValue)
                {
                    return (bool)Package.Visible;
                }
                return null;
            }
        }

        /// <summary>
        /// Is this feature resp. all licenses it depends on OK?
        /// 
        /// This is an attribute stored to the MSI file as a property. Thus it depends on the
        /// license manager to be available and the custom actions to be executed.
        /// 
        /// Initialized and saved property!
        /// 
        /// </summary>
        [XmlIgnore]
        public bool LicenseOk
        {
            get
            {
                return m_LicenseOk;
            }
            set
            {
                m_LicenseOk = value;
            }
        }

        /// <summary>
        /// Is this feature marked as to be installed?
        /// 
        /// This is an attribute stored to the MSI file as a property. It can be changed
        /// by the user between the Bootstrapper launch and MSI execution. Therefore this
        /// attribute must be read back by the Bootstrapper App CA.
        /// 
        /// Initialized and saved property!
        /// 
        /// </summary>
        [XmlIgnore]
        public bool ToBeInstalled
        {
            get
            {
                return m_ToBeInstalled;
            }
            set
            {
                m_ToBeInstalled = value;
            }
        }

        /// <summary>
        /// Gets/Sets the size in bytes.
        /// 
        ///This is the size of the feature in the MSI file, thus the size when the feature is installed.
        ///
        /// </summary>
        [XmlIgnore]
        public long Size
        {
            get
            {
                return m_Size;
            }
            set
            {
                m_Size = value;
            }
        }

        /// <summary>
        /// Indicates if this feature has been selected as "Selected" or "TwinSelected" by attribute initialization.
        /// 
        ///"TwinSelected" is a special case. Feature copies representing the same packages are twinned  
        ///both refer to a package instance identified by their GUID. If an attribute "Selected" is  
        ///set of one of them, the other twin will get an attribute "TwinSelected". This implicates the  
        ///same selection state for the twins.  
        //"TwinSelected" is completely handled and resolved in the Bootstrapper Installation configuration tool  
        //by the class BSFeatureStore. 
        //
        /// </summary>
        [XmlIgnore]
        public bool InitialSelectedOrTwinSelectedState
        {
            get
            {
                return m_InitialSelectedOrTwinSelectedState;
            }
            internal set
            {
                m_InitialSelectedOrTwinSelectedState = value;
            }
        }

        /// <summary>
        /// Only used for reconstruction of the feature tree state in the App CA.
        /// Note that "ToBeInstalled" is overwritten to initialize the state of the UI 
        /// of the InstallationConfigurator correctly. Thus he loaded state must be stored separately. 
        /// 
        /// We need the loaded state for the reconfiguration mode (resp. Changed application resources mode),
        /// where we have to synchronize/complement/compare the loaded installation state and the new defined
        /// installation state.   
        /// 
        /// Note that the app CA and the InstallationConfigurator use the same CT_Feature_State. Thus the loaded
        /// installation state will be overwritten implicitly by the InstallationConfigurator.
        /// 
        ///Unused and thus unset in InstallationConfigurator,
        ///
        /// </summary>
        [XmlIgnore]
        public bool OldInstallationState
        {
            get
            {
                return m_OldInstallationState;
            }
            internal set
            {
                m_OldInstallationState = value;
            }
        }

        /// <summary>
        /// Only used for reconstruction of the feature tree state in the App CA.
        /// 
        /// In reconfiguration mode (resp. Changed application resources mode) the  
        /// InstallationConfigurator is used to collect the required feature selection state.  
        /// This information is stored in the custom table CT_Feature_State.  
        /// The reconstruction of the feature tree state reads/copies back this information  
        /// into the "ToBeInstalled" flags of the features. 
        /// 
        /// Note that "ToBeInstalled" is overwritten to initialize the state of the UI 
        /// of the InstallationConfigurator correctly. Thus he loaded state must be stored separately.  
        /// 
        /// Unused and thus unset in InstallationConfigurator,
        ///
        /// </summary>
        [XmlIgnore]
        public bool NewSelectionState
        {
            get
            {
                return m_NewSelectionState;
            }
            internal set
            {
                m_NewSelectionState = value;
            }
        }

        private IList<Feature> m_RequiredFeatures = new List<Feature>();
        private IList<Feature> m_OptionalFeatures = new List<Feature>();



        #endregion

        #region constructors

        /// <summary>
        /// Size is taken as given; FeatureStore passes the MSI feature size, or 0 when no sizes
        /// were supplied.
        /// </summary>
        public Feature(Package package, long size)
        {
            if (package == null)
            {
                throw new ArgumentNullException("package", "package must not be null.");
            }

            Package = package;

            Size = size;
        }

        /// <summary>
        /// 
        /// Constructor used by the XML (de)serializer.
        /// 
        /// An XML serializer requires a default constructor, a writable property to serialize, and a   
        /// public read/write accessor method to deserialize. Any public fields or read/write properties  
        /// of the object being deserialized must have corresponding members in the XML stream.   
        ///  
        /// </summary>
        private Feature()
        {
        }
        #endregion

        #region XML property accessors

        /// <summary>
        /// These get-only properties exist only for XML output of the store; no setters means no
        /// values are restored on deserialization.
        /// </summary>
        [XmlAttribute(AttributeName = "Selected")]
        public bool Selected4Xml
        {
            get
            {
                return ToBeInstalled;
            }
        }

        [XmlAttribute(AttributeName = "LicenseOk")]
        public bool LicenseOk4Xml
        {
            get
            {
                return LicenseOk;
            }
        }
        [XmlElement(ElementName = "ForceByPackageData")]
        public string ForceByPackageData4Xml
        {
            get
            {
                // The nullable flag becomes one of three fixed strings so the XML states "no
                // preference" explicitly rather than omitting the element.
                if (ForceByPackageData == null)
                {
                    return "Unspecified";
                }

                if (ForceByPackageData == true)
                {
                    return "Force Visible";
                }

                return "Force Hide";
            }
        }

        [XmlElement(ElementName = "PackageGuid")]
        public string Guid4Xml
        {
            get
            {
                return PackageGuid.ToString();
            }
        }

        [XmlElement(ElementName = "Size")]
        public string Size4Xml
        {
            get
            {
                // Uses the current culture's number format.
                return Size.ToString();
            }
        }
        #endregion

    }
}
