namespace CA.Core.Timers
{
   using System;

   /// <summary>
   /// A delay queue: elements are scheduled with a delay and handed out once they are due.
   /// </summary>
   /// <typeparam name="TValue">The type of the elements held.</typeparam>
   public interface IScheduler<TValue>
      where TValue : class
   {
      void ScheduleElement(TimeSpan delay, TValue element);

      void Stop();

      TValue WaitForNextScheduledElement();

      void Clear();
   }
}
