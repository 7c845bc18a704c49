/*
 * Tests the INI handler in both directions: sections built in memory are written with ToString and
 * parsed back with FromString, and an answer file on disk is read with ReadFile. Repeated keys
 * keep every value in order, and sections keep their order too. Lookups of absent keys or sections
 * give empty or null results. Malformed input is rejected: ReadFile throws, while FromString
 * returns false.
 */
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using torneTec.SetupGen.Helpers.IniFile;
using Xunit;

namespace Helpers.Tests
{
    public class HelpersIniFileTests
    {
        [Fact]
        public void SavedStateRoundTripsWithMultiValuedKeys()
        {
            var settings = new IniFileHandler();
            settings.Sections.AddSection("Properties");
            // AddSetting goes to the section added last; a second "p" adds a value to the same key
            // instead of replacing the first.
            settings.Sections.AddSetting("p", "<A><x=1>");
            settings.Sections.AddSetting("p", "<B><>");
            settings.Sections.AddSection("FeatureStore");
            settings.Sections.AddSetting("p", "H4sIAAAAAAAEAO29==");
            settings.Sections.AddSetting("t", "<1><True>");

            var loaded = new IniFileHandler();
            Assert.True(loaded.FromString(settings.ToString()));

            // Casting the collection yields section names, so this checks that insertion order
            // survives the round trip.
            Assert.Equal(new[] { "Properties", "FeatureStore" }, ((NameObjectCollectionBase)loaded.Sections).Cast<string>());
            Assert.Equal(new[] { "<A><x=1>", "<B><>" }, loaded.GetSection("Properties").AllSettings("p"));
            Assert.Equal("H4sIAAAAAAAEAO29==", loaded.GetSection("FeatureStore").Setting("p"));
            // An absent key gives an empty sequence from AllSettings but null from Setting.
            Assert.Empty(loaded.GetSection("FeatureStore").AllSettings("m"));
            Assert.Null(loaded.GetSection("FeatureStore").Setting("m"));
            Assert.Null(loaded.GetSection("Info"));
        }

        [Fact]
        public void AnswerFileIsReadWithCommentsAndSpaces()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "; answers\r\n[SystemInfo]\r\nMAINPRODUCTCODE = {A}\r\n\r\n[TargetDirDialog]\r\ng = true\r\np=C:\\x\r\np=D:\\y\r\n");
            var ini = new IniFileHandler();
            ini.ReadFile(file);

            // The lower-case name finds [TargetDirDialog], and "g = true" is read as key "g" with
            // value "true", so names match without regard to case and spaces around '=' are
            // dropped.
            Section page = ini.Sections.GetSection("targetdirdialog");
            Assert.Equal("{A}", ini.GetSection("SystemInfo").Setting("MAINPRODUCTCODE"));
            Assert.True(page.ContainsSetting("g"));
            Assert.Equal("true", page.Setting("g"));
            Assert.Equal(new[] { "g", "p" }, page.Settings.Select(s => s.Key));
            // The two "p" lines become one key holding two values, which is why only "g" and "p"
            // are listed.
            Assert.Equal(2, page.Settings.Last().Value.Count);

            File.WriteAllText(file, "[SystemInfo]\r\nno setting here\r\n");
            // A line without '=' makes ReadFile throw, and a setting before any section header
            // makes FromString return false.
            Assert.Throws<InvalidDataException>(() => ini.ReadFile(file));
            Assert.False(new IniFileHandler().FromString("key=before any section"));
            File.Delete(file);
        }
    }
}
