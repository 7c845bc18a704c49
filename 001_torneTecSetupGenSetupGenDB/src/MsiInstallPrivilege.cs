namespace torneTec.SetupGen.SetupGenDB
{
  /// <summary>
  /// Whether the setup installs per machine with elevated rights or per user with limited rights
  /// (the MsiInstallPrivileges column of the Setup table).
  /// </summary>
  public enum MsiInstallPrivilege
  {
    Elevated = 0,
    Limited
  }
}
