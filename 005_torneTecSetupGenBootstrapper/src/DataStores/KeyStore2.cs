/*
 * Marks every globally known feature as licensed and as to be installed.
 */
namespace torneTec.SetupGen.Bootstrapper.Datastores {
  public static class KeyStore2 {

    public static void SelectAllFeatures() {
      foreach (var f in DataStores.Globals.Features.Features) {        
        f.LicenseOk    = true;
        f.ToBeInstalled = true;
      }
    }
  }
}
