/*
 * Holds one shortcut record as thirteen settable properties and exposes them read-only through
 * IShortCut. Equals and GetHashCode both use the same thirteen values, so records that compare
 * equal also hash alike. The record round-trips through XML: WriteXml emits one child element per
 * property in a fixed order, and ReadXml expects exactly that order back. Any property added,
 * removed or reordered must be changed in both methods, and also in Equals and GetHashCode.
 */
namespace torneTec.SetupGen.SetupGenDB
{
    using System;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Xml.Schema;

    using torneTec.SetupGen.SetupGenDB.Interfaces;

    /// <summary>
    /// Instances are mutable, so a record must not be changed while it is stored as a key in a
    /// hash-based collection, because its hash code would move.
    /// </summary>
    public class ShortCut : IShortCut, IXmlSerializable
    {
        public ShortCut() { }

        #region Properties

        #region Arguments
        /// <summary>
        /// Every string field starts as "" so a new record has no nulls, but the setters still
        /// accept null.
        /// </summary>
        private string arguments = "";
        public string Arguments
        {
          get
          {
            return arguments;
          }
          set
          {
            arguments = value;
          }
        }
        #endregion

        #region BrComponentName
        private string buildresultComponentName = "";
        public string BrComponentName
        {
          get
          {
            return buildresultComponentName;
          }
          set
          {
            buildresultComponentName = value;
          }
        }
        #endregion

        #region Description
        private string description = "";
        public string Description
        {
          get
          {
            return description;
          }
          set
          {
            description = value;
          }
        }
        #endregion

        #region DestPath
        private string destPath = "";
        public string DestPath
        {
          get
          {
            return destPath;
          }
          set
          {
            destPath = value;
          }
        }
        #endregion

        #region IconFileComponent
        private string iconFileComponent = "";
        public string IconFileComponent
        {
          get
          {
            return iconFileComponent;
          }
          set
          {
            iconFileComponent = value;
          }
        }
        #endregion

        #region IconFileName
        private string iconFileName = "";
        public string IconFileName
        {
          get
          {
            return iconFileName;
          }
          set
          {
            iconFileName = value;
          }
        }
        #endregion

        #region IconIndex
        /// <summary>
        /// Kept as text, and no numeric check is made here or when it is read from XML.
        /// </summary>
        private string iconIndex = "";
        public string IconIndex
        {
          get
          {
            return iconIndex;
          }
          set
          {
            iconIndex = value;
          }
        }
        #endregion

        #region Name
        private string name = "";
        public string Name
        {
          get
          {
            return name;
          }
          set
          {
            name = value;
          }
        }
        #endregion

        #region ShortcutName
        private string shortcutName = "";
        public string ShortcutName
        {
          get
          {
            return shortcutName;
          }
          set
          {
            shortcutName = value;
          }
        }
        #endregion

        #region ShowMaximized
        /// <summary>
        /// The two window flags are stored independently, and nothing here stops both from being
        /// true.
        /// </summary>
        private bool showMaximized = false;
        public bool ShowMaximized
        {
          get
          {
            return showMaximized;
          }
          set
          {
            showMaximized = value;
          }
        }
        #endregion

        #region ShowMinimized
        private bool showMinimized = false;
        public bool ShowMinimized
        {
          get
          {
            return showMinimized;
          }
          set
          {
            showMinimized = value;
          }
        }
        #endregion

        #region Target
        private string target = "";
        public string Target
        {
          get
          {
            return target;
          }
          set
          {
            target = value;
          }
        }
        #endregion

        #region WorkDir
        private string workingDirectory = "";
        public string WorkDir
        {
          get
          {
            return workingDirectory;
          }
          set
          {
            workingDirectory = value;
          }
        }
        #endregion

        #endregion

        #region GetHashCode
        /// <summary>
        /// Folds the eleven strings and then the two flags into the hash, multiplying by 31 at each
        /// step so the position of each value counts as well as its content.
        /// </summary>
        public override int GetHashCode()
        {
          // Lets the repeated multiplication wrap on overflow instead of throwing in a checked
          // build.
          unchecked
          {
            int hash = 17;
            foreach (string s in new string[] { Arguments, BrComponentName, Description, DestPath, IconFileComponent,
                                                IconFileName, IconIndex, Name, ShortcutName, Target, WorkDir })
              hash = hash * 31 + (s == null ? 0 : s.GetHashCode());
            // A flag adds 1 or 0 and is then multiplied by 31 once more, so toggling ShowMaximized
            // alone changes the final hash by exactly 31.
            hash = hash * 31 + (ShowMaximized ? 1 : 0);
            return hash * 31 + (ShowMinimized ? 1 : 0);
          }
        }
        #endregion GetHashCode

        #region Equals
        /// <summary>
        /// Matches when every one of the thirteen properties is equal, using string value
        /// comparison, so two nulls count as equal and null never equals "".
        /// </summary>
        public override bool Equals(object obj)
        {
          // The "as" cast makes a null argument, another type or a different object all return
          // false rather than throw. A subclass instance can still match.
          ShortCut tmpShortCut = obj as ShortCut;
          if (tmpShortCut == null)
            return false;
          if (Arguments != tmpShortCut.Arguments)
            return false;
          if (BrComponentName != tmpShortCut.BrComponentName)
            return false;
          if (Description != tmpShortCut.Description)
            return false;
          if (DestPath != tmpShortCut.DestPath)
            return false;
          if (IconFileComponent != tmpShortCut.IconFileComponent)
            return false;
          if (IconFileName != tmpShortCut.IconFileName)
            return false;
          if (IconIndex != tmpShortCut.IconIndex)
            return false;
          if (Name != tmpShortCut.Name)
            return false;
          if (ShortcutName != tmpShortCut.ShortcutName)
            return false;
          if (ShowMaximized != tmpShortCut.ShowMaximized)
            return false;
          if (ShowMinimized != tmpShortCut.ShowMinimized)
            return false;
          if (Target != tmpShortCut.Target)
            return false;
          if (WorkDir != tmpShortCut.WorkDir)
            return false;

          return true;
        }
        #endregion

        #region ToString
        /// <summary>
        /// Routes the public override through the explicit IShortCut implementation so both give
        /// the same text.
        /// </summary>
        public override string ToString()
        {
            return ((IShortCut)this).ToString();
        }
        #endregion

        #region Implementation of IShortCut
        /// <summary>
        /// Each explicit member returns only a getter, so code holding an IShortCut reference can
        /// read the record but not change it.
        /// </summary>
        string IShortCut.Arguments
        {
            get { return Arguments; }
        }
        string IShortCut.BrComponentName
        {
            get { return BrComponentName; }
        }
        string IShortCut.Description
        {
            get { return Description; }
        }
        string IShortCut.DestPath
        {
            get { return DestPath; }
        }
        string IShortCut.IconFileComponent
        {
            get { return IconFileComponent; }
        }
        string IShortCut.IconFileName
        {
            get { return IconFileName; }
        }
        string IShortCut.IconIndex
        {
            get { return IconIndex; }
        }
        string IShortCut.Name
        {
            get { return Name; }
        }
        string IShortCut.ShortcutName
        {
            get { return ShortcutName; }
        }
        bool IShortCut.ShowMaximized
        {
            get { return ShowMaximized; }
        }
        bool IShortCut.ShowMinimized
        {
            get { return ShowMinimized; }
        }
        string IShortCut.Target
        {
            get { return Target; }
        }
        string IShortCut.WorkDir
        {
            get { return WorkDir; }
        }

        /// <summary>
        /// Builds a multi-line dump with a leading blank line, a header line, then one "Name:
        /// value" line per property in alphabetical order.
        /// </summary>
        string IShortCut.ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine();
            sb.AppendLine("IShortCut");
            // Calling ToString on each string property throws NullReferenceException if that
            // property was set to null, unlike Equals and GetHashCode, which accept nulls.
            sb.AppendLine("Arguments: " + this.Arguments.ToString());
            sb.AppendLine("BrComponentName: " + this.BrComponentName.ToString());
            sb.AppendLine("Description: " + this.Description.ToString());
            sb.AppendLine("DestPath: " + this.DestPath.ToString());
            sb.AppendLine("IconFileComponent: " + this.IconFileComponent.ToString());
            sb.AppendLine("IconFileName: " + this.IconFileName.ToString());
            sb.AppendLine("IconIndex: " + this.IconIndex.ToString());
            sb.AppendLine("Name: " + this.Name.ToString());
            sb.AppendLine("ShortcutName: " + this.ShortcutName.ToString());
            sb.AppendLine("ShowMaximized: " + this.ShowMaximized.ToString());
            sb.AppendLine("ShowMinimized: " + this.ShowMinimized.ToString());
            sb.AppendLine("Target: " + this.Target.ToString());
            sb.AppendLine("WorkDir: " + this.WorkDir.ToString());

            return sb.ToString();
        }
        #endregion

        #region Implementation of IXmlSerializable
        /// <summary>
        /// Returning null is the usual IXmlSerializable answer when no schema is provided.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads back the layout that WriteXml produces, starting on the record's wrapper element
        /// and consuming it fully.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // Skips any declaration, comments or whitespace so the reader sits on the wrapper
            // element itself.
            reader.MoveToContent();
            // IsEmptyElement must be captured before Read, which moves past the start tag. An
            // empty wrapper such as <ShortCut/> has no end tag to consume and leaves every
            // property unchanged.
            bool isEmptyElement = reader.IsEmptyElement;
            reader.Read();
            if (isEmptyElement)
                return;

            // ReadElementString requires the next element to have exactly this name, so a missing,
            // extra or reordered child throws XmlException instead of being skipped.
            Arguments = reader.ReadElementString("Arguments");
            BrComponentName = reader.ReadElementString("BrComponentName");
            Description = reader.ReadElementString("Description");
            DestPath = reader.ReadElementString("DestPath");
            IconFileComponent = reader.ReadElementString("IconFileComponent");
            IconFileName = reader.ReadElementString("IconFileName");
            IconIndex = reader.ReadElementString("IconIndex");
            Name = reader.ReadElementString("Name");
            ShortcutName = reader.ReadElementString("ShortcutName");
            // The comparison is ordinal and case-sensitive against "True", so "True" gives true
            // while "true", "1" or an empty element all give false.
            ShowMaximized = reader.ReadElementString("ShowMaximized").Equals(bool.TrueString);
            ShowMinimized = reader.ReadElementString("ShowMinimized").Equals(bool.TrueString);
            Target = reader.ReadElementString("Target");
            WorkDir = reader.ReadElementString("WorkDir");

            // Consumes the record's end tag, so the caller's reader continues after this element.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes only the child elements, because the surrounding wrapper element is written by
        /// the caller, as IXmlSerializable requires.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("Arguments", Arguments);
            writer.WriteElementString("BrComponentName", BrComponentName);
            writer.WriteElementString("Description", Description);
            writer.WriteElementString("DestPath", DestPath);
            writer.WriteElementString("IconFileComponent", IconFileComponent);
            writer.WriteElementString("IconFileName", IconFileName);
            writer.WriteElementString("IconIndex", IconIndex);
            writer.WriteElementString("Name", Name);
            writer.WriteElementString("ShortcutName", ShortcutName);
            // bool.ToString yields "True" or "False", which is the exact text ReadXml compares
            // against.
            writer.WriteElementString("ShowMaximized", ShowMaximized.ToString());
            writer.WriteElementString("ShowMinimized", ShowMinimized.ToString());
            writer.WriteElementString("Target", Target);
            writer.WriteElementString("WorkDir", WorkDir);
        }
        #endregion
    }
}
