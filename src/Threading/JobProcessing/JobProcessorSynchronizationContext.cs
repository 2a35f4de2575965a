using System.Threading;

namespace CA.Core.Threading.JobProcessing
{
    /// <summary>
    /// Echo of <see cref="SynchronizationContext"/>, but with <see cref="IJobProcessor"/> capabilities.
    /// </summary>
    public class JobProcessorSynchronizationContext : SynchronizationContext
    {
        private readonly IJobProcessor jobProcessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="JobProcessorSynchronizationContext"/> class.
        /// </summary>
        public JobProcessorSynchronizationContext(IJobProcessor jobProcessor)
        {
            this.jobProcessor = jobProcessor;
        }

        /// <inheritdoc />
        public override void Post(SendOrPostCallback d, object state)
        {
            // Only Post is redirected to the job processor; Send keeps the base behaviour and runs
            // the callback synchronously on the calling thread.
            jobProcessor.Enqueue(new Job(() => d(state)));
        }
    }
}
