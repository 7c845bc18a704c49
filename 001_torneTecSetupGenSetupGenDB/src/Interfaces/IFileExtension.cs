namespace torneTec.SetupGen.SetupGenDB.Interfaces
{
  /// <summary>
  /// Read-only view of a file extension entry (FileExtension).
  /// </summary>
  public interface IFileExtension
  {
    string Arguments { get; }
    string BrComponentName { get; }
    string ContextMenuText { get; }
    string Executable { get; }
    string Extension { get; }
    string ToString();
  }
}
