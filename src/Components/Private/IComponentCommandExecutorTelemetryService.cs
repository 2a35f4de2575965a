/*
 * Sends a component command execution result to telemetry.
 */
namespace CA.Core.Components.Private;

internal interface IComponentCommandExecutorTelemetryService
{
    void SendToTelemetry(ComponentCommandExecutionResult executionResult);
}
