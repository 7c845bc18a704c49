using System.Text;
using torneTec.SetupGen.Helpers.MsFileAccess;
using torneTec.SetupGen.Helpers.MsInstallerInterface;

namespace torneTec.SetupGen.Helpers.FileAccessorCodeGeneration
{
    /// <summary>
    /// A fetched MSI row (an msi.dll record handle) seen through the Windows Installer automation
    /// interface <see cref="WindowsInstaller.Record"/>: record[i] reads field i as text,
    /// get_IntegerData(i) as integer (a NULL field reads as int.MinValue, the MSI null integer).
    /// Valid while the row is being read; <see cref="MsInstallerConnector"/> closes it afterwards.
    /// </summary>
    internal class MsInstallerRecord : WindowsInstaller.Record
    {
        internal MsInstallerRecord(uint handle)
        {
            Handle = handle;
        }

        internal uint Handle { get; private set; }

        public int FieldCount
        {
            get { return (int)MsiNativeMethods.MsiRecordGetFieldCount(Handle); }
        }

        public string this[int Field]
        {
            get
            {
                var value = new StringBuilder(256);
                uint length = (uint)value.Capacity;
                uint result = MsiNativeMethods.MsiRecordGetString(Handle, (uint)Field, value, ref length);
                if (result == MsiNativeMethods.ERROR_MORE_DATA)
                {
                    value = new StringBuilder((int)++length);
                    result = MsiNativeMethods.MsiRecordGetString(Handle, (uint)Field, value, ref length);
                }
                Check(result, Field);
                return value.ToString();
            }
            set { Check(MsiNativeMethods.MsiRecordSetString(Handle, (uint)Field, value), Field); }
        }

        public int get_IntegerData(int Field)
        {
            return MsiNativeMethods.MsiRecordGetInteger(Handle, (uint)Field);
        }

        public void set_IntegerData(int Field, int p1)
        {
            Check(MsiNativeMethods.MsiRecordSetInteger(Handle, (uint)Field, p1), Field);
        }

        /// <summary>
        /// The whole content of a binary (stream) field.
        /// </summary>
        internal byte[] ReadStream(int field)
        {
            var data = new byte[MsiNativeMethods.MsiRecordDataSize(Handle, (uint)field)];
            uint length = (uint)data.Length;
            Check(MsiNativeMethods.MsiRecordReadStream(Handle, (uint)field, data, ref length), field);
            return data;
        }

        private static void Check(uint result, int field)
        {
            if (result != MsiNativeMethods.ERROR_SUCCESS)
            {
                throw new MsiAccessException(string.Format("Can't access field {0} of an MSI record: {1} ({2}).", field, result, Msi.MsiErrorMessage(result)));
            }
        }
    }
}
