namespace torneTec.SetupGen.SetupGenDB.Interfaces
{
  /// <summary>
  /// Read-only view of a bootstrapper action (BSAction).
  /// </summary>
  public interface IBSAction
  {
    string Executable { get; }
    bool ExecutePostMsiInstall { get; }
    string FalseActionArguments { get; }
    bool IsUI { get; }
    bool IsVital { get; }
    string Name { get; }
    string QueryValue { get; }
    uint SequenceNumber { get; }
    string TrueActionArguments { get; }
    string UiErrorMessage { get; }
    string ToString();
  }
}
