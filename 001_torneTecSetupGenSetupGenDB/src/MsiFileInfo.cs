/*
 * Describes one MSI package in a setup: name, version, product, package and upgrade-code GUID
 * strings, root path, install sequence, bitness and cab embedding, together with an ArpEntry and a
 * list of package strings. Equals compares ArpEntry, the package list in order, and every scalar
 * value except Is64Bit; GetHashCode hashes only Name. The XML pair moves nine scalar values in a
 * fixed order. ArpEntry and Packages are not part of the XML, so after ReadXml they keep whatever
 * the instance already held.
 */
namespace torneTec.SetupGen.SetupGenDB
{
  using System;
  using System.Collections.Generic;
  using System.Text;
  using System.Xml;
  using System.Xml.Schema;
  using System.Xml.Serialization;
  using torneTec.SetupGen.SetupGenDB.Interfaces;

  public class MsiFileInfo : IMsiFileInfo, IXmlSerializable
  {
    #region Fields

    /// <summary>
    /// Starts as null; Equals and ToString both allow for a missing ArpEntry.
    /// </summary>
    private ArpEntry arpEntry;

    private int installSequence;

    private bool is64Bit;

    /// <summary>
    /// The list is created once and never replaced, and Packages hands out this same list, so
    /// callers add and remove entries in place.
    /// </summary>
    private readonly List<string> packages = new List<string>();

    private string name = string.Empty;

    private string packageGuid = string.Empty;

    private string productGuid = string.Empty;

    private string rootPath = string.Empty;

    private string upgradeCodeGuid = string.Empty;

    private string version = string.Empty;

    /// <summary>
    /// Starts true, so EmbedCab stays true unless it is set or read otherwise, including after an
    /// empty-element read.
    /// </summary>
    private bool embedCab = true;

    #endregion

    #region Constructors and Destructors

    public MsiFileInfo()
    {
    }

    #endregion

    #region Public Properties

    public ArpEntry ArpEntry { get { return this.arpEntry; } set { this.arpEntry = value; } }

    public int InstallSequence { get { return this.installSequence; } set { this.installSequence = value; } }

    public string Name { get { return this.name; } set { this.name = value; } }

    public string PackageGUID { get { return this.packageGuid; } set { this.packageGuid = value; } }

    public List<string> Packages => this.packages;

    public string ProductGUID { get { return this.productGuid; } set { this.productGuid = value; } }

    public string RootPath { get { return this.rootPath; } set { this.rootPath = value; } }

    public string UpgradeCodeGUID { get { return this.upgradeCodeGuid; } set { this.upgradeCodeGuid = value; } }

    public string Version { get { return this.version; } set { this.version = value; } }

    public bool Is64Bit { get { return this.is64Bit; } set { this.is64Bit = value; } }

    public bool EmbedCab { get { return this.embedCab; } set { this.embedCab = value; } }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    ///   compares given FileInfo with self
    /// </summary>
    /// <param name="obj">FileInfo to compare result</param>
    public override bool Equals(object obj)
    {
      // Another type and a null obj return false.
      var toObjectType = obj as MsiFileInfo;
      if (toObjectType == null)
      {
        return false;
      }

      // A null ArpEntry equals only another null ArpEntry; otherwise ArpEntry's own Equals
      // decides.
      if (this.ArpEntry == null)
      {
        if (toObjectType.ArpEntry != null)
        {
          return false;
        }
      }
      else if (!this.ArpEntry.Equals(toObjectType.ArpEntry))
      {
        return false;
      }

      if (this.InstallSequence != toObjectType.InstallSequence)
      {
        return false;
      }

      if (this.Name != toObjectType.Name)
      {
        return false;
      }

      if (this.PackageGUID != toObjectType.PackageGUID)
      {
        return false;
      }

      // The counts are checked first, so the index loop below cannot run past the other list.
      // Entries are then compared position by position, so ["a","b"] and ["b","a"] are unequal.
      if (this.Packages.Count != toObjectType.Packages.Count)
      {
        return false;
      }

      for (var i = 0; i < this.Packages.Count; i++)
      {
        if (!this.Packages[i].Equals(toObjectType.Packages[i]))
        {
          return false;
        }
      }

      if (this.ProductGUID != toObjectType.ProductGUID)
      {
        return false;
      }

      if (this.RootPath != toObjectType.RootPath)
      {
        return false;
      }

      if (this.UpgradeCodeGUID != toObjectType.UpgradeCodeGUID)
      {
        return false;
      }

      if (this.Version != toObjectType.Version)
      {
        return false;
      }

      if (this.EmbedCab != toObjectType.EmbedCab)
      {
        return false;
      }

      return true;
    }

    public override string ToString()
    {
      // Forwards to the explicit IMsiFileInfo.ToString, so both print the same text.
      return ((IMsiFileInfo)this).ToString();
    }

    /* hashes the name, which Equals compares */
    public override int GetHashCode()
    {
      // Equals compares Name, so equal objects share this hash; ArpEntry and Packages do not
      // affect it.
      return this.Name?.GetHashCode() ?? 0;
    }

    #endregion

    #region Explicit Interface Properties

    IArpEntry IMsiFileInfo.ArpEntry => this.ArpEntry;

    int IMsiFileInfo.InstallSequence => this.InstallSequence;

    string IMsiFileInfo.Name => this.Name;

    string IMsiFileInfo.PackageGUID => this.PackageGUID;

    /// <summary>
    /// The interface exposes the same live list, typed as IEnumerable&lt;string&gt;.
    /// </summary>
    IEnumerable<string> IMsiFileInfo.Packages => this.Packages;

    string IMsiFileInfo.ProductGUID => this.ProductGUID;

    string IMsiFileInfo.RootPath => this.RootPath;

    string IMsiFileInfo.UpgradeCodeGUID => this.UpgradeCodeGUID;

    string IMsiFileInfo.Version => this.Version;

    bool IMsiFileInfo.Is64Bit => this.Is64Bit;

    bool IMsiFileInfo.EmbedCab => this.EmbedCab;

    #endregion

    #region Explicit Interface Methods

    string IMsiFileInfo.ToString()
    {
      var sb = new StringBuilder();
      sb.AppendLine(string.Empty);
      sb.AppendLine("IMsiFileInfo");
      sb.AppendLine("ArpEntry:+++");
      // ArpEntry's text sits between "ArpEntry:+++" and "ArpEntry:---" markers, or reads "null"
      // when absent. Each package gets its own +++/--- block, and EmbedCab is not printed.
      sb.AppendLine(this.ArpEntry != null ? this.ArpEntry.ToString() : "null");
      sb.AppendLine("ArpEntry:---");
      sb.AppendLine("Name: " + this.Name);
      sb.AppendLine("InstallSequence: " + this.InstallSequence);
      sb.AppendLine("PackageGUID: " + this.PackageGUID);
      sb.AppendLine("Packages:");
      foreach (var package in this.Packages)
      {
        sb.AppendLine("Package:+++");
        sb.AppendLine("Package: " + package);
        sb.AppendLine("Package:---");
      }

      sb.AppendLine("ProductGUID: " + this.ProductGUID);
      sb.AppendLine("RootPath: " + this.RootPath);
      sb.AppendLine("UpgradeCodeGUID: " + this.UpgradeCodeGUID);
      sb.AppendLine("Version: " + this.Version);
      sb.AppendLine("Is64Bit: " + this.Is64Bit);

      return sb.ToString();
    }

    #endregion

    #region Implemented Interfaces

    #region IXmlSerializable

    public XmlSchema GetSchema()
    {
      return null;
    }

    public void ReadXml(XmlReader reader)
    {
      reader.MoveToContent();
      bool isEmptyElement = reader.IsEmptyElement;
      // Steps past the wrapper start tag; a self-closing wrapper keeps all current values.
      reader.Read();
      if (isEmptyElement)
      {
        return;
      }

      // Convert.ToInt32 throws FormatException or OverflowException on bad text. The element order
      // here differs from the property order, and it must match WriteXml exactly.
      this.InstallSequence = Convert.ToInt32(reader.ReadElementString("InstallSequence"));
      this.Name = reader.ReadElementString("Name");
      this.PackageGUID = reader.ReadElementString("PackageGUID");
      this.ProductGUID = reader.ReadElementString("ProductGUID");
      this.UpgradeCodeGUID = reader.ReadElementString("UpgradeCodeGUID");
      this.Version = reader.ReadElementString("Version");
      this.RootPath = reader.ReadElementString("RootPath");
      // Only the exact text "True" sets these flags, matching bool.ToString in WriteXml.
      this.EmbedCab = reader.ReadElementString("EmbedCab").Equals(bool.TrueString);
      this.Is64Bit = reader.ReadElementString("Is64Bit").Equals(bool.TrueString);

      // Consumes the wrapper end tag so the caller continues after this element.
      reader.ReadEndElement();
    }

    /// <summary>
    /// Writes nine children and nothing for ArpEntry or Packages; the caller writes the enclosing
    /// element.
    /// </summary>
    public void WriteXml(XmlWriter writer)
    {
      writer.WriteElementString("InstallSequence", this.InstallSequence.ToString());
      writer.WriteElementString("Name", this.Name);
      writer.WriteElementString("PackageGUID", this.PackageGUID);
      writer.WriteElementString("ProductGUID", this.ProductGUID);
      writer.WriteElementString("UpgradeCodeGUID", this.UpgradeCodeGUID);
      writer.WriteElementString("Version", this.Version);
      writer.WriteElementString("RootPath", this.RootPath);
      writer.WriteElementString("EmbedCab", this.EmbedCab.ToString());
      writer.WriteElementString("Is64Bit", this.Is64Bit.ToString());
    }

    #endregion

    #endregion
  }
}
