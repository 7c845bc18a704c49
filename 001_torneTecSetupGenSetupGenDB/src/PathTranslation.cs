/*
 * Holds one path translation entry: a name under BrDirName, an MSI property name, a replacement
 * path and an integer sequence. Its read-write properties are exposed directly and through
 * IPathTranslation. It compares and hashes all four values, and writes and reads them as XML
 * through IXmlSerializable. ReadXml expects the four child elements in exactly the order WriteXml
 * emits them.
 */
using System;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using torneTec.SetupGen.SetupGenDB.Interfaces;

namespace torneTec.SetupGen.SetupGenDB
{
  public class PathTranslation : IPathTranslation, IXmlSerializable
  {
    private string buildrootDirectoryName = string.Empty;
    private string msiPropertyName = string.Empty;
    private int pathTranslationSequence;
    private string replacementPath = string.Empty;

    /// <summary>
    /// XmlSerializer needs a public parameterless constructor to create the instance before it
    /// calls ReadXml.
    /// </summary>
    public PathTranslation()
    {
    }

    public string BrDirName
    {
      get { return this.buildrootDirectoryName; }
      set { this.buildrootDirectoryName = value; }
    }

    public string MSIPropertyName
    {
      get { return this.msiPropertyName; }
      set { this.msiPropertyName = value; }
    }

    public int PathTranslationSequence
    {
      get { return this.pathTranslationSequence; }
      set { this.pathTranslationSequence = value; }
    }

    public string ReplacementPath
    {
      get { return this.replacementPath; }
      set { this.replacementPath = value; }
    }

    /// <summary>
    /// Returns false for objects of another type and for null.
    /// Strings compare ordinally and are case-sensitive.
    /// </summary>
    public override bool Equals(object obj)
    {
      PathTranslation pathTranslationObject = obj as PathTranslation;
      if (pathTranslationObject == null)
      {
        return false;
      }

      if (this.BrDirName != pathTranslationObject.BrDirName)
      {
        return false;
      }

      if (this.MSIPropertyName != pathTranslationObject.MSIPropertyName)
      {
        return false;
      }

      if (this.PathTranslationSequence != pathTranslationObject.PathTranslationSequence)
      {
        return false;
      }

      if (this.ReplacementPath != pathTranslationObject.ReplacementPath)
      {
        return false;
      }

      return true;
    }

    public override string ToString()
    {
      return ((IPathTranslation)this).ToString();
    }

    public override int GetHashCode()
    {
      unchecked
      {
        int hash = 17;
        hash = (hash * 31) + (this.BrDirName == null ? 0 : this.BrDirName.GetHashCode());
        hash = (hash * 31) + (this.MSIPropertyName == null ? 0 : this.MSIPropertyName.GetHashCode());
        // The integer is added as is. Raising the sequence from 3 to 4 adds 1 here, and after the
        // final multiply by 31 the hash rises by 31 when the other values are equal.
        hash = (hash * 31) + this.PathTranslationSequence;
        hash = (hash * 31) + (this.ReplacementPath == null ? 0 : this.ReplacementPath.GetHashCode());
        return hash;
      }
    }

    #region IPathTranslation Members
    /// <summary>
    /// These explicit members forward to the public properties, so setting a value through the
    /// interface changes the same field.
    /// </summary>
    string IPathTranslation.BrDirName
    {
      get { return this.BrDirName; }
      set { this.BrDirName = value; }
    }

    string IPathTranslation.MSIPropertyName
    {
      get { return this.MSIPropertyName; }
      set { this.MSIPropertyName = value; }
    }

    int IPathTranslation.PathTranslationSequence
    {
      get { return this.PathTranslationSequence; }
      set { this.PathTranslationSequence = value; }
    }

    string IPathTranslation.ReplacementPath
    {
      get { return this.ReplacementPath; }
      set { this.ReplacementPath = value; }
    }

    string IPathTranslation.ToString()
    {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.AppendLine(string.Empty);
      stringBuilder.AppendLine("IPathTranslation");

      stringBuilder.AppendLine("BrDirName: " + this.BrDirName.ToString(CultureInfo.InvariantCulture));
      stringBuilder.AppendLine("MSIPropertyName: " + this.MSIPropertyName.ToString(CultureInfo.InvariantCulture));
      stringBuilder.AppendLine("PathTranslationSequence: " + this.PathTranslationSequence.ToString(CultureInfo.InvariantCulture));
      stringBuilder.AppendLine("ReplacementPath: " + this.ReplacementPath.ToString(CultureInfo.InvariantCulture));

      return stringBuilder.ToString();
    }
    #endregion IPathTranslation Members

    #region IXmlSerializable Members
    public XmlSchema GetSchema()
    {
      return null;
    }

    public void ReadXml(XmlReader reader)
    {
      reader.MoveToContent();
      // IsEmptyElement must be read before Read moves past the start tag. For a self-closing
      // wrapper the method returns with the current values unchanged, since there is nothing more
      // to consume.
      bool isEmptyElement = reader.IsEmptyElement;
      reader.Read();
      if (isEmptyElement)
      {
        return;
      }

      // ReadElementString checks each element name in a fixed order, so a missing, renamed or
      // reordered element throws XmlException.
      this.BrDirName = reader.ReadElementString("BrDirName");
      this.MSIPropertyName = reader.ReadElementString("MSIPropertyName");
      // Parsing uses the invariant culture to match WriteXml. Text that is not an integer,
      // including an empty element, throws FormatException.
      this.PathTranslationSequence = Convert.ToInt32(reader.ReadElementString("PathTranslationSequence"), CultureInfo.InvariantCulture);
      this.ReplacementPath = reader.ReadElementString("ReplacementPath");
      // Consumes the wrapper's end tag so the reader is left after this entry for the caller.
      reader.ReadEndElement();
    }

    public void WriteXml(XmlWriter writer)
    {
      // Only the four children are written here. The enclosing element is written by the caller,
      // and ReadXml consumes it.
      writer.WriteElementString("BrDirName", this.BrDirName);
      writer.WriteElementString("MSIPropertyName", this.MSIPropertyName);
      writer.WriteElementString("PathTranslationSequence", this.PathTranslationSequence.ToString(CultureInfo.InvariantCulture));
      writer.WriteElementString("ReplacementPath", this.ReplacementPath);
    }
    #endregion IXmlSerializable Members
  }
}
