/*
 * Holds one environment variable setting (variable name, value, separator, the part it touches,
 * and permanent and system flags) plus a separate Name, and carries it through XML and text.
 * WriteXml writes seven child elements and ReadXml reads them back in that exact order. Equals and
 * GetHashCode both use all seven values, and both handle Part through its text form rather than
 * its numeric value.
 */
namespace torneTec.SetupGen.SetupGenDB
{
  using System;
  using System.Text;
  using System.Xml;
  using System.Xml.Schema;
  using System.Xml.Serialization;
  using torneTec.SetupGen.SetupGenDB.Interfaces;

  /// <summary>
  /// Strings start as "" and Part as NotSet, so a new instance holds no null value for Equals, the
  /// hash or the writer.
  /// </summary>
  public class EnvironmentVariable : IEnvironmentVariable, IXmlSerializable
  {
    #region Fields

    private bool permanent;

    private bool isSystem;

    private string envName = "";

    private string name = "";

    private EnvironmentVariablePart part = EnvironmentVariablePart.NotSet;

    private string separator = "";

    private string envValue = "";

    #endregion

    #region Constructors and Destructors

    public EnvironmentVariable()
    {
    }

    #endregion

    #region Public Properties

    public string EnvName { get { return this.envName; } set { this.envName = value; } }

    public string Name { get { return this.name; } set { this.name = value; } }

    public EnvironmentVariablePart Part { get { return this.part; } set { this.part = value; } }

    public bool Permanent { get { return this.permanent; } set { this.permanent = value; } }

    public string Separator { get { return this.separator; } set { this.separator = value; } }

    public bool System { get { return this.isSystem; } set { this.isSystem = value; } }

    public string Value { get { return this.envValue; } set { this.envValue = value; } }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// The strings are checked first, then both flags, then Part; the first difference returns
    /// false.
    /// </summary>
    public override bool Equals(object obj)
    {
      // Another type gives a null toObjectType, like a null obj, and the null-conditional checks
      // below return false for it.
      var toObjectType = obj as EnvironmentVariable;

      if (this.Name != toObjectType?.Name)
      {
        return false;
      }

      if (this.EnvName != toObjectType?.EnvName)
      {
        return false;
      }

      if (this.Value != toObjectType?.Value)
      {
        return false;
      }

      if (this.Separator != toObjectType?.Separator)
      {
        return false;
      }

      if (this.Permanent != toObjectType?.Permanent)
      {
        return false;
      }

      if (this.System != toObjectType.System)
      {
        return false;
      }

      // we do not access the enum value directly because it is possible that only one of the two objects uses a NotSet environment variable
      if (this.Part.ToString() != toObjectType.Part.ToString())
      {
        return false;
      }
      
      return true;
    }

    public override string ToString()
    {
      // Forwards to the explicit IEnvironmentVariable.ToString, so the class and the interface
      // print the same text.
      return ((IEnvironmentVariable)this).ToString();
    }

    #endregion

    /* hashes the same values that Equals compares */
    public override int GetHashCode()
    {
      // Built from the values Equals compares, so records that Equals treats as equal hash
      // alike in a dictionary or set.
      unchecked
      {
        // Seed 17, then each value as hash * 31 + valueHash; an empty Name contributes its string
        // hash, and a null one contributes 0.
        var hash = 17;
        hash = (hash * 31) + (this.Name?.GetHashCode() ?? 0);
        hash = (hash * 31) + (this.EnvName?.GetHashCode() ?? 0);
        hash = (hash * 31) + (this.Value?.GetHashCode() ?? 0);
        hash = (hash * 31) + (this.Separator?.GetHashCode() ?? 0);
        hash = (hash * 31) + this.Permanent.GetHashCode();
        hash = (hash * 31) + this.System.GetHashCode();
        // Part is hashed through ToString to match the text comparison in Equals.
        hash = (hash * 31) + this.Part.ToString().GetHashCode();
        return hash;
      }
    }

    #region Explicit Interface Properties

    string IEnvironmentVariable.EnvName => this.EnvName;

    string IEnvironmentVariable.Name => this.Name;

    EnvironmentVariablePart IEnvironmentVariable.Part => this.Part;

    bool IEnvironmentVariable.Permanent => this.Permanent;

    string IEnvironmentVariable.Separator => this.Separator;

    bool IEnvironmentVariable.System => this.System;

    string IEnvironmentVariable.Value => this.Value;

    #endregion

    #region Explicit Interface Methods

    string IEnvironmentVariable.ToString()
    {
      // The output is a blank line, a header, then one "Label: value" line per property; Part
      // prints its enum name.
      var sb = new StringBuilder();
      sb.AppendLine("");
      sb.AppendLine("IEnvironmentVariable");
      sb.AppendLine("EnvName: " + this.EnvName);
      sb.AppendLine("Name: " + this.Name);
      sb.AppendLine("Part: " + this.Part);
      sb.AppendLine("Permanent: " + this.Permanent);
      sb.AppendLine("Separator: " + this.Separator);
      sb.AppendLine("System: " + this.System);
      sb.AppendLine("Value: " + this.Value);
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
      var isEmptyElement = reader.IsEmptyElement;
      // A self-closing wrapper has no children and no end tag, so returning here keeps every
      // current value.
      reader.Read();
      if (isEmptyElement)
      {
        return;
      }

      this.EnvName = reader.ReadElementString("EnvName");
      this.Name = reader.ReadElementString("Name");
      // The parse ignores case, and its result is not checked. If the text matches no member, part
      // comes back as the enum's zero value, and that value still replaces Part.
      Enum.TryParse<EnvironmentVariablePart>(reader.ReadElementString("Part"), true, out var part);
      this.Part = part;
      // Only the exact text "True" sets the flag; WriteXml produces that text through
      // bool.ToString.
      this.Permanent = reader.ReadElementString("Permanent").Equals(bool.TrueString);
      this.Separator = reader.ReadElementString("Separator");
      this.System = reader.ReadElementString("System").Equals(bool.TrueString);
      this.Value = reader.ReadElementString("Value");

      // Consumes the wrapper end tag, leaving the reader after this element.
      reader.ReadEndElement();
    }

    /// <summary>
    /// Writes only the children, in the order ReadXml expects; the enclosing element comes from the
    /// caller. Part is written by name, which the case-insensitive parse reads back.
    /// </summary>
    public void WriteXml(XmlWriter writer)
    {
      writer.WriteElementString("EnvName", this.EnvName);
      writer.WriteElementString("Name", this.Name);
      writer.WriteElementString("Part", this.Part.ToString());
      writer.WriteElementString("Permanent", this.Permanent.ToString());
      writer.WriteElementString("Separator", this.Separator);
      writer.WriteElementString("System", this.System.ToString());
      writer.WriteElementString("Value", this.Value);
    }

    #endregion

    #endregion
  }
}
