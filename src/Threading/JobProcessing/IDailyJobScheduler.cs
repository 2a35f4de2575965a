/*
 * Disposable daily job scheduler contract with activation and deactivation switches.
 */
using System;

namespace CA.Core.Threading.JobProcessing
{
    public interface IDailyJobScheduler : IDisposable
    {
        void Activate();

        void Deactivate();
    }
}
