/*
 * Describes one EULA page read from the dvd configuration: a unique name, a sequence number, a
 * dialog title, a navigation name and the file to load. The DataAnnotations attributes declare the
 * rules. ValidateEulaConfiguration runs them through the inherited Validate and returns the
 * messages, which is an empty list when the entry is valid. Entries order by SequenceNumber
 * through CompareTo, and ToString prints just that number.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using torneTec.SetupGen.MasterSetup.Core.EntityAttributes;
using torneTec.SetupGen.MasterSetup.Core.Validation;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.MasterSetup.Core.Entities
{
  [DataContract(Namespace = "http://torneTec.SetupGen.MasterSetup.Entities")]
  public class DsEulaConfiguration : DsEntityBase, IComparable<DsEulaConfiguration>
  {
    [DataMember(Order = 0)]
    [Required(AllowEmptyStrings = false,
      ErrorMessage = "The <UniqueEulaName> of DsEulaConfiguration in dvd configuration file must not be null or empty.")]
    public string UniqueEulaName { get; set; }

    [DataMember(Order = 1)]
    [Range(1, 20,
      ErrorMessage = "Invalid Sequence number of DsEulaConfiguration - out of range (must be 1-20)!")]
    public int SequenceNumber { get; set; }

    [DataMember(Order = 2)]
    [Required(AllowEmptyStrings = false,
      ErrorMessage = "The <DlgTitle> of DsEulaConfiguration in dvd configuration file must not be null or empty.")]
    public string DlgTitle { get; set; }

    [DataMember(Order = 3)]
    [Required(AllowEmptyStrings = false,
      ErrorMessage = "The <NavigationName> of DsEulaConfiguration in dvd configuration file must not be null or empty.")]
    public string NavigationName { get; set; }

    [DataMember(Order = 4)]
    [Required(AllowEmptyStrings = false,
      ErrorMessage = "The <LoadFileName> of DsEulaConfiguration in dvd configuration file must not be null or empty.")]
    public string LoadFileName { get; set; }

    /// <summary>
    /// These defaults fail validation on purpose. An untouched instance yields five messages: four
    /// from the Required strings, which do not allow empty values, and one from SequenceNumber 0,
    /// which lies outside the range 1 to 20.
    /// </summary>
    public DsEulaConfiguration()
    {
      UniqueEulaName = string.Empty;
      SequenceNumber = 0;
      DlgTitle = string.Empty;
      NavigationName = string.Empty;
      LoadFileName = string.Empty;
    }

    public List<string> ValidateEulaConfiguration()
    {
      var result = new List<string>();

      if (!Validate(out List<string> valErrors))
      {
        result.AddRange(valErrors);
      }

      return result;
    }

    public override string ToString()
    {
      return SequenceNumber.ToString();
    }

    /// <summary>
    /// Two entries with the same SequenceNumber compare as equal (0). A null argument throws,
    /// because other.SequenceNumber is read without a check.
    /// </summary>
    public int CompareTo(DsEulaConfiguration other)
    {
      return SequenceNumber.CompareTo(other.SequenceNumber);
    }
  }
}
