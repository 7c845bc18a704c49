/*
 * Data-contract entity describing a product for the UI: its name, referenced releases, path,
 * subfolder and bit size, plus two install-path flags. Instances order by TransformedMpc.
 * MainProductCode is computed from TransformedMpc on every read, and its setter ignores the value,
 * so a serialized MainProductCode has no effect when read back.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using torneTec.SetupGen.MasterSetup.Core.Validation;

namespace torneTec.SetupGen.MasterSetup.Core.Entities
{
  [DataContract(Namespace = "http://torneTec.SetupGen.MasterSetup.Entities")]
  public class DsUIProduct : DsEntityBase, IComparable<DsUIProduct>
  {
    [DataMember(Order = 0)]
    public Guid TransformedMpc { get; set; }

    [DataMember(Order = 1)]
    public string UiName { get; set; }

    [DataMember(Order = 2)]
    public List<string> ReferencedReleases { get; set; }

    [DataMember(Order = 3)]
    public string UiPath { get; set; }

    [DataMember(Order = 4)]
    public string UiSubFolder { get; set; }

    [DataMember(Order = 5)]
    public string UiBitSize { get; set; }

    // set to true if package is target dir specific (INSTALLDIR have to match)
    [DataMember(Order = 6)]
    public bool CpForceTargetdir { get; set; }

    [DataMember(Order = 7)]
    public bool UseUnchangedInstallPath { get; set; }

    [DataMember(Order = 8)]
    public Guid MainProductCode
    {
      get
      {
        // Guid.Empty maps to Guid.Empty. Any other value keeps every digit except the last hex
        // digit, which becomes 0. For example, {…-00C04FD430C5} yields {…-00C04FD430C0}. The "B"
        // format puts that digit just before the closing brace.
        if (!TransformedMpc.Equals(Guid.Empty))
        {
          string guid = TransformedMpc.ToString("B").ToUpper();

          // Replace last digit and closing bracket with "0}" to get original base guid.
          return new Guid(guid.Remove(guid.Length - 2, 2) + "0}");
        }
        
        return Guid.Empty;
      }
      set
      {
      }
    }

    public DsUIProduct()
    {
      TransformedMpc = Guid.Empty;
      UiName = string.Empty;
      ReferencedReleases = new List<string>();
      UiPath = string.Empty;
    }

    public int CompareTo(DsUIProduct other)
    {
      return TransformedMpc.CompareTo(other.TransformedMpc);
    }
  }
}
