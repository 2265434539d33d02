/*
 * Keeps a restart-on-failure marker in a single registry value. SetNextFailureStatus advances the
 * marker from empty to "First Failure" and then to "Had Restart", leaving it unchanged after that.
 * WasRestartedOnFailure reads the marker against an engine result and deletes the value when it
 * reports a restart or when the result is Success.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Engine;

[ExportEx(typeof(IRestartOnFirstFailureState))]
[ExportEx(typeof(IRestartOnFirstFailureTracking))]
internal sealed class RestartOnFirstFailureStateMachine(IBootstrapperRegistry registry) : IRestartOnFirstFailureState, IRestartOnFirstFailureTracking
{
    private const string RestartOnFirstFailureRegistryValueName = "RestartOnFirstFailure";

    private const string FirstFailure = "First Failure";
    private const string HadRestartOnFirstFailure = "Had Restart";

    public void SetNextFailureStatus()
    {
        var value = ReadValue();

        switch (value)
        {
            case "":
                WriteValue(FirstFailure);
                break;

            case FirstFailure:
                WriteValue(HadRestartOnFirstFailure);
                break;
        }
    }

    public bool HasFirstFailureOccurred()
    {
        return string.IsNullOrEmpty(ReadValue());
    }

    /// <summary>
    /// Example: a marker of "First Failure" with a failed result returns false and keeps the
    /// marker. The same marker with Success returns true and deletes it. "Had Restart" returns true
    /// and deletes it for any result.
    /// </summary>
    public bool WasRestartedOnFailure(EngineOperationResult installResult)
    {
        switch (ReadValue())
        {
            case HadRestartOnFirstFailure:
            case FirstFailure when installResult == EngineOperationResult.Success:
                Cleanup();
                return true;

            default:
                if (installResult == EngineOperationResult.Success)
                {
                    Cleanup();
                }

                return false;
        }
    }

    private void Cleanup()
    {
        registry.Delete(RestartOnFirstFailureRegistryValueName);
    }

    private string? ReadValue()
    {
        return registry.Read(RestartOnFirstFailureRegistryValueName, string.Empty);
    }

    private void WriteValue(string? value)
    {
        registry.Write(RestartOnFirstFailureRegistryValueName, value);
    }
}
