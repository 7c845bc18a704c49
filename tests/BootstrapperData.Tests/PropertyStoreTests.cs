/*
 * Tests for PropertyStore, which holds named string properties and turns them to and from a text
 * form. The first test checks adding, overriding, lookup, prefix filtering and deletion on one
 * store. The other two check the static PropertiesToString and PropertiesFromString pair,
 * including input that is wrong in part.
 */
using System;
using System.Collections.Generic;
using torneTec.SetupGen.Bootstrapper.DataStores;
using Tornetec.SetupGen.Logging;
using Xunit;

namespace BootstrapperData.Tests
{
    public class PropertyStoreTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the logger is initialised in Null mode
        /// before every test runs.
        /// </summary>
        public PropertyStoreTests()
        {
            Logger.Instance.Init(Modes.Null, null, "torneTec_Setup", null);
        }

        [Fact]
        public void StoreGetsAddsAndDeletesProperties()
        {
            var store = new PropertyStore();
            store.AddProperty("INSTALLDIR", "C:\\A");
            store.AddDefaultProperty("_BsInstall", "1");
            store.AddProperties(new Dictionary<string, string> { { "DSTARGETDIR", "D" }, { "_BSFORCEREPAIR", "1" } });
            // Both names were already set, so each call replaces the value rather than adding an
            // entry; the count of 3 checked at the end depends on this.
            store.AddProperty("INSTALLDIR", "C:\\B");
            store.AddProperty("_BsInstall", "0");

            Assert.Equal("C:\\B", store["INSTALLDIR"]);
            // An unknown name gives null, but an empty name throws ArgumentNullException.
            Assert.Null(store.GetProperty("UNKNOWN"));
            Assert.Throws<ArgumentNullException>(() => store.GetProperty(""));
            Assert.True(store.Contains("DSTARGETDIR"));

            // "_Bs" is filtered case-sensitively: "_BSFORCEREPAIR" stays.
            Assert.Equal(new[] { "DSTARGETDIR", "INSTALLDIR", "_BSFORCEREPAIR" }, Sorted(store.NonBootstrapperProperties.Keys));
            // Only INSTALLDIR, whose value was replaced above, is listed. DSTARGETDIR and
            // _BSFORCEREPAIR, each set once through AddProperties, are not listed, and _BsInstall
            // is left out by its prefix.
            Assert.Equal(new[] { "INSTALLDIR" }, Sorted(store.NonBootstrapperAndChangedPropertyNames));

            store.DeleteProperty("INSTALLDIR");
            // A second delete of a missing name must not throw.
            store.DeleteProperty("INSTALLDIR");
            Assert.False(store.Contains("INSTALLDIR"));
            // The three left are _BsInstall, DSTARGETDIR and _BSFORCEREPAIR, so Properties still
            // counts the names that NonBootstrapperProperties filters out.
            Assert.Equal(3, store.Properties.Count);
        }

        [Fact]
        public void PropertiesRoundTripThroughTextLines()
        {
            // The values hold angle brackets, an embedded CRLF and an empty string, the cases that
            // might break a <name><value> line format.
            var props = new Dictionary<string, string> { { "B", "x>y<z" }, { "A", "line1\r\nline2" }, { "E", "" } };

            string text = PropertyStore.PropertiesToString(props);
            // The line after the appended blank line is not read: IGNORED is missing from the
            // result.
            Assert.True(PropertyStore.PropertiesFromString(text + "\r\n<IGNORED><after blank line>", out IDictionary<string, string> read));

            // The keys come back as A, B, E although the dictionary was built as B, A, E.
            Assert.Equal(new[] { "A", "B", "E" }, new List<string>(read.Keys));
            Assert.Equal("line1\r\nline2", read["A"]);
            Assert.Equal("x>y<z", read["B"]);
            Assert.Equal("", read["E"]);
        }

        [Fact]
        public void OneBadLineDiscardsAllProperties()
        {
            // The middle line "B=2" does not follow the format, so the call returns false and the
            // output is empty, not holding A and C.
            Assert.False(PropertyStore.PropertiesFromString("<A><1>\r\nB=2\r\n<C><3>", out IDictionary<string, string> read));
            Assert.Empty(read);
            Assert.False(PropertyStore.PropertiesFromString(null, out read));
        }

        /// <summary>
        /// An ordinal sort gives a fixed order no matter the culture, which puts uppercase names
        /// before "_": "DSTARGETDIR", "INSTALLDIR", "_BSFORCEREPAIR".
        /// </summary>
        private static string[] Sorted(IEnumerable<string> names)
        {
            var list = new List<string>(names);
            list.Sort(StringComparer.Ordinal);
            return list.ToArray();
        }
    }
}
