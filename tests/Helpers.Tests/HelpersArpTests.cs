/*
 * Tests the ARP uninstall entries of the main product and the repair-optimization lookup against
 * the local machine registry. The entry tests write an ArpMainEntry under a random main product
 * code, read it back through a new ArpMainEntry, and always remove it in a finally block. Instance
 * codes differ only in their last digit, which GetAllInstalledInstances uses to find all instances
 * from any one code. The last test maps values under the RepairOptimization key to an ActionLevel.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using torneTec.SetupGen.Helpers.Arp;
using torneTec.SetupGen.Helpers.Repair;
using Xunit;

namespace Helpers.Tests
{
    public class HelpersArpTests
    {
        private static string NewMainProductCode(char digit)
        {
            // "B" format with uppercase gives "{XXXXXXXX-…-XXXXXXXXXXXX}". Dropping the last two
            // characters removes the final hex digit and the brace, so "…89AB}" with digit '3'
            // becomes "…89A3}".
            string code = Guid.NewGuid().ToString("B").ToUpper();
            return code.Substring(0, code.Length - 2) + digit + "}";
        }

        [Fact]
        public void ArpEntryIsWrittenReadAndRemoved()
        {
            string code = NewMainProductCode('3');
            var info = new Dictionary<string, string>
            {
                { "DisplayName", "Product (3)" }, { "DisplayVersion", "7.5.12" },
                { "InstallLocation", @"C:\Product_Set 3" }, { "SystemComponent", "1" }
            };
            // Extra raw values are added through the ArpEntry base: a RefCount# value and a
            // ;-separated release list.
            var entry = new ArpMainEntry(code, info, new List<string> { "{A-1}", "{B-1}" });
            ((ArpEntry)entry).Values.Add("RefCount#Main", new RegistryData(RegistryValueKind.DWord, 2));
            ((ArpEntry)entry).Values.Add("ReferencedReleases", new RegistryData(RegistryValueKind.String, "R1;R2"));

            // The code is random, so no key exists before the write.
            Assert.False(new ArpMainEntry(code).RegKeyExists);
            string path = entry.WriteArpEntryToRegistry(@"C:\Setup\Bootstrapper.exe");
            try
            {
                Assert.EndsWith(@"Uninstall\" + code, path, StringComparison.OrdinalIgnoreCase);
                var read = new ArpMainEntry(code);
                Assert.True(read.RegKeyExists);
                Assert.True(read.IsActiveInstance);
                Assert.Equal(@"C:\Product_Set 3", read.InstallLocation);
                Assert.Equal(0, read.Version.CompareTo(new torneTec.SetupGen.Helpers.MsiVersion("7.5.12")));
                Assert.Equal(new[] { "{A-1}", "{B-1}" }, read.InstalledMsiProductCodes);
                // "R1;R2" is split on ';' into two releases.
                Assert.Equal(new[] { "R1", "R2" }, read.GetReferencedRelasesFromRegistry());
                // The value name "RefCount#Main" is read back as the feature "Main" with count 2.
                Assert.Equal(2, read.GetAllFeatureRefCountsFromRegistry()["Main"]);
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ArpEntry.UninstallKeyPath + @"\" + code))
                {
                    // SystemComponent was given as the string "1" but is stored as a DWord.
                    Assert.Equal(RegistryValueKind.DWord, key.GetValueKind("SystemComponent"));
                    // The uninstall command is built from the bootstrapper path and holds
                    // "--uninstall" with this code.
                    Assert.Contains("--uninstall " + code, (string)key.GetValue("UninstallString"));
                }

                // After removal, the same object answers with empty values instead of throwing.
                read.RemoveArpEntryFromRegistry();
                Assert.False(read.RegKeyExists);
                Assert.False(read.IsActiveInstance);
                Assert.Equal(string.Empty, read.InstallLocation);
                Assert.Empty(read.InstalledMsiProductCodes);
                Assert.Empty(read.GetReferencedRelasesFromRegistry());
            }
            finally
            {
                // Runs even when an assertion failed. On success it removes an entry that is
                // already gone, which must not throw.
                new ArpMainEntry(code).RemoveArpEntryFromRegistry();
            }
        }

        [Fact]
        public void RefCountsAndReferencedReleasesChangeOneByOne()
        {
            string code = NewMainProductCode('0');
            // An empty info dictionary and an empty list of product codes still give a key that
            // can be written.
            new ArpMainEntry(code, new Dictionary<string, string>(), new List<string>()).WriteArpEntryToRegistry("bs.exe");
            try
            {
                var entry = new ArpMainEntry(code);
                entry.IncrementFeatureRefCountRegistry(@"Product\Feature A");
                entry.IncrementFeatureRefCountRegistry(@"Product\Feature A");
                entry.IncrementFeatureRefCountRegistry("Other");
                entry.DecrementFeatureRefCountRegistry("Other");
                // Decrementing a feature that has no count must not create one.
                entry.DecrementFeatureRefCountRegistry("Missing");
                var counts = entry.GetAllFeatureRefCountsFromRegistry();
                Assert.Equal(2, counts[@"Product\Feature A"]);
                // Only one count is left, so "Other", back to zero after one increment and one
                // decrement, was removed rather than kept at 0.
                Assert.Single(counts);

                entry.SetReferencedReleaseToRegistry("Release 2023-A");
                entry.SetReferencedReleaseToRegistry("Release 2023-B");
                // Setting "Release 2023-A" a second time adds no duplicate.
                entry.SetReferencedReleaseToRegistry("Release 2023-A");
                entry.ClearReferencedReleaseFromRegistry("Release 2023-B");
                Assert.Equal(new[] { "Release 2023-A" }, entry.GetReferencedRelasesFromRegistry());
                // The check uses a prefix of both release names, so a partial name is not treated
                // as a match.
                Assert.DoesNotContain("Release 2023", entry.GetReferencedRelasesFromRegistry());
            }
            finally
            {
                new ArpMainEntry(code).RemoveArpEntryFromRegistry();
            }
        }

        [Fact]
        public void AllInstalledInstancesAreFoundFromAnyInstanceCode()
        {
            string main = NewMainProductCode('0');
            string second = torneTec.SetupGen.Helpers.InstanceGuids.ReplaceLastDigit(main, 'B');
            // Null info and product codes are accepted as well.
            new ArpMainEntry(main, null, null).WriteArpEntryToRegistry("bs.exe");
            new ArpMainEntry(second, null, null).WriteArpEntryToRegistry("bs.exe");
            try
            {
                // The code ending in 5 was never written, yet both entries, ending in 0 and B, are
                // found, because instances match on all but the last digit.
                var found = ArpMainEntry.GetAllInstalledInstances(torneTec.SetupGen.Helpers.InstanceGuids.ReplaceLastDigit(main, '5'));
                Assert.Equal(2, found.Count);
                Assert.All(found, entry => Assert.True(entry.RegKeyExists));
            }
            finally
            {
                new ArpMainEntry(main).RemoveArpEntryFromRegistry();
                new ArpMainEntry(second).RemoveArpEntryFromRegistry();
            }
        }

        [Fact]
        public void RepairOptimizationValueMapsToActionLevel()
        {
            // The random prefix keeps these values apart from others in the shared
            // RepairOptimization key.
            string prefix = Guid.NewGuid().ToString("N");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\torneTec\MasterSetup\RepairOptimization"))
            {
                key.SetValue(prefix + "a.msi", 1, RegistryValueKind.DWord);
                key.SetValue(prefix + "b.msi#_Set2", "OnlyUpdateRefCount", RegistryValueKind.String);
                key.SetValue(prefix + "c.msi", 7, RegistryValueKind.DWord);
                try
                {
                    // The DWord 1 and the string "OnlyUpdateRefCount" map to the same level. The
                    // DWord 7 and a missing value both give Untouched.
                    Assert.Equal(ActionLevel.OnlyUpdateRefCount, RepairOptimization.GetRegValue(prefix + "a.msi"));
                    // A name with a "#_Set2" suffix is looked up as the whole string.
                    Assert.Equal(ActionLevel.OnlyUpdateRefCount, RepairOptimization.GetRegValue(prefix + "b.msi#_Set2"));
                    Assert.Equal(ActionLevel.Untouched, RepairOptimization.GetRegValue(prefix + "c.msi"));
                    Assert.Equal(ActionLevel.Untouched, RepairOptimization.GetRegValue(prefix + "missing.msi"));
                }
                finally
                {
                    // Only the values written here are deleted. The RepairOptimization key itself
                    // stays.
                    foreach (string name in new[] { "a.msi", "b.msi#_Set2", "c.msi" })
                    {
                        key.DeleteValue(prefix + name);
                    }
                }
            }
        }
    }
}
