namespace CA.Core.Components;

/// <summary>
/// The settings the command executor uses when a call passes none.
/// </summary>
public interface IComponentCommandExecutorDefaultSettings : IComponentCommandExecutorSettings;
