/*
 * Holds the settings of one Add/Remove Programs entry as sixteen mutable properties, and turns
 * them into XML and back through IXmlSerializable. WriteXml emits one child element per property
 * in a fixed order, and ReadXml demands that exact order, so the two methods must be changed
 * together. The IArpEntry members are explicit getter-only pass-throughs to the public properties.
 * ToString goes through the interface version to build a multi-line listing. Equals compares all
 * sixteen properties while GetHashCode mixes only three of them, which stays consistent because
 * any two equal entries share those three.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using torneTec.SetupGen.SetupGenDB.Interfaces;

namespace torneTec.SetupGen.SetupGenDB
{
    /// <summary>
    /// Describes the Add/Remove Programs entry of an installation.
    /// </summary>
    public class ArpEntry : IArpEntry, IXmlSerializable
    {

        #region Implementation variables

        /// <summary>
        /// Backing fields start as empty strings, zero and false, except _systemComponent, so a
        /// freshly constructed entry serialized without changes writes empty text values,
        /// EstimatedSize 0, NoModify and NoRepair False, and SystemComponent True.
        /// </summary>
        private string _comments = string.Empty;
        private string _contact = string.Empty;
        private string _displayName = string.Empty;
        private long _estimatedSize = 0;
        private string _helpLink = string.Empty;
        private string _helpTelephone = string.Empty;
        private string _iconFileComponent = string.Empty;
        private string _iconFileName = string.Empty;
        private bool _noModify = false;
        private bool _noRepair = false;
        private string _productId = string.Empty;
        private string _publisher = string.Empty;
        private string _readme = string.Empty;
        /// <summary>
        /// Starts true, unlike the other two flags, so an entry counts as a system component until
        /// set otherwise.
        /// </summary>
        private bool _systemComponent = true;
        private string _urlInfoAbout = string.Empty;
        private string _urlUpdateInfo = string.Empty;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public ArpEntry()
        {
        }
        #endregion

        #region Properties

        /// <summary>
        /// Comments.
        /// </summary>
        public string Comments
        {
            get { return _comments; }
            set { _comments = value; }
        }

        /// <summary>
        /// Contact.
        /// </summary>
        public string Contact
        {
            get { return _contact; }
            set { _contact = value; }
        }

        /// <summary>
        /// DisplayName.
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        /// <summary>
        /// EstimatedSize (KBytes).
        /// </summary>
        public long EstimatedSize
        {
            get { return _estimatedSize; }
            set { _estimatedSize = value; }
        }

        /// <summary>
        /// Url to help for this setup.
        /// </summary>
        public string HelpLink
        {
            get { return _helpLink; }
            set { _helpLink = value; }
        }

        /// <summary>
        /// Help phone number.
        /// </summary>
        public string HelpTelephone
        {
            get { return _helpTelephone; }
            set { _helpTelephone = value; }
        }

        /// <summary>
        /// Component to extract the icon file.
        /// </summary>
        public string IconFileComponent
        {
            get { return _iconFileComponent; }
            set { _iconFileComponent = value; }
        }

        /// <summary>
        /// Icon filename.
        /// </summary>
        public string IconFileName
        {
            get { return _iconFileName; }
            set { _iconFileName = value; }
        }

        /// <summary>
        /// No modification possible via ARP.
        /// </summary>
        public bool NoModify
        {
            get { return _noModify; }
            set { _noModify = value; }
        }

        /// <summary>
        /// No repair possible via ARP.
        /// </summary>
        public bool NoRepair
        {
            get { return _noRepair; }
            set { _noRepair = value; }
        }

        /// <summary>
        /// Typically a GUID.
        /// </summary>
        public string ProductId
        {
            get { return _productId; }
            set { _productId = value; }
        }

        /// <summary>
        /// Publisher.
        /// </summary>
        public string Publisher
        {
            get { return _publisher; }
            set { _publisher = value; }
        }

        /// <summary>
        /// Readme file name.
        /// </summary>
        public string Readme
        {
            get { return _readme; }
            set { _readme = value; }
        }

        /// <summary>
        /// Tells whether or not the installed entry is a system component.
        /// </summary>
        public bool SystemComponent
        {
            get { return _systemComponent; }
            set { _systemComponent = value; }
        }

        /// <summary>
        /// Url of the product.
        /// </summary>
        public string UrlInfoAbout
        {
            get { return _urlInfoAbout; }
            set { _urlInfoAbout = value; }
        }

        /// <summary>
        /// Url of the update info page.
        /// </summary>
        public string UrlUpdateInfo
        {
            get { return _urlUpdateInfo; }
            set { _urlUpdateInfo = value; }
        }
        #endregion

        #region Object member overrides

        /// <summary>
        /// Returns the simple comparison result of their properties. GetHashCode method must be overriden too.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // When obj is null or not an ArpEntry, comp is null and every comp?. access yields
            // null. A non-null string property then fails its check, and at the latest the
            // EstimatedSize check fails because a long never equals a null long?, so such calls
            // return false.
            ArpEntry comp = obj as ArpEntry;
            // Strings are compared with the string operators, which compare by value and case, so
            // "Setup" and "setup" make two entries unequal, and so do null and an empty string.
            if (this.Comments != comp?.Comments)
                return false;
            if (this.Contact != comp?.Contact)
                return false;
            if (this.DisplayName != comp?.DisplayName)
                return false;
            if (this.EstimatedSize != comp?.EstimatedSize)
                return false;
            if (this.HelpLink != comp?.HelpLink)
                return false;
            if (this.HelpTelephone != comp?.HelpTelephone)
                return false;
            if (this.IconFileComponent != comp?.IconFileComponent)
                return false;
            if (this.IconFileName != comp?.IconFileName)
                return false;
            if (this.NoModify != comp?.NoModify)
                return false;
            if (this.NoRepair != comp?.NoRepair)
                return false;
            if (this.ProductId != comp?.ProductId)
                return false;
            if (this.Publisher != comp?.Publisher)
                return false;
            if (this.Readme != comp?.Readme)
                return false;
            if (this.SystemComponent != comp?.SystemComponent)
                return false;
            if (this.UrlInfoAbout != comp?.UrlInfoAbout)
                return false;
            if (this.UrlUpdateInfo != comp?.UrlUpdateInfo)
                return false;
            // Reached only when all sixteen properties match; the order of the checks decides only
            // how early a mismatch returns.
            return true;
        }

        /// <summary>
        /// String output for ArpEntry object.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The cast selects the explicit IArpEntry.ToString, so printing an entry directly or
            // through the interface gives the same text.
            return ((IArpEntry)this).ToString();
        }

        /// <summary>
        /// Required method when Equals override is used.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // XOR of three property hashes, with null strings treated as empty. Two entries that
            // differ only in Publisher are unequal but hash alike, which is allowed. Equal entries
            // always hash alike because Equals also checks these three properties.
            return (DisplayName ?? string.Empty).GetHashCode() ^ (ProductId ?? string.Empty).GetHashCode() ^ EstimatedSize.GetHashCode();
        }

        #endregion

        #region IArpEntry member implementations

        /// <summary>
        /// Explicit implementations must match the interface accessors, so these expose only
        /// getters: code holding an IArpEntry reads the same values as the public properties but
        /// cannot set them through that reference.
        /// </summary>
        string IArpEntry.Comments
        {
            get { return this.Comments; }
        }
        string IArpEntry.Contact
        {
            get { return this.Contact; }
        }
        string IArpEntry.DisplayName
        {
            get { return this.DisplayName; }
        }
        long IArpEntry.EstimatedSize
        {
            get { return this.EstimatedSize; }
        }
        string IArpEntry.HelpLink
        {
            get { return this.HelpLink; }
        }
        string IArpEntry.HelpTelephone
        {
            get { return this.HelpTelephone; }
        }
        string IArpEntry.IconFileComponent
        {
            get { return this.IconFileComponent; }
        }
        string IArpEntry.IconFileName
        {
            get { return this.IconFileName; }
        }
        bool IArpEntry.NoModify
        {
            get { return this.NoModify; }
        }
        bool IArpEntry.NoRepair
        {
            get { return this.NoRepair; }
        }
        string IArpEntry.ProductId
        {
            get { return this.ProductId; }
        }
        string IArpEntry.Publisher
        {
            get { return this.Publisher; }
        }
        string IArpEntry.Readme
        {
            get { return this.Readme; }
        }
        bool IArpEntry.SystemComponent
        {
            get { return this.SystemComponent; }
        }
        string IArpEntry.UrlInfoAbout
        {
            get { return this.UrlInfoAbout; }
        }
        string IArpEntry.UrlUpdateInfo
        {
            get { return this.UrlUpdateInfo; }
        }
        string IArpEntry.ToString()
        {
            // Starts with a blank line and an "IArpEntry" heading, then appends one "Name: value"
            // line per property in declaration order. Booleans print as True or False, and
            // EstimatedSize prints as a number, e.g. "EstimatedSize: 2048".
            StringBuilder out_comparison = new StringBuilder();
            out_comparison.AppendLine("");
            out_comparison.AppendLine("IArpEntry");
            out_comparison.AppendLine("Comments: " + this.Comments.ToString());
            out_comparison.AppendLine("Contact: " + this.Contact.ToString());
            out_comparison.AppendLine("DisplayName: " + this.DisplayName.ToString());
            out_comparison.AppendLine("EstimatedSize: " + this.EstimatedSize.ToString());
            out_comparison.AppendLine("HelpLink: " + this.HelpLink.ToString());
            out_comparison.AppendLine("HelpTelephone: " + this.HelpTelephone.ToString());
            out_comparison.AppendLine("IconFileComponent: " + this.IconFileComponent.ToString());
            out_comparison.AppendLine("IconFileName: " + this.IconFileName.ToString());
            out_comparison.AppendLine("NoModify: " + this.NoModify.ToString());
            out_comparison.AppendLine("NoRepair: " + this.NoRepair.ToString());
            out_comparison.AppendLine("ProductId: " + this.ProductId.ToString());
            out_comparison.AppendLine("Publisher: " + this.Publisher.ToString());
            out_comparison.AppendLine("Readme: " + this.Readme.ToString());
            out_comparison.AppendLine("SystemComponent: " + this.SystemComponent.ToString());
            out_comparison.AppendLine("UrlInfoAbout: " + this.UrlInfoAbout.ToString());
            out_comparison.AppendLine("UrlUpdateInfo: " + this.UrlUpdateInfo.ToString());
            return out_comparison.ToString();
        }

        #endregion

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            // Returning null is the usual answer for IXmlSerializable; the element layout is
            // defined only by ReadXml and WriteXml.
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Skips to the wrapper element. IsEmptyElement must be captured before Read, because
            // Read moves past the start tag and the flag would then describe a different node.
            reader.MoveToContent();
            bool isEmptyElement = reader.IsEmptyElement;
            reader.Read();
            // A self-closing wrapper has no children and no end tag, so the method returns right
            // after Read and every property keeps its current value.
            if (isEmptyElement)
            {
                return;
            }
            // Each ReadElementString requires the current element to carry the given name, so the
            // children must appear in exactly this order; a missing, extra or reordered element
            // makes the reader throw an XmlException.
            this.Comments = (string)reader.ReadElementString("Comments");
            this.Contact = (string)reader.ReadElementString("Contact");
            this.DisplayName = (string)reader.ReadElementString("DisplayName");
            // The text is parsed as an Int32 and widened into the long property, so "2048" yields
            // 2048.
            this.EstimatedSize = Convert.ToInt32(reader.ReadElementString("EstimatedSize"));
            this.HelpLink = (string)reader.ReadElementString("HelpLink");
            this.HelpTelephone = (string)reader.ReadElementString("HelpTelephone");
            this.IconFileComponent = (string)reader.ReadElementString("IconFileComponent");
            this.IconFileName = (string)reader.ReadElementString("IconFileName");
            // Only the exact text True, as written by bool.ToString in WriteXml, gives true. The
            // comparison is ordinal, so "true" or "1" read as false.
            this.NoModify = reader.ReadElementString("NoModify").Equals(bool.TrueString);
            this.NoRepair = reader.ReadElementString("NoRepair").Equals(bool.TrueString);
            this.ProductId = (string)reader.ReadElementString("ProductId");
            this.Publisher = (string)reader.ReadElementString("Publisher");
            this.Readme = (string)reader.ReadElementString("Readme");
            this.SystemComponent = reader.ReadElementString("SystemComponent").Equals(bool.TrueString);
            this.UrlInfoAbout = (string)reader.ReadElementString("UrlInfoAbout");
            this.UrlUpdateInfo = (string)reader.ReadElementString("UrlUpdateInfo");

            // Consumes the wrapper end tag, leaving the reader after this element for whatever the
            // caller reads next.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            // Writes only the child elements, in the order ReadXml consumes them; the wrapper
            // start and end tags come from the caller, which XmlSerializer supplies for
            // IXmlSerializable types.
            writer.WriteElementString("Comments", Comments);
            writer.WriteElementString("Contact", Contact);
            writer.WriteElementString("DisplayName", DisplayName);
            // Written with long.ToString and read back by ReadXml through Convert.ToInt32.
            writer.WriteElementString("EstimatedSize", this.EstimatedSize.ToString());
            writer.WriteElementString("HelpLink", HelpLink);
            writer.WriteElementString("HelpTelephone", HelpTelephone);
            writer.WriteElementString("IconFileComponent", IconFileComponent);
            writer.WriteElementString("IconFileName", IconFileName);
            // bool.ToString writes True or False, the exact forms ReadXml tests against
            // bool.TrueString; the same holds for NoRepair and SystemComponent below.
            writer.WriteElementString("NoModify", NoModify.ToString());
            writer.WriteElementString("NoRepair", NoRepair.ToString());
            writer.WriteElementString("ProductId", ProductId);
            writer.WriteElementString("Publisher", Publisher);
            writer.WriteElementString("Readme", Readme);
            writer.WriteElementString("SystemComponent", SystemComponent.ToString());
            writer.WriteElementString("UrlInfoAbout", UrlInfoAbout);
            writer.WriteElementString("UrlUpdateInfo", UrlUpdateInfo);
        }

        #endregion
    }
}
