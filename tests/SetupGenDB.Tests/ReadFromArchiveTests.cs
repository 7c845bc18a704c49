/*
 * Builds a fresh database file in the temp folder over ODBC, runs the schema script on it, inserts
 * rows through Insert, then loads it with SetupGenDB.ReadFromArchive and checks the object graph
 * that results. The static constructor sets the ODBC environment before any test opens a
 * connection. MakeDatabase creates the file, runs the schema and hands its open connection to a
 * callback that fills the tables. The tests check how stored values map to properties, that rows
 * of another SetupId are left out, and how a database without a version row is read.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using Xunit;

namespace torneTec.SetupGen.SetupGenDB.Tests
{
    /// <summary>
    /// Makes a setup database through ODBC, with the connection string and driver the program uses
    /// (the Access driver stand-in of stubs/odbc, registered in the odbcinst.ini beside the tests),
    /// and reads it with ReadFromArchive.
    /// </summary>
    public class ReadFromArchiveTests
    {
        /// <summary>
        /// Directory of the test binaries, used both for the ODBC environment and to find
        /// SetupGenDB.sql.
        /// </summary>
        private static readonly string BinDir = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Runs before any member of the class is used, so both variables are set before the first
        /// OdbcConnection opens; ODBCSYSINI tells the ODBC driver manager to look for odbcinst.ini
        /// in this directory.
        /// </summary>
        static ReadFromArchiveTests()
        {
            Environment.SetEnvironmentVariable("ODBCSYSINI", BinDir);
            Environment.SetEnvironmentVariable("LD_LIBRARY_PATH", BinDir);
        }

        /// <summary>
        /// Takes alternating column names and values, so ("Version", "1.1") on "[General]" yields
        /// INSERT INTO [General] ([Version]) VALUES (?); an odd count throws on columnsAndValues[i
        /// + 1]. The table name is pasted in as given, so callers bracket it themselves.
        /// </summary>
        private static void Insert(OdbcConnection connection, string table, params object[] columnsAndValues)
        {
            var columns = new List<string>();
            var command = new OdbcCommand { Connection = connection };
            for (int i = 0; i < columnsAndValues.Length; i += 2)
            {
                // Brackets let column names such as Group or Version through even where they are
                // SQL keywords.
                columns.Add("[" + columnsAndValues[i] + "]");
                // ODBC binds "?" parameters by position, so parameters must be added in column
                // order; a null value is sent as DBNull.Value.
                command.Parameters.AddWithValue((string)columnsAndValues[i], columnsAndValues[i + 1] ?? DBNull.Value);
            }

            command.CommandText = "INSERT INTO " + table + " (" + string.Join(", ", columns) + ") VALUES (" +
                string.Join(", ", columns.Select(c => "?")) + ")";
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Each call makes a new uniquely named .mdb file (the GUID in "N" format, 32 hex digits)
        /// and returns its path; the file is left in place after the test.
        /// </summary>
        private static string MakeDatabase(Action<OdbcConnection> fill)
        {
            string path = Path.Combine(Path.GetTempPath(), "setupgendb_" + Guid.NewGuid().ToString("N") + ".mdb");
            // The file exists, empty, before the connection opens on it as Dbq; the schema script
            // below creates the tables.
            File.WriteAllBytes(path, new byte[0]);
            using (var connection = new OdbcConnection(@"Driver={Microsoft Access Driver (*.mdb)}; Dbq=" + path))
            {
                connection.Open();
                // The SQLite driver runs one statement a call.
                var lines = File.ReadAllLines(Path.Combine(BinDir, "SetupGenDB.sql")).Where(l => !l.StartsWith("--"));
                // Splits at every ';', including any inside a string literal; empty or blank
                // pieces, such as the one after the final ';', are skipped.
                foreach (string statement in string.Join("\n", lines).Split(';').Where(s => s.Trim().Length > 0))
                {
                    new OdbcCommand(statement, connection).ExecuteNonQuery();
                }

                // The fill callback runs on the same open connection after the schema exists and
                // before the connection is disposed.
                fill(connection);
            }

            return path;
        }

        [Fact]
        public void ReadsEveryTableOfItsSetup()
        {
            string path = MakeDatabase(c =>
            {
                Insert(c, "[General]", "Version", "1.1");
                // ArpEntry 4 is referenced both by the setup and by a.msi, so both must read back
                // as equal entries.
                Insert(c, "ArpEntry", "ArpEntryID", 4, "DisplayName", "Product", "EstimatedSize", 2048, "HelpLink", "help",
                    "HelpTelephone", "0000", "NoModify", 1);
                // HasTransformations is stored as NULL and must read as false; "limited" maps to
                // MsiInstallPrivilege.Limited and IsPatch 1 to true.
                Insert(c, "Setup", "SetupId", 7, "Name", "MessageHandler", "Version", "1.0", "MsiInstallPrivileges", "limited",
                    "MsiLanguage", 1031, "IsPatch", 1, "ArpEntryID", 4, "HasTransformations", null);
                Insert(c, "Setup_has_Mainpackage", "SetupId", 7, "MainPackageName", "Main");
                Insert(c, "Setup_has_SearchPath", "SetupId", 7, "SearchPath", "A");
                Insert(c, "Setup_has_SearchPath", "SetupId", 7, "SearchPath", "B");
                Insert(c, "Setup_has_Property", "SetupId", 7, "PropertyName", "P", "PropertyValue", "1");
                Insert(c, "EnvironmentVariable", "SetupId", 7, "EnvironmentName", "Root", "Name", "ROOT", "Part", "Last",
                    "System", 1, "Value", "[ROOT]");
                Insert(c, "FileAction", "SetupId", 7, "BrFileActionName", "tlb", "BrSequencePhase", "Register",
                    "InstallArguments", "/is");
                Insert(c, "FileExtension", "SetupId", 7, "Extension", "xyz", "Executable", "x.exe");
                Insert(c, "PathTranslation", "SetupId", 7, "BrDirName", "Dir", "ReplacementPath", "[ProgramFilesFolder]",
                    "InstallSequence", 3);
                // The stored SequenceNumber -2 is expected to read back as the unsigned value 2.
                Insert(c, "BsAction", "SetupId", 7, "Name", "Pre", "SequenceNumber", -2, "IsUI", 1, "IsInternal", 1);
                // This row belongs to SetupId 8, so BSActions.Single() passes only if rows of
                // other setups are left out.
                Insert(c, "BsAction", "SetupId", 8, "Name", "OtherSetup");
                Insert(c, "Shortcut", "SetupId", 7, "Name", "Link", "ShowMaximized", 1);
                // An empty Type must read as "ownProcess", "DEMAND" as "demand" and the number 30
                // as the string "30".
                Insert(c, "ServiceDefinition", "ServiceDefinitonId", 5, "SetupId", 7, "ServiceName", "Svc",
                    "ServiceInstallStart", "DEMAND", "Type", "", "ResetPeriodInDays", 30, "Group", "G");
                Insert(c, "ServiceDefinition_has_Dependency", "ServiceDefinitionId", 5, "ServiceDependency", "RpcSs");
                Insert(c, "ServiceDefinition_has_GroupDependency", "ServiceDefinitionId", 5, "ServiceGroupDependency", "Net");
                Insert(c, "MsiFileInfo", "MSIFileInfoID", 9, "SetupId", 7, "Name", "a.msi", "InstallSequence", 2,
                    "ArpEntryID", 4, "Is64Bit", true, "EmbedCab", false);
                // b.msi has no ArpEntryID and no EmbedCab, so it must read with a null ArpEntry
                // and EmbedCab true.
                Insert(c, "MsiFileInfo", "MSIFileInfoID", 10, "SetupId", 7, "Name", "b.msi");
                Insert(c, "MsiFileInfo_has_Package", "MsiFileInfoID", 9, "Package", "Main");
            });

            var db = new SetupGenDB();
            db.ReadFromArchive(path);

            Assert.Equal("MessageHandler", db.Name);
            Assert.Equal(MsiInstallPrivilege.Limited, db.MsiInstallPrivileges);
            Assert.Equal(1031, db.MsiLanguage);
            Assert.True(db.IsPatch);
            Assert.False(db.HasTransformations);
            Assert.Equal(new ArpEntry { DisplayName = "Product", EstimatedSize = 2048, HelpLink = "help", HelpTelephone = "0000",
                NoModify = true, SystemComponent = false }, db.ArpEntry);
            Assert.Equal(new[] { "Main" }, db.MainPackages);
            // Each search path row is followed by ';', so rows A and B give "A;B;".
            Assert.Equal("A;B;", db.DspInstExecSearchPath);
            Assert.Equal("1", db.CustomProperties["P"]);
            Assert.Equal(new EnvironmentVariable { EnvName = "Root", Name = "ROOT", Part = EnvironmentVariablePart.last,
                System = true, Value = "[ROOT]" }, db.EnvironmentVariables.Single());
            Assert.Equal("Register", db.FileInfoDefinitions["tlb"].BrSequencePhase);
            Assert.Equal("x.exe", db.FileExtensions.Single().Executable);
            Assert.Equal(3, db.PathTranslations["Dir"].PathTranslationSequence);
            var action = db.BSActions.Single();
            Assert.Equal(2u, action.SequenceNumber);
            Assert.True(action.IsUI && action.IsInternal);
            Assert.True(db.ShortCuts.Single().ShowMaximized);
            var service = db.ServiceDefinitions.Single();
            Assert.Equal(new[] { "demand", "ownProcess", "30", "G" }, new[] { service.ServiceInstallStart, service.Type,
                service.ResetPeriodInDays, service.Group });
            Assert.Equal(new[] { "RpcSs" }, service.ServiceDependencies);
            Assert.Equal(new[] { "Net" }, service.ServiceGroupDependencies);
            Assert.Equal(new[] { "a.msi", "b.msi" }, db.MsiFileInfos.Select(m => m.Name));
            Assert.Null(db.MsiFileInfos[1].ArpEntry);
            Assert.Equal(db.ArpEntry, db.MsiFileInfos[0].ArpEntry);
            Assert.True(db.MsiFileInfos[0].Is64Bit);
            Assert.False(db.MsiFileInfos[0].EmbedCab);
            Assert.True(db.MsiFileInfos[1].EmbedCab);
            Assert.Equal(new[] { "Main" }, db.MsiFileInfos[0].Packages);

            // A second read of the same file must compare equal to the first, so reading is
            // repeatable and Equals compares values.
            var again = new SetupGenDB();
            again.ReadFromArchive(path);
            Assert.True(db.Equals(again));
        }

        [Fact]
        public void ReadsADatabaseOfVersionOneZero()
        {
            // No [General] version row is inserted.
            string path = MakeDatabase(c =>
            {
                Insert(c, "Setup", "SetupId", 1, "Name", "Old", "HasTransformations", true);
                Insert(c, "MsiFileInfo", "MSIFileInfoID", 1, "SetupId", 1, "Name", "a.msi", "EmbedCab", false);
                Insert(c, "Setup_has_Property", "SetupId", 1, "PropertyName", "P", "PropertyValue", "1");
            });

            var db = new SetupGenDB();
            db.ReadFromArchive(path);

            // Without a version row the stored EmbedCab false reads as true, HasTransformations
            // reads as true and Setup_has_Property rows are not read.
            Assert.True(db.HasTransformations);
            Assert.True(db.MsiFileInfos.Single().EmbedCab);
            Assert.Empty(db.CustomProperties);
        }

        [Fact]
        public void RejectsAFileThatIsNoAccessDatabase()
        {
            // A path to a .xml file must be refused with ArgumentException; this test creates no
            // database.
            Assert.Throws<ArgumentException>(() => new SetupGenDB().ReadFromArchive("setup.xml"));
        }
    }
}
