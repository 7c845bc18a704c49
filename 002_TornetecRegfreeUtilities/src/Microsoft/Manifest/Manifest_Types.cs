namespace Microsoft.Manifest
{
	using System;
	using System.CodeDom.Compiler;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Xml.Serialization;

	[GeneratedCode("xsd", "2.0.50727.3038")]
	[Serializable]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true)]
	public class requestedPrivileges
	{
		private requestedExecutionLevel requestedExecutionLevelField;

		[XmlElement(Type = typeof(requestedExecutionLevel), ElementName = "requestedExecutionLevel",
			Namespace = "urn:schemas-microsoft-com:asm.v2")]
		[XmlElement(Type = typeof(requestedExecutionLevelV3), ElementName = "requestedExecutionLevel",
			Namespace = "urn:schemas-microsoft-com:asm.v3")]
		public requestedExecutionLevel requestedExecutionLevel
		{
			get { return this.requestedExecutionLevelField; }
			set { this.requestedExecutionLevelField = value; }
		}
	}

	[GeneratedCode("xsd", "2.0.50727.3038")]
	[Serializable]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true)]
	public class requestedPrivilegesV3 : requestedPrivileges
	{
	}

	[GeneratedCode("xsd", "2.0.50727.3038")]
	[Serializable]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true)]
	public class requestedExecutionLevel
	{
		private string levelField;

		private bool uiAccessField;

		private bool uiAccessFieldSpecified;

		[XmlAttribute]
		public string level
		{
			get { return this.levelField; }
			set { this.levelField = value; }
		}

		[XmlAttribute]
		public bool uiAccess
		{
			get { return this.uiAccessField; }
			set { this.uiAccessField = value; }
		}

		[XmlIgnore]
		public bool uiAccessSpecified
		{
			get { return this.uiAccessFieldSpecified; }
			set { this.uiAccessFieldSpecified = value; }
		}
	}

	[GeneratedCode("xsd", "2.0.50727.3038")]
	[Serializable]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true)]
	public class requestedExecutionLevelV3 : requestedExecutionLevel
	{
	}

	[GeneratedCode("xsd", "2.0.50727.3038")]
	[Serializable]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true)]
	public class application
	{
		private windowsSettings windowsSettingsField;

		[XmlElement("windowsSettings", Namespace = "urn:schemas-microsoft-com:asm.v3")]
		public windowsSettings windowsSettings
		{
			get { return this.windowsSettingsField; }
			set { this.windowsSettingsField = value; }
		}
	}

	[GeneratedCode("xsd", "2.0.50727.3038")]
	[Serializable]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true)]
	public class windowsSettings
	{
		private bool dpiAwareField;

		[XmlElement("dpiAware", Namespace = "http://schemas.microsoft.com/SMI/2005/WindowsSettings")]
		public bool dpiAware
		{
			get { return this.dpiAwareField; }
			set { this.dpiAwareField = value; }
		}
	}

	[GeneratedCode("xsd", "2.0.50727.3038")]
	[Serializable]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true)]
	public class compatibility
	{
		private applicationCompatibility applicationCompatibilityField;

		[XmlElement("application", Namespace = "urn:schemas-microsoft-com:compatibility.v1")]
		public applicationCompatibility application
		{
			get { return this.applicationCompatibilityField; }
			set { this.applicationCompatibilityField = value; }
		}
	}

	[GeneratedCode("xsd", "2.0.50727.3038")]
	[Serializable]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true)]
	public class applicationCompatibility
	{
		private supportedOS[] supportedOsField;

		[XmlElement("supportedOS")]
		public supportedOS[] supportedOS
		{
			get { return this.supportedOsField; }
			set { this.supportedOsField = value; }
		}
	}

	[GeneratedCode("xsd", "2.0.50727.3038")]
	[Serializable]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true)]
	public class supportedOS
	{
		private string idField;

		[XmlAttribute]
		public string Id
		{
			get { return this.idField; }
			set { this.idField = value; }
		}
	}
}
