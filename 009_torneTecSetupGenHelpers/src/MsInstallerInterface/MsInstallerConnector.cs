using System;
using System.IO;
using torneTec.SetupGen.Helpers.FileAccessorCodeGeneration;
using torneTec.SetupGen.Helpers.MsFileAccess;

namespace torneTec.SetupGen.Helpers.MsInstallerInterface
{
    /// <summary>
    /// An MSI package opened read-only, whose tables are read row by row.
    /// </summary>
    public class MsInstallerConnector : IDisposable
    {
        /// <summary>
        /// Called for each row of a table; returning false stops the reading.
        /// </summary>
        public delegate bool ReadRow(WindowsInstaller.Record record);

        private uint m_Database;

        /// <summary>
        /// Opens the package; a file that does not open as an MSI database throws MsiAccessException.
        /// </summary>
        public MsInstallerConnector(string fileName)
        {
            MsiFileInfo = new FileInfo(fileName);
            uint result = MsiNativeMethods.MsiOpenDatabase(MsiFileInfo.FullName, MsiNativeMethods.MSIDBOPEN_READONLY, out m_Database);
            if (result != MsiNativeMethods.ERROR_SUCCESS)
            {
                throw new MsiAccessException(string.Format("Can't open the MSI file \"{0}\": {1} ({2}).", MsiFileInfo.FullName, result, Msi.MsiErrorMessage(result)));
            }
        }

        public FileInfo MsiFileInfo { get; private set; }

        /// <summary>
        /// Runs the query <paramref name="sql"/> on the table <paramref name="table"/> (with the
        /// record <paramref name="queryParameters"/> for its '?' markers, if any) and hands each row
        /// to <paramref name="onRow"/>. A missing table throws MsiTableNotFoundException; exceptions
        /// of the callback pass through.
        /// </summary>
        public void ReadTable(MsInstallerDbTableDefinition table, string sql, WindowsInstaller.Record queryParameters, ReadRow onRow)
        {
            if (!IsTablePresent(table.TableName))
            {
                throw new MsiTableNotFoundException(string.Format("There is no table \"{0}\" in the MSI file \"{1}\".", table.TableName, MsiFileInfo.FullName));
            }

            uint view;
            CheckResult(MsiNativeMethods.MsiDatabaseOpenView(m_Database, sql, out view), sql);
            try
            {
                var parameters = queryParameters as MsInstallerRecord;
                CheckResult(MsiNativeMethods.MsiViewExecute(view, parameters != null ? parameters.Handle : 0), sql);

                uint row;
                uint result;
                while ((result = MsiNativeMethods.MsiViewFetch(view, out row)) == MsiNativeMethods.ERROR_SUCCESS)
                {
                    try
                    {
                        if (!onRow(new MsInstallerRecord(row)))
                        {
                            return;
                        }
                    }
                    finally
                    {
                        MsiNativeMethods.MsiCloseHandle(row);
                    }
                }
                if (result != MsiNativeMethods.ERROR_NO_MORE_ITEMS)
                {
                    CheckResult(result, sql);
                }
            }
            finally
            {
                MsiNativeMethods.MsiCloseHandle(view);
            }
        }

        /// <summary>
        /// Whether the database holds a table of that name.
        /// </summary>
        internal bool IsTablePresent(string tableName)
        {
            CheckOpen();
            return MsiNativeMethods.MsiDatabaseIsTablePersistent(m_Database, tableName) != MsiNativeMethods.MSICONDITION_NONE;
        }

        /// <summary>
        /// Releases the database; the connector cannot read afterwards.
        /// </summary>
        public void Close()
        {
            if (m_Database != 0)
            {
                MsiNativeMethods.MsiCloseHandle(m_Database);
                m_Database = 0;
            }
        }

        public void Dispose()
        {
            Close();
        }

        private void CheckOpen()
        {
            if (m_Database == 0)
            {
                throw new ObjectDisposedException(GetType().FullName, "The MSI file \"" + MsiFileInfo.FullName + "\" is closed.");
            }
        }

        private void CheckResult(uint result, string sql)
        {
            if (result != MsiNativeMethods.ERROR_SUCCESS)
            {
                throw new MsiAccessException(string.Format("Query \"{0}\" on the MSI file \"{1}\" failed: {2} ({3}).", sql, MsiFileInfo.FullName, result, Msi.MsiErrorMessage(result)));
            }
        }
    }
}
