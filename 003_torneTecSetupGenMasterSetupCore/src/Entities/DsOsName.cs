/*
 * Carries one supported-OS entry built by DsSupportedOs: a name, a service pack string and a warn
 * flag. The constructor leaves both strings empty rather than null.
 */
using System.Runtime.Serialization;
using torneTec.SetupGen.MasterSetup.Core.Validation;

namespace torneTec.SetupGen.MasterSetup.Core.Entities
{
    [DataContract(Namespace = "http://torneTec.SetupGen.MasterSetup.Entities")]
    public class DsOsName : DsEntityBase
    {
        [DataMember(Order = 0)]
        public string OsName { get; set; }

        [DataMember(Order = 1)]
        public string OsServicePack { get; set; }

        [DataMember(Order = 2)]
        public bool OsWarn { get; set; }

        public DsOsName()
        {
            this.OsWarn = false;
            this.OsServicePack = string.Empty;
            this.OsName = string.Empty;
        }
    }
}
