namespace torneTec.SetupGen.SetupGenDB.Interfaces
{
  /// <summary>
  /// Read-only view of a parent-child package link (PackageVisibility).
  /// </summary>
  public interface IPackageVisibility
  {
    string ChildPackageName { get; }
    bool IsOptional { get; }
    bool IsRequired { get; }
    string ParentPackageName { get; }
    string ToString();
  }
}
