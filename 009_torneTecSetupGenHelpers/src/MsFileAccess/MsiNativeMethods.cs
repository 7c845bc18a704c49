/*
 * Declares P/Invoke entry points into msi.dll and the result codes they return, so the MSI readers
 * can open a package read-only, run SQL views over its tables and read fetched records. Databases,
 * views and records are all uint handles: the connector opens a database, opens and executes a
 * view, fetches rows until ERROR_NO_MORE_ITEMS and releases each handle with MsiCloseHandle.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace torneTec.SetupGen.Helpers.MsFileAccess
{
    /// <summary>
    /// The msi.dll database functions the MSI file readers call (read-only access to the tables
    /// of a package).
    /// </summary>
    internal static class MsiNativeMethods
    {
        internal const uint ERROR_SUCCESS = 0;
        /// <summary>
        /// Returned by the string and stream reads when the buffer is too small; the length
        /// argument then holds the size needed.
        /// </summary>
        internal const uint ERROR_MORE_DATA = 234;
        /// <summary>
        /// MsiViewFetch returns this once a view has no more rows; ReadTable treats it as the
        /// normal end, not a failure.
        /// </summary>
        internal const uint ERROR_NO_MORE_ITEMS = 259;

        /// <summary>
        /// MsiDatabaseIsTablePersistent result for a table that does not exist.
        /// </summary>
        internal const int MSICONDITION_NONE = 2;

        /// <summary>
        /// MsiOpenDatabase persist mode: read only.
        /// </summary>
        internal static readonly IntPtr MSIDBOPEN_READONLY = IntPtr.Zero;

        [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiOpenDatabaseW")]
        internal static extern uint MsiOpenDatabase(string databasePath, IntPtr persist, out uint database);

        [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiDatabaseIsTablePersistentW")]
        internal static extern int MsiDatabaseIsTablePersistent(uint database, string table);

        [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiDatabaseOpenViewW")]
        internal static extern uint MsiDatabaseOpenView(uint database, string query, out uint view);

        [DllImport("msi.dll")]
        internal static extern uint MsiViewExecute(uint view, uint record);

        [DllImport("msi.dll")]
        internal static extern uint MsiViewFetch(uint view, out uint record);

        [DllImport("msi.dll")]
        internal static extern uint MsiRecordGetFieldCount(uint record);

        /// <summary>
        /// valueLength is in characters: it goes in as the buffer capacity and comes back without
        /// the terminating null, so a retry after ERROR_MORE_DATA needs one more.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiRecordGetStringW")]
        internal static extern uint MsiRecordGetString(uint record, uint field, StringBuilder value, ref uint valueLength);

        [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiRecordSetStringW")]
        internal static extern uint MsiRecordSetString(uint record, uint field, string value);

        [DllImport("msi.dll")]
        internal static extern int MsiRecordGetInteger(uint record, uint field);

        [DllImport("msi.dll")]
        internal static extern uint MsiRecordSetInteger(uint record, uint field, int value);

        [DllImport("msi.dll")]
        internal static extern uint MsiRecordDataSize(uint record, uint field);

        [DllImport("msi.dll")]
        internal static extern uint MsiRecordReadStream(uint record, uint field, byte[] data, ref uint dataLength);

        /// <summary>
        /// Releases a database, view or record handle; ReadTable closes rows and views in finally
        /// blocks, so a throwing row callback leaks none.
        /// </summary>
        [DllImport("msi.dll")]
        internal static extern uint MsiCloseHandle(uint handle);
    }
}
