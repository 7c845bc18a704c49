/*
 * Keeps string name/value pairs for an entity. AddProperty writes through the indexer, so a
 * repeated key replaces the earlier value instead of throwing, and a null key throws
 * ArgumentNullException.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using torneTec.SetupGen.MasterSetup.Core.Validation;

namespace torneTec.SetupGen.MasterSetup.Core.Entities
{
    [DataContract(Namespace = "http://torneTec.SetupGen.MasterSetup.Entities")]
    public class DsPropertyBase : DsEntityBase
    {
        [DataMember]
        public IDictionary<string, string> Properties { get; set; }

        public DsPropertyBase()
        {
            this.Properties = new Dictionary<string, string>();
        }

        public void AddProperty(string key, string value)
        {
            this.Properties[key] = value;
        }
    }
}
