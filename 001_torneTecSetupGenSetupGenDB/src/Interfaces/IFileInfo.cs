namespace torneTec.SetupGen.SetupGenDB.Interfaces
{
  /// <summary>
  /// View of a file info definition (FileInfo); unlike the other views it can also set the values.
  /// </summary>
  public interface IFileInfo
  {
    string BrFileInfoName { get; set; }
    string BrSequencePhase { get; set; }
    string Description { get; set; }
    string InstallArguments { get; set; }
    string InstallExecutableProperty { get; set; }
    bool SuppressExecUi { get; set; }
    string UninstallArguments { get; set; }
    string UninstallExecutableProperty { get; set; }
    string ToString();
  }
}
