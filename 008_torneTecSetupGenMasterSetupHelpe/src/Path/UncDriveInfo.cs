/*
 * Queries the cluster layout and free space of a volume or share through kernel32's
 * GetDiskFreeSpace and GetDiskFreeSpaceEx. The results are exposed as read-only properties.
 * GetDrive builds a new instance on every call and also stores it in a static field. The return
 * values of both calls are ignored, so if a call fails, its fields simply stay 0. Cluster counts
 * are 32-bit, while the byte counts from the Ex call are 64-bit.
 */
using System.Runtime.InteropServices;

namespace torneTec.SetupGen.MasterSetup.Helper.Path
{
    public class UncDriveInfo
    {
        /// <summary>
        /// Overwritten by each GetDrive call, so it holds only the most recent result.
        /// </summary>
        private static UncDriveInfo _obj;
        private int _sectorsPerCluster;
        private int _bytesPerSector;
        private int _numberOfFreeClusters;
        private int _totalNumberOfClusters;
        private long _freeBytesAvailable;
        private long _totalNumberOfBytes;
        private long _totalNumberOfFreeBytes;

        /// <summary>
        /// With no CharSet given, strings are marshalled as ANSI and the ANSI entry point is used.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetDiskFreeSpace(string lpRootPathName, out int lpSectorsPerCluster, out int lpBytesPerSector,
          out int lpNumberOfFreeClusters, out int lpTotalNumberOfClusters);

        [DllImport("kernel32")]
        private static extern int GetDiskFreeSpaceEx(string lpDirectoryName,
          ref long lpFreeBytesAvailable,
           ref long lpTotalNumberOfBytes, ref long
            lpTotalNumberOfFreeBytes);

        public int SectorsPerCluster
        {
            get { return _sectorsPerCluster; }
        }

        public int BytesPerSector
        {
            get { return _bytesPerSector; }
        }

        public int NumberOfFreeClusters
        {
            get { return _numberOfFreeClusters; }
        }

        public int TotalNumberOfClusters
        {
            get { return _totalNumberOfClusters; }
        }

        /// <summary>
        /// Bytes free for the calling user, which can be lower than TotalNumbersOfFreeBytes when
        /// quotas apply.
        /// </summary>
        public long FreeBytesAvailable
        {
            get { return _freeBytesAvailable; }
        }

        public long TotalNumberOfBytes
        {
            get
            {
                return _totalNumberOfBytes;
            }
        }

        public long TotalNumbersOfFreeBytes
        {
            get
            {
                return _totalNumberOfFreeBytes;
            }
        }

        /// <summary>
        /// GetDiskFreeSpace expects a root such as "C:\" or "\\server\share\", with a trailing
        /// backslash; GetDiskFreeSpaceEx accepts any directory on the volume.
        /// </summary>
        public static UncDriveInfo GetDrive(string volume)
        {
            _obj = new UncDriveInfo();

            // The out parameters write straight into the new instance's fields.
            GetDiskFreeSpace(volume, out _obj._sectorsPerCluster, out _obj._bytesPerSector,
              out _obj._numberOfFreeClusters, out _obj._totalNumberOfClusters);

            GetDiskFreeSpaceEx(volume, ref _obj._freeBytesAvailable,
              ref _obj._totalNumberOfBytes, ref _obj._totalNumberOfFreeBytes);

            return _obj;
        }

        public UncDriveInfo() { }
    }
}
