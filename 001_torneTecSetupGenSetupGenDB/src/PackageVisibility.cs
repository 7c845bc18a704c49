/*
 * Holds one link between a parent package and a child package, plus two flags, IsOptional and
 * IsRequired, in a mutable class. The public properties can be set, while IPackageVisibility
 * exposes the same values only through read-only explicit getters. Equals and GetHashCode both
 * cover all four values, and both ToString forms produce the same multi-line text.
 */
using System.Globalization;
using System.Text;
using torneTec.SetupGen.SetupGenDB.Interfaces;

namespace torneTec.SetupGen.SetupGenDB
{
  public class PackageVisibility : IPackageVisibility
  {
    private string childPackageName = string.Empty;
    private bool isOptional;
    private bool isRequired;
    private string parentPackageName = string.Empty;

    public string ChildPackageName
    {
      get { return this.childPackageName; }
      set { this.childPackageName = value; }
    }

    public bool IsOptional
    {
      get { return this.isOptional; }
      set { this.isOptional = value; }
    }

    public bool IsRequired
    {
      get { return this.isRequired; }
      set { this.isRequired = value; }
    }

    public string ParentPackageName
    {
      get { return this.parentPackageName; }
      set { this.parentPackageName = value; }
    }

    /// <summary>
    /// Returns false for a non-PackageVisibility and for null.
    /// Names compare ordinally and case-sensitively, and all four values must match.
    /// </summary>
    public override bool Equals(object obj)
    {
      PackageVisibility packageVisibilityObject = obj as PackageVisibility;
      if (packageVisibilityObject == null)
      {
        return false;
      }

      if (this.ChildPackageName != packageVisibilityObject.ChildPackageName)
      {
        return false;
      }

      if (this.IsOptional != packageVisibilityObject.IsOptional)
      {
        return false;
      }

      if (this.IsRequired != packageVisibilityObject.IsRequired)
      {
        return false;
      }

      if (this.ParentPackageName != packageVisibilityObject.ParentPackageName)
      {
        return false;
      }

      return true;
    }

    public override string ToString()
    {
      // The cast selects the explicit IPackageVisibility.ToString below instead of this override,
      // so the call does not recurse.
      return ((IPackageVisibility)this).ToString();
    }

    public override int GetHashCode()
    {
      // Overflow wraps around instead of throwing, even in a build with overflow checking turned
      // on.
      unchecked
      {
        // Each step multiplies by 31 before adding the next value, so field order counts.
        // IsOptional true with IsRequired false adds 1 then 0, the swap adds 0 then 1, and the two
        // hashes differ. Every field has a setter, so changing one after the object is stored in a
        // hash-based collection leaves it under its old hash.
        int hash = 17;
        hash = (hash * 31) + (this.childPackageName == null ? 0 : this.childPackageName.GetHashCode());
        hash = (hash * 31) + this.isOptional.GetHashCode();
        hash = (hash * 31) + this.isRequired.GetHashCode();
        hash = (hash * 31) + (this.parentPackageName == null ? 0 : this.parentPackageName.GetHashCode());
        return hash;
      }
    }

    #region Implementation of IPackageVisibility
    string IPackageVisibility.ChildPackageName
    {
      get { return this.ChildPackageName; }
    }

    bool IPackageVisibility.IsOptional
    {
      get { return this.IsOptional; }
    }

    bool IPackageVisibility.IsRequired
    {
      get { return this.IsRequired; }
    }

    string IPackageVisibility.ParentPackageName
    {
      get { return this.ParentPackageName; }
    }

    string IPackageVisibility.ToString()
    {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.AppendLine(string.Empty);
      stringBuilder.AppendLine("PackageVisibility:");
      // Both names must be non-null here. string.ToString with a format provider returns the same
      // string, and a null name throws NullReferenceException.
      stringBuilder.AppendLine("ChildPackageName: " + this.ChildPackageName.ToString(CultureInfo.InvariantCulture));
      stringBuilder.AppendLine("IsOptional: " + this.IsOptional.ToString(CultureInfo.InvariantCulture));
      stringBuilder.AppendLine("IsRequired: " + this.IsRequired.ToString(CultureInfo.InvariantCulture));
      stringBuilder.AppendLine("ParentPackageName: " + this.ParentPackageName.ToString(CultureInfo.InvariantCulture));
      return stringBuilder.ToString();
    }
    #endregion Implementation of IPackageVisibility
  }
}
