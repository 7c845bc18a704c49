/*
 * Builds small MSI packages with MsiPackageBuilder and reads them back through MsiFile,
 * MsiFeatureStore, MSIHelper and MsInstallerConnector. Checked are: property values and the
 * special property list, and feature sizes summed from File rows via FeatureComponents. Feature
 * IDs are turned into Guids, and binary streams are read with a length check. Feature sizes are
 * also looked up by Guid with SQL, and custom tables are read by column. Errors come for missing
 * tables and for files that are no package.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.MsiFileAccess;
using torneTec.SetupGen.Helpers.MsInstallerInterface;
using Xunit;

namespace Helpers.Tests
{
    /// <summary>
    /// Reading the tables the bootstrapper reads, from packages made with msibuild.
    /// </summary>
    public class HelpersMsiFileTests
    {
        /// <summary>
        /// FeatureA is a prefix plus the Guid's hex digits with '_' where the dashes go; FeatureB
        /// is a prefix plus 32 digits with no separators. FeatureIdToGuid accepts both forms and
        /// rejects "Common".
        /// </summary>
        private const string FeatureA = "F_0A1B2C3D_4E5F_6071_8293_A4B5C6D7E8F9";
        private const string FeatureB = "Docs_11111111222233334444555555555555";

        /// <summary>
        /// Properties takes name/value pairs. Table takes the name, column names, column type
        /// codes, primary key and then rows. FeatureA owns C1 and C2, "Common" also owns C2, and
        /// FeatureB owns none.
        /// </summary>
        private static MsiPackageBuilder Package()
        {
            return new MsiPackageBuilder()
                .Properties("ProductCode", "{12345678-ABCD-EF01-2345-6789ABCDEF00}", "MAINPRODUCTCODE", "{aaaaaaaa-bbbb-cccc-dddd-eeeeeeeeeee0}",
                            "ProductVersion", "7.1.2", "DSTARGETDIR", "C:\\Target", "CreationTimestamp", "2024-01-01")
                .Features(FeatureA, FeatureB, "Common")
                .Table("FeatureComponents", "Feature_ Component_", "s38 s72", "Feature_ Component_",
                       new[] { FeatureA, "C1" }, new[] { FeatureA, "C2" }, new[] { "Common", "C2" })
                .Table("File", "File Component_ FileName FileSize Version Language Attributes Sequence", "s72 s72 l255 i4 S72 S20 I2 i2", "File",
                       new[] { "f1", "C1", "a.dll", "1000", "", "", "", "1" }, new[] { "f2", "C2", "b.dll", "24", "", "", "", "2" });
        }

        [Fact]
        public void MsiFileReadsPropertiesFeaturesAndPackageDb()
        {
            byte[] packageDb = Encoding.UTF8.GetBytes("<PackageTree/>");
            string msi = Package().Binary("ReducedPackageDB", packageDb).Build();

            using (var file = new MsiFile(msi))
            {
                Assert.Equal("7.1.2", file.MsiPropertyStore.Properties["ProductVersion"]);
                // Of the five properties set, only DSTARGETDIR is listed as special.
                Assert.Equal(new[] { "DSTARGETDIR" }, file.MsiPropertyStore.SpecialProperties.Select(p => p.Key));

                Dictionary<string, MsiFeature> features = file.MsiFeatures.Features.ToDictionary(f => f.FeatureID);
                // 1024 = 1000 (a.dll in C1) + 24 (b.dll in C2). FeatureB has no components, so its
                // size is 0.
                Assert.Equal(1024, features[FeatureA].Size);
                Assert.Equal(0, features[FeatureB].Size);
                Guid guid;
                Assert.True(MsiFeature.FeatureIdToGuid(FeatureA, out guid));
                Assert.Equal(new Guid("0A1B2C3D-4E5F-6071-8293-A4B5C6D7E8F9"), guid);
                Assert.True(MsiFeature.FeatureIdToGuid(FeatureB, out guid));
                Assert.False(MsiFeature.FeatureIdToGuid("Common", out guid));

                // The binary stream comes back byte for byte; a package without ReducedActionDB
                // gives null, not an exception.
                Assert.Equal(packageDb, file.GetPackageDbData());
                Assert.Null(file.GetActionDbData());
                // Properties read when the file was opened stay available after CloseMsiFile.
                file.CloseMsiFile();
                Assert.Equal("7.1.2", file.MsiPropertyStore.Properties["ProductVersion"]);
            }
            // The static helper opens the package by path on its own, after the using block has
            // disposed the MsiFile.
            Assert.Equal("{12345678-ABCD-EF01-2345-6789ABCDEF00}", MSIHelper.GetMsiProductCodeProperty(msi));
        }

        [Fact]
        public void FeatureSizesBySqlAnswerTheAskedGuids()
        {
            string msi = Package().Build();

            // The first Guid matches FeatureA with its size of 1024. The second matches no feature
            // and is left out of the result instead of coming back with 0.
            var sizes = MsiFeatureStore.GetFeatureSizesBySql(msi, new List<string> { "0a1b2c3d-4e5f-6071-8293-a4b5c6d7e8f9", "99999999-2222-3333-4444-555555555555" }).ToList();

            Assert.Equal(new[] { new KeyValuePair<string, long>("0a1b2c3d-4e5f-6071-8293-a4b5c6d7e8f9", 1024) }, sizes);
        }

        [Fact]
        public void PackageDbWithWrongLengthIsRejected()
        {
            // The stream holds 3 bytes but is built with 4 as its length argument, which
            // GetActionDbData rejects with MsiAccessException.
            string msi = Package().Binary("ReducedActionDB", new byte[] { 1, 2, 3 }, 4).Build();

            using (var file = new MsiFile(msi))
            {
                Assert.Throws<MsiAccessException>(() => file.GetActionDbData());
            }
        }

        [Fact]
        public void ConnectorReadsBootstrapperTablesByTheirColumns()
        {
            // PropertyValueTable makes a two-column name/value table. Actions adds one
            // CT_BS_Action row with its values in column order.
            string msi = Package()
                .PropertyValueTable("CT_BS_Info", "MsiInstallSequence", "1", "DisplayName", "Product 7")
                .PropertyValueTable("CT_Custom_Properties", "CP_FORCETARGETDIR", "1")
                .Actions(new[] { "Check", "NOT Installed", "1", "check.exe", "-a", "-b", "failed", "", "1", "20", "0" })
                .Build();
            MsInstallerDbTableDefinition actions = MsiContainerConstants.BSActionsCustomTableFormat;
            var info = new Dictionary<string, string>();
            var custom = new Dictionary<string, string>();
            var actionValues = new List<object>();

            using (var connector = new MsInstallerConnector(msi))
            {
                // MSI records are 1-based, so r[1] is the name and r[2] the value.
                connector.ReadTable(MsiContainerConstants.BSInfoCustomTableFormat, "SELECT * FROM `CT_BS_Info`", null, r => { info.Add(r[1], r[2]); return true; });
                connector.ReadTable(MsiContainerConstants.CustomPropertyTableFormat, "SELECT * FROM `CT_Custom_Properties`", null, r => { custom.Add(r[1], r[2]); return true; });
                // Columns are looked up by name in the table definition, so the test does not
                // depend on their positions.
                connector.ReadTable(actions, "SELECT * FROM `CT_BS_Action`", null, r =>
                {
                    actionValues.AddRange(new object[]
                    {
                        r[actions["Name"].columnIndex], r[actions["Condition"].columnIndex], r.get_IntegerData(actions["UI"].columnIndex),
                        r[actions["Executable"].columnIndex], r[actions["FalseActionArguments"].columnIndex], r[actions["UIErrorMessage"].columnIndex],
                        r.get_IntegerData(actions["IsVital"].columnIndex), r.get_IntegerData(actions["PostMsi"].columnIndex),
                        r.get_IntegerData(actions["SequenceNumber"].columnIndex), r.get_IntegerData(actions["IsInternal"].columnIndex), r.FieldCount
                    });
                    return true;
                });
                // Reading a table the package does not contain throws MsiTableNotFoundException.
                Assert.Throws<MsiTableNotFoundException>(() => connector.ReadTable(MsiContainerConstants.BSBinariesCustomTableFormat, "SELECT * FROM `CT_BS_Binaries`", null, r => true));
            }

            // In the action row, FalseActionArguments reads "-b", the fifth of the row values.
            // FieldCount 11 equals the number of values given to Actions.
            Assert.Equal(new Dictionary<string, string> { { "MsiInstallSequence", "1" }, { "DisplayName", "Product 7" } }, info);
            Assert.Equal("1", custom["CP_FORCETARGETDIR"]);
            // A NULL integer column (IsVital here) reads as the MSI null integer.
            Assert.Equal(new object[] { "Check", "NOT Installed", 1, "check.exe", "-b", "failed", int.MinValue, 1, 20, 0, 11 }, actionValues);
        }

        [Fact]
        public void FileThatIsNoPackageThrowsAccessException()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "not an MSI");

            // The constructor fails on plain text and throws MsiAccessException.
            Assert.Throws<MsiAccessException>(() => new MsiFile(file));
        }
    }
}
