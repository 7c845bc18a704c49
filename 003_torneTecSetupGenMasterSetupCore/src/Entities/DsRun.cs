/*
 * Describes one command entry from the dvd configuration, serialized as a data contract.
 * ValidateRun runs the inherited attribute validation and returns its messages, which is an empty
 * list when the entry is valid.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using torneTec.SetupGen.MasterSetup.Core.Validation;

namespace torneTec.SetupGen.MasterSetup.Core.Entities
{
  [DataContract(Namespace = "http://torneTec.SetupGen.MasterSetup.Entities")]
  public class DsRun : DsEntityBase
  {
    [DataMember(Order = 0)]
    [Required(AllowEmptyStrings = false, ErrorMessage = "The <Command> of PreInstallActions in dvd configuration file must not be null or empty.")]
    public string Command { get; set; }

    /// <summary>
    /// The empty default fails the Required rule, so a command that is never set reports one error.
    /// </summary>
    public DsRun()
    {
      Command = string.Empty;
    }

    public List<string> ValidateRun()
    {
      var result = new List<string>();

      if (!Validate(out List<string> valErrors))
      {
        result.AddRange(valErrors);
      }

      return result;
    }
  }
}
