using System.Collections.Generic;

namespace torneTec.SetupGen.SetupGenDB.Interfaces
{
  /// <summary>
  /// Read-only view of a service definition (ServiceDefinition).
  /// </summary>
  public interface IServiceDefinition
  {
    string Account { get; }
    string Arguments { get; }
    string AutoRemove { get; }
    string AutoStop { get; }
    string BrComponentName { get; }
    string Description { get; }
    string DisplayName { get; }
    bool EraseDescription { get; }
    string ErrorControl { get; }
    string FirstFailureActionType { get; }
    string Group { get; }
    bool IsInteractive { get; }
    bool IsVital { get; }
    string LoadOrderGroup { get; }
    string Password { get; }
    string ProgrammCommandLine { get; }
    string RebootMessage { get; }
    string Remove { get; }
    string ResetPeriodInDays { get; }
    string RestartServiceDelayInSeconds { get; }
    string SecondFailureActionType { get; }
    IEnumerable<string> ServiceDependencies { get; }
    string ServiceExecutable { get; }
    IEnumerable<string> ServiceGroupDependencies { get; }
    string ServiceInstallStart { get; }
    string ServiceName { get; }
    string Start { get; }
    string Stop { get; }
    string ThirdFailureActionType { get; }
    string Type { get; }
    bool WaitForCompletion { get; }
    string ToString();
  }
}
