/*
 * Holds the data for one product setup: its SetupInfo, its MSI packages, paths derived from
 * DsBasicInformation.InitialDvdRoot and ProductSubFolderDvd, and the flags that steer
 * installation. FindProductMsiFilesOnDvd adds a DsMsiFile for each package in the folder and
 * checks for the bootstrapper. InitProductDvd then reads each package's tables through MsiData and
 * sorts the packages. After that, FirstMsiFile supplies the product-level version, codes and
 * switches. The GenerateBootStrapperArgumentLine methods set ProductDvdBsFullName and
 * ProductDvdBootStrapperArgs together, and clear both when they fail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using torneTec.SetupGen.MasterSetup.DataAccess;
using torneTec.SetupGen.MasterSetup.Core.Validation;
using torneTec.SetupGen.MasterSetup.Helper.Errors;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.MasterSetup.Core.Entities
{
    [DataContract(Namespace = "http://torneTec.SetupGen.MasterSetup.Entities")]
    public class DsSetupBase : DsEntityBase
    {
        [DataMember]
        public DsSetupInfo SetupInfoXml { get; set; }
        [DataMember]
        public List<DsMsiFile> DsMsiFilesProduct { get; set; }
        /// <summary>
        /// Prefers the package with SequenceNo 1 and otherwise takes index 0. After SortMsiList
        /// that is the lowest sequence; before it, for example, an unsorted list with sequences 3
        /// and 2 returns the 3.
        /// </summary>
        public DsMsiFile FirstMsiFile
        {
            get
            {
                if (DsMsiFilesProduct == null)
                {
                    return null;
                }
                if (DsMsiFilesProduct.Count < 1)
                {
                    return null;
                }
                foreach (DsMsiFile msiFile in DsMsiFilesProduct)
                {
                    if (msiFile.SequenceNo.Equals(1))
                    {
                        return msiFile;
                    }
                }
                return DsMsiFilesProduct[0];
            }
        }

        [DataMember]
        public string ProductSubFolderDvd { get; set; }

        /// <summary>
        /// Example: InitialDvdRoot D:\ and ProductSubFolderDvd App give D:\Products\App.
        /// DirectoryInfo.FullName resolves a relative root against the current directory.
        /// </summary>
        public string DvdProductPath => new DirectoryInfo(Path.Combine(DsBasicInformation.InitialDvdRoot, "Products", ProductSubFolderDvd)).FullName;

        /// <summary>
        /// The shared Common folder under Products; the argument builders pass it as --searchPath.
        /// </summary>
        public string DvdProductSearchPathCommon => new DirectoryInfo(Path.Combine(DsBasicInformation.InitialDvdRoot, "Products", "Common")).FullName;

        public string SetupInfoXmlFileName => new FileInfo(Path.Combine(DvdProductPath, "SetupInfo.xml")).FullName;

        [DataMember]
        public string ProductDvdBsFullName { get; set; }

        /// <summary>
        /// Filled only by the GenerateBootStrapperArgumentLine methods, and emptied by them on
        /// failure.
        /// </summary>
        public string ProductDvdBootStrapperArgs { get; set; }

        [DataMember]
        public string ProductUnattendedFile { get; set; }

        [DataMember]
        public bool AllowModify { get; set; }

        [DataMember]
        public bool AllowRepair { get; set; }

        [DataMember]
        public bool OsWarn { get; set; }

        /// <summary>
        /// The constructor starts this as true; only SetPreconditionFlags in DsProduct recomputes
        /// it.
        /// </summary>
        public bool IsOsCompatible { get; set; }

        [DataMember]
        public bool Is8Dot3NamingRequired { get; set; }

        public bool IsDifferentCreationTimestampInstalled { get; set; }

        public bool IsInactiveInstallation { get; set; }
        
        public bool IsOnMediaDvd { get; set; }

        public bool UseUnchangedInstallPath { get; set; }

        /// <summary>
        /// Only the install prefix adds --install; uninstall, repair and modify append just the
        /// reboot switch.
        /// </summary>
        public const string BsUnattendedInstallCmdPrefix = "--install --ignorependingreboot";

        public const string BsUnattendedUninstallCmdPrefix = "--ignorependingreboot";

        public const string BsUnattendedRepairCmdPrefix = "--ignorependingreboot";

        public const string BsUnattendedModifyCmdPrefix = "--ignorependingreboot";

        /// <summary>
        /// A path relative to the product folder; DvdProductPath is combined with it to locate the
        /// bootstrapper.
        /// </summary>
        public const string BsExtension = "BootStrapper\\BootStrapper.exe";

        /// <summary>
        /// These product-level values come from FirstMsiFile, with fixed fallbacks when the list is
        /// empty.
        /// </summary>
        public string MsiProductVersion => (FirstMsiFile != null) ? FirstMsiFile.ProductVersionOfMsiFileDb : String.Empty;
        public Guid MsiProductCode => (FirstMsiFile != null) ? FirstMsiFile.ProductCodeOfMsiFileDb : Guid.Empty;
        public bool CpForceTargetDir => (FirstMsiFile != null) && (FirstMsiFile.CpForceTargetDir == 1);

        public bool IsMultiinstance
        {
            get
            {
                // With no first package the null-conditional yields null, which does not equal 1,
                // so the result is false.
                if (1 == FirstMsiFile?.Transformations)
                {
                    return true;
                }
                return false;
            }
        }

        public string DisplayVersion => (FirstMsiFile != null) ? FirstMsiFile.DisplayVersionOfMsiFileDb : "0";

        /// <summary>
        /// IsOnMediaDvd starts true and is cleared only by FindProductMsiFilesOnDvd when the
        /// expected files are missing.
        /// </summary>
        public DsSetupBase()
        {
            this.OsWarn = false;
            this.IsOsCompatible = true;

            this.AllowRepair = true;
            this.AllowModify = true;

            ProductUnattendedFile = String.Empty;
            ProductDvdBootStrapperArgs = String.Empty;
            ProductDvdBsFullName = String.Empty;
            ProductSubFolderDvd = String.Empty;

            this.Is8Dot3NamingRequired = true;
            this.IsInactiveInstallation = false;
            this.IsDifferentCreationTimestampInstalled = false;
            this.IsOnMediaDvd = true;
            this.UseUnchangedInstallPath = false;

            this.DsMsiFilesProduct = new List<DsMsiFile>();
        }

        /// <summary>
        /// Returns false only when something inside throws, such as a missing directory or a
        /// missing bootstrapper for an MSI product. The error is logged and DsErrorState is
        /// incremented.
        /// </summary>
        public bool FindProductMsiFilesOnDvd(string searchPath)
        {
            bool ret = true;
            try
            {
                string[] msiFiles = null;
                // Only the folder itself is searched, not its subfolders.
                msiFiles = Directory.GetFiles(searchPath, "*.msi", SearchOption.TopDirectoryOnly);

                foreach (string file in msiFiles)
                {
                    // A pattern with a three-letter extension can also match longer extensions
                    // such as .msix, so the exact suffix is checked again.
                    if (file.EndsWith(".msi", StringComparison.OrdinalIgnoreCase))
                    {
                        this.DsMsiFilesProduct.Add(new DsMsiFile(file));
                    }
                }

                // A NOMSI setup needs only the bootstrapper; without it the product is marked as
                // not on the media, not treated as an error.
                if (this.SetupInfoXml.SetupKind == SetupKindEnum.NOMSI)
                {
                    if (!File.Exists(searchPath.TrimEnd('\\') + "\\Bootstrapper\\Bootstrapper.exe"))
                    {
                        Logger.Instance.LogTraceMessage("No Bootstrapper.exe found in " + searchPath);
                        this.IsOnMediaDvd = false;
                    }
                }
                else
                {
                    // With no MSI files the product is simply marked as not on the media. With MSI
                    // files, a missing bootstrapper throws and the method returns false.
                    if (!this.DsMsiFilesProduct.Any())
                    {
                        Logger.Instance.LogTraceMessage("No msi file found in " + searchPath);
                        this.IsOnMediaDvd = false;
                    }
                    else
                    {
                        string bootStrapperExe = searchPath.TrimEnd('\\') + "\\Bootstrapper\\Bootstrapper.exe";
                        if (!File.Exists(bootStrapperExe))
                        {
                            throw new FileNotFoundException("Could not find <" + bootStrapperExe + ">");
                        }
                    }
                }
                Logger.Instance.LogTraceMessage(string.Format("this.IsOnMediaDvd: {0}", this.IsOnMediaDvd));
            }
            catch (Exception ex)
            {
                Logger.Instance.LogErrorMessage("Initialization error: {0}", ex.Message);
                DsErrorState.IncrementErrorCount();
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// The tables must be read before sorting, because SequenceNo comes from CT_BS_Info and is
        /// 0 for every package until then. This replaces the dictionary each constructor created.
        /// </summary>
        public void InitProductDvd()
        {
            foreach (DsMsiFile msiFile in this.DsMsiFilesProduct)
            {
                msiFile.CT_BS_Info_TableContent = MsiData.ReadAll_CT_BS_Info_FromMsiFile(msiFile.MsiFileName);
                msiFile.PropertyTableContent = MsiData.ReadAllPropertiesFromMsiFile(msiFile.MsiFileName);
                msiFile.CT_Custom_Properties_Content = MsiData.ReadAll_CT_Custom_Properties_FromMsiFile(msiFile.MsiFileName);
            }
            SortMsiList();
        }

        /// <summary>
        /// Returns CommonApplicationData\torneTec\&lt;GUID in upper case&gt;\torneTecInstaller, or
        /// an empty string if the path cannot be built.
        /// </summary>
        public string GetBsLoggingDir(Guid guid)
        {
            string bsLogDir = String.Empty;
            try
            {
                string commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // Guid.ToString() gives the hyphenated form without braces, which is upper-cased
                // here.
                string guidString = guid.ToString().ToUpper();
                bsLogDir = Path.Combine(commonAppData, "torneTec", guidString, "torneTecInstaller");
            }
            catch (Exception ex)
            {
                Logger.Instance.LogErrorMessage("Could not get BS Logging directory! Reason: {0}", ex.Message);
                bsLogDir = String.Empty;
            }
            return bsLogDir;
        }

        // ---------helper-----------------------------------------------------------------

        public void SortMsiList()
        {
            // Uses DsMsiFile.CompareTo, so the order is ascending by SequenceNo. List.Sort is not
            // stable, so packages with equal numbers may change order.
            this.DsMsiFilesProduct.Sort();
        }

        /// <summary>
        /// Collects messages instead of throwing; an empty list means SetupInfo, every package and
        /// every MAINPRODUCTCODE comparison passed.
        /// </summary>
        public List<string> ValidateSetupInfoMsiData()
        {
            List<string> err = new List<string>();
            List<string> errors;

            if (!this.SetupInfoXml.Validate(out errors))
            {
                foreach (string e in errors)
                {
                    err.Add("Validation error in <" + SetupInfoXmlFileName + ">: " + e);
                }
            }
            errors.Clear();

            foreach (DsMsiFile file in DsMsiFilesProduct)
            {
                if (!file.Validate(out errors))
                {
                    foreach (string e in errors)
                    {
                        err.Add("Validation error in <" + file.MsiFileName + ">: " + e);
                    }
                }
                errors.Clear();

                // A package without MAINPRODUCTCODE reads as Guid.Empty, so it matches only when
                // SetupInfo's MainProductCode is also empty.
                if (!file.MainProductCodeOfMsiFileDb.Equals(SetupInfoXml.MainProductCode))
                {
                    string errors1 = string.Format(
                        "The MainProductcode of the msi file <{0}>: {1} does not match to the SetupInfo.xml Data: {2}",
                        file.MsiFileName, file.MainProductCodeOfMsiFileDb, SetupInfoXml.MainProductCode);
                    err.Add(errors1);
                }
            }
            return err;
        }

        /// <summary>
        /// Example result: --install --ignorependingreboot --load "U" --msisearchPath="P"
        /// --searchPath="C" --logfolder "L". --load and --logfolder take a space, while the two
        /// search paths use =.
        /// </summary>
        public void GenerateBootStrapperArgumentLineInstall(string addLogFolder = "")
        {
            ProductDvdBootStrapperArgs = string.Empty;
            // The DVD bootstrapper path is always used here, replacing any path an earlier
            // uninstall, modify or repair parse left behind.
            ProductDvdBsFullName = Path.Combine(DvdProductPath, BsExtension);

            StringBuilder sb = new StringBuilder();
            sb.Append(BsUnattendedInstallCmdPrefix);
            sb.Append(" ");
            sb.AppendFormat("--load \"{0}\"", ProductUnattendedFile);
            sb.Append(" ");
            sb.AppendFormat("--msisearchPath=\"{0}\"", DvdProductPath);
            sb.Append(" ");
            sb.AppendFormat("--searchPath=\"{0}\"", DvdProductSearchPathCommon);

            // An empty addLogFolder, the default, leaves out the --logfolder switch entirely.
            if (!String.IsNullOrEmpty(addLogFolder))
            {
                sb.Append(" ");
                sb.AppendFormat("--logfolder \"{0}\"", addLogFolder);
            }

            ProductDvdBootStrapperArgs = sb.ToString();
            Logger.Instance.LogTraceMessage("BootStrapper Args: {0}", this.ProductDvdBootStrapperArgs);
        }

        /// <summary>
        /// Splits an uninstall command line into the bootstrapper path and its arguments, then
        /// appends the reboot switch and an optional log folder. A blank string or one without
        /// Bootstrapper.exe clears both outputs and throws.
        /// </summary>
        public void GenerateBootStrapperArgumentLineUninstall(string arpUninstallstring, string addLogFolder = "")
        {
            string cmdLineArgs = String.Empty;
            const string bootStrapperExe = "Bootstrapper.exe";

            if (String.IsNullOrWhiteSpace(arpUninstallstring))
            {
                string error = "Uninstall string is null or empty! Setup: " + SetupInfoXml.MainProductCode.ToString("B").ToUpper();
                ProductDvdBsFullName = String.Empty;
                ProductDvdBootStrapperArgs = String.Empty;
                throw new Exception(error);
            }

            // Only leading space is trimmed here; the quotes around a quoted path are removed
            // when the string is split below.
            arpUninstallstring = arpUninstallstring.TrimStart();

            // IndexOf returns the first match, ignoring case; the path keeps the casing found in
            // the uninstall string.
            int indexBs = arpUninstallstring.IndexOf("Bootstrapper.exe", StringComparison.OrdinalIgnoreCase);
            if (indexBs < 0)
            {
                string error = "Could not find BootStrapper.exe in uninstall string: " + arpUninstallstring + " of Setup: " + SetupInfoXml.MainProductCode.ToString("B").ToUpper();
                ProductDvdBsFullName = String.Empty;
                ProductDvdBootStrapperArgs = String.Empty;
                throw new Exception(error);
            }

            try
            {
                // Example: "C:\X\Bootstrapper.exe" --uninstall gives indexBs 6, and 6 + 16 = 22.
                // The first 22 characters, with the leading quote removed, give
                // C:\X\Bootstrapper.exe, and the rest is " --uninstall.
                ProductDvdBsFullName = arpUninstallstring.Substring(0, indexBs + bootStrapperExe.Length).TrimStart('"');
                cmdLineArgs = arpUninstallstring.Substring(indexBs + bootStrapperExe.Length);
                // The closing quote is dropped only when the string opened with one, so in the
                // example the arguments become --uninstall and then --uninstall
                // --ignorependingreboot.
                if (arpUninstallstring.StartsWith("\"") && cmdLineArgs.StartsWith("\"")) cmdLineArgs = cmdLineArgs.Substring(1);
                cmdLineArgs = cmdLineArgs.Trim();

                StringBuilder sb = new StringBuilder();
                sb.Append(cmdLineArgs);

                sb.Append(" ");
                sb.Append(BsUnattendedUninstallCmdPrefix);

                if (!String.IsNullOrEmpty(addLogFolder))
                {
                    sb.Append(" ");
                    sb.AppendFormat("--logfolder \"{0}\"", addLogFolder);
                }

                ProductDvdBootStrapperArgs = sb.ToString();
                Logger.Instance.LogTraceMessage("BootStrapper Args: {0}", this.ProductDvdBootStrapperArgs);
            }
            catch (Exception)
            {
                // Both outputs are cleared so callers never see a path without matching arguments,
                // and throw; rethrows with the original stack trace.
                ProductDvdBsFullName = String.Empty;
                ProductDvdBootStrapperArgs = String.Empty;
                throw;
            }
        }

        /// <summary>
        /// Only the executable path is taken from the uninstall string; its arguments are discarded
        /// and rebuilt around --modify.
        /// </summary>
        public void GenerateBootStrapperArgumentLineModify(string arpUninstallstring, Guid instanceGuid, string addLogFolder = "")
        {
            string cmdLineArgs = String.Empty;
            const string bootStrapperExe = "Bootstrapper.exe";

            if (String.IsNullOrWhiteSpace(arpUninstallstring))
            {
                string error = "Uninstall string is null or empty! Setup: " + SetupInfoXml.MainProductCode.ToString("B").ToUpper();
                ProductDvdBsFullName = String.Empty;
                ProductDvdBootStrapperArgs = String.Empty;
                throw new Exception(error);
            }

            arpUninstallstring = arpUninstallstring.TrimStart();

            int indexBs = arpUninstallstring.IndexOf("Bootstrapper.exe", StringComparison.OrdinalIgnoreCase);
            if (indexBs < 0)
            {
                string error = "Could not find BootStrapper.exe in uninstall string: " + arpUninstallstring + " of Setup: " + SetupInfoXml.MainProductCode.ToString("B").ToUpper();
                ProductDvdBsFullName = String.Empty;
                ProductDvdBootStrapperArgs = String.Empty;
                throw new Exception(error);
            }

            try
            {
                ProductDvdBsFullName = arpUninstallstring.Substring(0, indexBs +
                                                                       bootStrapperExe.Length).TrimStart('"');
                // ToString("B") gives the GUID in braces, upper-cased and quoted, e.g. --modify
                // "{...}".
                cmdLineArgs = "--modify \"" + instanceGuid.ToString("B").ToUpper() + "\"";

                StringBuilder sb = new StringBuilder();
                sb.Append(cmdLineArgs);

                sb.Append(" ");
                sb.Append(BsUnattendedModifyCmdPrefix);

                sb.Append(" ");
                // Modify passes the unattended file and both search paths like install, but with
                // the reboot-only prefix instead of --install.
                sb.AppendFormat("--load \"{0}\"", ProductUnattendedFile);
                sb.Append(" ");
                sb.AppendFormat("--msisearchPath=\"{0}\"", DvdProductPath);
                sb.Append(" ");
                sb.AppendFormat("--searchPath=\"{0}\"", DvdProductSearchPathCommon);

                if (!String.IsNullOrEmpty(addLogFolder))
                {
                    sb.Append(" ");
                    sb.AppendFormat("--logfolder \"{0}\"", addLogFolder);
                }

                ProductDvdBootStrapperArgs = sb.ToString();
                Logger.Instance.LogTraceMessage("BootStrapper Args: {0}", this.ProductDvdBootStrapperArgs);
            }
            catch (Exception)
            {
                ProductDvdBsFullName = String.Empty;
                ProductDvdBootStrapperArgs = String.Empty;
                throw;
            }
        }

        /// <summary>
        /// Like modify, except it uses --repair, omits --load and appends the reboot switch after
        /// the search paths.
        /// </summary>
        public void GenerateBootStrapperArgumentLineRepair(string arpUninstallstring, Guid instanceGuid, string addLogFolder = "")
        {
            string cmdLineArgs = String.Empty;
            const string bootStrapperExe = "Bootstrapper.exe";

            if (String.IsNullOrWhiteSpace(arpUninstallstring))
            {
                string error = "Uninstall string is null or empty! Setup: " + SetupInfoXml.MainProductCode.ToString("B").ToUpper();
                ProductDvdBsFullName = String.Empty;
                ProductDvdBootStrapperArgs = String.Empty;
                throw new Exception(error);
            }

            arpUninstallstring = arpUninstallstring.TrimStart();

            int indexBs = arpUninstallstring.IndexOf("Bootstrapper.exe", StringComparison.OrdinalIgnoreCase);
            if (indexBs < 0)
            {
                string error = "Could not find BootStrapper.exe in uninstall string: " + arpUninstallstring + " of Setup: " + SetupInfoXml.MainProductCode.ToString("B").ToUpper();
                ProductDvdBsFullName = String.Empty;
                ProductDvdBootStrapperArgs = String.Empty;
                throw new Exception(error);
            }

            try
            {
                ProductDvdBsFullName = arpUninstallstring.Substring(0, indexBs + bootStrapperExe.Length).TrimStart('"');
                cmdLineArgs = "--repair \"" + instanceGuid.ToString("B").ToUpper() + "\"";

                StringBuilder sb = new StringBuilder();
                sb.Append(cmdLineArgs);

                sb.Append(" ");
                sb.AppendFormat("--msisearchPath=\"{0}\"", DvdProductPath);

                sb.Append(" ");
                sb.AppendFormat("--searchPath=\"{0}\"", DvdProductSearchPathCommon);

                sb.Append(" ");
                sb.Append(BsUnattendedRepairCmdPrefix);

                if (!String.IsNullOrEmpty(addLogFolder))
                {
                    sb.Append(" ");
                    sb.AppendFormat("--logfolder \"{0}\"", addLogFolder);
                }

                ProductDvdBootStrapperArgs = sb.ToString();
                Logger.Instance.LogTraceMessage("BootStrapper Args: {0}", this.ProductDvdBootStrapperArgs);
            }
            catch (Exception)
            {
                ProductDvdBsFullName = String.Empty;
                ProductDvdBootStrapperArgs = String.Empty;
                throw;
            }
        }
    }
}
