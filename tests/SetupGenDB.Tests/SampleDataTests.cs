/*
 * Checks the fixed content GenerateDummyData writes, that a second call on the same database
 * throws, and that Equals and ToString notice a change in a single record or in list order.
 */
using System;
using System.Linq;
using torneTec.SetupGen.SetupGenDB.Interfaces;
using Xunit;

namespace torneTec.SetupGen.SetupGenDB.Tests
{
    public class SampleDataTests
    {
        /// <summary>
        /// A new database per call, so each test can change its own copy without affecting the
        /// others.
        /// </summary>
        private static SetupGenDB Dummy()
        {
            var db = new SetupGenDB();
            db.GenerateDummyData();
            return db;
        }

        [Fact]
        public void GenerateDummyDataFillsTheDatabaseOnce()
        {
            // Read through ISetupGenDB; a cast back to SetupGenDB is needed to call
            // GenerateDummyData again below.
            ISetupGenDB db = Dummy();

            Assert.Equal("test_Name", db.Name);
            Assert.Equal(new[] { "Name_0", "Name_1", "Name_2" }, db.MsiFileInfos.Select(m => m.Name));
            Assert.Null(db.MsiFileInfos.ElementAt(1).ArpEntry);
            // Same checks identity: the first and third MsiFileInfo share one ArpEntry instance,
            // not only equal values.
            Assert.Same(db.MsiFileInfos.ElementAt(0).ArpEntry, db.MsiFileInfos.ElementAt(2).ArpEntry);
            Assert.Equal(new[] { "BrFileInfoName", "BrFileInfoName_2" }, db.FileInfoDefinitions.Keys);
            Assert.Equal(3, db.ShortCuts.Count());
            Assert.Throws<ArgumentException>(() => ((SetupGenDB)db).GenerateDummyData());
        }

        [Fact]
        public void CompareAndDumpSeeEveryRecord()
        {
            var db = Dummy();
            var same = Dummy();
            var otherShortCut = Dummy();
            otherShortCut.ShortCuts[2].ShowMinimized = false;
            var otherOrder = Dummy();
            // Only the order changes here, so the failing Equals below shows the comparison is
            // order-sensitive.
            otherOrder.BSActions.Reverse();
            var otherPackages = Dummy();
            otherPackages.MsiFileInfos[1].Packages.Reverse();

            Assert.True(db.Equals(same));
            Assert.False(db.Equals(otherShortCut));
            Assert.False(db.Equals(otherOrder));
            Assert.False(db.Equals(otherPackages));

            string dump = db.ToString();
            Assert.Equal(dump, same.ToString());
            Assert.NotEqual(dump, otherShortCut.ToString());
            // Each of the three MsiFileInfos writes one header line; TrimEnd also allows a
            // trailing '\r'.
            Assert.Equal(3, dump.Split('\n').Count(line => line.TrimEnd() == "MsiFileInfo:+++"));
            Assert.Contains("Package: TestPack004", dump);
        }
    }
}
