/*
 * Installs, repairs and updates single MSI packages outside the bootstrapper's own transaction
 * (internal actions InstallMSIFile, RepairMSIFile, PrepareUpdateBsMsi), and reads the versions the
 * install decisions compare.
 */
using System;
using System.IO;
using torneTec.SetupGen.Bootstrapper.DataStores;
using torneTec.SetupGen.Bootstrapper.ExternalResources;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.MsiFileAccess;
using torneTec.SetupGen.Helpers.MsInstallerInterface;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    public class InternalMSIHelperException : Exception
    {
        public InternalMSIHelperException(string message) : base(message) { }
        public InternalMSIHelperException(string message, Exception inner) : base(message, inner) { }
    }

    public class InternalMSIHelper
    {
        /// <summary>
        /// ProductVersion of the Property table of an MSI file.
        /// </summary>
        public static string GetMsiProductVersionProperty(string msiPath)
        {
            using (var msiFile = new MsiFile(msiPath))
            {
                string version;
                if (!msiFile.MsiPropertyStore.Properties.TryGetValue("ProductVersion", out version))
                {
                    throw new InternalMSIHelperException("No ProductVersion in MSI file <" + msiPath + ">.");
                }
                return version;
            }
        }

        /// <summary>
        /// The version of an installed product, or null when it is not installed.
        /// </summary>
        public static string GetInstalledProductVersion(string productCode)
        {
            string version;
            uint res = MsInstallerComInterop.MsiGetProductInfo(productCode, MsInstallerComInterop.INSTALLPROPERTY_VERSIONSTRING, out version);
            return (0 == res && !string.IsNullOrEmpty(version)) ? version : null;
        }

        /// <summary>
        /// Installs one MSI package (a path relative to MsiSearchPath or absolute). The additional
        /// files are the files that package needs beside it (e.g. external cabinets) and must
        /// exist. An installed package of the same version is left alone unless a repair is
        /// forced; repairOnly repairs an installed package and installs nothing.
        /// </summary>
        public void InstallSingleMSIFile(string msiFile, string[] additionalFiles, string targetDir, bool forceRepairAfterUpdate, bool repairOnly, string commandLine)
        {
            string msiPath = ResolveMediaPath(msiFile);
            if (!File.Exists(msiPath))
            {
                throw new InternalMSIHelperException("MSI file not found: <" + msiPath + ">.");
            }
            foreach (string additionalFile in additionalFiles ?? new string[0])
            {
                if (!string.IsNullOrEmpty(additionalFile) && !File.Exists(Path.Combine(Path.GetDirectoryName(msiPath), Path.GetFileName(additionalFile))))
                {
                    throw new InternalMSIHelperException("Additional file of <" + msiPath + "> not found: <" + additionalFile + ">.");
                }
            }

            string productCode = MSIHelper.GetMsiProductCodeProperty(msiPath);
            MsiVersion mediaVersion = new MsiVersion(GetMsiProductVersionProperty(msiPath));
            string installedVersionString = GetInstalledProductVersion(productCode);
            MsiVersion installedVersion = installedVersionString == null ? null : new MsiVersion(installedVersionString);
            Logger.Instance.LogInfoMessage("MSI file <{0}>: product {1}, version {2}, installed version {3}.", msiPath, productCode, mediaVersion, installedVersionString ?? "none");

            string properties = "ALLUSERS=1";
            if (!string.IsNullOrEmpty(targetDir))
            {
                properties += " TARGETDIR=\"" + targetDir + "\"";
            }
            if (!string.IsNullOrEmpty(commandLine))
            {
                properties += " " + commandLine;
            }

            bool repair = forceRepairAfterUpdate;
            if (repairOnly)
            {
                if (installedVersion == null)
                {
                    throw new InternalMSIHelperException("Product " + productCode + " of <" + msiPath + "> is not installed, nothing to repair.");
                }
            }
            else if (installedVersion == null || installedVersion.CompareTo(mediaVersion) != 0)
            {
                // A new install, or an update of an installed older version in place.
                string installProperties = installedVersion == null ? properties : properties + " REINSTALL=ALL REINSTALLMODE=vomus";
                CheckResult(MsInstallerComInterop.MsiInstallProduct(msiPath, installProperties), "MsiInstallProduct", msiPath);
            }
            else
            {
                Logger.Instance.LogInfoMessage("Product {0} is installed in version {1} already.", productCode, installedVersionString);
            }

            if (repair || repairOnly)
            {
                CheckResult(MsInstallerComInterop.MsiConfigureProductEx(productCode, MsInstallerComInterop.InstallLevel.Default, MsInstallerComInterop.MsiInstallState.Default,
                                                                         properties + " REINSTALL=ALL REINSTALLMODE=emusv"), "MsiConfigureProductEx (repair)", msiPath);
            }
        }

        /// <summary>
        /// RepairMSIFile arguments: -file (relative to MsiSearchPath or absolute), -targetdir, -bscmd.
        /// </summary>
        public void RepairMsiFile(string args)
        {
            CmdArgParser argParser = new CmdArgParser((args ?? string.Empty).Split(';'));
            if (null == argParser["file"] || null == argParser["file"][0])
            {
                throw new InternalMSIHelperException("No file parameter supplied.");
            }
            string targetDir = null == argParser["targetdir"] ? string.Empty : argParser["targetdir"][0];
            string commandLine = null == argParser["bscmd"] ? string.Empty : argParser["bscmd"][0];
            InstallSingleMSIFile(argParser["file"][0], new string[5], targetDir, true, true, commandLine);
        }

        /// <summary>
        /// Updates the installed instance of the bootstrapper MSI on the media when the media holds
        /// another version. Returns 0 when the update was installed (the run has then nothing left
        /// to do), 1 when the product is not installed or already in this version.
        /// </summary>
        public int PrepareUpdateBsMsi(string bsMsiPath, string targetDir)
        {
            string packageProductCode = MSIHelper.GetMsiProductCodeProperty(bsMsiPath);
            string productCode = DataStores.Helpers.GetInstanceTransformedProductCode(packageProductCode);
            string installedVersion = GetInstalledProductVersion(productCode);
            string mediaVersion = GetMsiProductVersionProperty(bsMsiPath);
            Logger.Instance.LogInfoMessage("Bootstrapper MSI <{0}>: product {1}, version {2}, installed version {3}.", bsMsiPath, productCode, mediaVersion, installedVersion ?? "none");
            if (installedVersion == null || new MsiVersion(installedVersion).CompareTo(new MsiVersion(mediaVersion)) == 0)
            {
                return 1;
            }
            string properties = "ALLUSERS=1 REINSTALL=ALL REINSTALLMODE=vomus";
            if (!productCode.Equals(packageProductCode, StringComparison.OrdinalIgnoreCase))
            {
                properties += " MSIINSTANCEGUID=" + productCode;
            }
            if (!string.IsNullOrEmpty(targetDir))
            {
                properties += " TARGETDIR=\"" + targetDir + "\"";
            }
            CheckResult(MsInstallerComInterop.MsiInstallProduct(bsMsiPath, properties), "MsiInstallProduct (update)", bsMsiPath);
            return 0;
        }

        private static string ResolveMediaPath(string file)
        {
            if (Path.IsPathRooted(file))
            {
                return file;
            }
            return Path.Combine(Globals.Properties.GetProperty("MsiSearchPath") ?? string.Empty, file);
        }

        private static void CheckResult(uint msiResult, string call, string msiPath)
        {
            Logger.Instance.LogTraceMessage("{0} <{1}> result: {2}", call, msiPath, msiResult);
            // 0x669/0xBC2: success, a restart is needed.
            if (0x669 == msiResult || 0xBC2 == msiResult)
            {
                Globals.Properties.AddProperty("_BsMsiRebootNeeded", "1");
            }
            else if (0 != msiResult)
            {
                throw new InternalMSIHelperException(call + " failed for <" + msiPath + ">: " + msiResult + " " + Msi.MsiErrorMessage(msiResult));
            }
        }
    }
}
