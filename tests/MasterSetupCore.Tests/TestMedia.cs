/*
 * Writes every file the session tests load, under the given dir: folders, SetupInfo.xml, an MSI
 * built by MsiPackageBuilder, a signed DVDInfo.xml and targetsystem.xml. The codes in DVDInfo.xml
 * and SetupInfo.xml always use MainProductCode, while only the MSI takes msiMainProductCode, so a
 * caller can build a medium whose package disagrees with its description. Sign runs once
 * DVDInfo.xml is complete, because any later change to it breaks the signature.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Helpers.Tests;
using MasterSetupHelper.Tests;

namespace MasterSetupCore.Tests
{
    /// <summary>
    /// Test media builder: writes a release medium as 003 loads it into &lt;dir&gt;/medium (DVDInfo.xml signed
    /// with the test key pair, Products\Common, Products\ProductA with SetupInfo.xml, an MSI made by msibuild
    /// and Bootstrapper\Bootstrapper.exe) and &lt;dir&gt;/targetsystem.xml, target system facts with the program
    /// folders under &lt;dir&gt;/programs (this host has no Windows program folders).
    /// Outside the tests: csharp -r:MasterSetupCore.Tests.dll -e 'MasterSetupCore.Tests.TestMedia.Build("/tmp/ms");'
    /// </summary>
    public static class TestMedia
    {
        /// <summary>
        /// Ties SetupInfo.xml, the MSI and DVDInfo.xml together; tests look the product up by it.
        /// </summary>
        public const string MainProductCode = "{7D3B1E52-9C04-4F6A-B8E1-2A5C4D6E7F80}";
        /// <summary>
        /// The MSI's own ProductCode, which the session is expected to report as MsiProductCode.
        /// </summary>
        public const string ProductCode = "{7D3B1E52-9C04-4F6A-B8E1-2A5C4D6E7F90}";
        /// <summary>
        /// Written as DVDARPName; the tests use it as the release name stored in the registry.
        /// </summary>
        public const string DvdArpName = "torneTec Test Release 2024-A";

        /// <summary>Builds the medium; returns its root folder.</summary>
        public static string Build(string dir, string msiMainProductCode = MainProductCode)
        {
            string medium = Path.Combine(dir, "medium");
            string product = Path.Combine(medium, "Products", "ProductA");
            Directory.CreateDirectory(Path.Combine(medium, "Products", "Common"));
            Directory.CreateDirectory(Path.Combine(product, "Bootstrapper"));
            // Only the file's path is needed; its content is arbitrary text.
            File.WriteAllText(Path.Combine(product, "Bootstrapper", "Bootstrapper.exe"), "stands for the Bootstrapper program");

            // DefaultTargetBaseDir uses a [ProgramFilesFolder] placeholder that the session
            // resolves through targetsystem.xml; SupportedOs names Unix, as does OsName there.
            File.WriteAllText(Path.Combine(product, "SetupInfo.xml"),
                "<SetupInfo MainProductCode=\"" + MainProductCode + "\" MsiPlatform=\"x86\" DisplayName=\"Product A\" DefaultTargetBaseDir=\"[ProgramFilesFolder]torneTec\"" +
                " DefaultTargetDir=\"ProductA\" CreationTimestamp=\"2024-05-01T12:00:00\" SetupKind=\"BOOTSTRAPPER\"><SupportedOs><OSName name=\"Unix\" SP=\"0\" /></SupportedOs></SetupInfo>");

            // Only the Property and CT_BS_Info tables are given; MAINPRODUCTCODE comes from the
            // parameter, and Build writes the package straight into the product folder instead of
            // the builder's temp folder.
            new MsiPackageBuilder()
                .Properties("MAINPRODUCTCODE", msiMainProductCode, "ProductCode", ProductCode, "UpgradeCode", "{7D3B1E52-9C04-4F6A-B8E1-2A5C4D6E7FA0}",
                    "ProductVersion", "1.2.0", "CreationTimestamp", "2024-05-01T12:00:00", "ProductName", "Product A", "Manufacturer", "torneTec")
                .PropertyValueTable("CT_BS_Info", "Transformations", "0", "MsiInstallSequence", "1", "DisplayVersion", "1.2")
                .Build(Path.Combine(product, "ProductA.msi"));

            string dvdInfo = Path.Combine(medium, "DVDInfo.xml");
            // One MSI setup in folder ProductA and one product set SetA with feature FULL; every
            // code field uses MainProductCode whatever the parameter was.
            File.WriteAllText(dvdInfo,
                "<DsReleaseDvdConfig xmlns=\"http://torneTec.SetupGen.MasterSetup.Entities\"><Compatibility>1</Compatibility><DvdId>TestRelease</DvdId>" +
                "<DVDVersion>2024.1</DVDVersion><DvdReleaseName>Test Release 2024-A</DvdReleaseName><DVDUIName>Test Release</DVDUIName>" +
                "<DVDARPName>" + DvdArpName + "</DVDARPName><TitleSelectionPage>Products</TitleSelectionPage><ItemNameSingular>product</ItemNameSingular>" +
                "<ItemNamePlural>products</ItemNamePlural><MaxPathLength>260</MaxPathLength>" +
                "<MsiSetups><DsMsiSetup><DvdFolder>ProductA</DvdFolder><MainProductCodeS>" + MainProductCode + "</MainProductCodeS></DsMsiSetup></MsiSetups>" +
                "<DsSelection><DsProductSetDefinitions><DsProductSet><UniqueProductSetName>SetA</UniqueProductSetName><UiName>Product A</UiName>" +
                "<DsProductFeatures><DsProductFeature><FeaturePath>FULL</FeaturePath><DiskCostTargetMb>10</DiskCostTargetMb><MainProductCode>" + MainProductCode +
                "</MainProductCode></DsProductFeature></DsProductFeatures></DsProductSet></DsProductSetDefinitions></DsSelection></DsReleaseDvdConfig>");
            // Signing comes last so the signature covers exactly this content; Load's editDvdInfo
            // edits after it to provoke a signature error.
            Sign(dvdInfo);

            string programs = Path.Combine(dir, "programs");
            // Paths are built with Path.Combine so they follow this host's separators;
            // DefaultTargetPartition is the root of dir.
            File.WriteAllText(Path.Combine(dir, "targetsystem.xml"),
                "<DsTargetSystemInformations xmlns=\"http://torneTec.SetupGen.MasterSetup.Entities\">" +
                "<CommonProgramFilesFolderPathX64>" + Path.Combine(programs, "Program Files", "Common Files") + "</CommonProgramFilesFolderPathX64>" +
                "<CommonProgramFilesFolderPathX86>" + Path.Combine(programs, "Program Files (x86)", "Common Files") + "</CommonProgramFilesFolderPathX86>" +
                "<DefaultTargetPartition>" + Path.GetPathRoot(dir) + "</DefaultTargetPartition><OsBitSize>64</OsBitSize><OsName>Unix</OsName>" +
                "<ProgramFilesFolderPath64>" + Path.Combine(programs, "Program Files") + "</ProgramFilesFolderPath64>" +
                "<ProgramFilesFolderPathX86>" + Path.Combine(programs, "Program Files (x86)") + "</ProgramFilesFolderPathX86></DsTargetSystemInformations>");
            return medium;
        }

        /// <summary>Signs the file with the test key pair (enveloped XML signature) and writes it as UTF-8.</summary>
        public static void Sign(string file)
        {
            // Loads the file, adds the signature in place through TestSigning, then overwrites the
            // file through an XmlWriter whose UTF8Encoding(true) emits a byte order mark.
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            TestSigning.Sign(doc);
            using (XmlWriter writer = XmlWriter.Create(file, new XmlWriterSettings { Encoding = new UTF8Encoding(true) }))
            {
                doc.Save(writer);
            }
        }
    }
}
