namespace torneTec.SetupGen.SetupGenDB.Interfaces
{
  /// <summary>
  /// Read-only view of an Add/Remove Programs entry (ArpEntry).
  /// </summary>
  public interface IArpEntry
  {
    string Comments { get; }
    string Contact { get; }
    string DisplayName { get; }
    long EstimatedSize { get; }
    string HelpLink { get; }
    string HelpTelephone { get; }
    string IconFileComponent { get; }
    string IconFileName { get; }
    bool NoModify { get; }
    bool NoRepair { get; }
    string ProductId { get; }
    string Publisher { get; }
    string Readme { get; }
    bool SystemComponent { get; }
    string UrlInfoAbout { get; }
    string UrlUpdateInfo { get; }
    string ToString();
  }
}
