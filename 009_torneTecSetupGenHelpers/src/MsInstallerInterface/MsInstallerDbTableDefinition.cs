using System.Collections.Generic;

namespace torneTec.SetupGen.Helpers.MsInstallerInterface
{
    /// <summary>
    /// The layout of one MSI table: its name and its columns in the order the table holds them,
    /// so a reader of "SELECT *" finds a column's record field by name.
    /// </summary>
    public class MsInstallerDbTableDefinition
    {
        private readonly Dictionary<string, MsInstallerDbColumnDefinition> m_Columns = new Dictionary<string, MsInstallerDbColumnDefinition>();

        /// <summary>
        /// Defines a table; the first column gets record field 1, the next 2, and so on.
        /// </summary>
        public MsInstallerDbTableDefinition(string tableName, params string[] columnNames)
        {
            TableName = tableName;
            for (int i = 0; i < columnNames.Length; i++)
            {
                m_Columns.Add(columnNames[i], new MsInstallerDbColumnDefinition(columnNames[i], i + 1));
            }
        }

        public string TableName { get; private set; }

        /// <summary>
        /// The column of that name; an unknown name throws KeyNotFoundException.
        /// </summary>
        public MsInstallerDbColumnDefinition this[string columnName]
        {
            get { return m_Columns[columnName]; }
        }
    }

    /// <summary>
    /// One column of a <see cref="MsInstallerDbTableDefinition"/>.
    /// </summary>
    public class MsInstallerDbColumnDefinition
    {
        /// <summary>
        /// The column name.
        /// </summary>
        public readonly string columnName;

        /// <summary>
        /// The 1-based record field that holds the column in a "SELECT *" row.
        /// </summary>
        public readonly int columnIndex;

        public MsInstallerDbColumnDefinition(string columnName, int columnIndex)
        {
            this.columnName = columnName;
            this.columnIndex = columnIndex;
        }
    }
}
