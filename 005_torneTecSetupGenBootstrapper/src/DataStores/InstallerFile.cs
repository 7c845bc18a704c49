#region using directives

using System;
using System.Windows.Forms;
using torneTec.SetupGen.Bootstrapper.ErrorStates;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.FileAccessorCodeGeneration;
using torneTec.SetupGen.Helpers.MsFileAccess;
using torneTec.SetupGen.Helpers.MsiFileAccess;
using torneTec.SetupGen.Helpers.MsInstallerInterface;
using Tornetec.SetupGen.Logging;

#endregion using directives

namespace torneTec.SetupGen.Bootstrapper.DataStores
    {
    /// <summary>
    /// Stores the informations about an installer file (MSI).
    /// </summary>
    internal class InstallerFile : MsiFile, IDisposable
        {
        #region Fields (6)

        /// <summary>
        /// Specifies whether the object is disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Stores the internally used field <see cref="Actions" />.
        /// </summary>
        private ActionStore m_Actions;

        /// <summary>
        /// Stores the internally used field <see cref="CustomPropertyStore" />.
        /// </summary>
        /// <value>The custom property store.</value>
        private CustomPropertyStore m_CustomPropertyStore;

        /// <summary>
        /// Stores the internally used field <see cref="InfoStore" />.
        /// </summary>
        private InfoStore m_InfoStore;

        private string m_ProductCode;

        private string m_UpgradeCode;

        #endregion Fields

        #region Properties (6)

        /// <summary>
        /// Gets or sets the actions.
        /// </summary>
        /// <value>The actions.</value>
        public ActionStore Actions
            {
            get { return m_Actions; }
            private set { m_Actions = value; }
            }

        /// <summary>
        /// Gets or sets the custom property store.
        /// </summary>
        /// <value>The custom property store.</value>
        public CustomPropertyStore CustomPropertyStore
            {
            get { return m_CustomPropertyStore; }
            private set { m_CustomPropertyStore = value; }
            }

        /// <summary>
        /// Gets or sets the info store.
        /// </summary>
        public InfoStore InfoStore
            {
            get { return m_InfoStore; }
            private set { m_InfoStore = value; }
            }

        /// <summary>
        /// Holds the GUID of the MSI standard "ProductCode" property.
        /// </summary>
        /// <value>The product code.</value>
        public string ProductCode
            {
            get { return m_ProductCode; }
            internal set { m_ProductCode = value; }
            }

        /// <summary>
        /// Gets the creation time stamp.
        /// </summary>
        /// <value>The creation time stamp.</value>
        public string CreationTimeStamp
            {
            get
                {
                if (MsiPropertyStore.Properties.ContainsKey("CreationTimestamp"))
                    {
                    string cts = MsiPropertyStore.Properties["CreationTimestamp"];
                    if (!String.IsNullOrEmpty(cts))
                        {
                        return cts;
                        }
                    }

                return string.Empty;
                }
            }

        /// <summary>
        /// Holds the GUID of the MSI standard "UpgradeCode" property.
        /// </summary>
        /// <value>The upgrade code.</value>
        public string UpgradeCode
            {
            get { return m_UpgradeCode; }
            set { m_UpgradeCode = value; }
            }

        #endregion Properties

        #region Methods (6)

        /// <summary>
        /// Reads ProductCode from the package, requires its last digit to be '0', then swaps in the
        /// last digit of the bootstrapper's MAINPRODUCTCODE. Example: a code ending in '0' and a
        /// MAINPRODUCTCODE ending in '3' yield the same code ending in '3'.
        /// </summary>
        private string GetProductCode()
            {
            Logger.Instance.LogTraceMessage("GetProductCode");
            if (MsiPropertyStore.Properties.ContainsKey("ProductCode"))
                {
                string productCode = MsiPropertyStore.Properties["ProductCode"];

                char lastDigitMsi = InstanceGuids.GetLastDigit(productCode);
                if ('0' != lastDigitMsi)
                    {
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    Logger.Instance.LogErrorMessage("Invalid PRODUCTCODE im MSI file: {0}. Must end with '0'", productCode);
                    // Application.Exit only posts a shutdown to the message loop and returns, so
                    // the exception below stops the constructor.
                    Application.Exit();
                    throw new MsiAccessException("Invalid PRODUCTCODE in MSI file: \"" + productCode + "\". Must end with '0'.");
                    }


                // Defaults to '0' so that, without a usable MAINPRODUCTCODE, the code keeps the
                // '0' it was just required to end in.
                char lastDigit = '0';
                string bootStrapperMainProductCode = Globals.Properties.GetProperty("MAINPRODUCTCODE");
                // A null or empty MAINPRODUCTCODE from the global properties leaves the digit at
                // '0' rather than failing.
                if (bootStrapperMainProductCode != null && "" != bootStrapperMainProductCode)
                    {
                    lastDigit = InstanceGuids.GetLastDigit(bootStrapperMainProductCode);
                    }
                productCode = InstanceGuids.ReplaceLastDigit(productCode, lastDigit);

                return productCode;
                }

            // Reached only when the package has no ProductCode; the constructor checks this first,
            // so from there this path is not normally taken.
            throw new MsiAccessException("There is no property \"ProductCode\" in the MSI file: \"" + (MsiFileInfo != null ? MsiFileInfo.FullName : "unknown") + "\".");
            }

        /// <summary>
        /// Same rule as GetProductCode, applied to UpgradeCode: it must end in '0' in the package
        /// and takes the last digit of MAINPRODUCTCODE from the global properties.
        /// </summary>
        private string GetUpgradeCode()
            {
            Logger.Instance.LogTraceMessage("GetUpgradeCode");
            // Unlike ProductCode, the constructor does not check UpgradeCode up front, so a
            // package without it reaches the throw below after the stores are already built.
            if (MsiPropertyStore.Properties.ContainsKey("UpgradeCode"))
                {
                string upgradeCode = MsiPropertyStore.Properties["UpgradeCode"];

                char lastDigitMsi = InstanceGuids.GetLastDigit(upgradeCode);
                if ('0' != lastDigitMsi)
                    {
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    Logger.Instance.LogErrorMessage("Invalid UPGRADECODE im MSI file: {0}. Must end with '0'", upgradeCode);
                    // As in GetProductCode, execution continues after Exit, so the exception below
                    // rejects the code.
                    Application.Exit();
                    throw new MsiAccessException("Invalid UPGRADECODE in MSI file: \"" + upgradeCode + "\". Must end with '0'.");
                    }


                char lastDigit = '0';
                string bootStrapperMainProductCode = Globals.Properties.GetProperty("MAINPRODUCTCODE");
                if (bootStrapperMainProductCode != null && "" != bootStrapperMainProductCode)
                    {
                    lastDigit = InstanceGuids.GetLastDigit(bootStrapperMainProductCode);
                    }
                upgradeCode = InstanceGuids.ReplaceLastDigit(upgradeCode, lastDigit);

                return upgradeCode;
                }

            // Thrown out of the constructor, which then disposes the partly built object.
            throw new MsiAccessException("There is no property \"UpgradeCode\" in the MSI file: \"" + (MsiFileInfo != null ? MsiFileInfo.FullName : "unknown") + "\".");
            }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstallerFile" /> class.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        public InstallerFile(string fileName)
            : base(fileName)
            {
            try
                {
            // Both checks set the error level and log before throwing, so the launcher's exit
            // state reflects the failure even if the exception is caught higher up.
            if (!MsiPropertyStore.Properties.ContainsKey("ProductCode"))
                {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage("The mandatory property \"{0}\" is missing.", "ProductCode");
                throw new MsiAccessException("The mandatory property \"ProductCode\" is missing.");
                }

            // MAINPRODUCTCODE is checked in the package's own properties here, while
            // GetProductCode and GetUpgradeCode read it from Globals.Properties.
            if (!MsiPropertyStore.Properties.ContainsKey("MAINPRODUCTCODE"))
                {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage("The mandatory property \"{0}\" is missing.", "MAINPRODUCTCODE");
                throw new MsiAccessException("The mandatory property \"MAINPRODUCTCODE\" is missing.");
                }

            // All three stores read through the same MsInstallerConnector; on any failure they are
            // all reset to null so no half-loaded set remains visible.
            try
                {
                Actions = new ActionStore(MsInstallerConnector);
                InfoStore = new InfoStore(MsInstallerConnector);
                CustomPropertyStore = new CustomPropertyStore(MsInstallerConnector);
                }
            catch (NotImplementedException nie)
                {
                Actions = null;
                InfoStore = null;
                CustomPropertyStore = null;
                ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage(nie.Message);
                throw;
                }
            catch (Exception e)
                {
                Actions = null;
                InfoStore = null;
                CustomPropertyStore = null;
                ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage("Can't get the needed information from MSI file: \"{0}\", exception: \"{1}\".", fileName, e.Message);
                throw new MsiAccessException("Can't get the needed information from MSI file: \"" + fileName + "\".", e);
                }

            // Runs after the stores load, so a failing store aborts before any code validation is
            // done or its error is logged.
            ProductCode = GetProductCode();
            UpgradeCode = GetUpgradeCode();
                }
            catch
                {
                Dispose();
                throw;
                }
            }

        /// <summary>
        /// Prevents a default instance of the <see cref="InstallerFile" /> class from being created.
        /// </summary>
        private InstallerFile()
            {
            }

        /// <summary>
        /// Checks if the Dispose method was called.
        /// </summary>
        /// <exception cref="ObjectDisposedException">
        /// Will be thrown if the Dispose method was called.
        /// </exception>
        protected new void CheckDisposed()
            {
            // The base check runs first, so a disposed base object reports with its own exception
            // before this class's flag is consulted.
            base.CheckDisposed();

            if (disposed)
                {
                throw new ObjectDisposedException(GetType().FullName);
                }
            }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        public new void Dispose()
            {
            // Makes repeated Dispose calls a no-op.
            if (disposed)
                {
                return;
                }

            try
                {
                base.Dispose();
                }
            catch (Exception e)
                {
                Logger.Instance.LogErrorMessage("Error disposing MsiFile, exception: \"{0}\".", e.Message);
                throw;
                }
            finally
                {
                Actions = null;
                InfoStore = null;
                CustomPropertyStore = null;
                disposed = true;
                }
            }

        #endregion Methods
        }
    }
