using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using torneTec.SetupGen.MasterSetup.Core.Enums;
using torneTec.SetupGen.MasterSetup.Core.Validation;
using static torneTec.SetupGen.MasterSetup.Core.Validation.MasterSetupValidationAttributes;

namespace torneTec.SetupGen.MasterSetup.Core.Entities;

/// <summary>
/// Represents mapping for Product set data stored from Ds_Product_Set.xml to Midas.
/// DVDInfo.xml entries are also mapped onto this entity.
/// </summary>
[DataContract(Namespace = "http://torneTec.SetupGen.MasterSetup.Entities")]
public class DsProductFeature : DsEntityBase
{
    /// <summary>
    /// Gets or sets the feature path. <see cref="DsConstants.RootFeature"/> if there is no feature attribute for that product in Ds_Product_Set_xml.
    ///             (i.e. "FULL{2F7C0859-8263-59B7-AA32-5343B2B27500}; " means only root feature
    ///             "DemoObj&amp;Docu{2F7C0859-8263-59B7-AA32-5343B2B27500};  " means feature "DemoObj&amp;Docu" belonging to root feature
    ///             "FULL{2F7C0859-8263-59B7-AA32-5343B2B27500};BBLib{2F7C0859-8263-59B7-AA32-5343B2B27500}; " )
    /// </summary>
    [DataMember(Order = 0)]
    [IsValidFeaturePath(ErrorMessage = "The <FeaturePath> in DVDInfo info file must represent a valid feature path.")]
    public string FeaturePath { get; set; }

    /// <summary>
    /// Gets or sets size on disk in MB.
    ///             As read from the configuration file.
    ///             MSIN does not allow 64 bit values so DVDInfo.xml is parsed and all
    ///             Data is written explicitly to MIDAS tables MSI_File and MSI_Img.
    /// </summary>
    [DataMember(Order = 1)]
    [IsValidIntString(ErrorMessage = "The <DiskCost> in DVDInfo info file must represent a valid integer.")]
    public string DiskCostTargetMb { get; set; }

    /// <summary>
    /// Indicates if Product is referenced by another Product. Reference count.
    /// Calculated from the dvdconfig file and written only to mid file. Not available in entity at runtime, pure serializing entity.
    /// If a product has no feature attribute in DVDInfo.xml and is referenced by another product: Guid.empty is transferred from dvdconfig file to the mid file.
    /// </summary>
    [DataMember(Order = 2)]
    public int ReferenceCount { get; set; }

    /// <summary>
    /// Indicates if a feature is initialy selected (from inifile and other states at start of application. Not db read.
    /// </summary>
    [DataMember(Order = 3)]
    public SelectionStateEnum SelectionStatePf { get; set; }

    /// <summary>
    /// Gets or sets the install location.
    /// </summary>
    [DataMember(Order = 4)]
    public string InstallLocation { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether install location 8 dot3 naming enabled.
    /// </summary>
    /// <value>
    /// <c>true</c> if install location 8 dot3 naming enabled; otherwise, <c>false</c>.
    /// </value>
    [DataMember(Order = 5)]
    public bool InstallLocation8Dot3NamingEnabled { get; set; }

    /// <summary>
    /// Gets or sets the main product code.
    /// </summary>
    [DataMember(Order = 6)]
    [Required(AllowEmptyStrings = false, ErrorMessage = "The <MainProductCode> in DVDInfo.xml must not be null or empty.")]
    public Guid MainProductCode { get; set; }

    /// <summary>
    /// Gets or sets the TransformedMpc attribute.
    /// </summary>
    [DataMember]
    public Guid TransformedMpc
    {
        get
        {
            if (this.MainProductCode != Guid.Empty)
            {
                // The last digit of the braced upper-case code is replaced by InstanceId. For
                // example, a code ending "B27500}" with InstanceId "3" becomes "B27503}". This
                // relies on the code ending in zero. The result is parsed as a Guid, so an
                // InstanceId that is not a single hex digit makes the constructor throw.
                return new Guid(this.MainProductCode.ToString("B").ToUpper().Replace("0}", $"{this.InstanceId}}}"));
            }

            // An unset MainProductCode has no transformed form, so no replacement is attempted.
            return Guid.Empty;
        }

        // The setter discards the value; the result is always derived from MainProductCode and
        // InstanceId.
        set
        {
        }
    }

    /// <summary>
    /// Gets or sets the instance identifier.
    /// </summary>
    /// <value>
    /// The instance identifier.
    /// </value>
    [DataMember]
    public string InstanceId { get; set; }

    /// <summary>
    /// Gets or sets the disk cost system MB.
    /// </summary>
    [DataMember]
    public string DiskCostSystemMb { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to use fixed target dir.
    /// </summary>
    [DataMember]
    public bool FixedTargetDir { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether Ignore Disc cost estimation data.
    /// </summary>
    [DataMember]
    public bool IgnoreDiscCostData { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether Unselect On UninstallAll.
    /// </summary>
    [DataMember]
    public bool UnselectOnUninstallAll { get; set; }

    /// <summary>
    /// Creates a new instance of the DsProductFeature class.
    /// </summary>
    public DsProductFeature()
    {
        this.SelectionStatePf = SelectionStateEnum.NotInstalledAndNotSelected;
        this.ReferenceCount = 0;
        this.InstallLocation = string.Empty;
        // Short-name support defaults to enabled; only configuration turns it off.
        this.InstallLocation8Dot3NamingEnabled = true;
        this.MainProductCode = Guid.Empty;
        // The size fields default to "0" as strings so an unconfigured entry still passes the
        // integer-string validation.
        this.DiskCostTargetMb = "0";
        this.DiskCostSystemMb = "0";
        this.FeaturePath = string.Empty;
        this.FixedTargetDir = false;
        this.IgnoreDiscCostData = false;
        this.UnselectOnUninstallAll = false;
        // Defaults to "0", so TransformedMpc equals MainProductCode for a code ending in zero.
        this.InstanceId = "0";
    }

    /// <summary>
    /// Validates the ds product feature.
    /// </summary>
    /// <returns></returns>
    public List<string> ValidateDsProductFeature()
    {
        var valErrors = new List<string>();

        // An empty list means the entity is valid. Errors come from the base Validate override.
        if (!this.Validate(out var validationResults))
        {
            // Validation failed, get the results
            valErrors.AddRange(validationResults);
        }

        return valErrors;
    }
}
