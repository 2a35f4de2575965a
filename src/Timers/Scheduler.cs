namespace CA.Core.Timers
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Threading;

   /// <summary>
   /// Provides a scheduling structure that holds elements and
   /// only makes them available, when they are due to be scheduled.
   /// </summary>
   /// <typeparam name="TValue">The type of the elements held within the instance.</typeparam>
   public class Scheduler<TValue> : IScheduler<TValue>, IDisposable
      where TValue : class
   {
      private readonly SortedList<DateTime, TValue> sortedList = new SortedList<DateTime, TValue>();
      private readonly Object syncRoot = new Object();
      private readonly AutoResetEvent signal = new AutoResetEvent(false);
      private Boolean isActive;

      /// <summary>
      /// The scheduler starts by default in an active mode, in which it will accept
      /// elements and make them available at the dictated time.
      ///
      /// This is in contrast to the Stopped mode, when the
      /// scheduler will reject to take in any elements.
      /// </summary>
      public Scheduler() => this.isActive = true;

      /// <summary>
      /// Add an element to the scheduler that will be made available after a specified
      /// delay.
      /// </summary>
      /// <param name="delay">The amount if time an element should be deferred, before becoming available.</param>
      /// <param name="element">The element to add, and make available after the specified delay.</param>
      public void ScheduleElement(TimeSpan delay, TValue element)
      {
         lock (this.syncRoot)
         {
            if (this.isActive == false)
               throw new SchedulerStoppedException();

            // Keys are UTC times, so local clock changes do not reorder pending elements.
            var now = DateTime.UtcNow;
            var expirationTime = now.Add(delay);

            // Adding ticks ensures each element has a unique timestamp, as SortedList does not handle duplicate keys.
            while (this.sortedList.ContainsKey(expirationTime))
               expirationTime = expirationTime.AddTicks(1);

            this.sortedList.Add(expirationTime, element);
            // Wakes a waiting caller so it recomputes its wait against the new earliest element.
            this.signal.Set();
         }
      }

      /// <summary>
      /// Stops the scheduler. Waiting callers get a <see cref="SchedulerStoppedException"/>
      /// and no further elements are accepted.
      /// </summary>
      public void Stop()
      {
         lock (this.syncRoot)
         {
            this.isActive = false;
            // Wakes a waiting caller so it sees the stopped state and throws.
            this.signal.Set();
         }
      }

      /// <summary>
      /// This method will block the calling thread until (at maximum) the next
      /// scheduled element is due. Once scheduled, or max-duration has completed,
      /// it will return the element.
      /// </summary>
      /// <returns>An element, which is next to run, in the scheduler.</returns>
      public TValue WaitForNextScheduledElement()
      {
         DateTime nextTime;
         TimeSpan duration;
         Boolean wasSignalled;
         TValue result = null;
         do
         {
            lock (this.syncRoot)
               nextTime = this.sortedList.Any() ? this.sortedList.Keys.First() : DateTime.MaxValue;

            // MaxValue marks an empty list; minus one millisecond makes WaitOne wait with no
            // timeout.
            duration = nextTime == DateTime.MaxValue
                          ? TimeSpan.FromMilliseconds(-1) // infinite if no records
                          : nextTime.Subtract(DateTime.UtcNow);

            if (nextTime != DateTime.MaxValue)
            {
               // We make sure the duration is not negative and restrict it into
               // a tighter bound. The max Milliseconds is int.MaxValue (approximately 24 days).
               duration = TimeSpan.FromMilliseconds(
                  (Int32)Math.Min(int.MaxValue, Math.Max(duration.TotalMilliseconds, 0)));
            }

            try
            {
               // If `duration` expires first, the following WaitOne call will return `false`.
               // Else, if `signal` returns first, then `WaitOne` will return `true`.
               wasSignalled = this.signal.WaitOne(duration);
            }
            catch (ObjectDisposedException ode)
            {
               throw new SchedulerStoppedException("Object Disposed", ode);
            }

            // This check runs after every wake-up, so Stop ends a wait whether or not an element
            // is due.
            lock (this.syncRoot)
            {
               if (this.isActive == false)
                  throw new SchedulerStoppedException();
            }

         // A timed-out wait means the element under nextTime is now due, unless Clear or another
         // waiter took it meanwhile; then the wait starts again.
         } while (wasSignalled == true || !this.TryReturnAndRemove(nextTime, out result));

         return result;
      }

      /// <summary>
      /// Provides a way to release the underlying resources of this scheduler.
      /// </summary>
      public void Dispose()
      {
         this.Dispose(true);
         GC.SuppressFinalize(this);
      }

      public void Clear()
      {
         lock (this.syncRoot)
         {
            this.sortedList.Clear();
            // Wakes a waiting caller so it recomputes its wait against the emptied list.
            this.signal.Set();
         }
      }

      /// <summary>
      /// Disposing stops the scheduler and wakes a blocked WaitOne; a later WaitOne throws
      /// ObjectDisposedException, which callers receive as SchedulerStoppedException.
      /// </summary>
      protected virtual void Dispose(Boolean disposing)
      {
         if (disposing && this.signal != null)
         {
            lock (this.syncRoot)
            {
               if (this.isActive)
               {
                  this.isActive = false;
                  this.signal.Set();
               }
            }
            this.signal.Close();
         }
      }

      private Boolean TryReturnAndRemove(DateTime nextTime, out TValue result)
      {
         lock (this.syncRoot)
         {
            if (!this.sortedList.TryGetValue(nextTime, out result))
               return false;

            this.sortedList.Remove(nextTime);
            return true;
         }
      }
   }
}
