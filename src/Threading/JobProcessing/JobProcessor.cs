/*
 * Runs queued jobs one at a time, in first-in, first-out order, on a dedicated background thread.
 * Enqueue adds a job under a shared lock and pulses the worker, which blocks in Dequeue until a
 * job arrives or stopping is requested; queued jobs run only after Start. Stop sets the stopping
 * flag, wakes and interrupts the worker, waits up to five seconds for it, and drops the thread so
 * that a later Start creates a fresh one. A job that throws a non-fatal exception is logged and
 * rethrown out of the worker loop.
 */
using System.Collections;
using System.Globalization;
using Telvonex.Core.Logging;
using CA.Core.Text;

namespace CA.Core.Threading.JobProcessing
{
    public class JobProcessor : IJobProcessor
    {
        /// <summary>
        /// A maxQueuedJobs of zero means the queue length is unbounded.
        /// </summary>
        private const uint NoMaxQueuedJobsLimit = 0;

        private readonly ILog log = Telvonex.Core.Logging.Log.Create();

        private readonly object syncRoot = new object();

        private readonly Queue jobQueue;

        private readonly uint maxQueuedJobs;
        private readonly ThreadPriority workerThreadPriority;

        private readonly bool isMaxQueuedJobsCritical;

        private global::System.Threading.Thread? workerThread;

        private bool isStopping;

        public JobProcessor(
            uint maxQueuedJobs = NoMaxQueuedJobsLimit,
            ThreadPriority workerThreadPriority = ThreadPriority.Normal,
            string workerThreadName = "Default.JobProcessor",
            bool isMaxQueuedJobsCritical = true
        )
        {
            this.jobQueue = new Queue();

            this.maxQueuedJobs = maxQueuedJobs;
            this.workerThreadPriority = workerThreadPriority;
            this.isMaxQueuedJobsCritical = isMaxQueuedJobsCritical;
            this.isStopping = false;

            this.workerThread = new global::System.Threading.Thread(this.WorkerLoop)
            {
                IsBackground = true,
                Priority = workerThreadPriority,
            };

            if (workerThreadName != null)
            {
                this.workerThread.Name = this.workerThread.ManagedThreadId + "_" + workerThreadName;
            }
        }

        public void Start()
        {
            // Calling Start twice without a Stop in between starts the same thread again, which
            // Thread.Start rejects with ThreadStateException.
            if (this.workerThread != null)
            {
                this.workerThread.Start();
            }
            else
            {
                // Stop left isStopping true, so it is reset here; otherwise the new worker would
                // leave Dequeue at once.
                this.isStopping = false;
                //create a new thread every time the processor are started
                this.workerThread = new global::System.Threading.Thread(this.WorkerLoop)
                {
                    IsBackground = true,
                    Priority = this.workerThreadPriority,
                };

                this.workerThread.Start();
            }
        }

        public void Stop()
        {
            // Repeated Stop calls return early until Start runs again.
            if (this.isStopping)
            {
                return;
            }

            this.log.Info("Stopping");

            lock (this.syncRoot)
            {
                this.isStopping = true;
                // Pulsing under the lock wakes a worker waiting in Dequeue, so it sees isStopping
                // and returns null.
                Monitor.Pulse(this.syncRoot);
            }

            // Interrupt also breaks the worker out of a blocking call inside a running job; it
            // surfaces there as ThreadInterruptedException, which the loop treats as a stop.
            this.workerThread!.Interrupt();

            // Join is skipped for a thread that was never started, because Thread.Join throws on
            // an unstarted thread; this lets Stop run before Start.
            if ((this.workerThread.ThreadState & global::System.Threading.ThreadState.Unstarted) == 0
                && !this.workerThread.Join(TimeSpan.FromSeconds(5)))
            {
                this.log.Error(Txt.I($"Worker thread took more than 5 seconds to close. {this.workerThread.Name}"));
            }

            this.workerThread = null;
        }

        public void Enqueue(Job job)
        {
            lock (this.syncRoot)
            {
                // Contains compares with Equals, so a job equal to one still waiting is dropped
                // silently, while a job the worker has already taken can be queued again.
                if (!this.jobQueue.Contains(job))
                {
                    // With maxQueuedJobs 1, a second distinct job arriving while one waits is over
                    // the limit. It throws when isMaxQueuedJobsCritical is true; otherwise it is
                    // logged and dropped.
                    if (this.maxQueuedJobs == NoMaxQueuedJobsLimit || (uint)this.jobQueue.Count < this.maxQueuedJobs)
                    {
                        this.jobQueue.Enqueue(job);
                    }
                    else
                    {
                        string bufferFullMessage = string.Format(CultureInfo.InvariantCulture, "Job buffer full. Exceeded max queue length of {0} jobs.", this.maxQueuedJobs);

                        if (this.isMaxQueuedJobsCritical)
                        {
                            throw new InvalidOperationException(bufferFullMessage);
                        }
                        else
                        {
                            this.log.Warn(bufferFullMessage);
                        }
                    }
                }

                Monitor.Pulse(this.syncRoot);
            }
        }

        private Job? Dequeue()
        {
            lock (this.syncRoot)
            {
                // The loop guards against waking with nothing to do. Stopping takes priority over
                // queued jobs, so jobs still queued at Stop stay in the queue and are not run by
                // this worker.
                while (!this.isStopping && this.jobQueue.Count == 0)
                {
                    Monitor.Wait(this.syncRoot);
                }

                if (this.isStopping)
                {
                    return null;
                }

                return this.jobQueue.Dequeue() as Job;
            }
        }

        private void WorkerLoop()
        {
            Log.Context(() =>
            {
                this.log.Info("Job processor started");

                while (true)
                {
                    Job? job;

                    try
                    {
                        job = this.Dequeue();

                        if (job == null)
                        {
                            this.log.Debug("worker loop interrupted");
                            break;
                        }
                    }
                    catch (global::System.Threading.ThreadInterruptedException)
                    {
                        this.log.Debug("worker loop interrupted");
                        break;
                    }

                    this.log.Debug("starting new job");

                    try
                    {
                        try
                        {
                            job.Invoke();
                        }
                        catch (AggregateException e)
                        {
                            // Flatten unpacks nested AggregateExceptions, and the handler rethrows
                            // the first inner exception so the catches below see its own type; an
                            // interrupt inside a task therefore still ends the loop quietly.
                            e.Flatten().Handle(
                                x =>
                                {
                                    //Fatal exceptions should throw
                                    throw x;
                                });
                        }
                    }
                    catch (global::System.Threading.ThreadInterruptedException)
                    {
                        this.log.Debug("worker loop interrupted");
                        break;
                    }
                    catch (global::System.Threading.ThreadAbortException)
                    {
                        this.log.Debug("worker loop aborted");
                        break;
                    }
                    catch (Exception e) when (e.IsNotFatal())
                    {
                        // The failure is logged and then rethrown, which leaves the loop, so no
                        // further jobs run on this thread.
                        this.log.Error("Exception while executing job: {0}", e);
                        throw;
                    }
                }
            });
        }
    }
}
