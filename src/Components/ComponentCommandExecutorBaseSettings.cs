using System;
using System.Collections.Generic;

namespace CA.Core.Components
{
    /// <summary>
    /// Base command executor settings that can be used as a parent class.
    /// </summary>
    public abstract class ComponentCommandExecutorBaseSettings : IComponentCommandExecutorSettings
    {
        /// <inheritdoc />
        public virtual bool ShouldTerminateWhenAcsTerminates => true;

        /// <inheritdoc />
        public virtual TimeSpan ExecutionTimeout { get; } = TimeSpan.FromMinutes(10);
        
        /// <inheritdoc />
        public virtual TimeSpan CancellationCheckInterval { get; } = TimeSpan.FromSeconds(15);

        /// <inheritdoc />
        public virtual TimeSpan ExecutionTerminationTimeout { get; } = TimeSpan.FromSeconds(30);

        /// <inheritdoc />
        public virtual TimeSpan StandardErrorAndOutputWaitTimeout { get; } = TimeSpan.FromSeconds(15);

        /// <inheritdoc />
        public virtual IDictionary<string, string> EnvironmentVariables { get; } = new Dictionary<string, string>();
    }
}
