/*
 * Error level values that the data stores assign to the ErrorState phases. Like every level they
 * are negative, one decimal place per phase, so the summed exit code shows which phase failed.
 */
namespace torneTec.SetupGen.Bootstrapper.ErrorStates {
  public static class Errors {
    /// <summary>Reading or restoring the setup data failed (PreMsi phase).</summary>
    public const int SystemFailure = -100;

    /// <summary>Saving the setup state failed after the MSI install (PostMsi phase).</summary>
    public const int BootstrapperErrorAfterMsiInstall = -1000000;
  }
}
