namespace torneTec.SetupGen.MasterSetup.Core.Entities
{
    using torneTec.SetupGen.MasterSetup.Helper.Errors;
    using Tornetec.SetupGen.Logging;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;

    /// <summary>
    /// Represent torneTec release dvd.
    /// </summary>
    [DataContract(Namespace = "http://torneTec.SetupGen.MasterSetup.Entities")]
    public class DsReleaseDvd : Validation.DsEntityBase
    {

        /// <summary>
        /// The DVD configuration file name.
        /// </summary>
        public string DvdConfigFile { get; set; }

        /// <summary>
        /// Gets or sets the DS selection.
        /// </summary>
        [DataMember(Order = 0)]
        public DsReleaseDvdConfig DsReleaseDvDConfig { get; set; }
    
        /// <summary>
        /// Gets a list of torneTec product Setups(SetupFolders) found on the DVD 
        /// </summary>
        [DataMember(Order = 1)]
        public Dictionary<Guid, DsProduct> DsProductSetupsOnDvd { get; set; }      
    

        /// <summary>
        /// Initializes a new instance of the <see cref="DsReleaseDvd"/> class.
        /// </summary>
        public DsReleaseDvd()
        {
            // Initialized before any check so the dictionary is never null, even though a failed
            // check throws and no instance is returned.
            this.DsProductSetupsOnDvd = new Dictionary<Guid, DsProduct>();
            this.DvdConfigFile = string.Empty;

            // Check the dvd path
            if (!Directory.Exists(DsBasicInformation.InitialDvdRoot))
            {
                // Every failed check increments the shared error count before throwing, so callers
                // that catch the exception still see the failure counted.
                DsErrorState.IncrementErrorCount();
                throw new FileNotFoundException("DVD path not found: <" + DsBasicInformation.InitialDvdRoot + ">");
            }


            // check DVD config files exist
            this.DvdConfigFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DVDInfo.xml");
            // The configuration file is looked up next to the running executable, not on the disc,
            // so a valid disc root alone is not enough.
            if (!File.Exists(this.DvdConfigFile))
            {
                DsErrorState.IncrementErrorCount();
                throw new FileNotFoundException("DVD configuration file not found: <" + this.DvdConfigFile + ">");
            }

            // Parsing happens before validation, so a file that cannot be parsed fails here with
            // its own exception rather than with the validation message below.
            this.DsReleaseDvDConfig = new DsReleaseDvdConfig(this.DvdConfigFile, true);

            // Validate the config file
            List<string> wrns = new List<string>();
            wrns.AddRange(this.DsReleaseDvDConfig.ValidateDvdConfig());
            // Every message is logged before the single exception is thrown, so the log lists all
            // problems at once.
            if (wrns.Count > 0)
            {
                Logger.Instance.LogErrorMessage("Validation errors occurred:");
                foreach (string wrn in wrns) { Logger.Instance.LogErrorMessage("Validation error: {0}", wrn); }
                DsErrorState.IncrementErrorCount();
                throw new Exception("Validation error of dvd configuration file <" + this.DvdConfigFile + ">!");
            }


            // check Setups directory exists
                string setupsDir = Path.Combine(DsBasicInformation.InitialDvdRoot, "Products", "Common");
                // Checked last, so this exception is only ever seen once the disc root and the
                // configuration file have both passed.
                if (!Directory.Exists(setupsDir))
                {
                    DsErrorState.IncrementErrorCount();
                    throw new DirectoryNotFoundException("<Common> directory on DVD not found: <" + setupsDir + ">");
                }
        }       

        /// <summary>
        /// Create an initial torneTec Setup entity
        /// </summary>
        /// <param name="doErrorCount"></param>
        public bool InitializeProducts(bool doErrorCount=true)
        {
            // Any exception inside the loop is turned into a false return below, so callers only
            // see a bool.
            bool ret = true;
            try
            {
                Logger.Instance.LogTraceMessage("InitializeProducts");
                foreach (DsMsiSetup msiSetup in this.DsReleaseDvDConfig.MsiSetups)
                {
                    Logger.Instance.LogTraceMessage("Initialize DsMsiSetup: {0}", msiSetup.MainProductCode);
                    // Initialize a Setup from a torneTec SetupGen Folder
                    DsProduct dsProdSetup = new DsProduct(msiSetup.DvdFolder);
                    // Store it at the list of torneTec Setups located on the dvd
                    this.DsProductSetupsOnDvd[dsProdSetup.SetupInfoXml.MainProductCode] = dsProdSetup;

                    // Check that the GUID which was specified on the DVD and the GUID which is written in the 
                    // SetupInfoxml file are the same
                    if (!msiSetup.MainProductCode.Equals(dsProdSetup.SetupInfoXml.MainProductCode))
                    {

                        Logger.Instance.LogErrorMessage("Mainproductcode of DVDInfo.DsMsiSetup {0} does not match Mainproductcode of SetupInfo.xml {1}",
                            msiSetup.MainProductCode, dsProdSetup.SetupInfoXml.MainProductCode);
                        if (doErrorCount)
                        {
                            DsErrorState.IncrementErrorCount();
                        }
                        // Returns at the first mismatch, so the products after it are never
                        // loaded, flagged or synchronized.
                        return false;
                    }

                    // Only the exact value "1" marks a pre-release. Once set, the disc-wide flag
                    // is never cleared by a later product.
                    if (!string.IsNullOrEmpty(dsProdSetup.SetupInfoXml.PreReleaseFlag) && dsProdSetup.SetupInfoXml.PreReleaseFlag.Equals("1", StringComparison.OrdinalIgnoreCase))
                    {
                        Logger.Instance.LogTraceMessage("PreRelease Flag found for {0}.", dsProdSetup.SetupInfoXmlFileName);
                        this.DsReleaseDvDConfig.IsPreRelease = true;
                    }

                    //Now, that we have the InstalledFileInfo (containing the CpForceTargetDir inforamtion) from the actual MSI file, 
                    // we update the corresponding products in the DVDInfo.xml selections accordingly.                   
                        SyncPropertiesFromMsiTables(dsProdSetup);  
                }
            }
            catch (Exception ex)
            {
                // doErrorCount = false lets callers try a load without touching the global error
                // count. The message is logged either way.
                if (doErrorCount)
                {
                    DsErrorState.IncrementErrorCount();
                }
                Logger.Instance.LogErrorMessage("{0}", ex.Message);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Synchronize some csproperties from the MSI tables (feature table, actioncustom table).
        /// For Example: SCALEXIO has configurable targetdir location (specified in feature table),
        ///              AutomationDesk and VEOSesisen contain targetdir specific informations in their actioncustom table
        ///              (setup sets cp_forcetargetdir) from there.              
        /// </summary>
        /// <param name="dsProd"></param>
        private void SyncPropertiesFromMsiTables(DsProduct dsProd)
        {
            // The same product code can appear in several set instances, so every occurrence is
            // updated, not just the first.
            foreach (DsProductSet setDef in this.DsReleaseDvDConfig.DsSelection.DsProductSetDefinitions)
            {
                foreach (DsProductSetInstance setInst in setDef.DsProductSetInstances)
                {
                    foreach (DsUIProduct prod in setInst.Products)
                    {
                        if (prod.MainProductCode.Equals(dsProd.SetupInfoXml.MainProductCode))
                        {
                            // Update this property if it is not already specified (with value) explicitly in the DVDInfo.xml
                            if (!prod.CpForceTargetdir)
                            {
                                prod.CpForceTargetdir = dsProd.CpForceTargetDir;
                            }
                        }
                    }
                }
            }
        }     
    }
}
