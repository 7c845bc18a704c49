using System;
using System.IO;
using torneTec.SetupGen.Helpers.FileAccessorCodeGeneration;
using torneTec.SetupGen.Helpers.MsInstallerInterface;

namespace torneTec.SetupGen.Helpers.MsiFileAccess
{
    /// <summary>
    /// An MSI package opened read-only: its properties and features are read when it is opened,
    /// its tables stay readable through <see cref="MsInstallerConnector"/> until CloseMsiFile.
    /// </summary>
    public class MsiFile : IDisposable
    {
        private bool disposed;

        protected MsiFile()
        {
        }

        public MsiFile(string fileName)
        {
            MsiFileInfo = new FileInfo(fileName);
            MsInstallerConnector = new MsInstallerConnector(fileName);
            try
            {
                MsiPropertyStore = new MsiPropertyStore(MsInstallerConnector);
                MsiFeatures = new MsiFeatureStore(MsInstallerConnector);
            }
            catch
            {
                MsInstallerConnector.Close();
                throw;
            }
        }

        public FileInfo MsiFileInfo { get; private set; }

        public MsInstallerConnector MsInstallerConnector { get; private set; }

        public MsiPropertyStore MsiPropertyStore { get; private set; }

        public MsiFeatureStore MsiFeatures { get; private set; }

        /// <summary>
        /// The package DB stored in the package (CT_BS_Binaries row ReducedPackageDB); null if the
        /// package holds none.
        /// </summary>
        public byte[] GetPackageDbData()
        {
            return GetBinaryData(MsiContainerConstants.PackageDbBinaryName);
        }

        /// <summary>
        /// The action DB stored in the package (CT_BS_Binaries row ReducedActionDB); null if the
        /// package holds none.
        /// </summary>
        public byte[] GetActionDbData()
        {
            return GetBinaryData(MsiContainerConstants.ActionDbBinaryName);
        }

        /// <summary>
        /// Releases the database; what was read stays available.
        /// </summary>
        public void CloseMsiFile()
        {
            if (MsInstallerConnector != null)
            {
                MsInstallerConnector.Close();
            }
        }

        protected void CheckDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }

        public void Dispose()
        {
            CloseMsiFile();
            disposed = true;
        }

        /// <summary>
        /// The Value stream of the CT_BS_Binaries row <paramref name="name"/>, whose Length column
        /// must equal the stream's size.
        /// </summary>
        private byte[] GetBinaryData(string name)
        {
            CheckDisposed();
            MsInstallerDbTableDefinition table = MsiContainerConstants.BSBinariesCustomTableFormat;
            byte[] data = null;
            try
            {
                MsInstallerConnector.ReadTable(table, "SELECT * FROM `CT_BS_Binaries`", null, record =>
                {
                    if (!name.Equals(record[table["Name"].columnIndex], StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                    data = ((MsInstallerRecord)record).ReadStream(table["Value"].columnIndex);
                    if (record.get_IntegerData(table["Length"].columnIndex) != data.Length)
                    {
                        throw new MsiAccessException("Binaries table \"CT_BS_Binaries\" in MSI file \"" + MsiFileInfo.FullName + "\": length of entry \"" + name + "\" not in sync with actual length of data.");
                    }
                    return false;
                });
            }
            catch (MsiTableNotFoundException)
            {
            }
            return data;
        }
    }
}
