namespace Microsoft.Manifest
{
	using System;
	using System.Xml.Serialization;

	/// <summary>
	/// 	The side-by-side manifest root, <c>&lt;assembly xmlns="urn:schemas-microsoft-com:asm.v1"&gt;</c>,
	/// 	with the elements and attributes the manifest tools read and write. trustInfo stands in the
	/// 	asm.v2 or asm.v3 namespace, compatibility in compatibility.v1, application in asm.v3.
	/// </summary>
	[Serializable]
	[XmlType(AnonymousType = true, Namespace = "urn:schemas-microsoft-com:asm.v1")]
	[XmlRoot(Namespace = "urn:schemas-microsoft-com:asm.v1", IsNullable = false)]
	public class assembly
	{
		[XmlElement("assemblyIdentity")]
		public assemblyIdentity[] assemblyIdentity { get; set; }

		[XmlElement("file")]
		public @file[] file { get; set; }

		[XmlElement("comInterfaceExternalProxyStub")]
		public comInterfaceExternalProxyStub[] comInterfaceExternalProxyStub { get; set; }

		[XmlElement("clrClass")]
		public clrClass[] clrClass { get; set; }

		[XmlElement("clrSurrogate")]
		public clrSurrogate[] clrSurrogate { get; set; }

		[XmlElement("dependency")]
		public dependency[] dependency { get; set; }

		[XmlElement(Type = typeof(trustInfo), ElementName = "trustInfo", Namespace = "urn:schemas-microsoft-com:asm.v2")]
		[XmlElement(Type = typeof(trustInfoV3), ElementName = "trustInfo", Namespace = "urn:schemas-microsoft-com:asm.v3")]
		public trustInfo[] trustInfo { get; set; }

		[XmlElement("compatibility", Namespace = "urn:schemas-microsoft-com:compatibility.v1")]
		public compatibility compatibility { get; set; }

		[XmlElement("application", Namespace = "urn:schemas-microsoft-com:asm.v3")]
		public application application { get; set; }

		[XmlAttribute]
		public manifestversion manifestVersion { get; set; }
	}

	[Serializable]
	[XmlType(AnonymousType = true, Namespace = "urn:schemas-microsoft-com:asm.v1")]
	public class assemblyIdentity
	{
		[XmlAttribute]
		public string name { get; set; }

		[XmlAttribute]
		public string version { get; set; }

		[XmlAttribute]
		public string type { get; set; }

		[XmlAttribute]
		public string processorArchitecture { get; set; }

		[XmlAttribute]
		public string publicKeyToken { get; set; }

		[XmlAttribute]
		public string language { get; set; }
	}

	[Serializable]
	[XmlType(AnonymousType = true, Namespace = "urn:schemas-microsoft-com:asm.v1")]
	public class @file
	{
		[XmlElement("comClass")]
		public comClass[] comClass { get; set; }

		[XmlElement("typelib")]
		public typelib[] typelib { get; set; }

		[XmlElement("comInterfaceProxyStub")]
		public comInterfaceProxyStub[] comInterfaceProxyStub { get; set; }

		[XmlElement("windowClass")]
		public windowClass[] windowClass { get; set; }

		[XmlAttribute]
		public string name { get; set; }

		[XmlAttribute]
		public string hashalg { get; set; }

		[XmlAttribute]
		public string hash { get; set; }

		[XmlAttribute]
		public string size { get; set; }
	}

	[Serializable]
	[XmlType(AnonymousType = true, Namespace = "urn:schemas-microsoft-com:asm.v1")]
	public class comClass
	{
		/// <summary>
		/// 	The child <c>&lt;progid&gt;</c> elements (version independent ProgIDs); each item is read
		/// 	as the element's nodes (<c>XmlNode[]</c>).
		/// </summary>
		[XmlElement("progid")]
		public object[] versiondependendprogids { get; set; }

		[XmlAttribute]
		public string clsid { get; set; }

		[XmlAttribute]
		public string threadingModel { get; set; }

		[XmlAttribute]
		public string progid { get; set; }

		[XmlAttribute]
		public string tlbid { get; set; }

		[XmlAttribute]
		public string description { get; set; }

		[XmlAttribute]
		public string miscStatus { get; set; }

		[XmlAttribute]
		public string miscStatusIcon { get; set; }

		[XmlAttribute]
		public string miscStatusContent { get; set; }

		[XmlAttribute]
		public string miscStatusDocprint { get; set; }

		[XmlAttribute]
		public string miscStatusThumbnail { get; set; }
	}

	[Serializable]
	[XmlType(AnonymousType = true, Namespace = "urn:schemas-microsoft-com:asm.v1")]
	public class typelib
	{
		[XmlAttribute]
		public string tlbid { get; set; }

		[XmlAttribute]
		public string version { get; set; }

		[XmlAttribute]
		public string helpdir { get; set; }

		[XmlAttribute]
		public string resourceid { get; set; }

		[XmlAttribute]
		public string flags { get; set; }
	}

	[Serializable]
	[XmlType(AnonymousType = true, Namespace = "urn:schemas-microsoft-com:asm.v1")]
	public class comInterfaceProxyStub
	{
		[XmlAttribute]
		public string iid { get; set; }

		[XmlAttribute]
		public string name { get; set; }

		[XmlAttribute]
		public string tlbid { get; set; }

		[XmlAttribute]
		public string numMethods { get; set; }

		[XmlAttribute]
		public string baseInterface { get; set; }

		[XmlAttribute]
		public string proxyStubClsid32 { get; set; }

		[XmlAttribute]
		public string threadingModel { get; set; }
	}

	[Serializable]
	[XmlType(AnonymousType = true, Namespace = "urn:schemas-microsoft-com:asm.v1")]
	public class comInterfaceExternalProxyStub
	{
		[XmlAttribute]
		public string iid { get; set; }

		[XmlAttribute]
		public string name { get; set; }

		[XmlAttribute]
		public string tlbid { get; set; }

		[XmlAttribute]
		public string numMethods { get; set; }

		[XmlAttribute]
		public string baseInterface { get; set; }

		[XmlAttribute]
		public string proxyStubClsid32 { get; set; }
	}

	[Serializable]
	[XmlType(AnonymousType = true, Namespace = "urn:schemas-microsoft-com:asm.v1")]
	public class windowClass
	{
		[XmlAttribute]
		public string versioned { get; set; }

		[XmlText]
		public string Value { get; set; }
	}

	[Serializable]
	[XmlType(AnonymousType = true, Namespace = "urn:schemas-microsoft-com:asm.v1")]
	public class clrClass
	{
		/// <summary>
		/// 	The child <c>&lt;progid&gt;</c> elements; each item is read as the element's nodes
		/// 	(<c>XmlNode[]</c>). The progid attribute is <see cref="progid1" />.
		/// </summary>
		[XmlElement("progid")]
		public object[] progid { get; set; }

		[XmlAttribute]
		public string clsid { get; set; }

		[XmlAttribute("progid")]
		public string progid1 { get; set; }

		[XmlAttribute]
		public string threadingModel { get; set; }

		[XmlAttribute]
		public string name { get; set; }

		[XmlAttribute]
		public string runtimeVersion { get; set; }

		[XmlAttribute]
		public string tlbid { get; set; }

		[XmlAttribute]
		public string description { get; set; }
	}

	[Serializable]
	[XmlType(AnonymousType = true, Namespace = "urn:schemas-microsoft-com:asm.v1")]
	public class clrSurrogate
	{
		[XmlAttribute]
		public string clsid { get; set; }

		[XmlAttribute]
		public string name { get; set; }

		[XmlAttribute]
		public string runtimeVersion { get; set; }
	}

	[Serializable]
	[XmlType(AnonymousType = true, Namespace = "urn:schemas-microsoft-com:asm.v1")]
	public class dependency
	{
		[XmlElement("dependentAssembly")]
		public dependentAssembly dependentAssembly { get; set; }

		[XmlAttribute]
		public string optional { get; set; }
	}

	[Serializable]
	[XmlType(AnonymousType = true, Namespace = "urn:schemas-microsoft-com:asm.v1")]
	public class dependentAssembly
	{
		[XmlElement("assemblyIdentity")]
		public assemblyIdentity assemblyIdentity { get; set; }
	}

	[Serializable]
	[XmlType(AnonymousType = true, Namespace = "urn:schemas-microsoft-com:asm.v2")]
	public class trustInfo
	{
		[XmlElement(Type = typeof(security), ElementName = "security", Namespace = "urn:schemas-microsoft-com:asm.v2")]
		[XmlElement(Type = typeof(securityV3), ElementName = "security", Namespace = "urn:schemas-microsoft-com:asm.v3")]
		public security security { get; set; }
	}

	[Serializable]
	[XmlType(AnonymousType = true, Namespace = "urn:schemas-microsoft-com:asm.v3")]
	public class trustInfoV3 : trustInfo
	{
	}

	[Serializable]
	[XmlType(AnonymousType = true, Namespace = "urn:schemas-microsoft-com:asm.v2")]
	public class security
	{
		[XmlElement(Type = typeof(requestedPrivileges), ElementName = "requestedPrivileges", Namespace = "urn:schemas-microsoft-com:asm.v2")]
		[XmlElement(Type = typeof(requestedPrivilegesV3), ElementName = "requestedPrivileges", Namespace = "urn:schemas-microsoft-com:asm.v3")]
		public requestedPrivileges requestedPrivileges { get; set; }
	}

	[Serializable]
	[XmlType(AnonymousType = true, Namespace = "urn:schemas-microsoft-com:asm.v3")]
	public class securityV3 : security
	{
	}
}
