/*
 * Holds install and uninstall settings for one file: executable property names with their
 * arguments, a description, a sequence phase, a name, and a flag that suppresses the executable's
 * UI. It carries them through XML and text. Unlike the sibling records, IFileInfo here is
 * implemented with setters, so code holding only the interface can change the record. Equals and
 * GetHashCode cover all eight values, and WriteXml and ReadXml move the same eight in one fixed
 * order.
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
  /// String fields default to "" and the flag to false, so two new instances compare equal.
  /// </summary>
  public class FileInfo : IFileInfo, IXmlSerializable
  {
    #region Fields

    private string buildrootFileInfoName = "";

    private string buildrootSequencePhase = "";

    private string description = "";

    private string installArguments = "";

    private string installExecutableProperty = "";

    private bool suppressExecUi;

    private string uninstallArguments = "";

    private string uninstallExecutableProperty = "";

    #endregion

    #region Constructors and Destructors

    public FileInfo()
    {
    }

    #endregion

    #region Public Properties

    public string BrFileInfoName { get { return this.buildrootFileInfoName; } set { this.buildrootFileInfoName = value; } }

    public string BrSequencePhase { get { return this.buildrootSequencePhase; } set { this.buildrootSequencePhase = value; } }

    public string Description { get { return this.description; } set { this.description = value; } }

    public string InstallArguments { get { return this.installArguments; } set { this.installArguments = value; } }

    public string InstallExecutableProperty { get { return this.installExecutableProperty; } set { this.installExecutableProperty = value; } }

    public bool SuppressExecUi { get { return this.suppressExecUi; } set { this.suppressExecUi = value; } }

    public string UninstallArguments { get { return this.uninstallArguments; } set { this.uninstallArguments = value; } }

    public string UninstallExecutableProperty { get { return this.uninstallExecutableProperty; } set { this.uninstallExecutableProperty = value; } }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    ///   compares given FileInfo with self
    /// </summary>
    /// <param name="obj">FileInfo to compare result</param>
    public override bool Equals(object obj)
    {
      // Another type gives a null toObjectType, like a null obj; it gives false at the first check
      // because BrFileInfoName is never null unless set so.
      var toObjectType = obj as FileInfo;

      // Each string is compared ordinally and the first difference returns false; for example,
      // Description "Setup" and "setup" are unequal.
      if (this.BrFileInfoName != toObjectType?.BrFileInfoName)
      {
        return false;
      }

      if (this.BrSequencePhase != toObjectType?.BrSequencePhase)
      {
        return false;
      }

      if (this.Description != toObjectType?.Description)
      {
        return false;
      }

      if (this.InstallArguments != toObjectType?.InstallArguments)
      {
        return false;
      }

      if (this.InstallExecutableProperty != toObjectType?.InstallExecutableProperty)
      {
        return false;
      }

      if (this.SuppressExecUi != toObjectType.SuppressExecUi)
      {
        return false;
      }

      if (this.UninstallArguments != toObjectType.UninstallArguments)
      {
        return false;
      }

      if (this.UninstallExecutableProperty != toObjectType.UninstallExecutableProperty)
      {
        return false;
      }

      return true;
    }

    public override int GetHashCode()
    {
      // Hashing uses the same values Equals compares, so equal records hash alike.
      unchecked
      {
        // For example, with a null BrFileInfoName the seed 17 becomes 17 * 31 + 0 = 527, then 527
        // * 31 plus the hash of BrSequencePhase, and so on through the list; unchecked lets the
        // sum wrap.
        var hash = 17;
        hash = (hash * 31) + (this.BrFileInfoName?.GetHashCode() ?? 0);
        hash = (hash * 31) + (this.BrSequencePhase?.GetHashCode() ?? 0);
        hash = (hash * 31) + (this.Description?.GetHashCode() ?? 0);
        hash = (hash * 31) + (this.InstallArguments?.GetHashCode() ?? 0);
        hash = (hash * 31) + (this.InstallExecutableProperty?.GetHashCode() ?? 0);
        hash = (hash * 31) + this.SuppressExecUi.GetHashCode();
        hash = (hash * 31) + (this.UninstallArguments?.GetHashCode() ?? 0);
        hash = (hash * 31) + (this.UninstallExecutableProperty?.GetHashCode() ?? 0);
        return hash;
      }
    }

    public override string ToString()
    {
      // Forwards to the explicit IFileInfo.ToString, so both print the same text.
      return ((IFileInfo)this).ToString();
    }

    #endregion

    #region Explicit Interface Properties

    /// <summary>
    /// These explicit members read and write through the public properties, so a change made
    /// through IFileInfo and one made through the class land in the same field.
    /// </summary>
    string IFileInfo.BrFileInfoName { get { return this.BrFileInfoName; } set { this.BrFileInfoName = value; } }

    string IFileInfo.BrSequencePhase { get { return this.BrSequencePhase; } set { this.BrSequencePhase = value; } }

    string IFileInfo.Description { get { return this.Description; } set { this.Description = value; } }

    string IFileInfo.InstallArguments { get { return this.InstallArguments; } set { this.InstallArguments = value; } }

    string IFileInfo.InstallExecutableProperty { get { return this.InstallExecutableProperty; } set { this.InstallExecutableProperty = value; } }

    bool IFileInfo.SuppressExecUi { get { return this.SuppressExecUi; } set { this.SuppressExecUi = value; } }

    string IFileInfo.UninstallArguments { get { return this.UninstallArguments; } set { this.UninstallArguments = value; } }

    string IFileInfo.UninstallExecutableProperty { get { return this.UninstallExecutableProperty; } set { this.UninstallExecutableProperty = value; } }

    #endregion

    #region Explicit Interface Methods

    string IFileInfo.ToString()
    {
      // The labels InstallCommand and UninstallCommand print the InstallExecutableProperty and
      // UninstallExecutableProperty values, so the text labels differ from the XML element names.
      var sb = new StringBuilder();
      sb.AppendLine("");
      sb.AppendLine("IFileInfo");
      sb.AppendLine("BrFileInfoName: " + this.BrFileInfoName);
      sb.AppendLine("BrSequencePhase: " + this.BrSequencePhase);
      sb.AppendLine("Description: " + this.Description);
      sb.AppendLine("InstallArguments: " + this.InstallArguments);
      sb.AppendLine("InstallCommand: " + this.InstallExecutableProperty);
      sb.AppendLine("SuppressExecUi: " + this.SuppressExecUi);
      sb.AppendLine("UninstallArguments: " + this.UninstallArguments);
      sb.AppendLine("UninstallCommand: " + this.UninstallExecutableProperty);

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
      // Steps past the wrapper start tag; a self-closing wrapper keeps all eight current values.
      reader.Read();
      if (isEmptyElement)
      {
        return;
      }

      // Each call requires this exact element name next and throws XmlException otherwise, so the
      // order must stay in step with WriteXml.
      this.BrFileInfoName = reader.ReadElementString("BrFileInfoName");
      this.BrSequencePhase = reader.ReadElementString("BrSequencePhase");
      this.Description = reader.ReadElementString("Description");
      this.InstallArguments = reader.ReadElementString("InstallArguments");
      this.InstallExecutableProperty = reader.ReadElementString("InstallExecutableProperty");
      // Only the exact text "True" sets the flag, matching bool.ToString in WriteXml.
      this.SuppressExecUi = reader.ReadElementString("SuppressExecUi").Equals(bool.TrueString);
      this.UninstallArguments = reader.ReadElementString("UninstallArguments");
      this.UninstallExecutableProperty = reader.ReadElementString("UninstallExecutableProperty");

      // Consumes the wrapper end tag, leaving the reader after this element.
      reader.ReadEndElement();
    }

    /// <summary>
    /// Writes only the eight children; the caller writes the enclosing element.
    /// </summary>
    public void WriteXml(XmlWriter writer)
    {
      writer.WriteElementString("BrFileInfoName", this.BrFileInfoName);
      writer.WriteElementString("BrSequencePhase", this.BrSequencePhase);
      writer.WriteElementString("Description", this.Description);
      writer.WriteElementString("InstallArguments", this.InstallArguments);
      writer.WriteElementString("InstallExecutableProperty", this.InstallExecutableProperty);
      writer.WriteElementString("SuppressExecUi", this.SuppressExecUi.ToString());
      writer.WriteElementString("UninstallArguments", this.UninstallArguments);
      writer.WriteElementString("UninstallExecutableProperty", this.UninstallExecutableProperty);
    }

    #endregion

    #endregion
  }
}
