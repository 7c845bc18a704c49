/*
 * Describes one file extension entry: the extension, an executable with its arguments, a
 * context-menu text and a component name, carried through XML and text. WriteXml and ReadXml
 * handle the five strings as child elements in the same order. Equals compares all five strings,
 * while GetHashCode uses only Extension.
 */
namespace torneTec.SetupGen.SetupGenDB
{
  using System.Text;
  using System.Xml;
  using System.Xml.Schema;
  using System.Xml.Serialization;
  using torneTec.SetupGen.SetupGenDB.Interfaces;

  /// <summary>
  /// All five fields start as "", so a new instance writes five empty elements and equals another
  /// new instance.
  /// </summary>
  public class FileExtension : IFileExtension, IXmlSerializable
  {
    #region Fields

    private string arguments = "";

    private string buildresultComponentName = "";

    private string contextMenuText = "";

    private string executable = "";

    private string extension = "";

    #endregion

    #region Constructors and Destructors

    public FileExtension()
    {
    }

    #endregion

    #region Public Properties

    public string Arguments { get { return this.arguments; } set { this.arguments = value; } }

    public string BrComponentName { get { return this.buildresultComponentName; } set { this.buildresultComponentName = value; } }

    public string ContextMenuText { get { return this.contextMenuText; } set { this.contextMenuText = value; } }

    public string Executable { get { return this.executable; } set { this.executable = value; } }

    public string Extension { get { return this.extension; } set { this.extension = value; } }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// The string comparisons are ordinal and case-sensitive, so ".TXT" and ".txt" make two unequal
    /// entries.
    /// </summary>
    public override bool Equals(object obj)
    {
      // Another type gives a null toObjectType, like a null obj; it ends at the first check while
      // Arguments holds its "" default.
      var toObjectType = obj as FileExtension;

      if (this.Arguments != toObjectType?.Arguments)
      {
        return false;
      }

      if (this.BrComponentName != toObjectType?.BrComponentName)
      {
        return false;
      }

      if (this.ContextMenuText != toObjectType?.ContextMenuText)
      {
        return false;
      }

      if (this.Executable != toObjectType.Executable)
      {
        return false;
      }

      if (this.Extension != toObjectType.Extension)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Forwards to the explicit IFileExtension.ToString, so both print the same text.
    /// </summary>
    public override string ToString()
    {
      return ((IFileExtension)this).ToString();
    }

    /* hashes the extension, which Equals compares */
    public override int GetHashCode()
    {
      // Entries that Equals treats as equal share an Extension and therefore a hash. Entries with
      // the same extension but other differences fall into the same bucket yet stay distinct.
      return this.Extension?.GetHashCode() ?? 0;
    }

    #endregion

    #region Explicit Interface Properties

    string IFileExtension.Arguments => this.Arguments;

    string IFileExtension.BrComponentName => this.BrComponentName;

    string IFileExtension.ContextMenuText => this.ContextMenuText;

    string IFileExtension.Executable => this.Executable;

    string IFileExtension.Extension => this.Extension;

    #endregion

    #region Explicit Interface Methods

    string IFileExtension.ToString()
    {
      // The output is a blank line, a header, then one "Label: value" line for each of the five
      // strings.
      var sb = new StringBuilder();
      sb.AppendLine("");
      sb.AppendLine("IFileExtension");
      sb.AppendLine("Arguments: " + this.Arguments);
      sb.AppendLine("BrComponentName: " + this.BrComponentName);
      sb.AppendLine("ContextMenuText: " + this.ContextMenuText);
      sb.AppendLine("Executable: " + this.Executable);
      sb.AppendLine("Extension: " + this.Extension);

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
      // Steps past the wrapper start tag; a self-closing wrapper leaves all five strings as they
      // were.
      reader.Read();
      if (isEmptyElement)
      {
        return;
      }

      // Each call requires this exact element name next and throws XmlException otherwise, so this
      // order must match WriteXml.
      this.Arguments = reader.ReadElementString("Arguments");
      this.BrComponentName = reader.ReadElementString("BrComponentName");
      this.ContextMenuText = reader.ReadElementString("ContextMenuText");
      this.Executable = reader.ReadElementString("Executable");
      this.Extension = reader.ReadElementString("Extension");

      // Consumes the wrapper end tag so the caller continues after this element.
      reader.ReadEndElement();
    }

    /// <summary>
    /// Writes only the five children; the caller writes the enclosing element.
    /// </summary>
    public void WriteXml(XmlWriter writer)
    {
      writer.WriteElementString("Arguments", this.Arguments);
      writer.WriteElementString("BrComponentName", this.BrComponentName);
      writer.WriteElementString("ContextMenuText", this.ContextMenuText);
      writer.WriteElementString("Executable", this.Executable);
      writer.WriteElementString("Extension", this.Extension);
    }

    #endregion

    #endregion
  }
}
