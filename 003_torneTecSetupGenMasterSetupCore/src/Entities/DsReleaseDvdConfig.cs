/*
 * Holds the settings read from the signed DVD configuration file and checks them. The file
 * constructor reads the file as UTF-8 and verifies its XML signature. It then deserializes the
 * file with XmlSerializer into a temporary object built by the parameterless constructor, and
 * moves the values onto itself, deriving MaxPathLength and SessionManagerIncluded on the way.
 * Unless told not to, it then runs GenerateInstances, which gives every product set either one or
 * fifteen DsProductSetInstance objects with their own feature lists. ValidateDvdConfig returns
 * messages for attribute checks, pre-install commands, MSI product codes, EULA references, product
 * set names, dependencies and instance features.
 */
using torneTec.SetupGen.MasterSetup.Core.EntityAttributes;
using torneTec.SetupGen.MasterSetup.Core.Validation;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
namespace torneTec.SetupGen.MasterSetup.Core.Entities
{
    [DataContract(Namespace = "http://torneTec.SetupGen.MasterSetup.Entities")]
    public class DsReleaseDvdConfig : DsEntityBase
    {
        /// <summary>
        /// The DataMember attributes belong to the data contract; the XmlSerializer used by the
        /// file constructor does not read them and maps public properties to elements by name
        /// instead.
        /// </summary>
        [DataMember]
        [MasterSetupValidationAttributes.IsCompatibilityMatch(ErrorMessage = "The <Compatibility> in dvd configuration file is not compatible with this application.")]
        [LogInfo]
        public string Compatibility { get; set; }

        [DataMember]
        [MasterSetupValidationAttributes.IsValidFolderName(ErrorMessage = "The <DvdId> in dvd configuration file must be a valid folder name.")]
        [LogInfo]
        public string DvdId { get; set; }

        [DataMember]
        [Required(AllowEmptyStrings = false, ErrorMessage = "The <DVDVersion> in dvd configuration file must not be null or empty.")]
        [LogInfo]
        public string DVDVersion { get; set; }

        [DataMember]
        [LogInfo]
        public bool UpdateSetup { get; set; }
        
        [DataMember]
        [Required(AllowEmptyStrings = false, ErrorMessage = "The <DvdReleaseName> in dvd configuration file must not be null or empty.")]
        [LogInfo]
        public string DvdReleaseName { get; set; }

        [DataMember]
        [Required(AllowEmptyStrings = false, ErrorMessage = "The <DVDUIName> in dvd configuration file must not be null or empty.")]
        [LogInfo]
        public string DVDUIName { get; set; }

        [DataMember]
        [Required(AllowEmptyStrings = false, ErrorMessage = "The <DVDARPName> in dvd configuration file must not be null or empty.")]
        [LogInfo]
        public string DVDARPName { get; set; }

        [DataMember]
        [Required(AllowEmptyStrings = false, ErrorMessage = "The <TitleSelectionPage> in dvd configuration file must not be null or empty.")]
        [LogInfo]
        public string TitleSelectionPage { get; set; }

        [DataMember]
        [Required(AllowEmptyStrings = false, ErrorMessage = "The <ItemNameSingular> in dvd configuration file must not be null or empty.")]
        [LogInfo]
        public string ItemNameSingular { get; set; }

        [DataMember]
        [Required(AllowEmptyStrings = false, ErrorMessage = "The <ItemNamePlural> in dvd configuration file must not be null or empty.")]
        [LogInfo]
        public string ItemNamePlural { get; set; }

        [DataMember]
        [Required(AllowEmptyStrings = false, ErrorMessage = "The <DvdReleaseUrl> in dvd configuration file must not be null or empty.")]
        [LogInfo]
        public string DvdReleaseUrl { get; set; }

        /// <summary>
        /// Beyond having at least one element, each entry must set exactly one of MainProductCodeM
        /// and MainProductCodeS, which ValidateDvdConfig checks.
        /// </summary>
        [DataMember]
        [MasterSetupValidationAttributes.EnsureOneElement(ErrorMessage = "The <MsiSetups> in dvd configuration file must have at least one element.")]
        public List<DsMsiSetup> MsiSetups { get; set; }

        [DataMember]
        public List<DsEulaConfiguration> DsEulaConfigurations { get; set; }

        /// <summary>
        /// ValidateDvdConfig checks each entry's Command as a file below the DVD root.
        /// </summary>
        [DataMember]
        public List<DsRun> DsPreInstallActions { get; set; }

        [DataMember]
        [LogInfo]
        public bool IsPreRelease { get; set; }

        /// <summary>
        /// The file constructor sets this to true whenever a product set does not explicitly turn
        /// the session manager off, so the file value only survives when every product set says
        /// false or there are no product sets.
        /// </summary>
        [DataMember]
        [LogInfo]
        public bool SessionManagerIncluded { get; set; }
        
        [DataMember]
        [LogInfo]
        public string DefaultTargetSubFolder { get; set; }

        /// <summary>
        /// Both constructors start this at true, and XmlSerializer builds its result through the
        /// parameterless constructor, so an omitted element reads as true.
        /// </summary>
        [DataMember]
        [LogInfo]
        public bool RunSessionManagerDefault { get; set; }

        [DataMember]
        public DsSelection DsSelection { get; set; }

        [DataMember]
        [LogInfo]
        public string UnSupportedTargetDirWords { get; set; }

        /// <summary>
        /// As text, a value that is not an integer still deserializes and is then reported by
        /// IsValidIntString.
        /// </summary>
        [DataMember]
        [MasterSetupValidationAttributes.IsValidIntString(ErrorMessage = "The <MaxPathLength> in dvd configuration file must represent a valid integer.")]
        [LogInfo]
        public string MaxPathLength { get; set; }

        [DataMember]
        [LogInfo]
        public string GlobalDiskCostSystemMb { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public DsReleaseDvdConfig()
        {
            MaxPathLength = string.Empty;
            GlobalDiskCostSystemMb = string.Empty;
            UnSupportedTargetDirWords = string.Empty;
            DsSelection = new DsSelection();
            IsPreRelease = false;
            SessionManagerIncluded = false;
            RunSessionManagerDefault = true;
            DefaultTargetSubFolder = string.Empty;
            MsiSetups = new List<DsMsiSetup>();
            DsEulaConfigurations = new List<DsEulaConfiguration>();
            DsPreInstallActions = new List<DsRun>();
            DvdReleaseName = string.Empty;
            DVDUIName = string.Empty;
            DVDARPName = string.Empty;
            TitleSelectionPage = string.Empty;
            ItemNameSingular = string.Empty;
            ItemNamePlural = string.Empty;
            DvdReleaseUrl = "http://www.tornetec.com";
            DvdId = string.Empty;
            DVDVersion = string.Empty;
            UpdateSetup = false;
            Compatibility = string.Empty;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DsReleaseDvdConfig(string cfgFile, bool generateInstances = true)
        {
            MaxPathLength = string.Empty;
            GlobalDiskCostSystemMb = string.Empty;
            UnSupportedTargetDirWords = string.Empty;
            DsSelection = new DsSelection();
            IsPreRelease = false;
            SessionManagerIncluded = false;
            DVDVersion = string.Empty;
            UpdateSetup = false;
            RunSessionManagerDefault = true;
            DefaultTargetSubFolder = string.Empty;
            MsiSetups = new List<DsMsiSetup>();
            DsEulaConfigurations = new List<DsEulaConfiguration>();
            DsPreInstallActions = new List<DsRun>();
            DvdReleaseName = string.Empty;
            DVDUIName = string.Empty;
            DVDARPName = string.Empty;
            TitleSelectionPage = string.Empty;
            ItemNameSingular = string.Empty;
            ItemNamePlural = string.Empty;
            DvdReleaseUrl = "http://www.tornetec.com";
            DvdId = string.Empty;
            Compatibility = string.Empty;

            DsReleaseDvdConfig cfg;
            try
            {
                Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage($"reading dvd configuration file: <{cfgFile}>");
                // FileMode.Open with read access means a missing or unreadable file throws here
                // and leaves through the catch below.
                using (System.IO.FileStream fs = new System.IO.FileStream(cfgFile, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    System.Text.Encoding enc = System.Text.Encoding.GetEncoding("UTF-8");
                    using (System.IO.StreamReader reader = new System.IO.StreamReader(fs, enc))
                    {
                        // The whole text is read first because the signature check works on an
                        // XmlDocument loaded from this string, while the deserializer later reads
                        // the raw stream.
                        string xmlString = reader.ReadToEnd();
                        // unfortunately this is a bit tricky, because XmlSerializer (reader.CurrentEncoding) and 
                        // signature validation require different encoding (see http://support.microsoft.com/kb/2437128)
                        if (!reader.CurrentEncoding.Equals(System.Text.Encoding.UTF8))
                        {
                            // CurrentEncoding is the encoding the reader settled on after reading,
                            // so a byte order mark that names another encoding, such as UTF-16,
                            // ends up here.
                            throw new System.Exception("Wrong encoding: is not UTF-8");
                        }

                        System.Xml.XmlDocument xmlDocCfg = new System.Xml.XmlDocument();
                        xmlDocCfg.LoadXml(xmlString);
                        // Verification runs before deserialization, so no value from a file that
                        // fails it reaches this object.
                        if (!Helper.Cryptography.XmlSigning.Verify(xmlDocCfg))
                        {
                            throw new System.Exception($"Signature error: Cannot verify content of <{cfgFile}>.");
                        }

                        // ReadToEnd left the stream at its end; without rewinding, Deserialize
                        // would find no XML to read.
                        fs.Position = 0;
                        // The namespace argument is the default namespace the root element must
                        // use; it matches the DataContract namespace of the class.
                        System.Xml.Serialization.XmlSerializer xsr = new System.Xml.Serialization.XmlSerializer(typeof(DsReleaseDvdConfig), "http://torneTec.SetupGen.MasterSetup.Entities");
                        cfg = (DsReleaseDvdConfig)xsr.Deserialize(fs);
                    }

                    fs.Close();
                    fs.Dispose();
                }
            }
            catch (System.Exception e)
            {
                throw new System.Exception(e.Message);
            }

            // Values are moved from the temporary cfg one by one, so a new property needs its own
            // line here or it keeps the constructor default.
            DsSelection = Helper.ObjectHelper.ObjectCopier.CloneClass<DsSelection>(cfg.DsSelection);
            DvdId = cfg.DvdId;
            DvdReleaseName = cfg.DvdReleaseName;
            DVDUIName = cfg.DVDUIName;
            DVDARPName = cfg.DVDARPName;
            TitleSelectionPage = cfg.TitleSelectionPage;
            ItemNameSingular = cfg.ItemNameSingular;
            ItemNamePlural = cfg.ItemNamePlural;
            DvdReleaseUrl = cfg.DvdReleaseUrl;
            IsPreRelease = cfg.IsPreRelease;
            SessionManagerIncluded = cfg.SessionManagerIncluded;
            DVDVersion = cfg.DVDVersion;
            UpdateSetup = cfg.UpdateSetup;
            RunSessionManagerDefault = cfg.RunSessionManagerDefault;
            DefaultTargetSubFolder = cfg.DefaultTargetSubFolder;
            // The file value is reduced by 12 before it is stored, so a file value of 260 becomes
            // 248. A value that is not an integer, including an omitted element, is kept as read
            // so that the IsValidIntString check can report it.
            int maxPathLength;
            MaxPathLength = int.TryParse(cfg.MaxPathLength, out maxPathLength) ? (maxPathLength - 12).ToString() : cfg.MaxPathLength;
            GlobalDiskCostSystemMb = cfg.GlobalDiskCostSystemMb;
            MsiSetups = Helper.ObjectHelper.ObjectCopier.CloneClass<List<DsMsiSetup>>(cfg.MsiSetups);
            DsEulaConfigurations = Helper.ObjectHelper.ObjectCopier.CloneClass<List<DsEulaConfiguration>>(cfg.DsEulaConfigurations);
            // List.Sort with the default comparer orders the entries by the comparison
            // DsEulaConfiguration defines.
            DsEulaConfigurations.Sort();
            // Assigned without CloneClass, so this object and cfg share the same list instance.
            DsPreInstallActions = cfg.DsPreInstallActions;
            UnSupportedTargetDirWords = cfg.UnSupportedTargetDirWords;
            Compatibility = cfg.Compatibility;

            // Example: product sets with SessionManagerIncluded false and null give true, because
            // null counts as included; with all false, or with no product sets, the value from the
            // file stays.
            foreach (DsProductSet p in DsSelection.DsProductSetDefinitions)
            {
                if (p.SessionManagerIncluded != null && p.SessionManagerIncluded.Value == false)
                {
                    continue;
                }

                SessionManagerIncluded = true;
                break;
            }

            if (generateInstances)
            {
                GenerateInstances();
            }
        }

        /// <summary>
        /// GenerateInstances
        /// </summary>
        private void GenerateInstances()
        {
            if (DsSelection == null)
            {
                Helper.Errors.DsErrorState.IncrementErrorCount();
                Tornetec.SetupGen.Logging.Logger.Instance.LogErrorMessage("DsSelection is null");
                throw new System.Exception("DsSelection is null");
            }

            foreach (DsProductSet p in DsSelection.DsProductSetDefinitions)
            {
                foreach (DsProductFeature f in p.DsProductFeatures)
                {
                    foreach (string s in f.ValidateDsProductFeature())
                    {
                        Helper.Errors.DsErrorState.IncrementErrorCount();
                        Tornetec.SetupGen.Logging.Logger.Instance.LogErrorMessage("Validation Error in ProductFeature: " + s);
                    }
                }

                if (p.MultiInstance != null && p.MultiInstance.Value)
                {
                    // Each of the fifteen characters becomes one InstanceId, so a multi-instance
                    // set gets instances 1 to 9 and A to F.
                    foreach (char c in "123456789ABCDEF")
                    {
                        DsProductSetInstance i = new DsProductSetInstance();
                        i.Parent = p;
                        // Each instance gets the list CloneClass returns for the set's features;
                        // the loop below writes the instance's id into those features.
                        i.DsProductFeatures = Helper.ObjectHelper.ObjectCopier.CloneClass<List<DsProductFeature>>(p.DsProductFeatures);
                        i.InstanceId = c.ToString();
                        if (i.InstanceId.Equals("1"))
                        {
                            i.SelectionState = Core.Enums.SelectionStateEnum.NotInstalledAndNotSelected;
                        }
                        else
                        {
                            i.SelectionState = Core.Enums.SelectionStateEnum.NotInstalledAndNotSelected;
                        }
                        foreach (DsProductFeature f in i.DsProductFeatures)
                        {
                            f.InstanceId = i.InstanceId;
                        }
                        i.PropagateSelectionStateToProductFeatures();
                        p.DsProductSetInstances.Add(i);
                    }
                }
                else
                {
                    // A set whose MultiInstance is not true, including one where it is null, gets
                    // exactly one instance, with InstanceId 0.
                    DsProductSetInstance i = new DsProductSetInstance
                    {
                        Parent = p,
                        SelectionState = Core.Enums.SelectionStateEnum.NotInstalledAndNotSelected,
                        InstanceId = "0"
                    };
                    i.DsProductFeatures = Helper.ObjectHelper.ObjectCopier.CloneClass<List<DsProductFeature>>(p.DsProductFeatures);
                    i.SelectionState = Core.Enums.SelectionStateEnum.NotInstalledAndNotSelected;
                    foreach (DsProductFeature f in i.DsProductFeatures)
                    {
                        f.InstanceId = i.InstanceId;
                    }
                    i.PropagateSelectionStateToProductFeatures();
                    p.DsProductSetInstances.Add(i);
                }
            }
        }

        /// <summary>
        /// Returns all messages found here, and an empty list means none were found; the checks run
        /// in order: attributes, selection, pre-install actions, MSI codes, EULAs, then product
        /// sets.
        /// </summary>
        public List<string> ValidateDvdConfig()
        {
            List<string> result = new List<string>();
            List<string> prefixedValidationResult;
            // Each Validate call that returns false adds the messages from its out list;
            // prefixedValidationResult is reused for every call.
            if (!Validate(out prefixedValidationResult))
            {
                result.AddRange(prefixedValidationResult);
            }

            if (!DsSelection.Validate(out prefixedValidationResult))
            {
                result.AddRange(prefixedValidationResult);
            }

            foreach (DsRun r in DsPreInstallActions)
            {
                if (!r.Validate(out prefixedValidationResult))
                {
                    result.AddRange(prefixedValidationResult);
                }
                try
                {
                    // Command is combined with the DVD root, so a relative command is looked up
                    // below the root, and Path.Combine returns a rooted Command unchanged; path
                    // errors, such as a null Command, are caught and reported as messages.
                    if (!System.IO.File.Exists(System.IO.Path.Combine(DsBasicInformation.InitialDvdRoot, r.Command)))
                    {
                        result.AddRange(new List<string> { "File in DVDInfo.xml element <DsRun> does not exist: " + r.Command });
                    }
                }
                catch (System.Exception e)
                {
                    result.AddRange(new List<string> { "Could not verify DVDInfo.xml element <DsRun> '" + r.Command + "'. Reason: " + e.Message });
                }
            }

            // Exactly one of the two product codes must be set: both empty gives the first
            // message, both set gives the second, and one set with the other empty passes.
            foreach (DsMsiSetup s in MsiSetups)
            {
                if (s.MainProductCodeM.Equals(System.Guid.Empty))
                {
                    if (s.MainProductCodeS.Equals(System.Guid.Empty))
                    {
                        result.Add("One of the following Elements must be set in DVDInfo.xml for DsMsiSetup <" + s.DvdFolder + ">: MainProductCodeM or MainProductCodeS");
                    }
                }
                if (!s.MainProductCodeM.Equals(System.Guid.Empty))
                {
                    if (!s.MainProductCodeS.Equals(System.Guid.Empty))
                    {
                        result.Add("Both Elements must not be set at the same time in DVDInfo.xml for DsMsiSetup <" + s.DvdFolder + ">: MainProductCodeM or MainProductCodeS");
                    }
                }
            }

            // Eulas
            // 1. Check if all eulas defined in the product sets also defined in the eula cfg section
            Dictionary<string, string> productSetsWhichDefineEula = new Dictionary<string, string>();
            // Maps each EULA name used by a product set to the sets using it; EULA X named by sets
            // A and B ends with the value 'A' 'B' plus a trailing space, which goes into the error
            // message.
            foreach (DsProductSet p in DsSelection.DsProductSetDefinitions)
            {
                if (p.Eulas == null)
                {
                    continue;
                }
                foreach (string euUnique in p.Eulas)
                {
                    if (!productSetsWhichDefineEula.ContainsKey(euUnique))
                    {
                        productSetsWhichDefineEula[euUnique] = "";
                    }

                    productSetsWhichDefineEula[euUnique] += "'" + p.UniqueProductSetName + "' ";
                }
            }

            // Each EULA configuration's own checks go to the log and the shared error count, not
            // to the returned list.
            if (DsEulaConfigurations != null)
            {
                foreach (DsEulaConfiguration euConfig in DsEulaConfigurations)
                {
                    // validate setting of all eula configurations at once
                    foreach (string s in euConfig.ValidateEulaConfiguration())
                    {
                        Helper.Errors.DsErrorState.IncrementErrorCount();
                        Tornetec.SetupGen.Logging.Logger.Instance.LogErrorMessage("Validation Error in DsEulaConfiguration: " + s);
                    }
                }
            }

            // Each referenced EULA name must equal some UniqueEulaName exactly, case included;
            // with DsEulaConfigurations null, every referenced EULA is reported as unknown.
            foreach (KeyValuePair<string, string> euUnique in productSetsWhichDefineEula)
            {
                bool eulaConfigFound = false;
                if (DsEulaConfigurations != null)
                {
                    foreach (DsEulaConfiguration euConfig in DsEulaConfigurations)
                    {
                        // now check if eula is there
                        if (euConfig.UniqueEulaName.Equals(euUnique.Key))
                        {
                            eulaConfigFound = true;
                        }
                    }
                }

                if (!eulaConfigFound)
                {
                    result.Add("Unknown Eula: '" + euUnique.Key + "' in following Product Sets defined: " + euUnique.Value);
                }
            }

            // Which product set unique names do exist?
            Dictionary<string, string> allProdSetProdSetNames = new Dictionary<string, string>();
            // The first set with a given name is kept and each later one is reported as a
            // duplicate; the stored UiName is not read again in this method.
            foreach (DsProductSet p in DsSelection.DsProductSetDefinitions)
            {
                if (allProdSetProdSetNames.ContainsKey(p.UniqueProductSetName))
                {
                    result.Add("Duplicate UniqueProductSetName: <" + p.UniqueProductSetName + "> found in DVDInfo.xml");
                }
                else
                {
                    allProdSetProdSetNames[p.UniqueProductSetName] = p.UiName;
                }

                if (!p.Validate(out prefixedValidationResult))
                {
                    result.AddRange(prefixedValidationResult);
                }

                // Each dependency must equal the UniqueProductSetName of some product set,
                // compared exactly; the scan includes the set itself.
                foreach (string unknownProductNames in p.ProductSetDependencies)
                {
                    bool found = false;
                    foreach (DsProductSet p2 in DsSelection.DsProductSetDefinitions)
                    {
                        if (unknownProductNames.Equals(p2.UniqueProductSetName))
                        {
                            found = true;
                        }
                    }

                    if (!found)
                    {
                        result.Add("Unknown ProductSet Dependency: <" + unknownProductNames + "> in ProductSet <" + p.UniqueProductSetName + ">");
                    }
                }

                // Features are reached through the instances, so they are checked only for
                // instances present at call time, such as those GenerateInstances created.
                foreach (DsProductSetInstance productSetInstance in p.DsProductSetInstances)
                {
                    foreach (DsProductFeature f in productSetInstance.DsProductFeatures)
                    {
                        if (!f.Validate(out prefixedValidationResult))
                        {
                            result.AddRange(prefixedValidationResult);
                        }
                    }
                }
            }

            return result;
        }
    }
}
