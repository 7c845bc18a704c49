namespace torneTec.SetupGen.SetupGenDB.Interfaces
{
  /// <summary>
  /// Read-only view of an environment variable entry (EnvironmentVariable).
  /// </summary>
  public interface IEnvironmentVariable
  {
    string EnvName { get; }
    string Name { get; }
    EnvironmentVariablePart Part { get; }
    bool Permanent { get; }
    string Separator { get; }
    bool System { get; }
    string Value { get; }
    string ToString();
  }
}
