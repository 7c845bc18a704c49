/*
 * Builds a product setup from its folder on the DVD and decides whether it suits the current OS.
 * The constructor checks the folder name, the product directory and its SetupInfo.xml, and loads
 * that file. It then scans the folder for MSI packages and the bootstrapper, and reads each
 * package's tables through InitProductDvd. Every failure increments DsErrorState before throwing.
 * SetPreconditionFlags is called separately and compares the SetupInfo OS list with
 * DsTargetSystemInformations.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.IO;
using torneTec.SetupGen.MasterSetup.Helper.Errors;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.MasterSetup.Core.Entities
{
    [DataContract(Namespace = "http://torneTec.SetupGen.MasterSetup.Entities")]
    public class DsProduct : DsSetupBase
    {
        private DsProduct()
        { }

        public DsProduct(string setupName)
        {
            if (String.IsNullOrWhiteSpace(setupName))
            {
                DsErrorState.IncrementErrorCount();
                throw new ArgumentException("Invalid or empty <DvdFolder> name in DVD configuration file!");
            }

            try
            {
                // This must be set first, because DvdProductPath, DvdProductSearchPathCommon and
                // SetupInfoXmlFileName are all computed from it.
                this.ProductSubFolderDvd = setupName;

                // Building these objects makes a malformed path throw here, where it is reported
                // as an invalid DVD configuration.
                DirectoryInfo di = new DirectoryInfo(this.DvdProductPath);
                DirectoryInfo diCommons = new DirectoryInfo(this.DvdProductSearchPathCommon);
                FileInfo setupInfoFile = new FileInfo(this.SetupInfoXmlFileName);
            }
            catch (Exception ex)
            {
                DsErrorState.IncrementErrorCount();
                throw new ArgumentException("Invalid DVD configuration file! Reason: " + ex.Message);
            }

            if (!Directory.Exists(this.DvdProductPath))
            {
                DsErrorState.IncrementErrorCount();
                throw new DirectoryNotFoundException("Setup source directory on DVD not found: <" + this.DvdProductPath + ">");
            }

            if (!File.Exists(this.SetupInfoXmlFileName))
            {
                DsErrorState.IncrementErrorCount();
                throw new FileNotFoundException("SetupInfo configuration file not found: <" + this.SetupInfoXmlFileName + ">");
            }

            // SetupInfoXml must be loaded before the scan, because FindProductMsiFilesOnDvd reads
            // its SetupKind.
            this.SetupInfoXml = new DsSetupInfo(this.SetupInfoXmlFileName);

            // The scan returns false only when it caught an exception. A folder lacking MSI files
            // or a bootstrapper can still return true, with IsOnMediaDvd set to false.
            if (!FindProductMsiFilesOnDvd(this.DvdProductPath))
            {
                DsErrorState.IncrementErrorCount();
                throw new FileNotFoundException("Initialization error for: <" + this.DvdProductPath + ">");
            }
            // For example, the product folder D:\Products\App gives
            // D:\Products\App\BootStrapper\BootStrapper.exe.
            this.ProductDvdBsFullName = Path.Combine(Path.GetFullPath(this.DvdProductPath), BsExtension);

            InitProductDvd();
        }

        /// <summary>
        /// Looks for a supported entry whose name matches the current OS. An exact service pack
        /// match returns with that entry's warning. A newer installed service pack than the listed one
        /// still counts as compatible but with a warning, and the loop keeps looking for an exact match.
        /// </summary>
        public void SetPreconditionFlags()
        {
            // Both flags are reset so that an OS with no matching entry ends up incompatible, and
            // a repeated call does not keep an earlier result.
            this.IsOsCompatible = false;
            this.OsWarn = false;

            // Only entries whose name equals the current OS name, ignoring case, are visited, in
            // file order.
            foreach (var curSupp in this.SetupInfoXml.DsSupportedOs.DsOsNames.Where(curSupp => DsTargetSystemInformations.Instance.OsName.Equals(curSupp.OsName, StringComparison.OrdinalIgnoreCase)))
            {
                // A non-numeric SP attribute makes Convert.ToUInt16 throw; an empty
                // string is read as 0.
                ushort suppServicePack = String.IsNullOrEmpty(curSupp.OsServicePack) ? (ushort)0 : Convert.ToUInt16(curSupp.OsServicePack);
                if (DsTargetSystemInformations.Instance.OsServicePackMajor == suppServicePack)
                {
                    this.IsOsCompatible = true;
                    this.OsWarn = curSupp.OsWarn;
                    return;
                }

                // Example: installed SP 2 with entries SP 1 then SP 2 first sets compatible with a
                // warning; the exact SP 2 entry then returns with its own warn value. Installed SP
                // 1 with only an SP 2 entry stays incompatible.
                if (DsTargetSystemInformations.Instance.OsServicePackMajor > suppServicePack)
                {
                    this.IsOsCompatible = true;
                    this.OsWarn = true; 
                }
            }
        }
    }
}
