using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using torneTec.SetupGen.MasterSetup.Core.Validation;
using static torneTec.SetupGen.MasterSetup.Core.Validation.MasterSetupValidationAttributes;

namespace torneTec.SetupGen.MasterSetup.Core.Entities;

/// <summary>
/// A product selection script has to be given as input file to CH-SAS for the creation of the
/// Master Setup for a DVD release
/// </summary>
[DataContract(Namespace = "http://torneTec.SetupGen.MasterSetup.Entities")]
public class TalteTroInput : DsEntityBase
{
    /// <summary>
    /// Gets or sets the dvd id.
    /// </summary>
    [DataMember(Order = 0)]
    [IsValidFolderName(ErrorMessage = "The <DvdId> in dvd configuration file must be a valid folder name.")]
    public string DvdId { get; set; }

    /// <summary>
    /// Gets or sets the ds user input.
    /// </summary>
    [DataMember(Order = 2)]
    public DsUserInputGlobal DsUserInputGlobal { get; set; }

    /// <summary>
    /// Creates a new instance of the TalteTroInput class.
    /// </summary>
    public TalteTroInput()
    {
        // Nested input is created up front so callers never see a null DsUserInputGlobal after
        // construction.
        this.DsUserInputGlobal = new DsUserInputGlobal();
        // An empty DvdId is left for the folder-name validation to judge.
        this.DvdId = string.Empty;
    }

    /// <summary>
    /// Validates the ds master setup input.
    /// </summary>
    /// <returns></returns>
    public List<string> ValidateTalteTroInput()
    {
        var valErrors = new List<string>();

        // The caller gets an empty list on success, never null.
        if (!this.Validate(out var validationResults))
        {
            // Validation failed, get the results
            valErrors.AddRange(validationResults);
        }

        return valErrors;
    }
}
