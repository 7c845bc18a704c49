/*
 * Serializes each record list of a filled database as a List<T> to XML text, reads it back and
 * expects equal items. The database is filled by both generators, plus a second service definition
 * with a group dependency.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Xunit;

namespace torneTec.SetupGen.SetupGenDB.Tests
{
    public class RecordXmlTests
    {
        /// <summary>
        /// T must implement IXmlSerializable and have a parameterless constructor; the result is a
        /// new list read from the text, so equality rests on each record's Equals.
        /// </summary>
        private static List<T> RoundTrip<T>(List<T> records) where T : IXmlSerializable, new()
        {
            var serializer = new XmlSerializer(typeof(List<T>));
            var text = new StringWriter();
            serializer.Serialize(text, records);
            return (List<T>)serializer.Deserialize(new StringReader(text.ToString()));
        }

        [Fact]
        public void RecordsOfAFilledDatabaseReadBackEqual()
        {
            var db = new SetupGenDB();
            db.GenerateMessageHdlSetupDB();
            db.GenerateDummyData();
            db.ServiceDefinitions.Add(new ServiceDefinition { ServiceName = "second", ServiceExecutable = "second.exe" });
            db.ServiceDefinitions[1].ServiceGroupDependencies.Add("group");
            // Both ArpEntry references are captured before the loop below clears them, so this
            // list keeps both entries.
            var arpEntries = new List<ArpEntry> { db.ArpEntry, db.MsiFileInfos[0].ArpEntry };
            // An MsiFileInfo's XML holds neither its ArpEntry nor its Packages.
            foreach (var msiFileInfo in db.MsiFileInfos)
            {
                // Clearing these on the originals keeps them equal to read-back records, which
                // come back without them.
                msiFileInfo.ArpEntry = null;
                msiFileInfo.Packages.Clear();
            }

            Assert.Equal(arpEntries, RoundTrip(arpEntries));
            Assert.Equal(db.BSActions, RoundTrip(db.BSActions));
            Assert.Equal(db.EnvironmentVariables, RoundTrip(db.EnvironmentVariables));
            Assert.Equal(db.FileExtensions, RoundTrip(db.FileExtensions));
            // RoundTrip needs a List<T>, so the dictionary values are copied into lists.
            var fileInfos = db.FileInfoDefinitions.Values.Cast<FileInfo>().ToList();
            Assert.Equal(fileInfos, RoundTrip(fileInfos));
            Assert.Equal(db.MsiFileInfos, RoundTrip(db.MsiFileInfos));
            var pathTranslations = db.PathTranslations.Values.Cast<PathTranslation>().ToList();
            Assert.Equal(pathTranslations, RoundTrip(pathTranslations));
            Assert.Equal(db.ServiceDefinitions, RoundTrip(db.ServiceDefinitions));
            Assert.Equal(db.ShortCuts, RoundTrip(db.ShortCuts));
        }
    }
}
