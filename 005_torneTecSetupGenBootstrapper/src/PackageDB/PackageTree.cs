/*
 * The setup's package database: all packages and their relations. It travels as a
 * DataContractSerializer document (UTF-8 XML; packages are shared by reference), both in the MSI
 * (CT_BS_Binaries, ReducedPackageDB) and in Bootstrapper.data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace torneTec.SetupGen.PackageDB
{
    [DataContract(Namespace = PackageTree.XmlNamespace)]
    public class PackageTree
    {
        public const string XmlNamespace = "http://torneTec.SetupGen.PackageDB";

        /// <summary>
        /// Backing list for Packages. It stays null until the getter first reads it.
        /// DataContractSerializer does not run constructors or field initializers, so a document
        /// without a Packages element would otherwise leave it null.
        /// </summary>
        private List<Package> m_Packages;

        [DataMember(Order = 0)]
        public string Name { get; set; }

        [DataMember(Order = 1)]
        public List<Package> Packages
        {
            // Creates the list on first read, so callers and TopLevelPackages never see null.
            get { return m_Packages ?? (m_Packages = new List<Package>()); }
            set { m_Packages = value; }
        }

        /// <summary>
        /// The packages that are no package's child.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<Package> TopLevelPackages
        {
            get
            {
                // Collects the GUID of every relation's destination and skips relations with no
                // destination. For example, relations A→B and B→C give the set {B, C}.
                var children = new HashSet<Guid>(Packages.SelectMany(p => p.RelatedChilds)
                                                         .Where(r => r.DestinationPackage != null)
                                                         .Select(r => r.DestinationPackage.GUID));
                // Keeps only packages whose GUID is in no relation. In the A→B→C example only A
                // remains, and a cycle A→B→A leaves none. ToList returns a snapshot, so later
                // changes to Packages do not affect it.
                return Packages.Where(p => !children.Contains(p.GUID)).ToList();
            }
        }

        public Package GetPackageByGuid(Guid guid)
        {
            // Returns the first package with that GUID, or null if there is none.
            return Packages.FirstOrDefault(p => p.GUID == guid);
        }

        public Package GetPackageByName(string name)
        {
            // The comparison is ordinal and case-sensitive, so "Core" does not find "core". It
            // returns the first match or null.
            return Packages.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.Ordinal));
        }

        public static byte[] SerializePackageTree(PackageTree packageTree)
        {
            using (var stream = new MemoryStream())
            {
                // UTF8Encoding(false) writes the output without a byte order mark.
                using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                {
                    new DataContractSerializer(typeof(PackageTree)).WriteObject(writer, packageTree);
                }
                // The XmlWriter is disposed in the inner using before this line, so all of its
                // output has been flushed into the stream when ToArray copies it.
                return stream.ToArray();
            }
        }

        public static PackageTree DeSerializePackageTree(byte[] data)
        {
            // The reader uses default-constructed quotas, so a document over their limits fails to
            // read.
            using (var reader = XmlDictionaryReader.CreateTextReader(data, new XmlDictionaryReaderQuotas()))
            {
                // ReadObject throws if the root element is not a PackageTree in XmlNamespace.
                return (PackageTree)new DataContractSerializer(typeof(PackageTree)).ReadObject(reader);
            }
        }
    }
}
