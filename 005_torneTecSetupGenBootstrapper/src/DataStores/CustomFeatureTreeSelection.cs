/*
 * Keeps a process-wide record of a loaded custom feature tree selection and of whether applying it
 * succeeded, exposed as static properties over private fields.
 */
using System.Collections.Generic;

namespace torneTec.SetupGen.Bootstrapper.Datastores {
  public static class CustomFeatureTreeSelection {
    public static IList<string> LoadedCustomFeatureTreeSelection { 
      get {
        return CustomFeatureTreeSelection.loadedCustomFeatureTreeSelection;
      }
      set {
        CustomFeatureTreeSelection.loadedCustomFeatureTreeSelection = value;
      }
    }
    public static bool CustumSelectionSucceeded {
      get {
        return CustomFeatureTreeSelection.custumSelectionSucceeded;
      }
      set {
        CustomFeatureTreeSelection.custumSelectionSucceeded = value;
      }
    }
    /// <summary>
    /// The list starts empty and the flag starts true, so readers see no selection and success
    /// until a value is assigned; the setter accepts any list, including null.
    /// </summary>
    private static IList<string> loadedCustomFeatureTreeSelection = new List<string>();
    private static bool custumSelectionSucceeded = true;
  }
}
