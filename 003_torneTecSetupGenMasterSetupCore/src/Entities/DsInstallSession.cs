/*
 * Builds the state of one install session from the release DVD the program runs from, and checks
 * that state. The constructor fills in defaults, creates a DsReleaseDvd and calls
 * InitInstallSessionFromDvd. That method loads the products below
 * DsBasicInformation.InitialDvdRoot, validates each one and reports failure through the shared
 * DsErrorState error count. Only after it succeeds is the target directory built from the DVD's
 * DvdId. GetFinalMsLoggingDir uses the same DvdId to name a logging folder under the common
 * application data folder, so it needs a session whose DVD configuration was read.
 */
using torneTec.SetupGen.MasterSetup.Core.Interfaces;
using torneTec.SetupGen.MasterSetup.Core.Validation;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace torneTec.SetupGen.MasterSetup.Core.Entities
{
    [DataContract(Namespace = "http://torneTec.SetupGen.MasterSetup.Entities")]
    public class DsInstallSession : DsEntityBase, IDsInstallSession
    {
        /// <summary>
        /// Local start time in the pattern yyyy-MM-dd_HH-mm-ss, using dashes and an underscore so
        /// the text holds no colons.
        /// </summary>
        [DataMember(Order = 0)]
        public string ExecutionTime { get; set; }

        [DataMember(Order = 1)]
        public string InstallSessionFinalLogDir { get; set; }

        [DataMember(Order = 2)]
        public List<DsBootStrapperSession> DsBootStrapperSessions { get; set; }

        [DataMember(Order = 4)]
        public DsReleaseDvd DsReleaseDvd { get; set; }

        [DataMember(Order = 5)]
        [MasterSetupValidationAttributes.EnsureOneElement(ErrorMessage = "The element <DsUserInputProducts> in torneTec Setup configuration file must have at least one element.")]
        public List<DsUserInputProduct> DsUserInputProducts { get; set; }

        [DataMember(Order = 6)]
        public TalteTroInput TalteTroInput { get; set; }

        /// <summary>
        /// Only code in the same assembly can set this; the constructor fills it as its last step,
        /// after the DVD was loaded.
        /// </summary>
        [DataMember(Order = 7)]
        public string MasterSetupTargetDir { get; internal set; }

        [DataMember(Order = 8)]
        public string MasterSetupDvdFolderName { get; set; }

        /// <summary>
        /// Not marked as DataMember, so it is not part of the data contract; the constructor starts
        /// it at false.
        /// </summary>
        public bool Ready { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public DsInstallSession()
        {
            Ready = false;
			TalteTroInput = new TalteTroInput();
            DsBootStrapperSessions = new List<DsBootStrapperSession>();
			InstallSessionFinalLogDir = string.Empty;
            // DirectoryInfo.Name gives the last segment of the application's base directory, that
            // is, the folder the program was started from.
            DirectoryInfo dirInfo = new DirectoryInfo(System.AppDomain.CurrentDomain.BaseDirectory);
            MasterSetupDvdFolderName = dirInfo.Name;
            DsUserInputProducts = new List<DsUserInputProduct>();
            ExecutionTime = System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
            // A false result from InitInstallSessionFromDvd is turned into an exception here, so
            // both ways of failing reach the same handler: the error count goes up, message and
            // stack trace are logged, and an exception with the same message leaves the
            // constructor.
            try
            {
                DsReleaseDvd = new DsReleaseDvd();
                if(!InitInstallSessionFromDvd())
                {
                    throw new System.Exception("InitInstallSessionFromDvd failed! Path: <" + DsBasicInformation.InitialDvdRoot + ">");
                }
            }
            catch (System.Exception e)
            {
                Helper.Errors.DsErrorState.IncrementErrorCount();
                Tornetec.SetupGen.Logging.Logger.Instance.LogErrorMessage("{0}", e.Message);
                Tornetec.SetupGen.Logging.Logger.Instance.LogErrorMessage("{0}", e.StackTrace);
                throw new System.Exception(e.Message);
            }
			// Reached only after a successful load, since DvdId comes from the DVD configuration;
			// the path is the x86 common program files folder, then three fixed folder names, then
			// the DvdId, so DvdId "R1" gives a last folder named R1.
			MasterSetupTargetDir = Path.Combine(DsTargetSystemInformations.Instance.CommonProgramFilesFolderPathX86, "torneTec", "Setup", DsReleaseDvd.DsReleaseDvDConfig.DvdId);
        }

        /// <summary>
        /// Returns false when the DVD root folder is missing, when DsReleaseDvd.InitializeProducts
        /// returns false, or when the shared error count is above zero after validation; an
        /// exception from InitializeProducts is wrapped as "Initialization error" and thrown.
        /// </summary>
        public bool InitInstallSessionFromDvd()
        {
            bool result = true;
            if (Directory.Exists(DsBasicInformation.InitialDvdRoot))
            {
                try
                {
                    if (!DsReleaseDvd.InitializeProducts(true))
                    {
                        return false;
                    }
                }
                catch (System.Exception e)
                {
                    throw new System.Exception("Initialization error", e);
                }

                // validation
                Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage("Validating data");
                List<string> productValidationErrors = new List<string>();
                List<string> currentValidationResult;
                // Every product on the DVD is validated before deciding, so all problems are
                // logged in one run instead of stopping at the first product with errors.
                foreach (KeyValuePair<System.Guid, DsProduct> productEntry in DsReleaseDvd.DsProductSetupsOnDvd)
                {
                    currentValidationResult = new List<string>();
                    currentValidationResult = productEntry.Value.ValidateSetupInfoMsiData();
                    if (currentValidationResult.Count > 0)
                    {
                        Tornetec.SetupGen.Logging.Logger.Instance.LogErrorMessage("Validation errors in <{0}>", productEntry.Value.DvdProductPath);
                        productValidationErrors.AddRange(currentValidationResult);
                    }
                }

                if (productValidationErrors.Count > 0)
                {
                    Tornetec.SetupGen.Logging.Logger.Instance.LogErrorMessage("Validation errors occurred:");
                    foreach (string s in productValidationErrors)
                    {
                        Tornetec.SetupGen.Logging.Logger.Instance.LogErrorMessage("Validation error: {0}", s);
                    }

                    // The count rises once for the whole batch, however many messages there were.
                    Helper.Errors.DsErrorState.IncrementErrorCount();
                }

                // The shared count is checked, not just this method's findings, so an error
                // counted earlier anywhere in the process also makes this return false.
                if (Helper.Errors.DsErrorState.ErrorCount > 0)
                {
                    result = false;
                }
                else
                {
                    Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage("Validation succeeded");
                }
            }
            else
            {
                Tornetec.SetupGen.Logging.Logger.Instance.LogErrorMessage("DVD Root not found: <{0}>. torneTec Setup aborts.", DsBasicInformation.InitialDvdRoot);
                Helper.Errors.DsErrorState.IncrementErrorCount();
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Gets the MS base logging dir on hdd after its removed from dvd
        /// <c>%COMMON_APPDATA%\torneTec\DvdId\torneTecMasterSetup</c>
        /// </summary>
        /// <returns>MS Base Logging dir, or <c>string.Empty</c> if the path cant be retreived</returns>
        public string GetFinalMsLoggingDir()
        {
            string retVal = string.Empty;

            // Path.Combine skips empty parts, so an empty DvdId would yield a path without the DVD
            // folder; the method warns and returns an empty string instead.
            if( string.IsNullOrEmpty( this.DsReleaseDvd.DsReleaseDvDConfig.DvdId))
            {
                Tornetec.SetupGen.Logging.Logger.Instance.LogWarningMessage("Could not get final logging dir. Reason: " +
                    "this.DsReleaseDvd.DsReleaseDvDConfig.DvdId is empty");

                return string.Empty;
            }

            try
            {
                // The result looks like
                // CommonApplicationData\torneTec\<DvdId>\torneTecMasterSetup. Any failure building
                // it is logged as a warning and returns string.Empty.
                retVal = Path.Combine( System.Environment.GetFolderPath(
                    System.Environment.SpecialFolder.CommonApplicationData), "torneTec", this.DsReleaseDvd.DsReleaseDvDConfig.DvdId, "torneTecMasterSetup");
            }
            catch(System.Exception ex )
            {
                Tornetec.SetupGen.Logging.Logger.Instance.LogWarningMessage(ex.Message??"");
                retVal = string.Empty;
            }

            return retVal;
        }
    }
}
