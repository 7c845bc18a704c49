/*
 * A parent-to-child link between two packages: the child is required (installed with its parent)
 * or optional (selectable below it).
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace torneTec.SetupGen.PackageDB
{
    [DataContract(Namespace = PackageTree.XmlNamespace)]
    public class PackageRelation
    {
        [DataMember(Order = 0)]
        [XmlIgnore]
        public Package DestinationPackage { get; set; }

        [DataMember(Order = 1)]
        public bool IsRequired { get; set; }

        [DataMember(Order = 2)]
        public bool IsOptional { get; set; }
    }
}
