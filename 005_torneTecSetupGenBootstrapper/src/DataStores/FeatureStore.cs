using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using torneTec.SetupGen.Bootstrapper;
using torneTec.SetupGen.Bootstrapper.ErrorStates;
using torneTec.SetupGen.Bootstrapper.DataStores.Exceptions;
using torneTec.SetupGen.Bootstrapper.DataStores.Interfaces;
using torneTec.SetupGen.PackageDB;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.MsiGuid;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    /// <summary>
    /// Implementation of the feature store interface for the Bootstrapper.
    /// </summary>
    public class FeatureStore : IFeatureStore
    {
        #region member variables and accessing members

        /// <summary>
        /// Builds one Feature per package in the package tree, links required and optional
        /// children, and saves or restores selection state and the tree itself as text.
        /// </summary>
        private PackageTree m_PackageTree;

        /// <summary>
        /// Contains the original PackageTree.
        /// </summary>
        [XmlIgnore]
        public PackageTree PackageTree
        {
            get { return m_PackageTree; }
            set { m_PackageTree = value; }
        }

        private List<Feature> m_TopLevelFeatures = new List<Feature>();
	/// <summary>
        /// Contains the top level features.
        /// </summary>
        [XmlIgnore]
        public ICollection<Feature> TopLevelFeatures
        {
            get { return m_TopLevelFeatures; }
        }

        /// <summary>
        /// Keyed by package GUID, so each package yields exactly one feature even when several
        /// parents reference it.
        /// </summary>
        private Dictionary<Guid, Feature> m_Features = new Dictionary<Guid, Feature>();
        [XmlIgnore]
        private Dictionary<Guid, Feature> FeaturesAsDictionary
        {
            get { return m_Features; }
        }

        /// <summary>
        /// Contains all created features.
        /// </summary>
        [XmlIgnore]
        public ICollection<Feature> Features
        {
            get { return m_Features.Values; }
        }

        /// <summary>
        /// The store never sets this; it stays 0 unless a later assignment is made.
        /// </summary>
        private long m_InstallSizeOfSelectedFeatures;

        [XmlIgnore]
        public long InstallSizeOfSelectedFeature
        {
            get { return m_InstallSizeOfSelectedFeatures; }
            private set { m_InstallSizeOfSelectedFeatures = value; }
        }

        private Dictionary<Guid, long> m_MsiFeatureSizes = new Dictionary<Guid, long>();
        [XmlIgnore]
        private Dictionary<Guid, long> MsiFeatureSizes
        {
            get { return m_MsiFeatureSizes; }
            set { m_MsiFeatureSizes = value; }
        }
        #endregion

        #region constructors

        /// <summary>
        /// Constructor.
        /// 
        /// Main constructor used by Bootstrapper AppCA.
        /// 
        /// Creates the features from the package tree. The features are stored to a concurrent dictionary
        /// that will be used to create linear list of all features.
        /// </summary>
        public FeatureStore(PackageTree packageTree, Dictionary<Guid, long> msiFeatureSizes)
        {
            if (packageTree == null)
            {
                Logger.Instance.LogErrorMessage("PackageTree must not be empty.");
                ErrorState.PreMsiErrorLevel_3 = -100;
                throw new System.ArgumentNullException("packageTree", "PackageTree must not be empty.");
            }

            try
            {
                Logger.Instance.LogTraceMessage("source PackageTree \"{0}\" has {1} packages", packageTree.Name, packageTree.Packages.Count);
                Logger.Instance.LogTraceMessage("number of feature sizes: {0}", msiFeatureSizes != null ? msiFeatureSizes.Count : 0);

                if (msiFeatureSizes != null)
                {
                    // The caller's dictionary is kept by reference, not copied, both here and in
                    // Globals.
                    MsiFeatureSizes = msiFeatureSizes;

		    // store the local copy of the feature sizes in the Globals class so it
		    // will not be recalculated
                    Globals.FeatureSizes = msiFeatureSizes;

                    foreach (Package p in packageTree.Packages)
                    {
                        if (!MsiFeatureSizes.ContainsKey(p.GUID))
                        {
                            Logger.Instance.LogErrorMessage("The package \"" + p.Name + "\" has no corresponding msi feature.");
                            ErrorState.PreMsiErrorLevel_3 = -100;
                            throw new FeatureStoreInitializationException("The package \"" + p.Name + "\" has no corresponding msi feature.");
                        }

                        Logger.Instance.LogTraceMessage("Package \"{0}\", size \"{1}\"", p.Name, MsiFeatureSizes[p.GUID]);
                    }//for
                }
                else
                {
                    // Create one.
                    Logger.Instance.LogTraceMessage("No feature sizes supplied. Initializing to size 0.");

                    foreach (Package p in packageTree.Packages)
                    {
                        if (!MsiFeatureSizes.ContainsKey(p.GUID))
                        {
                            Logger.Instance.LogTraceMessage("Package \"{0}\", size \"{1}\"", p.Name, 0);
                            MsiFeatureSizes.Add(p.GUID, 0);
                        }
                    }
                }

                PackageTree = packageTree;

                // Breadth-first walk: top-level features are seeded, and each newly found child is
                // queued once so shared children are expanded only once.
                Queue<Feature> allFeatures = new Queue<Feature>();

                //create top level features and and them to the features dictionary
                foreach (Package package in packageTree.TopLevelPackages)
                {
                    Logger.Instance.LogTraceMessage("  new top level feature \"{0}\"", package.Name);
                    Feature topLevelFeature = new Feature(package, MsiFeatureSizes[package.GUID]);
                    // A package with no license entries counts as licensed; any license
                    // information means LicenseOk starts false.
                    topLevelFeature.LicenseOk = (0 == package.LicenseInformation.Count);
                    TopLevelFeatures.Add(topLevelFeature);
                    FeaturesAsDictionary.Add(package.GUID, topLevelFeature);
                    allFeatures.Enqueue(topLevelFeature);
                }

                //create all nested features and save the relations between them
                while (0 < allFeatures.Count)
                {
                    Feature cur_feature = allFeatures.Dequeue();

                    // Children are queued only when this parent created at least one new feature.
                    // A parent that only links to existing features adds nothing, which keeps the
                    // walk finite on shared or cyclic relations.
                    if (AddChildrenAndRelations(cur_feature))
                    {
                        foreach (Feature new_Feature in cur_feature.RequiredFeatures)
                        {
                            if (!allFeatures.Contains(new_Feature))
                            {
                                allFeatures.Enqueue(new_Feature);
                            }
                        }
                        foreach (Feature new_Feature in cur_feature.OptionalFeatures)
                        {
                            if (!allFeatures.Contains(new_Feature))
                            {
                                allFeatures.Enqueue(new_Feature);
                            }
                        }
                    }

                }// while

                Logger.Instance.LogTraceMessage("Created {0} features.", Features.Count);
                Logger.Instance.LogTraceMessage("new BSFeatureStore: finished.");
            }
            catch (Exception ex)
            {
                // Every failure in here, including the argument-free ones above, is wrapped in
                // FeatureStoreInitializationException, so callers need catch only that type.
                ErrorState.PostMsiErrorLevel_7 = -1000000;
                Logger.Instance.LogErrorMessage("Error initializing the FeatureStore, exception: \"{0}\".", ex.Message);
                throw new FeatureStoreInitializationException("Error initializing the FeatureStore.", ex);
            }
        }

        /// <summary>
        /// Private constructor.
        /// </summary>
        private FeatureStore()
        {
        }
        #endregion

        #region IFeatureTree methods

        /// <summary>
        /// Used by the FeatureTree to write its feature selection state to a CT_Features_State property.
        /// </summary>
        public string TreeStateToString()
        {
            // Writes one "<guid><True|False>" line per feature, in dictionary order, then compacts
            // the text. TreeStateFromString expects exactly this format.
            string compactTreeStateInfo;

            try
            {
                StringBuilder sb = new StringBuilder();

                foreach (Feature f in Features)
                {
                    sb.Append('<'); // element start
                    sb.Append(f.Package.GUID.ToString()); // guid
                    sb.Append("><"); // tag end / content start
                    sb.Append(f.ToBeInstalled.ToString()); // value
                    sb.AppendLine(">"); // tag end
                }

                compactTreeStateInfo = Helpers.Compact(sb.ToString());
            }
            catch (Exception ex)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage("Can't save the tree state to a string. Exception: {0}.", ex.Message);
                // "throw ex" resets the stack trace of the rethrown exception.
                throw ex;
            }

            return compactTreeStateInfo;
        }

        /// <summary>
        /// Used by the FeatureTree to read its feature selection state from a CT_Features_State property.
        /// </summary>
        public bool TreeStateFromString(string treeStateInfo)
        {
            Logger.Instance.LogTraceMessage("Reconstructing feature tree state from string.");

            bool isOk = true;

            try
            {
                using (TextReader tr = new StringReader(Helpers.Expand(treeStateInfo)))
                {
                    string line = tr.ReadLine();
                    while (!string.IsNullOrEmpty(line) && isOk)
                    {

                        // <Guid><ToBeInstalled>
                        Match match = Regex.Match(line, ("<(?<GUID>[^>]+)><(?<ToBeInstalled>(True|False))>"));
                        if (match.Success)
                        {
                            string sGuid = match.Groups["GUID"].Captures[0].ToString();
                            string sToBeInstalled = match.Groups["ToBeInstalled"].Captures[0].ToString();

                            Logger.Instance.LogTraceMessage("Processing feature: {0}", sGuid);

                            //get the Bootstrapper.Feature
                            Feature f = GetFeature(sGuid);

                            if (null == f)
                            {
                                ErrorState.PreMsiErrorLevel_3 = -100;
                                Logger.Instance.LogErrorMessage("Can't get feature GUID: \"{0}\".", sGuid);

                                isOk = false;
                                break;
                            }

                            try
                            {
                                //this is a user selection thus we have to set the ToBeInstalled flag of feature f.
                                f.ToBeInstalled = bool.Parse(sToBeInstalled);

                                // In install mode an unlicensed feature is never left selected,
                                // whatever was saved.
                                if ("1" == Globals.Properties.GetProperty("_BsInstall"))
                                {
                                    if (!f.LicenseOk)
                                    {
                                        // we have to reset the "ToBeInstalled" flag, because Bootstrapper App CA saves its 
                                        // feature selection to CT_Feature_Selection table. The
                                        // setup engine itself does not know anything about the license
                                        // manager and/or the licenses to be a ok.
                                        f.ToBeInstalled = false;
                                    }
                                }

                                //reconfigure mode/Changed application resources mode
                                if ("1" != Globals.Properties.GetProperty("_BsInstall"))
                                {
                                    f.OldInstallationState = f.ToBeInstalled;
                                    if( f.ToBeInstalled)
                                    {
                                        Globals.AlreadyInstalledSize += f.Size;
                                    }
                                }

                                //reconfigure mode/Changed application resources mode
                                f.NewSelectionState = f.ToBeInstalled;

                                //continue reading lines
                                line = tr.ReadLine();
                            }
                            catch (Exception ex)
                            {
                                ErrorState.PreMsiErrorLevel_3 = -100;
                                Logger.Instance.LogErrorMessage("Error parsing featureToBeInstalled state: \"{0}\". Exception \"{1}\".", sToBeInstalled, ex.Message);
                                isOk = false;
                                break;
                            }

                        }
                        else
                        {
                            ErrorState.PreMsiErrorLevel_3 = -100;
                            Logger.Instance.LogErrorMessage("Error parsing feature state line: \"{0}\".", line);
                            isOk = false;
                            break;
                        }

                    }// while
                }
            }
            catch (Exception ex)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage("Can't reconstruct feature tree state. Exception: \"{0}\".", ex.Message);
                Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
                isOk = false;
            }// try

            Logger.Instance.LogTraceMessage("Finished reconstructing feature tree state from string.");

            return isOk;
        }


        /// <summary>
        /// Used by the Bootstrapper to write its PackageTree to a CT_Properties property.
        /// 
        /// The DataContractSerializer is used to serialize the PackageTree.
        /// 
        /// </summary>
        public static string PackageTreeToString(PackageTree packageTree)
        {
            Logger.Instance.LogTraceMessage("Saving PackageTree to string.");

            string packageTreeString;

            try
            {
                // line wrapping to support debugging of the b64 encoded string
                packageTreeString = Convert.ToBase64String(PackageTree.SerializePackageTree(packageTree), Base64FormattingOptions.InsertLineBreaks);
            }
            catch (Exception ex)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage("Can't save the action list: exception \"{0}\".", ex);
                // The original exception is logged but not attached to the thrown one.
                throw new InvalidOperationException("Can't save the action list");
            }

            Logger.Instance.LogTraceMessage("Finished saving PackageTree to string.");

            return packageTreeString;
        }

        /// <summary>
        /// Used by the Bootstrapper to read its PackageTree from a CT_Properties property.
        /// 
        /// The DataContractSerializer is used to deserialize the PackageTree.
        /// 
        /// </summary>
        public static bool PackageTreeFromString(string packageTreeInfoString, out PackageTree packageTree)
        {
            Logger.Instance.LogTraceMessage("Loading PackageTree from string.");

            bool isOk = true;

            try
            {
                byte[] decodedBytes = Convert.FromBase64String(packageTreeInfoString);
                packageTree = PackageTree.DeSerializePackageTree(decodedBytes);
                Logger.Instance.LogTraceMessage("Finished loading PackageTree from string.");
            }
            catch (Exception ex)
            {
                Logger.Instance.LogErrorMessage("Can't reconstruct PackageTree. Exception: \"{0}\".", ex.Message);
                packageTree = null;
                isOk = false;
            }

            return isOk;
        }

        /// <summary>
        /// Resets all feature "ToBeInstalled" states to false.
        /// 
        /// This method is used by the config tool to set the UI selection state to the best values. 
        /// 
        /// </summary>
        ///
        public void resetToBeInstalled()
        {
            foreach (Feature feature in Features)
            {
                feature.ToBeInstalled = false;
            }
        }

        /// <summary>
        /// Sets all feature NewSelectionState := OldInstallationState, reconfigure/Changed application resources mode.
        /// 
        /// This method is used by the config tool to set the UI selection state to the best values. 
        /// Thus it must be implemented in the feature store class and cannot be transferred to the feature class.
        /// 
        /// </summary>
        public void syncNewSelectionStateWithOldState()
        {
            foreach (Feature feature in Features)
            {
                feature.NewSelectionState = feature.OldInstallationState;
            }
        }

        /// <summary>
        /// Sets all feature selection states to false, preparation for Uninstall.
        /// 
        /// This method is used by the config tool to set the UI selection state to the best values. 
        /// Thus it must be placed in the feature store class and cannot be transferred to the feature class.
        /// 
        /// </summary>
        public void changeNewSelectionStateToUninstall()
        {
            foreach (Feature feature in Features)
            {
				feature.NewSelectionState = false;
            }
        }

        /// <summary>
        /// 
        /// Sets all feature selection states to NewSelectionState.
        /// 
        /// This method is used by the config tool to set the UI selection state to the best values. 
        /// Thus it must be placed in the feature store class and cannot be transferred to the feature class.
        /// 
        /// </summary>
        public void setNewSelectionState()
        {
            foreach (Feature feature in Features)
            {
				feature.NewSelectionState = feature.ToBeInstalled;
            }
        }
        #endregion

        #region private methods

        /// <summary>
        /// Creates features for children of curFeature that do not exist yet and links each child
        /// as required or optional. Returns true only when at least one new feature was created.
        /// </summary>
        private bool AddChildrenAndRelations(Feature curFeature)
        {
            if (curFeature == null)
            {
                throw new ArgumentNullException("parent", "parent must not be null.");
            }

            Package parentPackage = curFeature.Package;

            bool newNested = false;

            foreach (PackageRelation packageRelation in parentPackage.RelatedChilds)
            {
                Package child = packageRelation.DestinationPackage;

                Feature nestedFeature = null;
                if (!FeaturesAsDictionary.TryGetValue(child.GUID, out nestedFeature))
                {
                    // Throws KeyNotFoundException when the child package has no size entry; the
                    // constructor's check covers only packages listed in packageTree.Packages.
                    nestedFeature = new Feature(child, MsiFeatureSizes[child.GUID]);
                    nestedFeature.LicenseOk = (0 == child.LicenseInformation.Count);
                    FeaturesAsDictionary.Add(child.GUID, nestedFeature);

                    newNested = true;
                }

                // A relation flagged both ways is logged and then handled as required, because
                // that branch is tested first.
                if ((packageRelation.IsOptional && packageRelation.IsRequired))
                {
                    ErrorState.GuiMsiErrorLevel_6 = -100000;
                    Logger.Instance.LogErrorMessage("childRelation.IsOptional && childRelation.IsRequired: DestinationPackage: {0}", packageRelation.DestinationPackage);
                }

                if (packageRelation.IsRequired)
                {
                    if (!curFeature.RequiredFeatures.Contains(nestedFeature))
                    {
                        curFeature.addRequiredFeature(nestedFeature);
                    }
                }
                else if (packageRelation.IsOptional)
                {
                    if (!curFeature.OptionalFeatures.Contains(nestedFeature))
                    {
                        curFeature.addOptionalFeature(nestedFeature);
                    }
                }
            }//foreach: childRelations

            return newNested;
        }

        public Feature GetFeature(Guid packageGuid)
        {
            Feature f;
            FeaturesAsDictionary.TryGetValue(packageGuid, out f);
            return f;
        }

        public Feature GetFeature(Package package)
        {
            if (package == null)
            {
                throw new ArgumentNullException("package", "package must not be null.");
            }

            return GetFeature(package.GUID);
        }

        /// <summary>
        /// Accepts a GUID string or a package name and returns the first match, or null.
        /// </summary>
        public Feature GetFeature(string featureId)
        {
            if (featureId == null || String.Empty == featureId)
            {
                throw new ArgumentNullException("featureId", "featureId must not be null.");
            }

            ICollection<Feature> c = GetFeatureAndTwins(featureId);

            Feature retVal = null;
            if (c != null)
            {
                foreach (Feature f in c)
                {
                    retVal = f;
                    break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Matches on the text after the last ':' only, because names may themselves contain ':'.
        /// </summary>
        public Feature GetFeatureByPath(string featurePath)
        {
            if (featurePath == null || String.Empty == featurePath)
            {
                throw new ArgumentNullException("featurePath", "featurePath must not be null.");
            }

            //
            // The names in the feature path may contain ":", e.g. "Vendor: Product 2012-A"
            // The feature path separator is ":". Thus the feature path must be splitted with care.
            // 
            // We use the last substring only.
            //
            string featureName;
            int lastIndex = featurePath.LastIndexOf(":");
            if (-1 != lastIndex)
            {
                featureName = featurePath.Substring(lastIndex + 1, featurePath.Length - (lastIndex + 1));
                Logger.Instance.LogTraceMessage("Last substring featureName: \"{0}\".", featureName);
            }
            else
            {
                featureName = featurePath;
                Logger.Instance.LogTraceMessage("featureName: \"{0}\".", featureName);
            }

            if (0 == featureName.Length)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage("Illegal or empty feature name in GetFeatureByPath: \"{0}\".", featurePath);
                return null;
            }

            ICollection<Feature> c = GetFeatureAndTwins(featureName);

            // ignore feature "path", now.
            Feature retVal = null;
            if (c != null)
            {
                // The first feature found is returned; a null or empty path throws.
                foreach (Feature f in c)
                {
                    // Feature twins won't be introduced into Bootstrapper.
                    // Twins will be introduced by the FeatureTree.
                    retVal = f;
                    break;
                }
            }
            else
            {
                Logger.Instance.LogErrorMessage("GetFeatureAndTwins returns null");
            }

            return retVal;
        }

        /// <summary>
        /// Returns a one-element list, or null rather than an empty collection when the GUID is
        /// unknown.
        /// </summary>
        public ICollection<Feature> GetFeatureAndTwins(Guid packageGuid)
        {
            Feature f = GetFeature(packageGuid);
            if (f != null)
            {
                return new List<Feature> { f };
            }
            else
            {
                return null;
            }
        }

        public ICollection<Feature> GetFeatureAndTwins(Package package)
        {
            if (package == null)
            {
                throw new ArgumentNullException("package", "package must not be null.");
            }

            return GetFeatureAndTwins(package.GUID);
        }

        public ICollection<Feature> GetFeatureAndTwins(string featureId)
        {
            if (featureId == null || String.Empty == featureId)
            {
                Logger.Instance.LogErrorMessage("featureId must not be null.");
                throw new ArgumentNullException("featureId", "featureId must not be null.");
            }

            //Ask all features for their guid and compare with installId
            //when found return all twins
            ICollection<Feature> c = null;

            //check if the command line contains a GUID package name
            Guid packageGuidInCommandLineToBeSelected;
            // GUID text is tried first; only text that is not a GUID is looked up as a package
            // name.
            bool ret = MsiGuid.IsGuid(featureId, out packageGuidInCommandLineToBeSelected);

            //check if the command line contains a package name
            if (!ret)
            {
                Package package = PackageTree.GetPackageByName(featureId);

                if (package != null)
                {
                    packageGuidInCommandLineToBeSelected = package.GUID;
                    ret = true;
                }
            }

            //We are looking for a packageGuid, either from a GUID in the commandline, or host GUID
            if (ret)
            {
                c = GetFeatureAndTwins(packageGuidInCommandLineToBeSelected);
            }

            return c;
        }

        /// <summary>
        /// The GUID is checked before adding so the list holds each GUID once.
        /// </summary>
        [XmlIgnore]
        public ICollection<Guid> SelectedPackageGuids
        {
            get
            {
                List<Guid> packageGuids = new List<Guid>();

                foreach (Feature f in Features)
                {
                    // we work with copies of packages in the features... 
                    if (f.Package != null && f.ToBeInstalled)
                    {
                        Guid packageGuid = f.Package.GUID;

                        if (!packageGuids.Contains(packageGuid))
                        {
                            packageGuids.Add(f.Package.GUID);
                        }
                    }
                }

                return packageGuids;
            }
        }

        /// <summary>
        /// Helper to serialize the BsFeatureStore to the attachment container.
        /// </summary>
        public static void SerializeFeatureStore(FeatureStore featureStore, string destinationFileName)
        {
            if (featureStore == null)
            {
                throw new ArgumentNullException("featureStore", "featureStore must not be null.");
            }
            if (destinationFileName == null)
            {
                throw new ArgumentNullException("destinationFileName", "destinationFileName must not be null.");
            }
            if (String.Empty == destinationFileName)
            {
                throw new ArgumentException("destinationFileName must not be an empty string.", "destinationFileName");
            }

            try
            {
                using (XmlTextWriter writer = new XmlTextWriter(destinationFileName, null))
                {
                    writer.Formatting = Formatting.Indented;

                    // xml namespaces are useless for us
                    XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
                    // The empty prefix/namespace pair keeps the serializer from writing xmlns
                    // attributes on the root.
                    namespaces.Add("", "");

                    XmlSerializer serializer = new XmlSerializer(typeof(FeatureStore));
                    serializer.Serialize(writer, (FeatureStore)featureStore, namespaces);
                }
            }
            catch (Exception ex)
            {
                // rethrow ...
                ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage("Can't initialize the SerializeFeatureStore, exception: \"{0}\"", ex.Message);
                // "throw ex" resets the stack trace of the rethrown exception.
                throw ex;
            }
        }

        #endregion

        #region XML property accessors

        /// <summary>
        /// Used by the XmlSerializer to serialize the PackageTree.
        /// The semantics is thus fixed.
        /// </summary>
        [XmlElement(ElementName = "PackageTree")]
        public PackageTree PackageTree4Xml
        {
            get
            {
                // get the PackageTree no matter if no features are selected
                return PackageTree;
            }

            // The empty setter exists so XmlSerializer accepts the property; read values are
            // dropped.
            set
            {
                // deserialization is not supported
            }
        }

        /// <summary>
        /// Used by the XmlSerializer to serialize the top level feature guids.
        /// The semantics is thus fixed.
        /// </summary>
        [XmlArray("TopLevelFeatures"), XmlArrayItem("TopLevelFeature")]
        public List<Feature> TopLevelFeatures4Xml
        {
            get
            {
                // get the TopLevelFeatures no matter if no features are selected
                return m_TopLevelFeatures;
            }

            set
            {
                // deserialization is not supported
                }
        }

        /// <summary>
        /// Used by the XmlSerializer to serialize the feature guids.
        /// The semantics is thus fixed.
        /// </summary>
        [XmlArray("Features"), XmlArrayItem("Feature")]
        public List<Feature> Features4Xml
        {
            get
            {
                // get the Features no matter if no features are selected
                List<Feature> list = new List<Feature>();

                foreach (Feature f in Features)
                {
                    list.Add(f);
                }

                return list;
            }

            set
            {
                // deserialization is not supported
            }
        }
        #endregion
    }
}
