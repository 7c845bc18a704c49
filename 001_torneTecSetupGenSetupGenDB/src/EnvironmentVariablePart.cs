namespace torneTec.SetupGen.SetupGenDB
{
  /// <summary>
  /// Which part of an existing environment variable value an EnvironmentVariable sets. The names are
  /// lower case because they are written as they are (Part.ToString()) and read back ignoring case.
  /// NotSet is zero, the value an unknown text reads back as.
  /// </summary>
  public enum EnvironmentVariablePart
  {
    NotSet = 0,
    @new,
    first,
    all,
    last
  }
}
