using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using torneTec.SetupGen.MasterSetup.Core.Validation;

namespace torneTec.SetupGen.MasterSetup.Core.Entities
{
    /// <summary>
    /// Product input, identified by its main product code.
    /// </summary>
    [DataContract(Namespace = "http://torneTec.SetupGen.MasterSetup.Entities")]
    public class DsUserInputProduct : DsEntityBase
    {
        #region Properties

        /// <summary>
        /// The first guid in the properties list of a program bootstrapper.
        /// </summary>
        [DataMember(Order = 0)]
        public Guid MainProductCode { get; set; }

        /// <summary>
        /// Gets or sets the DsBootStrapperProperties.
        /// </summary>
        [DataMember(Order = 1)]
        public IDictionary<string, string> DsBootStrapperProperties { get; set; }
        #endregion Properties

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public DsUserInputProduct()
        {
            this.DsBootStrapperProperties = new Dictionary<string, string>();
            this.MainProductCode = Guid.Empty;
        }
        #endregion Constructor

        #region Override

        /// <summary>
        /// Override the ToString Method.
        /// </summary>
        /// <returns>The string.</returns>
        public override string ToString()
        {
            // Formats the code in braces and upper case, e.g.
            // {6F9619FF-8B86-D011-B42D-00C04FC964FF}.
            return this.MainProductCode.ToString("B").ToUpper();
        }

        /// <summary>
        /// Orders products by MainProductCode. The cast throws InvalidCastException if obj is not a
        /// DsUserInputProduct.
        /// </summary>
        public int CompareTo(object obj)
        {
            var otherProduct = (DsUserInputProduct)obj;

            return this.MainProductCode.CompareTo(otherProduct.MainProductCode);
        }
        #endregion Override
    }
}
