using System;
using Telvonex.Core.Contracts;

namespace CA.Core.Components
{
    /// <summary>
    /// <see cref="IComponent"/> holder with basic information about the component.
    /// </summary>
    public class ComponentContext
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ComponentContext(
            string componentId,
            string componentName,
            Version componentVersion)
        {
            // Id and name must have visible text and the version must be present, so a context is
            // never half-filled.
            Parameter
                .RequiresNotNullOrWhiteSpace(componentId)
                .RequiresNotNullOrWhiteSpace(componentName)
                .RequiresNotNull(componentVersion)
                .OrThrow();

            this.ComponentId = componentId;
            this.ComponentName = componentName;
            this.ComponentVersion = componentVersion;
        }

        /// <summary>
        /// Component identifier
        /// </summary>
        public string ComponentId { get; }

        /// <summary>
        /// The name of the component
        /// </summary>
        public string ComponentName { get; }

        /// <summary>
        /// The version of the component
        /// </summary>
        public Version ComponentVersion { get; }
    }
}
