/*
 * Holds one service definition for setup generation: account and password, start and stop
 * behavior, three failure actions, and two ordered lists of service and group dependencies, with
 * most values kept as strings. Values are set through the public properties and exposed read-only
 * through IServiceDefinition. They are round-tripped through IXmlSerializable, where ReadXml must
 * consume elements in exactly the order WriteXml writes them: all scalar values first, then the
 * two list wrappers. Equals compares every value, including both lists item by item, while
 * GetHashCode uses ServiceName alone. ToString prints every value except the password, which it
 * masks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using torneTec.SetupGen.SetupGenDB.Interfaces;

namespace torneTec.SetupGen.SetupGenDB
{
  public class ServiceDefinition : IServiceDefinition, IXmlSerializable
  {
    /// <summary>
    /// String fields start empty rather than null, because ToString calls ToString on each of them
    /// and throws NullReferenceException on a null value.
    /// </summary>
    private string account = "";
    private string arguments = "";
    private string autoRemove = "";
    private string autoStop = "";
    private string buildresultComponentName = "";
    private string description = "";
    private string displayName = "";
    /// <summary>
    /// The bool fields default to false, so a definition that is never set, or is read from a
    /// self-closing element, has every flag off.
    /// </summary>
    private bool eraseDescription;
    private string errorControl = "";
    private string firstFailureActionType = "";
    private string group = "";
    private bool isInteractive;
    private bool isVital;
    private string loadOrderGroup = "";
    private string password = "";
    private string programmCommandLine = "";
    private string rebootMessage = "";
    private string remove = "";
    private string resetPeriodInDays = "";
    private string restartServiceDelayInSeconds = "";
    private string secondFailureActionType = "";
    /// <summary>
    /// Both lists are created once and have no setter. Callers add and remove items on the instance
    /// the property returns, and ReadXml appends to it.
    /// </summary>
    private List<string> serviceDependencies = new List<string>();
    private string serviceExecutable = "";
    private List<string> serviceGroupDependencies = new List<string>();
    private string serviceInstallStart = "";
    private string serviceName = "";
    private string start = "";
    private string stop = "";
    private string thirdFailureActionType = "";
    private string type = "";
    private bool waitForCompletion;

    /// <summary>
    /// XmlSerializer needs this public parameterless constructor to create an instance before it
    /// calls ReadXml.
    /// </summary>
    public ServiceDefinition()
    {
    }

    public string Account
    {
      get { return this.account; }
      set { this.account = value; }
    }

    public string Arguments
    {
      get { return this.arguments; }
      set { this.arguments = value; }
    }

    public string AutoRemove
    {
      get { return this.autoRemove; }
      set { this.autoRemove = value; }
    }

    public string AutoStop
    {
      get { return this.autoStop; }
      set { this.autoStop = value; }
    }

    public string BrComponentName
    {
      get { return this.buildresultComponentName; }
      set { this.buildresultComponentName = value; }
    }

    public string Description
    {
      get { return this.description; }
      set { this.description = value; }
    }

    public string DisplayName
    {
      get { return this.displayName; }
      set { this.displayName = value; }
    }

    public bool EraseDescription
    {
      get { return this.eraseDescription; }
      set { this.eraseDescription = value; }
    }

    public string ErrorControl
    {
      get { return this.errorControl; }
      set { this.errorControl = value; }
    }

    public string FirstFailureActionType
    {
      get { return this.firstFailureActionType; }
      set { this.firstFailureActionType = value; }
    }

    public string Group
    {
      get { return this.group; }
      set { this.group = value; }
    }

    public bool IsInteractive
    {
      get { return this.isInteractive; }
      set { this.isInteractive = value; }
    }

    public bool IsVital
    {
      get { return this.isVital; }
      set { this.isVital = value; }
    }

    public string LoadOrderGroup
    {
      get { return this.loadOrderGroup; }
      set { this.loadOrderGroup = value; }
    }

    /// <summary>
    /// Stored as plain text. ToString masks it, while WriteXml writes it and ReadXml reads it
    /// unchanged.
    /// </summary>
    public string Password
    {
      get { return this.password; }
      set { this.password = value; }
    }

    public string ProgrammCommandLine
    {
      get { return this.programmCommandLine; }
      set { this.programmCommandLine = value; }
    }

    public string RebootMessage
    {
      get { return this.rebootMessage; }
      set { this.rebootMessage = value; }
    }

    public string Remove
    {
      get { return this.remove; }
      set { this.remove = value; }
    }

    public string ResetPeriodInDays
    {
      get { return this.resetPeriodInDays; }
      set { this.resetPeriodInDays = value; }
    }

    public string RestartServiceDelayInSeconds
    {
      get { return this.restartServiceDelayInSeconds; }
      set { this.restartServiceDelayInSeconds = value; }
    }

    public string SecondFailureActionType
    {
      get { return this.secondFailureActionType; }
      set { this.secondFailureActionType = value; }
    }

    /// <summary>
    /// Returns the list itself, so changes made through it show in Equals, ToString and WriteXml.
    /// </summary>
    public List<string> ServiceDependencies
    {
      get { return this.serviceDependencies; }
    }

    public string ServiceExecutable
    {
      get { return this.serviceExecutable; }
      set { this.serviceExecutable = value; }
    }

    /// <summary>
    /// Like ServiceDependencies, this is a read-only property over a single list that callers fill
    /// in place.
    /// </summary>
    public List<string> ServiceGroupDependencies
    {
      get { return this.serviceGroupDependencies; }
    }

    public string ServiceInstallStart
    {
      get { return this.serviceInstallStart; }
      set { this.serviceInstallStart = value; }
    }

    public string ServiceName
    {
      get { return this.serviceName; }
      set { this.serviceName = value; }
    }

    public string Start
    {
      get { return this.start; }
      set { this.start = value; }
    }

    public string Stop
    {
      get { return this.stop; }
      set { this.stop = value; }
    }

    public string ThirdFailureActionType
    {
      get { return this.thirdFailureActionType; }
      set { this.thirdFailureActionType = value; }
    }

    public string Type
    {
      get { return this.type; }
      set { this.type = value; }
    }

    public bool WaitForCompletion
    {
      get { return this.waitForCompletion; }
      set { this.waitForCompletion = value; }
    }

    /// <summary>
    /// Returns false for null and for another type. Strings
    /// compare ordinally and case-sensitively.
    /// </summary>
    public override bool Equals(object obj)
    {
      ServiceDefinition other = obj as ServiceDefinition;
      if (other == null)
      {
        return false;
      }

      // Each check returns at the first difference. The string fields use ==, which treats two
      // nulls as equal and treats null and an empty string as different.
      if (this.Account != other.Account)
      {
        return false;
      }

      if (this.Arguments != other.Arguments)
      {
        return false;
      }

      if (this.AutoRemove != other.AutoRemove)
      {
        return false;
      }

      if (this.AutoStop != other.AutoStop)
      {
        return false;
      }

      if (this.BrComponentName != other.BrComponentName)
      {
        return false;
      }

      if (this.Description != other.Description)
      {
        return false;
      }

      if (this.DisplayName != other.DisplayName)
      {
        return false;
      }

      if (this.EraseDescription != other.EraseDescription)
      {
        return false;
      }

      if (this.ErrorControl != other.ErrorControl)
      {
        return false;
      }

      if (this.FirstFailureActionType != other.FirstFailureActionType)
      {
        return false;
      }

      if (this.Group != other.Group)
      {
        return false;
      }

      if (this.IsInteractive != other.IsInteractive)
      {
        return false;
      }

      if (this.IsVital != other.IsVital)
      {
        return false;
      }

      if (this.LoadOrderGroup != other.LoadOrderGroup)
      {
        return false;
      }

      if (this.Password != other.Password)
      {
        return false;
      }

      if (this.ProgrammCommandLine != other.ProgrammCommandLine)
      {
        return false;
      }

      if (this.RebootMessage != other.RebootMessage)
      {
        return false;
      }

      if (this.Remove != other.Remove)
      {
        return false;
      }

      if (this.ResetPeriodInDays != other.ResetPeriodInDays)
      {
        return false;
      }

      if (this.RestartServiceDelayInSeconds != other.RestartServiceDelayInSeconds)
      {
        return false;
      }

      if (this.SecondFailureActionType != other.SecondFailureActionType)
      {
        return false;
      }

      // The lists must match in length and then item by item in order. The lists a, b and b, a
      // have equal counts but fail at index 0.
      if (this.ServiceDependencies.Count != other.ServiceDependencies.Count)
      {
        return false;
      }

      for (int i = 0; i < this.ServiceDependencies.Count; i++)
      {
        // Each item uses string.Equals, which is ordinal and case-sensitive. A null item in this
        // object's list throws NullReferenceException, while a null item only in the other list
        // just makes the lists unequal.
        if (!this.ServiceDependencies[i].Equals(other.ServiceDependencies[i]))
        {
          return false;
        }
      }

      // ServiceExecutable is checked between the two list checks, following declaration order. The
      // order changes only which difference is found first, not the result.
      if (this.ServiceExecutable != other.ServiceExecutable)
      {
        return false;
      }

      // The group list follows the same rule as ServiceDependencies: count first, then each
      // position.
      if (this.ServiceGroupDependencies.Count != other.ServiceGroupDependencies.Count)
      {
        return false;
      }

      for (int i = 0; i < this.ServiceGroupDependencies.Count; i++)
      {
        if (!this.ServiceGroupDependencies[i].Equals(other.ServiceGroupDependencies[i]))
        {
          return false;
        }
      }

      if (this.ServiceInstallStart != other.ServiceInstallStart)
      {
        return false;
      }

      if (this.ServiceName != other.ServiceName)
      {
        return false;
      }

      if (this.Start != other.Start)
      {
        return false;
      }

      if (this.Stop != other.Stop)
      {
        return false;
      }

      if (this.ThirdFailureActionType != other.ThirdFailureActionType)
      {
        return false;
      }

      if (this.Type != other.Type)
      {
        return false;
      }

      if (this.WaitForCompletion != other.WaitForCompletion)
      {
        return false;
      }

      return true;
    }

    public override string ToString()
    {
      // The cast selects the explicit IServiceDefinition.ToString, so this override does not call
      // itself.
      return ((IServiceDefinition)this).ToString();
    }

    public override int GetHashCode()
    {
      // Only ServiceName feeds the hash. This stays consistent with Equals, because equal
      // definitions have equal names. Definitions that differ only in other values share a hash,
      // and a null name gives 0. Changing ServiceName after the object is stored in a hash-based
      // collection leaves it under its old hash.
      return this.ServiceName?.GetHashCode() ?? 0;
    }

    #region Implementation of IServiceDefinition
    /// <summary>
    /// Interface users get getters only, and the setters are reachable only through the class type.
    /// </summary>
    string IServiceDefinition.Account
    {
      get { return this.Account; }
    }

    string IServiceDefinition.Arguments
    {
      get { return this.Arguments; }
    }

    string IServiceDefinition.AutoRemove
    {
      get { return this.AutoRemove; }
    }

    string IServiceDefinition.AutoStop
    {
      get { return this.AutoStop; }
    }

    string IServiceDefinition.BrComponentName
    {
      get { return this.BrComponentName; }
    }

    string IServiceDefinition.Description
    {
      get { return this.Description; }
    }

    string IServiceDefinition.DisplayName
    {
      get { return this.DisplayName; }
    }

    bool IServiceDefinition.EraseDescription
    {
      get { return this.EraseDescription; }
    }

    string IServiceDefinition.ErrorControl
    {
      get { return this.ErrorControl; }
    }

    string IServiceDefinition.FirstFailureActionType
    {
      get { return this.FirstFailureActionType; }
    }

    string IServiceDefinition.Group
    {
      get { return this.Group; }
    }

    bool IServiceDefinition.IsInteractive
    {
      get { return this.IsInteractive; }
    }

    bool IServiceDefinition.IsVital
    {
      get { return this.IsVital; }
    }

    string IServiceDefinition.LoadOrderGroup
    {
      get { return this.LoadOrderGroup; }
    }

    string IServiceDefinition.Password
    {
      get { return this.Password; }
    }

    string IServiceDefinition.ProgrammCommandLine
    {
      get { return this.ProgrammCommandLine; }
    }

    string IServiceDefinition.RebootMessage
    {
      get { return this.RebootMessage; }
    }

    string IServiceDefinition.Remove
    {
      get { return this.Remove; }
    }

    string IServiceDefinition.ResetPeriodInDays
    {
      get { return this.ResetPeriodInDays; }
    }

    string IServiceDefinition.RestartServiceDelayInSeconds
    {
      get { return this.RestartServiceDelayInSeconds; }
    }

    string IServiceDefinition.SecondFailureActionType
    {
      get { return this.SecondFailureActionType; }
    }

    /// <summary>
    /// The list is returned as IEnumerable&lt;string&gt; without copying, so an interface user sees
    /// later changes made through the class.
    /// </summary>
    IEnumerable<string> IServiceDefinition.ServiceDependencies
    {
      get { return this.ServiceDependencies; }
    }

    string IServiceDefinition.ServiceExecutable
    {
      get { return this.ServiceExecutable; }
    }

    IEnumerable<string> IServiceDefinition.ServiceGroupDependencies
    {
      get { return this.ServiceGroupDependencies; }
    }

    string IServiceDefinition.ServiceInstallStart
    {
      get { return this.ServiceInstallStart; }
    }

    string IServiceDefinition.ServiceName
    {
      get { return this.ServiceName; }
    }

    string IServiceDefinition.Start
    {
      get { return this.Start; }
    }

    string IServiceDefinition.Stop
    {
      get { return this.Stop; }
    }

    string IServiceDefinition.ThirdFailureActionType
    {
      get { return this.ThirdFailureActionType; }
    }

    string IServiceDefinition.Type
    {
      get { return this.Type; }
    }

    bool IServiceDefinition.WaitForCompletion
    {
      get { return this.WaitForCompletion; }
    }

    /// <summary>
    /// The text starts with an empty line and lists the values in the order the properties are
    /// declared.
    /// </summary>
    string IServiceDefinition.ToString()
    {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.AppendLine("");
      stringBuilder.AppendLine("IServiceDefinition");

      stringBuilder.AppendLine("Account: " + this.Account.ToString(CultureInfo.InvariantCulture));
      stringBuilder.AppendLine("Arguments: " + this.Arguments.ToString(CultureInfo.InvariantCulture));
      stringBuilder.AppendLine("AutoRemove: " + this.AutoRemove.ToString(CultureInfo.InvariantCulture));
      stringBuilder.AppendLine("AutoStop: " + this.AutoStop.ToString(CultureInfo.InvariantCulture));
      stringBuilder.AppendLine("BrComponentName: " + this.BrComponentName.ToString(CultureInfo.InvariantCulture));
      stringBuilder.AppendLine("Description: " + this.Description.ToString(CultureInfo.InvariantCulture));
      stringBuilder.AppendLine("DisplayName: " + this.DisplayName.ToString(CultureInfo.InvariantCulture));
      // Booleans print as True or False, and bool.ToString ignores the format provider.
      stringBuilder.AppendLine("EraseDescription: " + this.EraseDescription.ToString(CultureInfo.InvariantCulture));
      stringBuilder.AppendLine("ErrorControl: " + this.ErrorControl.ToString(CultureInfo.InvariantCulture));
      stringBuilder.AppendLine("FirstFailureActionType: " + this.FirstFailureActionType.ToString(CultureInfo.InvariantCulture));
      stringBuilder.AppendLine("Group: " + this.Group.ToString(CultureInfo.InvariantCulture));
      stringBuilder.AppendLine("IsInteractive: " + this.IsInteractive.ToString(CultureInfo.InvariantCulture));
      stringBuilder.AppendLine("IsVital: " + this.IsVital.ToString(CultureInfo.InvariantCulture));
      stringBuilder.AppendLine("LoadOrderGroup: " + this.LoadOrderGroup.ToString(CultureInfo.InvariantCulture));
      // The password is never printed. The line shows a fixed mask whatever the value, even an
      // empty one.
      stringBuilder.AppendLine("Password: ********");
      stringBuilder.AppendLine("ProgrammCommandLine: " + this.ProgrammCommandLine.ToString(CultureInfo.InvariantCulture));
      stringBuilder.AppendLine("RebootMessage: " + this.RebootMessage.ToString(CultureInfo.InvariantCulture));
      stringBuilder.AppendLine("Remove: " + this.Remove.ToString(CultureInfo.InvariantCulture));
      stringBuilder.AppendLine("ResetPeriodInDays: " + this.ResetPeriodInDays.ToString(CultureInfo.InvariantCulture));
      stringBuilder.AppendLine("RestartServiceDelayInSeconds: " + this.RestartServiceDelayInSeconds.ToString(CultureInfo.InvariantCulture));
      stringBuilder.AppendLine("SecondFailureActionType: " + this.SecondFailureActionType.ToString(CultureInfo.InvariantCulture));
      // Both lists print at their declared positions among the string values, not after them as in
      // the XML.
      stringBuilder.AppendLine("ServiceDependencies:");
      // For two dependencies the heading is followed by six lines: Service:+++, the first name and
      // Service:---, then the same three for the second. An empty list prints the heading alone.
      foreach (string service in this.ServiceDependencies)
      {
        stringBuilder.AppendLine("Service:+++");
        // Items must be non-null, since ToString on a null item throws NullReferenceException.
        stringBuilder.AppendLine(service.ToString(CultureInfo.InvariantCulture));
        stringBuilder.AppendLine("Service:---");
      }

      stringBuilder.AppendLine("ServiceExecutable: " + this.ServiceExecutable.ToString(CultureInfo.InvariantCulture));
      stringBuilder.AppendLine("ServiceGroupDependencies:");
      foreach (string serviceGroup in this.ServiceGroupDependencies)
      {
        stringBuilder.AppendLine("ServiceGroup:+++");
        stringBuilder.AppendLine(serviceGroup.ToString(CultureInfo.InvariantCulture));
        stringBuilder.AppendLine("ServiceGroup:---");
      }

      stringBuilder.AppendLine("ServiceInstallStart: " + this.ServiceInstallStart.ToString(CultureInfo.InvariantCulture));
      stringBuilder.AppendLine("ServiceName: " + this.ServiceName.ToString(CultureInfo.InvariantCulture));
      stringBuilder.AppendLine("Start: " + this.Start.ToString(CultureInfo.InvariantCulture));
      stringBuilder.AppendLine("Stop: " + this.Stop.ToString(CultureInfo.InvariantCulture));
      stringBuilder.AppendLine("ThirdFailureActionType: " + this.ThirdFailureActionType.ToString(CultureInfo.InvariantCulture));
      stringBuilder.AppendLine("Type: " + this.Type.ToString(CultureInfo.InvariantCulture));
      stringBuilder.AppendLine("WaitForCompletion: " + this.WaitForCompletion.ToString(CultureInfo.InvariantCulture));

      return stringBuilder.ToString();
    }
    #endregion Implementation of IServiceDefinition

    #region Implementation of IXmlSerializable
    /// <summary>
    /// No schema is supplied, so the XML form is defined entirely by ReadXml and WriteXml.
    /// </summary>
    public XmlSchema GetSchema()
    {
      return null;
    }

    public void ReadXml(XmlReader reader)
    {
      // MoveToContent skips declarations, comments and whitespace, so the reader sits on the
      // definition's wrapper element.
      reader.MoveToContent();
      // IsEmptyElement has to be captured before Read moves past the start tag. A self-closing
      // wrapper leaves every value and both lists as they were.
      bool isEmptyElement = reader.IsEmptyElement;
      reader.Read();
      if (isEmptyElement)
      {
        return;
      }

      // Each ReadElementString checks the element name, so the scalar elements must appear in
      // exactly this order, which matches WriteXml. A missing or out-of-order element throws
      // XmlException.
      this.Account = reader.ReadElementString("Account");
      this.Arguments = reader.ReadElementString("Arguments");
      this.AutoRemove = reader.ReadElementString("AutoRemove");
      this.AutoStop = reader.ReadElementString("AutoStop");
      this.BrComponentName = reader.ReadElementString("BrComponentName");
      this.Description = reader.ReadElementString("Description");
      this.DisplayName = reader.ReadElementString("DisplayName");
      // A boolean reads as true only for the exact text True, which bool.ToString writes in
      // WriteXml. False, true or an empty element all read as false rather than failing.
      this.EraseDescription = reader.ReadElementString("EraseDescription").Equals(bool.TrueString);
      this.ErrorControl = reader.ReadElementString("ErrorControl");
      this.FirstFailureActionType = reader.ReadElementString("FirstFailureActionType");
      this.Group = reader.ReadElementString("Group");
      this.IsInteractive = reader.ReadElementString("IsInteractive").Equals(bool.TrueString);
      this.IsVital = reader.ReadElementString("IsVital").Equals(bool.TrueString);
      this.LoadOrderGroup = reader.ReadElementString("LoadOrderGroup");
      this.Password = reader.ReadElementString("Password");
      this.ProgrammCommandLine = reader.ReadElementString("ProgrammCommandLine");
      this.RebootMessage = reader.ReadElementString("RebootMessage");
      this.Remove = reader.ReadElementString("Remove");
      this.ResetPeriodInDays = reader.ReadElementString("ResetPeriodInDays");
      this.RestartServiceDelayInSeconds = reader.ReadElementString("RestartServiceDelayInSeconds");
      this.SecondFailureActionType = reader.ReadElementString("SecondFailureActionType");
      this.ServiceExecutable = reader.ReadElementString("ServiceExecutable");
      this.ServiceInstallStart = reader.ReadElementString("ServiceInstallStart");
      // ServiceName is the value GetHashCode uses. It is read like any other string, and an empty
      // element gives an empty name, not null.
      this.ServiceName = reader.ReadElementString("ServiceName");
      this.Start = reader.ReadElementString("Start");
      this.Stop = reader.ReadElementString("Stop");
      this.ThirdFailureActionType = reader.ReadElementString("ThirdFailureActionType");
      this.Type = reader.ReadElementString("Type");
      this.WaitForCompletion = reader.ReadElementString("WaitForCompletion").Equals(bool.TrueString);
      // The lists come after all scalar values, each in its own wrapper element, which must be
      // present even when the list is empty.
      reader.ReadStartElement("ServiceDependencies");
      // The loop reads Service children until it reaches the wrapper's end tag, so an empty
      // wrapper skips the loop, and a child with another name throws XmlException. Items are
      // appended without clearing the list, so reading into an instance that already has items
      // keeps the old items ahead of the new ones.
      while (reader.NodeType != XmlNodeType.EndElement)
      {
        string item = reader.ReadElementString("Service");
        this.ServiceDependencies.Add(item);
      }

      // Closes the ServiceDependencies wrapper so that the group list's start tag comes next.
      reader.ReadEndElement();
      // Group dependencies also use Service as the child name, matching what WriteXml writes
      // rather than the ServiceGroup label that ToString uses.
      reader.ReadStartElement("ServiceGroupDependencies");
      while (reader.NodeType != XmlNodeType.EndElement)
      {
        string item = reader.ReadElementString("Service");
        this.ServiceGroupDependencies.Add(item);
      }

      // The first ReadEndElement closes the group list and the second closes the definition's own
      // wrapper, leaving the reader after this entry for the caller.
      reader.ReadEndElement();
      reader.ReadEndElement();

    }

    public void WriteXml(XmlWriter writer)
    {
      // Only the children are written here. The enclosing element comes from the caller, and
      // ReadXml expects it around them. The order here is the order ReadXml reads, so adding or
      // moving a value means changing both methods the same way.
      writer.WriteElementString("Account", this.Account);
      writer.WriteElementString("Arguments", this.Arguments);
      writer.WriteElementString("AutoRemove", this.AutoRemove);
      writer.WriteElementString("AutoStop", this.AutoStop);
      writer.WriteElementString("BrComponentName", this.BrComponentName);
      writer.WriteElementString("Description", this.Description);
      writer.WriteElementString("DisplayName", this.DisplayName);
      // bool.ToString writes True or False, which ReadXml maps back to true and false.
      writer.WriteElementString("EraseDescription", this.EraseDescription.ToString());
      writer.WriteElementString("ErrorControl", this.ErrorControl);
      writer.WriteElementString("FirstFailureActionType", this.FirstFailureActionType);
      writer.WriteElementString("Group", this.Group);
      writer.WriteElementString("IsInteractive", this.IsInteractive.ToString());
      writer.WriteElementString("IsVital", this.IsVital.ToString());
      writer.WriteElementString("LoadOrderGroup", this.LoadOrderGroup);
      // Unlike ToString, this writes the password as stored.
      writer.WriteElementString("Password", this.Password);
      writer.WriteElementString("ProgrammCommandLine", this.ProgrammCommandLine);
      writer.WriteElementString("RebootMessage", this.RebootMessage);
      writer.WriteElementString("Remove", this.Remove);
      writer.WriteElementString("ResetPeriodInDays", this.ResetPeriodInDays);
      writer.WriteElementString("RestartServiceDelayInSeconds", this.RestartServiceDelayInSeconds);
      writer.WriteElementString("SecondFailureActionType", this.SecondFailureActionType);
      writer.WriteElementString("ServiceExecutable", this.ServiceExecutable);
      writer.WriteElementString("ServiceInstallStart", this.ServiceInstallStart);
      writer.WriteElementString("ServiceName", this.ServiceName);
      writer.WriteElementString("Start", this.Start);
      writer.WriteElementString("Stop", this.Stop);
      writer.WriteElementString("ThirdFailureActionType", this.ThirdFailureActionType);
      writer.WriteElementString("Type", this.Type);
      writer.WriteElementString("WaitForCompletion", this.WaitForCompletion.ToString());
      // Each list becomes a wrapper element with one Service child per item. An empty list writes
      // an empty wrapper with its end tag, which ReadXml reads.
      writer.WriteStartElement("ServiceDependencies");
      foreach (string item in this.ServiceDependencies)
      {
        writer.WriteElementString("Service", item);
      }

      writer.WriteFullEndElement();
      writer.WriteStartElement("ServiceGroupDependencies");
      foreach (string item in this.ServiceGroupDependencies)
      {
        writer.WriteElementString("Service", item);
      }

      // The definition's own end tag is left to the caller, matching the final ReadEndElement in
      // ReadXml.
      writer.WriteFullEndElement();
    }
    #endregion Implementation of IXmlSerializable
  }
}
