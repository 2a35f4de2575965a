/*
 * Executor settings whose values all come from the inherited base class.
 */
namespace CA.Core.Components.Private;

internal sealed class ComponentCommandExecutorDefaultSettings : ComponentCommandExecutorBaseSettings, IComponentCommandExecutorDefaultSettings;
