/*
 * Reads installer databases read-only through the Windows Installer API. Whole tables become
 * dictionaries keyed by their Property column, a single entry can be looked up in the Property
 * table, and one named binary stream can be pulled out as a byte array. Every method opens its own
 * Database, runs the table's full select, and disposes view, records and database before
 * returning, so the calls are independent and need no order. Any failure, including a missing
 * table or a duplicate key, is rethrown as a general Exception that names the file and keeps the
 * cause as its inner exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Deployment.WindowsInstaller;
using torneTec.SetupGen.Helpers.MsInstallerInterface;

namespace torneTec.SetupGen.MasterSetup.DataAccess
{
    public static class MsiData
    {
        #region Public constants

        public const string MainProductCodeKeyName = "MAINPRODUCTCODE";
        public const string ProductCodeKeyName = "ProductCode";
        public const string Transformations = "Transformations";
        public const string DisplayVersion = "DisplayVersion";
        public const string MsiInstallSequence = "MsiInstallSequence";
        public const string UpgradeCodeKeyName = "UpgradeCode";
        public const string ProductVersion = "ProductVersion";
        public const string CpForceTargetDir = "CP_FORCETARGETDIR";

        #endregion

        /// <summary>
        /// Returns every Property/Value pair of the CT_BS_Info table. The table must exist: if the
        /// name is not in Tables, the lookup fails and surfaces through the wrapping exception
        /// below, unlike the custom-properties reader.
        /// </summary>
        public static Dictionary<string, string> ReadAll_CT_BS_Info_FromMsiFile(string file)
        {
            var result = new Dictionary<string, string>();
            try
            {
                using (var db = new Database(file, DatabaseOpenMode.ReadOnly))
                {
                    using (var view = db.OpenView(db.Tables["CT_BS_Info"].SqlSelectString))
                    {
                        view.Execute();
                        foreach (var record in view)
                        {
                            using (record)
                            {
                                // Dictionary.Add throws on a repeated Property value, which aborts
                                // the whole read instead of keeping either entry. Each record is
                                // disposed as soon as its two strings are copied.
                                result.Add(record.GetString("Property"), record.GetString("Value"));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not get values from table <CT_BS_Info> from msi file: <" + file + ">", e);
            }
            return result;
        }

        public static Dictionary<string, string> ReadAll_CT_Custom_Properties_FromMsiFile(string file)
        {
            var result = new Dictionary<string, string>();
            try
            {
                using (var db = new Database(file, DatabaseOpenMode.ReadOnly))
                {
                    // Unlike the other readers, a database without this table is not an error; the
                    // result is then simply an empty dictionary.
                    if (db.Tables.Contains("CT_Custom_Properties"))
                    {
                        using (var view = db.OpenView(db.Tables["CT_Custom_Properties"].SqlSelectString))
                        {
                            view.Execute();
                            foreach (var record in view)
                            {
                                using (record)
                                {
                                    result.Add(record.GetString("Property"), record.GetString("Value"));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not get values from table <CT_Custom_Properties> from msi file: <" + file + ">", e);
            }
            return result;
        }

        /// <summary>
        /// Scans the whole Property table and compares names ignoring case, so "productcode" finds
        /// ProductCode. When nothing matches, the result stays an empty string; if several rows
        /// match, the last one read wins.
        /// </summary>
        public static string ReadPropertyFromTableProperty(string file, string valueName)
        {
            string result = string.Empty;
            try
            {
                using (var db = new Database(file, DatabaseOpenMode.ReadOnly))
                {
                    using (var view = db.OpenView(db.Tables["Property"].SqlSelectString))
                    {
                        view.Execute();
                        foreach (var record in view)
                        {
                            using (record)
                            {
                                if (record.GetString("Property").Equals(valueName, StringComparison.OrdinalIgnoreCase))
                                {
                                    result = record.GetString("Value");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not get value <" + valueName + "> from msi file: <" + file + ">", e);
            }
            return result;
        }

        /// <summary>
        /// Same pattern as the CT_BS_Info reader, applied to the Property table. Keys keep the case
        /// stored in the database, and the dictionary compares them case-sensitively.
        /// </summary>
        public static Dictionary<string, string> ReadAllPropertiesFromMsiFile(string file)
        {
            var result = new Dictionary<string, string>();
            try
            {
                using (var db = new Database(file, DatabaseOpenMode.ReadOnly))
                {
                    using (var view = db.OpenView(db.Tables["Property"].SqlSelectString))
                    {
                        view.Execute();
                        foreach (var record in view)
                        {
                            using (record)
                            {
                                result.Add(record.GetString("Property"), record.GetString("Value"));
                            }
                        }
                    }
                }
            }

            catch (Exception e)
            {
                throw new Exception("Could not get values from table <Property> from msi file: <" + file + ">", e);
            }
            return result;
        }

        /// <summary>
        /// Finds the row named ReducedPackageDB in CT_BS_Binaries and returns its Value stream as
        /// bytes, provided the row's Length column equals the stored stream size. If no row has
        /// that name, the loop ends and null is returned.
        /// </summary>
        public static byte[] ReadCtBsBinariesFromMsiFile(string file)
        {
            byte[] result = null;
            try
            {
                using (var db = new Database(file, DatabaseOpenMode.ReadOnly))
                {
                    using (var view = db.OpenView(db.Tables["CT_BS_Binaries"].SqlSelectString))
                    {
                        view.Execute();
                        foreach (var record in view)
                        {
                            using (record)
                            {
                                if (record.GetString("Name").Equals("ReducedPackageDB", StringComparison.OrdinalIgnoreCase))
                                {
                                    long expectedLength = record.GetInteger("Length");
                                    long actualLength = record.GetDataSize("Value");
                                    // Example: a Length of 2048 with a 2050-byte stream throws
                                    // here; the outer handler catches that exception and makes it
                                    // the inner exception of the general one.
                                    if (expectedLength != actualLength)
                                    {
                                        throw new MsiAccessException("Binaries table \"CT_BS_Binaries\" in MSI file \"" + file + "\": length of entry \"ReducedPackageDB\" not in sync with actual length of data.");
                                    }

                                    string name = record.GetString("Name");
                                    using (Stream stream = record.GetStream("Value"))
                                    {
                                        result = new byte[actualLength];
                                        using (MemoryStream memoryStream = new MemoryStream())
                                        {
                                            stream.CopyTo(memoryStream);
                                            // The whole stream is copied into memory and returned
                                            // from inside the loop, so only the first matching row
                                            // is read and the remaining records are not visited.
                                            return memoryStream.ToArray();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not get ReducedPackageDB from msi file: <" + file + ">", e);
            }
            return result;
        }
    }
}
