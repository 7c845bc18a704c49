/*
 * Holds one setup action: an executable, separate argument strings for a true and a false outcome,
 * a query value, a sequence number, an error text and several flags, and moves it to and from XML
 * and text. XmlSerializer calls WriteXml to write the child elements and ReadXml to read them back
 * in the same fixed order, so the two methods must change together. Equals and GetHashCode use the
 * same ten values, so actions that compare equal also hash alike. IsInternal goes through XML but
 * takes no part in Equals, GetHashCode or ToString.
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
  /// Every string field starts as string.Empty rather than null, so a new instance writes empty
  /// elements and compares equal to another new instance.
  /// </summary>
  public class BSAction : IBSAction, IXmlSerializable
  {
    #region Fields

    private string executable = string.Empty;

    private bool executePostMsiInstall;

    private string falseActionArguments = string.Empty;

    private bool isUI;

    private bool isVital;

    private string name = string.Empty;

    private string queryValue = string.Empty;

    /// <summary>
    /// The field is unsigned, so XML text read into it must be a non-negative number that fits in
    /// 32 bits.
    /// </summary>
    private uint sequenceNumber;

    private string trueActionArguments = string.Empty;

    private string uiErrorMessage = string.Empty;

    private bool isInternal;

    #endregion

    #region Constructors and Destructors

    public BSAction()
    {
    }

    #endregion

    #region Public Properties

    public string Executable { get { return this.executable; } set { this.executable = value; } }

    public bool ExecutePostMsiInstall { get { return this.executePostMsiInstall; } set { this.executePostMsiInstall = value; } }

    public string FalseActionArguments { get { return this.falseActionArguments; } set { this.falseActionArguments = value; } }

    public bool IsUI { get { return this.isUI; } set { this.isUI = value; } }

    public bool IsVital { get { return this.isVital; } set { this.isVital = value; } }

    public string Name { get { return this.name; } set { this.name = value; } }

    public string QueryValue { get { return this.queryValue; } set { this.queryValue = value; } }

    public uint SequenceNumber { get { return this.sequenceNumber; } set { this.sequenceNumber = value; } }

    public string TrueActionArguments { get { return this.trueActionArguments; } set { this.trueActionArguments = value; } }

    public string UiErrorMessage { get { return this.uiErrorMessage; } set { this.uiErrorMessage = value; } }

    public bool IsInternal { get { return this.isInternal; } set { this.isInternal = value; } }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// The checks run in a fixed order and the first mismatch returns false; for example, two
    /// actions that differ only in IsInternal still compare equal.
    /// </summary>
    public override bool Equals(object obj)
    {
      // Another type gives a null toObjectType, like a null obj; both end at the early
      // null-conditional checks while the strings hold their empty defaults.
      var toObjectType = obj as BSAction;

      if (this.Executable != toObjectType?.Executable)
      {
        return false;
      }

      if (this.ExecutePostMsiInstall != toObjectType?.ExecutePostMsiInstall)
      {
        return false;
      }

      if (this.FalseActionArguments != toObjectType?.FalseActionArguments)
      {
        return false;
      }

      if (this.IsUI != toObjectType.IsUI)
      {
        return false;
      }

      if (this.IsVital != toObjectType.IsVital)
      {
        return false;
      }

      if (this.Name != toObjectType.Name)
      {
        return false;
      }

      if (this.QueryValue != toObjectType.QueryValue)
      {
        return false;
      }

      // SequenceNumber is compared by value, so otherwise identical actions at different positions
      // are unequal.
      if (this.SequenceNumber != toObjectType.SequenceNumber)
      {
        return false;
      }

      if (this.TrueActionArguments != toObjectType.TrueActionArguments)
      {
        return false;
      }

      if (this.UiErrorMessage != toObjectType.UiErrorMessage)
      {
        return false;
      }

      return true;
    }

    public override string ToString()
    {
      // Forwards to the explicit IBSAction.ToString below, so the class and the interface print
      // the same text.
      return ((IBSAction)this).ToString();
    }

    /* hashes the same fields that Equals compares */
    public override int GetHashCode()
    {
      // unchecked lets the multiply-and-add wrap on overflow instead of throwing in a checked
      // build. Each value folds in as hash * 31 + valueHash; for example, a null Executable adds
      // 0, giving 17 * 31 = 527 after the first step.
      unchecked
      {
        int hash = 17;
        hash = (hash * 31) + (this.Executable?.GetHashCode() ?? 0);
        hash = (hash * 31) + this.ExecutePostMsiInstall.GetHashCode();
        hash = (hash * 31) + (this.FalseActionArguments?.GetHashCode() ?? 0);
        hash = (hash * 31) + this.IsUI.GetHashCode();
        hash = (hash * 31) + this.IsVital.GetHashCode();
        hash = (hash * 31) + (this.Name?.GetHashCode() ?? 0);
        hash = (hash * 31) + (this.QueryValue?.GetHashCode() ?? 0);
        hash = (hash * 31) + this.SequenceNumber.GetHashCode();
        hash = (hash * 31) + (this.TrueActionArguments?.GetHashCode() ?? 0);
        hash = (hash * 31) + (this.UiErrorMessage?.GetHashCode() ?? 0);
        return hash;
      }
    }

    #endregion

    #region Explicit Interface Properties

    string IBSAction.Executable => this.Executable;

    bool IBSAction.ExecutePostMsiInstall => this.ExecutePostMsiInstall;

    string IBSAction.FalseActionArguments => this.FalseActionArguments;

    bool IBSAction.IsUI => this.IsUI;

    bool IBSAction.IsVital => this.IsVital;

    string IBSAction.Name => this.Name;

    string IBSAction.QueryValue => this.QueryValue;

    uint IBSAction.SequenceNumber => this.SequenceNumber;

    string IBSAction.TrueActionArguments => this.TrueActionArguments;

    string IBSAction.UiErrorMessage => this.UiErrorMessage;

    #endregion

    #region Explicit Interface Methods

    string IBSAction.ToString()
    {
      // The output starts with a blank line and a header, then one "Label: value" line per
      // compared field; IsInternal is not printed, and the last label reads UiErrorMessageString.
      var sb = new StringBuilder();
      sb.AppendLine(string.Empty);
      sb.AppendLine("IBSAction");
      sb.AppendLine("Executable: " + this.Executable);
      sb.AppendLine("ExecutePostMsiInstall: " + this.ExecutePostMsiInstall);
      sb.AppendLine("FalseActionArguments: " + this.FalseActionArguments);
      sb.AppendLine("IsUI: " + this.IsUI);
      sb.AppendLine("IsVital: " + this.IsVital);
      sb.AppendLine("Name: " + this.Name);
      sb.AppendLine("QueryValue: " + this.QueryValue);
      sb.AppendLine("SequenceNumber: " + this.SequenceNumber);
      sb.AppendLine("TrueActionArguments: " + this.TrueActionArguments);
      sb.AppendLine("UiErrorMessageString: " + this.UiErrorMessage);

      return sb.ToString();
    }

    #endregion

    #region Implemented Interfaces

    #region IXmlSerializable

    /// <summary>
    /// Returning null is the usual IXmlSerializable answer when no schema is supplied.
    /// </summary>
    public XmlSchema GetSchema()
    {
      return null;
    }

    public void ReadXml(XmlReader reader)
    {
      // MoveToContent skips whitespace and declarations, so IsEmptyElement is read from the
      // wrapper element itself.
      reader.MoveToContent();
      bool isEmptyElement = reader.IsEmptyElement;
      // Read steps past the wrapper start tag; a self-closing wrapper has no children and no end
      // tag, so the method returns with every property unchanged.
      reader.Read();
      if (isEmptyElement)
      {
        return;
      }

      // Each ReadElementString requires this exact element name next and throws XmlException
      // otherwise, so the order here must match WriteXml.
      this.Executable = reader.ReadElementString("Executable");
      this.FalseActionArguments = reader.ReadElementString("FalseActionArguments");
      // A flag becomes true only for the exact text "True" (bool.TrueString), which is what
      // bool.ToString writes; "true" or "1" read as false.
      this.ExecutePostMsiInstall = reader.ReadElementString("ExecutePostMsiInstall").Equals(bool.TrueString);
      this.IsUI = reader.ReadElementString("IsUI").Equals(bool.TrueString);
      this.IsVital = reader.ReadElementString("IsVital").Equals(bool.TrueString);
      this.IsInternal = reader.ReadElementString("IsInternal").Equals(bool.TrueString);
      this.Name = reader.ReadElementString("Name");
      this.QueryValue = reader.ReadElementString("QueryValue");
      // Convert.ToUInt32 throws FormatException on non-numeric text and OverflowException on
      // negative or too large values.
      this.SequenceNumber = Convert.ToUInt32(reader.ReadElementString("SequenceNumber"));
      this.TrueActionArguments = reader.ReadElementString("TrueActionArguments");
      this.UiErrorMessage = reader.ReadElementString("UiErrorMessage");

      // Consumes the wrapper end tag, so the caller's reader stands just after this element.
      reader.ReadEndElement();
    }

    /// <summary>
    /// Writes only the child elements; the caller writes the enclosing element, as IXmlSerializable
    /// expects. Flags go out as "True"/"False", which ReadXml reads back.
    /// </summary>
    public void WriteXml(XmlWriter writer)
    {
      writer.WriteElementString("Executable", this.Executable);
      writer.WriteElementString("FalseActionArguments", this.FalseActionArguments);
      writer.WriteElementString("ExecutePostMsiInstall", this.ExecutePostMsiInstall.ToString());
      writer.WriteElementString("IsUI", this.IsUI.ToString());
      writer.WriteElementString("IsVital", this.IsVital.ToString());
      writer.WriteElementString("IsInternal", this.IsInternal.ToString());
      writer.WriteElementString("Name", this.Name);
      writer.WriteElementString("QueryValue", this.QueryValue);
      writer.WriteElementString("SequenceNumber", this.SequenceNumber.ToString());
      writer.WriteElementString("TrueActionArguments", this.TrueActionArguments);
      writer.WriteElementString("UiErrorMessage", this.UiErrorMessage);
    }

    #endregion

    #endregion
  }
}
