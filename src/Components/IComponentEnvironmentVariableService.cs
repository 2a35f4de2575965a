/*
 * Builds a component's environment dictionary, marked never null, and expands a path string for a
 * component context.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace CA.Core.Components;

public interface IComponentEnvironmentVariableService
{
    [return: NotNull]
    IDictionary<string, string> CreateComponentEnvironment(ComponentContext componentContext);
    string ExpandString(string path, ComponentContext componentContext);
}
