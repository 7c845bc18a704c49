/*
 * One package of the setup's package database (the ReducedPackageDB blob of CT_BS_Binaries): the
 * unit a bootstrapper feature stands for. Its GUID is the GUID embedded in the MSI feature ids.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace torneTec.SetupGen.PackageDB
{
    [DataContract(Namespace = PackageTree.XmlNamespace, IsReference = true)]
    public class Package
    {
        private List<string> m_LicenseInformation;
        private List<PackageRelation> m_RelatedChilds;

        [DataMember(Order = 0)]
        public Guid GUID { get; set; }

        /// <summary>
        /// The path element of an unattended feature selection (Root\Child\Leaf).
        /// </summary>
        [DataMember(Order = 1)]
        public string Name { get; set; }

        [DataMember(Order = 2)]
        public string UIName { get; set; }

        [DataMember(Order = 3)]
        public string UIDescription { get; set; }

        /// <summary>
        /// Forces the feature visible (true) or hidden (false); null leaves it to the tree.
        /// </summary>
        [DataMember(Order = 4)]
        public bool? Visible { get; set; }

        /// <summary>
        /// The licenses the package needs; an empty list means it is licensed.
        /// </summary>
        [DataMember(Order = 5)]
        public List<string> LicenseInformation
        {
            get { return m_LicenseInformation ?? (m_LicenseInformation = new List<string>()); }
            set { m_LicenseInformation = value; }
        }

        [DataMember(Order = 6)]
        public List<PackageRelation> RelatedChilds
        {
            get { return m_RelatedChilds ?? (m_RelatedChilds = new List<PackageRelation>()); }
            set { m_RelatedChilds = value; }
        }

        public override string ToString()
        {
            return string.Format("{0} ({1}) {2}", Name, UIName, GUID.ToString("B"));
        }
    }
}
