using System.Collections.Generic;

namespace torneTec.SetupGen.SetupGenDB.Interfaces
{
  /// <summary>
  /// Read-only view of the information about one msi file (MsiFileInfo).
  /// </summary>
  public interface IMsiFileInfo
  {
    IArpEntry ArpEntry { get; }
    int InstallSequence { get; }
    string Name { get; }
    string PackageGUID { get; }
    IEnumerable<string> Packages { get; }
    string ProductGUID { get; }
    string RootPath { get; }
    string UpgradeCodeGUID { get; }
    string Version { get; }
    bool Is64Bit { get; }
    bool EmbedCab { get; }
    string ToString();
  }
}
