namespace torneTec.SetupGen.SetupGenDB.Interfaces
{
  /// <summary>
  /// View of a path translation (PathTranslation); unlike the other views it can also set the values.
  /// </summary>
  public interface IPathTranslation
  {
    string BrDirName { get; set; }
    string MSIPropertyName { get; set; }
    int PathTranslationSequence { get; set; }
    string ReplacementPath { get; set; }
    string ToString();
  }
}
