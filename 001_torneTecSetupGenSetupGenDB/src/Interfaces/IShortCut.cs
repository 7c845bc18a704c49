namespace torneTec.SetupGen.SetupGenDB.Interfaces
{
  /// <summary>
  /// Read-only view of a shortcut definition (ShortCut).
  /// </summary>
  public interface IShortCut
  {
    string Arguments { get; }
    string BrComponentName { get; }
    string Description { get; }
    string DestPath { get; }
    string IconFileComponent { get; }
    string IconFileName { get; }
    string IconIndex { get; }
    string Name { get; }
    string ShortcutName { get; }
    bool ShowMaximized { get; }
    bool ShowMinimized { get; }
    string Target { get; }
    string WorkDir { get; }
    string ToString();
  }
}
