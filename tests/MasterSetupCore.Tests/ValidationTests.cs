/*
 * Checks the validation attributes one at a time and the entity methods that apply them. Rule
 * feeds each attribute values it must accept and values it must reject, naming the attribute and
 * value in any failure message. The entity tests count or compare the error lists those methods
 * return. The constructor initialises the shared logger before any validation code runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using torneTec.SetupGen.MasterSetup.Core.Entities;
using Tornetec.SetupGen.Logging;
using Xunit;
using static torneTec.SetupGen.MasterSetup.Core.Validation.MasterSetupValidationAttributes;

namespace MasterSetupCore.Tests
{
    public class ValidationTests
    {
        public ValidationTests()
        {
            Logger.Instance.Init(Modes.Null, null, "torneTec_MasterSetup", null);
        }

        private static void Rule(ValidationAttribute rule, object[] valid, object[] invalid)
        {
            foreach (object value in valid)
            {
                Assert.True(rule.IsValid(value), rule.GetType().Name + " rejects " + value);
            }

            foreach (object value in invalid)
            {
                Assert.False(rule.IsValid(value), rule.GetType().Name + " accepts " + value);
            }
        }

        /// <summary>
        /// Builds a set by name with the given dependency names; with none given the dependency
        /// list is empty.
        /// </summary>
        private static DsProductSet Set(string name, params string[] dependencies)
        {
            return new DsProductSet { UniqueProductSetName = name, ProductSetDependencies = new List<string>(dependencies) };
        }

        [Fact]
        public void AttributesCheckTheirRules()
        {
            // Accepts a Guid and a braced lowercase string; rejects the variant ending in 'A'
            // instead of '0', a truncated string and null.
            Rule(new IsValidGuidDigitZero(), new object[] { new Guid("7D3B1E52-9C04-4F6A-B8E1-2A5C4D6E7F80"), "{7d3b1e52-9c04-4f6a-b8e1-2a5c4d6e7f80}" },
                new object[] { "7D3B1E52-9C04-4F6A-B8E1-2A5C4D6E7F8A", "7D3B1E52-9C04-4F6A-B8E1", null });
            // Matching is case-sensitive: 'X64' fails while 'x64' passes.
            Rule(new IsValidMsiPlatformValue(), new object[] { "x86", "x64" }, new object[] { "X64", "amd64", " ", null });
            Rule(new IsValidIntString(), new object[] { "260", "-1" }, new object[] { "1.5", "", null });
            // Leading or trailing spaces, a slash, a NUL character, empty text and null all fail.
            Rule(new IsValidFolderName(), new object[] { "Release 2024" }, new object[] { " Release", "Release ", "a/b", "a\0b", "", null });
            // Paths are backslash-separated segments; an empty segment at the start, the end or in
            // the middle fails.
            Rule(new IsValidFeaturePath(), new object[] { "FULL", @"FULL\Docs" }, new object[] { @"\FULL", @"FULL\", @"FULL\\Docs", " " });
            Rule(new EnsureOneElementAttribute(), new object[] { new List<string> { "a" } }, new object[] { new List<string>(), "a", null });
            Rule(new IsCompatibilityMatch(), new object[] { "1" }, new object[] { "2", "" });
            // Expected to accept a pair where A depends on B, a set naming itself, and null, and
            // to reject the three-set chain A, B, C.
            Rule(new EnsureNoRecursiveProductSetDependencies(),
                new object[] { new List<DsProductSet> { Set("A", "B"), Set("B") }, new List<DsProductSet> { Set("A", "A") }, null },
                new object[] { new List<DsProductSet> { Set("A", "B"), Set("B", "C"), Set("C") } });
        }

        [Fact]
        public void EntitiesAreValidatedByTheirAttributes()
        {
            // A trailing backslash and a non-numeric disk cost are expected as two errors.
            DsProductFeature feature = new DsProductFeature { FeaturePath = @"FULL\", DiskCostTargetMb = "ten" };
            Assert.Equal(2, feature.ValidateDsProductFeature().Count);

            DsEulaConfiguration eula = new DsEulaConfiguration { UniqueEulaName = "EULA", SequenceNumber = 21, DlgTitle = "t", NavigationName = "n" };
            Assert.Equal(2, eula.ValidateEulaConfiguration().Count);

            // A default DsRun and a TalteTroInput whose DvdId holds a slash each give exactly one
            // error.
            Assert.Single(new DsRun().ValidateRun());
            Assert.Single(new TalteTroInput { DvdId = "a/b" }.ValidateTalteTroInput());

            // Validate returns false and reports the self-dependency as the first entry of its out
            // list.
            Assert.False(Set("A", "A").Validate(out List<string> errors));
            Assert.Contains("Self referencing", errors[0]);
        }

        [Fact]
        public void DvdConfigurationChecksSetupsEulasAndSets()
        {
            DsReleaseDvdConfig config = new DsReleaseDvdConfig
            {
                Compatibility = "1", DvdId = "TestRelease", DVDVersion = "1", DvdReleaseName = "r", DVDUIName = "u", DVDARPName = "a",
                TitleSelectionPage = "t", ItemNameSingular = "s", ItemNamePlural = "p", MaxPathLength = "260"
            };
            // Both gets both main product codes and None gets neither; each yields one error.
            config.MsiSetups.Add(new DsMsiSetup { DvdFolder = "Both", MainProductCodeS = new Guid("7D3B1E52-9C04-4F6A-B8E1-2A5C4D6E7F80"), MainProductCodeM = new Guid("7D3B1E52-9C04-4F6A-B8E1-2A5C4D6E7F90") });
            config.MsiSetups.Add(new DsMsiSetup { DvdFolder = "None" });
            DsProductSet first = Set("A", "Missing");
            first.Eulas.Add("UnknownEula");
            // The second set reuses the name A for the duplicate error; the first adds an unknown
            // EULA and an unknown dependency.
            config.DsSelection.DsProductSetDefinitions.AddRange(new[] { first, Set("A") });

            List<string> errors = config.ValidateDvdConfig();

            // The list is compared element by element, so the order is fixed: MSI setup checks,
            // then EULAs, dependencies and duplicate names.
            Assert.Equal(new[]
            {
                "Both Elements must not be set at the same time in DVDInfo.xml for DsMsiSetup <Both>: MainProductCodeM or MainProductCodeS",
                "One of the following Elements must be set in DVDInfo.xml for DsMsiSetup <None>: MainProductCodeM or MainProductCodeS",
                "Unknown Eula: 'UnknownEula' in following Product Sets defined: 'A' ",
                "Unknown ProductSet Dependency: <Missing> in ProductSet <A>",
                "Duplicate UniqueProductSetName: <A> found in DVDInfo.xml"
            }, errors);
        }
    }
}
