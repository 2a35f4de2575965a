namespace CA.Core.Tests
{
    using System.Collections.Concurrent;
    using System.Diagnostics;

    using CA.Core.Collections;
    using CA.Core.Tests.Host;
    using CA.Core.Threading;
    using CA.Core.Threading.JobProcessing;
    using CA.Core.Time;
    using CA.Core.Timers;

    using Telvonex.Core.Threading;
    using Telvonex.Core.Threading.CrashOnFaulted;

    using Xunit;

    public class ThreadTests
    {
        private static readonly TimeSpan Long = TimeSpan.FromSeconds(10);

        [Fact]
        public void THREAD_1_RunsJobsOneAtATimeOnAWorkerThread()
        {
            var processor = new JobProcessor(workerThreadName: "test");
            var threads = new ConcurrentQueue<string>();
            var done = new CountdownEvent(3);
            processor.Start();
            var context = new JobProcessorSynchronizationContext(processor);
            for (var i = 0; i < 3; i++)
            {
                context.Post(_ => { threads.Enqueue(Thread.CurrentThread.Name); done.Signal(); }, null);
            }

            Assert.True(done.Wait(Long));
            processor.Stop();
            Assert.All(threads, name => Assert.EndsWith("_test", name));
            new JobProcessor().Stop();
        }

        [Fact]
        public async Task THREAD_3_LoopsWithAConcurrencyLimit()
        {
            var seen = new ConcurrentBag<int>();
            int running = 0, peak = 0;
            await Sequence.ForAsync(2, 5, 2, async i =>
            {
                var now = Interlocked.Increment(ref running);
                InterlockedMax(ref peak, now);
                await Task.Delay(20);
                seen.Add(i);
                Interlocked.Decrement(ref running);
            });

            Assert.Equal(new[] { 2, 3, 4, 5, 6 }, seen.OrderBy(i => i));
            Assert.InRange(peak, 1, 2);

            var left = 3;
            await Sequence.WhileAsync(() => left > 0, () => { left--; return Sequence.Continue; });
            Assert.Equal(0, left);
        }

        [Fact]
        public async Task Sequence_BreakEndsTheLoopAndAFaultFaultsIt()
        {
            var items = new List<int>();
            await Sequence.ForeachAsync(new[] { 1, 2, 3, 4 }, i => { if (i == 3) { return Sequence.Break(); } items.Add(i); return Sequence.Continue; });
            Assert.Equal(new[] { 1, 2 }, items);

            // A break thrown at once stops the other worker from taking more items.
            var run = new ConcurrentBag<int>();
            await Sequence.ForeachAsync(Enumerable.Range(1, 10), 2, i => i == 1 ? Sequence.Break() : Task.Delay(20).ContinueWith(_ => run.Add(i)));
            await Task.Delay(300);
            Assert.InRange(run.Count, 0, 1);

            var fault = Sequence.ForeachAsync(new[] { 1, 2 }, i => Task.Run(() => throw new InvalidDataException("bad")));
            await Assert.ThrowsAsync<InvalidDataException>(() => fault);
        }

        [Fact]
        public async Task THREAD_4_RunsWorkAfterADelay()
        {
            var run = TestHost.Resolve<IRun>();
            var stopwatch = Stopwatch.StartNew();
            var ran = new ManualResetEventSlim();
            run.Delayed(TimeSpan.FromMilliseconds(50), ran.Set);
            Assert.True(ran.Wait(Long));
            Assert.True(stopwatch.ElapsedMilliseconds >= 40);

            var cts = new CancellationTokenSource();
            cts.Cancel();
            var called = false;
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Run.DelayedAsync(TimeSpan.FromMilliseconds(10), cts.Token, () => { called = true; return Task.CompletedTask; }));
            Assert.False(called);
        }

        [Fact]
        public void Run_DelayedReportsAFaultThroughCrashOnFaulted()
        {
            TaskFaultedEventArgs faulted = null;
            var reported = new ManualResetEventSlim();
            EventHandler<TaskFaultedEventArgs> handler = (s, e) =>
            {
                if (e.FaultedTask.Exception.InnerException.Message == "THREAD-4 fault")
                {
                    faulted = e;
                    reported.Set();
                }
            };
            CrashOnFaultedTaskExtensions.TaskFaulted += handler;
            try
            {
                Run.Delayed(TimeSpan.FromMilliseconds(10), () => throw new InvalidOperationException("THREAD-4 fault"));
                Assert.True(reported.Wait(Long));
                Assert.Equal("RunDelayed", faulted.TaskInvokerInformation.CallerMemberName);
                Assert.EndsWith("Run.cs", faulted.TaskInvokerInformation.SourceFilePath);
            }
            finally
            {
                CrashOnFaultedTaskExtensions.TaskFaulted -= handler;
            }
        }

        [Fact]
        public async Task THREAD_6_RunsAsyncWorkStrictlyInSequence()
        {
            var throttler = TestHost.Resolve<ISequenceTaskThrottler>();
            var log = new ConcurrentQueue<string>();
            var tasks = Enumerable.Range(0, 3).Select(i => throttler.RunAsync(async () =>
            {
                log.Enqueue("start" + i);
                await Task.Delay(20);
                log.Enqueue("end" + i);
            })).ToList();
            await Task.WhenAll(tasks);

            Assert.Equal(new[] { "start0", "end0", "start1", "end1", "start2", "end2" }, log);
        }

        [Fact]
        public async Task SequenceTaskThrottler_CancelledWhileWaitingNeverRuns()
        {
            var throttler = TestHost.Resolve<ISequenceTaskThrottler>();
            var release = new TaskCompletionSource<object>();
            var first = throttler.RunAsync(() => release.Task);
            var cts = new CancellationTokenSource();
            var ran = false;
            var second = throttler.RunAsync(() => { ran = true; return Task.CompletedTask; }, cts.Token);
            cts.Cancel();

            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => second);
            release.SetResult(null);
            await first;
            Assert.False(ran);
        }

        [Fact]
        public void THREAD_7_FuturesWaitablesTokensAndAsyncResults()
        {
            var future = new Future<int>(() => 42);
            Assert.Equal(42, future.Get(Long));
            future.Set(7);
            Assert.Equal(7, future.Get());

            var waitable = new Waitable<string>();
            Task.Run(() => { Thread.Sleep(20); waitable.SetResult("done"); });
            Assert.Equal("done", waitable.Result);
            Assert.Throws<InvalidOperationException>(() => waitable.SetResult("again"));

            var token = new Token();
            Assert.True(token.TryTake());
            Assert.False(token.TryTake());
            Assert.True(token.TryRelease());
            Assert.False(token.TryRelease());

            var called = new ManualResetEventSlim();
            var result = new AsyncResult<int>(r => called.Set(), "state");
            Task.Run(() => result.SetAsCompleted(5));
            Assert.Equal(5, result.EndInvoke());
            Assert.True(called.Wait(Long));
            Assert.False(result.CompletedSynchronously);
            Assert.Equal("state", result.AsyncState);
        }

        [Fact]
        public async Task StoppablePartialResult_StopWaitsForReportsInFlightAndDropsLaterOnes()
        {
            var inner = new BlockingPartialResult();
            var stoppable = new StoppablePartialResult<int>(inner);
            var reporting = Task.Run(() => stoppable.Report(1));
            Assert.True(inner.Entered.Wait(Long));

            var stopped = stoppable.StopAsync();
            Assert.False(stopped.IsCompleted);
            inner.Release.Set();
            await reporting;
            await stopped;

            stoppable.Report(2);
            Assert.Equal(new[] { 1 }, inner.Reported);

            var failing = new StoppablePartialResult<int>(new BlockingPartialResult { Failure = new InvalidOperationException() });
            Assert.Throws<InvalidOperationException>(() => failing.Report(1));
            Assert.True(failing.StopAsync().IsCompleted);
        }

        [Fact]
        public void THREAD_8_HandsOutElementsWhenTheyAreDue()
        {
            using (var scheduler = new Scheduler<string>())
            {
                scheduler.ScheduleElement(TimeSpan.FromMilliseconds(80), "later");
                scheduler.ScheduleElement(TimeSpan.FromMilliseconds(20), "sooner");

                Assert.Equal("sooner", scheduler.WaitForNextScheduledElement());
                Assert.Equal("later", scheduler.WaitForNextScheduledElement());

                scheduler.Stop();
                Assert.Throws<SchedulerStoppedException>(() => scheduler.ScheduleElement(TimeSpan.Zero, "x"));
                Assert.Throws<SchedulerStoppedException>(() => scheduler.WaitForNextScheduledElement());
            }

            var disposed = new Scheduler<string>();
            var waiter = Task.Run(() => disposed.WaitForNextScheduledElement());
            Thread.Sleep(50);
            disposed.Dispose();
            Assert.True(waiter.ContinueWith(_ => { }).Wait(Long));
            Assert.IsType<SchedulerStoppedException>(waiter.Exception.InnerException);
        }

        [Fact]
        public void Scheduler_ClearWhileWaitingDoesNotLoseTheWaiter()
        {
            using (var scheduler = new Scheduler<string>())
            {
                var waiter = Task.Run(() => scheduler.WaitForNextScheduledElement());
                Thread.Sleep(20);
                scheduler.ScheduleElement(TimeSpan.FromMilliseconds(100), "cleared");
                Thread.Sleep(20);
                scheduler.Clear();
                Thread.Sleep(150);
                scheduler.ScheduleElement(TimeSpan.FromMilliseconds(10), "next");

                Assert.True(waiter.Wait(Long));
                Assert.Equal("next", waiter.Result);
            }
        }

        [Fact]
        public async Task THREAD_9_ReadsClocksAndMonotonicTimestamps()
        {
            var start = Timestamp.Now();
            Thread.Sleep(50);
            var elapsed = new Clock().GetCurrentTime() - start;
            Assert.InRange(elapsed.TotalMilliseconds, 40, 5000);

            var timeSource = TestHost.Resolve<ITimeSource>();
            Assert.InRange((DateTime.UtcNow - timeSource.UtcNow).TotalSeconds, -1, 1);
            Assert.Equal(TimeZoneInfo.Local.Id, timeSource.LocalTimeZoneInfo.Id);
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => timeSource.DelayAsync(Long, new CancellationToken(true)));
        }

        [Fact]
        public async Task THREAD_10_BatchesRequestsAfterADelay()
        {
            var batches = new ConcurrentQueue<string>();
            var helper = new BatchHelper<string> { Delay = TimeSpan.FromMilliseconds(50) };
            helper.BatchFunc = list => { batches.Enqueue(string.Join(",", list)); return Task.CompletedTask; };
            helper.AddRequest("a");
            helper.AddRequests(new[] { "b", "a" });

            var counted = 0;
            var counter = new BatchHelper { Delay = TimeSpan.FromMilliseconds(50), BatchFunc = () => { Interlocked.Increment(ref counted); return Task.CompletedTask; } };
            counter.AddRequest();
            counter.AddRequest();

            await Task.Delay(400);
            Assert.Equal(new[] { "a,b" }, batches);
            Assert.Equal(1, counted);
        }

        [Fact]
        public async Task THREAD_11_ContinuesAfterAllTasks()
        {
            var tasks = new[] { Task.FromResult(1), Task.Delay(20).ContinueWith(_ => 2) };
            Assert.Equal(3, await tasks.ThenAll(r => r.Sum()));

            var untyped = new Task[] { Task.Delay(10), Task.FromResult("x") };
            Assert.Equal("2:x", await untyped.ThenAll(r => r.Length + ":" + r[0] + r[1]));
        }

        [Theory]
        [InlineData("fault+cancel", typeof(InvalidDataException))]
        [InlineData("cancel", typeof(TaskCanceledException))]
        [InlineData("next faults later", typeof(InvalidDataException))]
        public async Task ThenAll_PassesOnFaultsAndCancellation(string setup, Type expected)
        {
            var cancelled = Task.FromCanceled(new CancellationToken(true));
            var ran = false;
            Task result;
            switch (setup)
            {
                case "fault+cancel":
                    result = new[] { cancelled, Task.Run(() => throw new InvalidDataException()) }.ThenAll(() => { ran = true; });
                    break;
                case "cancel":
                    result = new[] { cancelled, Task.CompletedTask }.ThenAll(() => { ran = true; });
                    break;
                default:
                    result = new[] { Task.CompletedTask }.ThenAll(async () => { await Task.Delay(20); throw new InvalidDataException(); });
                    break;
            }

            var exception = await Record.ExceptionAsync(() => result);
            Assert.IsType(expected, exception);
            Assert.False(ran);
        }

        private static void InterlockedMax(ref int target, int value)
        {
            int current;
            while (value > (current = Volatile.Read(ref target)) && Interlocked.CompareExchange(ref target, value, current) != current)
            {
            }
        }

        private sealed class BlockingPartialResult : IPartialResult<int>
        {
            public ManualResetEventSlim Entered { get; } = new ManualResetEventSlim();

            public ManualResetEventSlim Release { get; } = new ManualResetEventSlim();

            public ConcurrentQueue<int> Reported { get; } = new ConcurrentQueue<int>();

            public Exception Failure { get; set; }

            public void Report(int partialResultData)
            {
                if (Failure != null)
                {
                    throw Failure;
                }

                Reported.Enqueue(partialResultData);
                Entered.Set();
                Release.Wait();
            }
        }

        [Fact]
        public void THREAD_2_SchedulesTheDailyJobAtTheWallClockTime()
        {
            var processor = new RecordingJobProcessor();
            var now = new DateTime(2026, 1, 5, 1, 0, 0, DateTimeKind.Local);
            var scheduler = new DailyJobScheduler(new FixedTimeSource(now), _ => processor, ThreadPriority.Normal, () => { }, new TimeSpan(3, 30, 0), false);
            var lines = DiagnosticsTests.CaptureTrace(scheduler.Activate);

            Assert.Contains(lines, l => l.Contains("Next scheduled job execution: 2026-01-05 03:30"));
            Assert.Throws<InvalidOperationException>(scheduler.Activate);
            scheduler.Deactivate();
            Assert.Equal("Start Stop", processor.Calls);
            Assert.Throws<ObjectDisposedException>(scheduler.Activate);
        }

        private sealed class FixedTimeSource : ITimeSource
        {
            public FixedTimeSource(DateTime now)
            {
                Now = now;
            }

            public TimeZoneInfo LocalTimeZoneInfo => TimeZoneInfo.Local;

            public DateTime Now { get; }

            public DateTime UtcNow => Now.ToUniversalTime();

            public Task DelayAsync(TimeSpan dueTime, CancellationToken ct) => Task.Delay(dueTime, ct);
        }

        private sealed class RecordingJobProcessor : IJobProcessor
        {
            public string Calls { get; private set; } = string.Empty;

            public void Start() => Calls = (Calls + " Start").Trim();

            public void Stop() => Calls = (Calls + " Stop").Trim();

            public void Enqueue(Job job) => job();
        }
    }

    /// <summary>Swaps the process-wide default scheduler, so it runs alone.</summary>
    [CollectionDefinition(nameof(DefaultTaskSchedulerTests), DisableParallelization = true)]
    public class DefaultTaskSchedulerCollection
    {
    }

    [Collection(nameof(DefaultTaskSchedulerTests))]
    public class DefaultTaskSchedulerTests
    {
        [Fact]
        public void THREAD_5_ReplacesTheDefaultTaskScheduler()
        {
            var pool = new AdaptablePoolOfThreadsTaskScheduler(1, 4, "Swapped");
            using (new DefaultTaskScheduler(pool))
            {
                Assert.Same(pool, TaskScheduler.Default);
                Assert.StartsWith("Swapped", Task.Run(() => Thread.CurrentThread.Name).Result);
            }

            Assert.Same(DefaultTaskScheduler.SystemScheduler, TaskScheduler.Default);
            Assert.StartsWith("WCFPool", WcfThreadPool.Run(() => Thread.CurrentThread.Name).Result);
            Assert.True(WcfThreadPool.PeakThreadCount >= 1);
        }
    }
}
