using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using torneTec.SetupGen.MasterSetup.Core.Validation;
using static torneTec.SetupGen.MasterSetup.Core.Validation.MasterSetupValidationAttributes;

namespace torneTec.SetupGen.MasterSetup.Core.Entities;

/// <summary>
/// representing an MsiSetup tag in the dvd configuration file.
/// </summary>
[DataContract(Namespace = "http://torneTec.SetupGen.MasterSetup.Entities")]
public class DsMsiSetup
{
    /// <summary>
    /// Gets or sets the dvd folder. Relative to the dvd configuration XML. We cut it post binary base path.
    /// </summary>
    [DataMember(Order = 0)]
    [Required(AllowEmptyStrings = false, ErrorMessage = "The <DvdFolder> of DsMsiSetup in dvd configuration file must not be null or empty.")]
    public string DvdFolder { get; set; }

    /// <summary>
    /// Main product code as read from the dvd configuration file.
    /// </summary>
    [DataMember(Order = 1)]
    [IsValidGuidDigitZero(ErrorMessage = "Last digit of <MainProductCode>  DsMsiSetup in dvd configuration file must be zero.")]
    public Guid MainProductCode
    {
        // MainProductCodeM takes precedence; MainProductCodeS is returned only when
        // MainProductCodeM is Guid.Empty, so both empty yields Guid.Empty.
        get
        {
            if (MainProductCodeM != Guid.Empty)
            {
                return MainProductCodeM;
            }

            return MainProductCodeS;
        }

        // The setter discards the value, so a deserialized MainProductCode never overwrites the S
        // and M fields; only they decide the result.
        set
        {
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is multi instance.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is multi instance; otherwise, <c>false</c>.
    /// </value>
    public bool IsMultiInstance
    {
        get
        {
            // Derived purely from MainProductCodeM being set; the value of MainProductCodeS has no
            // influence.
            return this.MainProductCodeM != Guid.Empty;
        }

        // Assignments are ignored; set MainProductCodeM to change this flag.
        set
        {
        }
    }

    /// <summary>
    /// Serialized MainProductCode in the dvd configuration file.
    /// </summary>
    [DataMember(Order = 1)]
    [IsValidGuidDigitZero(ErrorMessage = "Last digit of <MainProductCode>  DsMsiSetup in dvd configuration file must be zero.")]
    public Guid MainProductCodeS { get; set; }

    /// <summary>
    /// Gets or sets main product code for multi instance components.
    /// </summary>
    [DataMember(Order = 1)]
    [IsValidGuidDigitZero(ErrorMessage = "Last digit of <MainProductCode>  DsMsiSetup in dvd configuration file must be zero.")]
    public Guid MainProductCodeM { get; set; }

    /// <summary>
    /// Creates a new instance of the DsMsiSetup class.
    /// </summary>
    public DsMsiSetup()
    {
        // Both codes start empty, so MainProductCode reads Guid.Empty and IsMultiInstance reads
        // false until one is set.
        this.MainProductCodeS = Guid.Empty;
        this.MainProductCodeM = Guid.Empty;
        // Starts empty, which fails the Required check until the configuration supplies a folder.
        this.DvdFolder = string.Empty;
    }
}
