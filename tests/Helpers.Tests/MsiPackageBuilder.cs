using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Helpers.Tests
{
    /// <summary>
    /// Test helper (shared; other test projects link this file): builds an MSI package with
    /// msitools' msibuild from tables given as text, written as .idt files. Columns and types are
    /// space-separated (types as in .idt: s72, S255, l0, i2, I4, v0 ...); a stream column's cell
    /// names a file given with Stream(). MsiFile needs at least the Property and Feature tables.
    /// The msi.dll stand-in's record and log go to a new temp folder (MSI_STANDIN_DIR) per test run.
    /// </summary>
    public sealed class MsiPackageBuilder
    {
        public static readonly string StandInDir = Path.Combine(Path.GetTempPath(), "msistandin_" + Guid.NewGuid().ToString("N"));

        static MsiPackageBuilder()
        {
            Environment.SetEnvironmentVariable("MSI_STANDIN_DIR", StandInDir);
        }

        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "msibuild_" + Guid.NewGuid().ToString("N"));
        private readonly List<string> m_Tables = new List<string>();
        private readonly List<string[]> m_Binaries = new List<string[]>();

        public MsiPackageBuilder()
        {
            Directory.CreateDirectory(m_Dir);
        }

        public MsiPackageBuilder Table(string name, string columns, string types, string keys, params string[][] rows)
        {
            var lines = new List<string> { columns.Replace(' ', '\t'), types.Replace(' ', '\t'), name + "\t" + keys.Replace(' ', '\t') };
            lines.AddRange(rows.Select(row => string.Join("\t", row)));
            string idt = Path.Combine(m_Dir, name + ".idt");
            File.WriteAllText(idt, string.Join("\r\n", lines) + "\r\n");
            if (!m_Tables.Contains(idt))
            {
                m_Tables.Add(idt);
            }
            return this;
        }

        /// <summary>Content of a stream cell of <paramref name="table"/> named <paramref name="fileName"/>.</summary>
        public MsiPackageBuilder Stream(string table, string fileName, byte[] content)
        {
            Directory.CreateDirectory(Path.Combine(m_Dir, table));
            File.WriteAllBytes(Path.Combine(m_Dir, table, fileName), content);
            return this;
        }

        /// <summary>Property table from name/value pairs.</summary>
        public MsiPackageBuilder Properties(params string[] nameValues)
        {
            return Table("Property", "Property Value", "s72 l0", "Property", Pairs(nameValues));
        }

        /// <summary>Feature table (minimal columns) from feature identifiers.</summary>
        public MsiPackageBuilder Features(params string[] featureIds)
        {
            return Table("Feature", "Feature Feature_Parent Title Description Display Level Directory_ Attributes", "s38 S38 L64 L255 I2 i2 S72 i2", "Feature",
                featureIds.Select(id => new[] { id, "", id, "", "1", "1", "", "0" }).ToArray());
        }

        /// <summary>CT_BS_Info or CT_Custom_Properties (Property, Value) from name/value pairs.</summary>
        public MsiPackageBuilder PropertyValueTable(string name, params string[] nameValues)
        {
            return Table(name, "Property Value", "s72 L0", "Property", Pairs(nameValues));
        }

        /// <summary>CT_BS_Action rows: Name, Condition, UI, Executable, TrueActionArguments,
        /// FalseActionArguments, UIErrorMessage, IsVital, PostMsi, SequenceNumber, IsInternal.</summary>
        public MsiPackageBuilder Actions(params string[][] rows)
        {
            return Table("CT_BS_Action", "Name Condition UI Executable TrueActionArguments FalseActionArguments UIErrorMessage IsVital PostMsi SequenceNumber IsInternal",
                "s72 S255 I2 S255 S0 S0 S0 I2 I2 I4 I2", "Name", rows);
        }

        /// <summary>A CT_BS_Binaries row (Name, Length, Value); Length is the content's unless given.</summary>
        public MsiPackageBuilder Binary(string name, byte[] content, int? length = null)
        {
            Stream("CT_BS_Binaries", name + ".bin", content);
            m_Binaries.Add(new[] { name, (length ?? content.Length).ToString(), name + ".bin" });
            return Table("CT_BS_Binaries", "Name Length Value", "s72 i4 v0", "Name", m_Binaries.ToArray());
        }

        /// <summary>Runs msibuild and returns the package's path (in a new temp folder if none given).</summary>
        public string Build(string msiPath = null)
        {
            msiPath = msiPath ?? Path.Combine(m_Dir, "package.msi");
            var start = new ProcessStartInfo("msibuild", "\"" + msiPath + "\" " + string.Join(" ", m_Tables.Select(t => "-i \"" + t + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                WorkingDirectory = m_Dir
            };
            using (Process process = Process.Start(start))
            {
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException("msibuild failed: " + error);
                }
            }
            return msiPath;
        }

        private static string[][] Pairs(string[] nameValues)
        {
            return Enumerable.Range(0, nameValues.Length / 2).Select(i => new[] { nameValues[2 * i], nameValues[2 * i + 1] }).ToArray();
        }
    }
}
