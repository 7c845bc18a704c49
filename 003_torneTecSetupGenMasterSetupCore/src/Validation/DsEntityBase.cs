/*
 * Base class for the entities. Validate runs DataAnnotations validation on the derived instance,
 * adds each error message to valErrors and logs each one at trace level. IsReference on the data
 * contract makes DataContractSerializer keep shared object references instead of writing copies.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.MasterSetup.Core.Validation
{
  [DataContract(Namespace = "http://torneTec.SetupGen.MasterSetup.Entities", IsReference = true)]
  public class DsEntityBase
  {
    public virtual bool Validate(out List<string> valErrors)
    {
      valErrors = new List<string>();
      var context = new ValidationContext(this, null, null);
      var results = new List<ValidationResult>();

      // Passing true checks every validation attribute, not only Required, so Range and the custom
      // attributes also run.
      var valid = Validator.TryValidateObject(this, context, results, true);

      if (!valid)
      {
        foreach (ValidationResult validationResult in results)
        {
          valErrors.Add(validationResult.ErrorMessage);
          Logger.Instance.LogTraceMessage("Entity Validation: {0}", validationResult.ErrorMessage);
        }
      }

      return valid;
    }
  }
}
