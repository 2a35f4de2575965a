/*
 * Runs a component command for a component context, either with default settings or with
 * explicitly supplied executor settings, and honours a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CA.Core.Components;

public interface IComponentCommandExecutor
{
    Task ExecuteCommandAsync(ComponentCommand command, ComponentContext componentContext, CancellationToken ct);

    Task ExecuteCommandAsync(ComponentCommand command, ComponentContext componentContext, IComponentCommandExecutorSettings settings, CancellationToken ct);
}
