/*
 * Parameterless Job delegate plus a processor contract to start, stop and enqueue jobs.
 */
namespace CA.Core.Threading.JobProcessing
{
    public delegate void Job();

    public interface IJobProcessor
    {
        void Start();

        void Stop();

        void Enqueue(Job job);
    }
}
