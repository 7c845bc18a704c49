/*
 * Data-contract entity holding a main product code, a DsUserInputProduct and a list of feature
 * names, serialized in member order 0 to 2. The constructor starts with an empty feature list and
 * Guid.Empty, and leaves DsUserInputProduct null until it is set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using torneTec.SetupGen.MasterSetup.Core.Interfaces;
using torneTec.SetupGen.MasterSetup.Core.Validation;

namespace torneTec.SetupGen.MasterSetup.Core.Entities
{
  [DataContract(Namespace = "http://torneTec.SetupGen.MasterSetup.Entities")]
  public class DsBootStrapperInput : DsEntityBase, IDsBootStrapperInput
  {
    [DataMember(Order = 0)]
    public Guid MainProductCode { get; set; }

    [DataMember(Order = 1)]
    public DsUserInputProduct DsUserInputProduct { get; set; }

    [DataMember(Order = 2)]
    public List<string> Features { get; set; }

    public DsBootStrapperInput()
    {
      Features = new List<string>();
      MainProductCode = Guid.Empty;
    }
  }
}
