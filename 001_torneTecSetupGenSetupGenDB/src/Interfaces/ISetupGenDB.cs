using System.Collections.Generic;

namespace torneTec.SetupGen.SetupGenDB.Interfaces
{
  /// <summary>
  /// Read-only view of a loaded setup database (SetupGenDB).
  /// </summary>
  public interface ISetupGenDB
  {
    IArpEntry ArpEntry { get; }
    string BootStrapperToolsPackage { get; }
    IEnumerable<IBSAction> BSActions { get; }
    string Description { get; }
    string DspInstExecSearchPath { get; }
    IEnumerable<IEnvironmentVariable> EnvironmentVariables { get; }
    IEnumerable<IFileExtension> FileExtensions { get; }
    IDictionary<string, IFileInfo> FileInfoDefinitions { get; }
    bool IsPatch { get; }
    string IsUpdateOfName { get; }
    string IsUpdateOfVersion { get; }
    IEnumerable<string> MainPackages { get; }
    string MsiCodepage { get; }
    IEnumerable<IMsiFileInfo> MsiFileInfos { get; }
    string MsiInstallerVersion { get; }
    MsiInstallPrivilege MsiInstallPrivileges { get; }
    int MsiLanguage { get; }
    string MsiManufacturer { get; }
    string MsiToolsPackage { get; }
    string Name { get; }
    IEnumerable<IPackageVisibility> PackageVisibilities { get; }
    IDictionary<string, IPathTranslation> PathTranslations { get; }
    IEnumerable<IServiceDefinition> ServiceDefinitions { get; }
    IEnumerable<IShortCut> ShortCuts { get; }
    string Version { get; }
    IDictionary<string, string> CustomProperties { get; }
    string ToString();
  }
}
