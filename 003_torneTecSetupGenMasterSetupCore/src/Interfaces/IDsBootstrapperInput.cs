namespace torneTec.SetupGen.MasterSetup.Core.Interfaces
{
    using System;
    using System.Collections.Generic;
    using torneTec.SetupGen.MasterSetup.Core.Entities;

    /// <summary>
    /// Input for one bootstrapper run. Order fixes the serialized sequence: code, product input,
    /// features.
    /// </summary>
    public interface IDsBootStrapperInput
    {
        /// <summary>
        /// The first guid in the properties list of a program bootstrapper.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 0)]
        Guid MainProductCode { get; set; }

        /// <summary>
        /// Gets or sets the bootstrap properties.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 1)]
        DsUserInputProduct DsUserInputProduct { get; set; }

        /// <summary>
        /// Names of the features to pass to the bootstrapper.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 2)]
        List<string> Features { get; set; }
    }
}
