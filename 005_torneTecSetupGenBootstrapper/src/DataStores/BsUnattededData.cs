/*
 * Checks and applies the input of an unattended install that was loaded through the --load option.
 * BsInput must be assigned and IsInitialized set before either method is called; otherwise both
 * log an error and return false. ValidateBsInput compares the loaded product code with the running
 * product. SetActionResultsFromXml copies the loaded properties into the global property store,
 * checks the instance id and then selects every feature.
 */
namespace torneTec.SetupGen.Bootstrapper.Datastores {
  using Tornetec.SetupGen.Logging;
  using System;
  using System.Collections.Generic;
  using DataStores;
  using CommandLineOptions;
  using torneTec.SetupGen.MasterSetup.Core.Entities;
  using torneTec.SetupGen.MasterSetup.Core.Interfaces;
  using torneTec.SetupGen.MasterSetup.Core.Serialization;
  using torneTec.SetupGen.Helpers.Progress;
  using torneTec.SetupGen.Helpers;

  public static class BsUnattededData {
    /// <summary>
    /// Input object from commandline argument "--load"
    /// </summary>
    public static IDsBootStrapperInput BsInput { get; set; }

    internal static bool IsInitialized { set; get; } = false;

    /// <summary>
    /// READ the unattended file (--load), as written by the Master Setup.
    /// </summary>
    public static bool DeserializeBsInput(string configFile) {
      try {
        BsInput = DsEntitySerialization.DeSerializeEntity<DsBootStrapperInput>(configFile);
        IsInitialized = true;
      } catch (Exception ex) {
        Logger.Instance.LogErrorMessage("Could not read unattended data from <{0}>. Reason: {1}", configFile, ex.Message);
        return false;
      }
      return true;
    }


    /// <summary>
    /// VALIDATE user input from unattended file.
    /// </summary>
    public static bool ValidateBsInput() {
      if (!IsInitialized) {
        Logger.Instance.LogErrorMessage("UserInput unattended data not initialized!");
        return false;
      }
      // The loaded code is formatted as a braced GUID such as {xxxxxxxx-xxxx-...} and compared
      // with the MAINPRODUCTCODE property without regard to case.
      if (!Globals.Properties.GetProperty("MAINPRODUCTCODE").Equals(BsInput.MainProductCode.ToString("B").ToUpper(), StringComparison.OrdinalIgnoreCase)) {
        Logger.Instance.LogErrorMessage("UserInput unattended data: <MainProductCode> not matching! <{0}>",MsCmdLineArgs.CmdParams["--load"]);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Initialize Action results from from unattended data
    /// </summary>
    public static bool SetActionResultsFromXml() {
      if (!IsInitialized) {
        Logger.Instance.LogErrorMessage("User Input data not initialized!");
        return false;
      }
      try {
        // Any exception while merging the loaded properties ends the step with false, before the
        // instance id is checked or features are selected.
        Globals.Properties.AddProperties(BsInput.DsUserInputProduct.DsBootStrapperProperties);
      } catch (Exception ex) {
        Logger.Instance.LogErrorMessage("Could not read User Input data! Reason: {0}", ex.Message);
        return false;
      }

      var instanceId = Globals.Properties.GetProperty("_BS_INSTANCE_ID");
      // Only a single uppercase hex character passes: "A" is accepted, while "a" or "10" are
      // rejected, because Contains compares whole strings with exact case.
      var validId = new List<string>(new string[] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "A", "B", "C", "D", "E", "F" });
      if (!validId.Contains(instanceId)) {
        Logger.Instance.LogErrorMessage("Invalid property _BS_INSTANCE_ID in unattended configuration file: <" + instanceId + ">");
        Logger.Instance.LogErrorMessage("The property _BS_INSTANCE_ID in unattended configuration file must be a hex value between (0-F)");
        return false;
      }

      //Select all features
      KeyStore2.SelectAllFeatures();

      return true;
    }
  }

}
