/*
 * Exposes the base TaskThrottler, built with an argument of 1, through ISequenceTaskThrottler;
 * both RunAsync overloads forward unchanged to the inherited Run.
 */
using Telvonex.Core.Threading;

namespace CA.Core.Threading.Private
{
    internal sealed class SequenceTaskThrottler: TaskThrottler, ISequenceTaskThrottler
    {
        public SequenceTaskThrottler() : base(1)
        {
        }

        public Task RunAsync(Func<Task> taskFunction)
        {
            return Run(taskFunction);
        }

        public Task RunAsync(Func<Task> taskFunction, CancellationToken cancellationToken)
        {
            return Run(taskFunction, cancellationToken);
        }
    }
}
