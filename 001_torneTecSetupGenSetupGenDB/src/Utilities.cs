namespace torneTec.SetupGen.SetupGenDB.Utilities
{
  /// <summary>
  /// Holds the namespace torneTec.SetupGen.SetupGenDB.Utilities, which the Bootstrapper names in a
  /// using directive; no type of it is used.
  /// </summary>
  internal static class NamespaceHolder
  {
  }
}
