/*
 * Checks MsiGuid's compressed form of a product code and its test for Guid text. Braces and case
 * in the input do not change the upper-case result. Text that is no Guid, such as a feature name,
 * gives false.
 */
using System;
using torneTec.SetupGen.Helpers.MsiGuid;
using Xunit;

namespace Helpers.Tests
{
    public class HelpersMsiGuidTests
    {
        [Fact]
        public void CompressedGuidReversesGroupsAndSwapsByteDigits()
        {
            // Traced: "12345678"→"87654321", "ABCD"→"DCBA", "EF01"→"10FE", then each digit pair of
            // "2345", "6789ABCDEF01" is swapped, giving "3254", "7698BADCFE10".
            Assert.Equal("87654321DCBA10FE32547698BADCFE10", MsiGuid.GetCompressedGUID("{12345678-ABCD-EF01-2345-6789ABCDEF01}"));
            Assert.Equal("87654321DCBA10FE32547698BADCFE10", MsiGuid.GetCompressedGUID("12345678-abcd-ef01-2345-6789abcdef01"));
        }

        [Fact]
        public void GuidTextIsToldFromFeatureNames()
        {
            Guid guid;
            Assert.True(MsiGuid.IsGuid("{12345678-ABCD-EF01-2345-6789ABCDEF01}", out guid));
            Assert.True(MsiGuid.IsGuid(guid.ToString(), out guid));
            Assert.False(MsiGuid.IsGuid("ControlDesk_Feature1", out guid));
        }
    }
}
