using System;


namespace CA.Core.Telemetry.Private
{
   /// <summary>
   /// Defines a frequency object which holds information on the amount of allowed events
   /// plus an amount of time.
   /// e.g  100 events per second. 
   /// </summary>
   internal class Frequency
   {

      /// <summary>
      /// Initializes a new instance of the <see cref="Frequency" /> class.
      /// </summary>
      /// <param name="count">The number of events.</param>
      /// <param name="time">The amount of time.</param>
      public Frequency(int count, TimeSpan time)
      {
         // Zero or negative counts are rejected, so EventCount is always at least 1. The time span
         // is stored as given, with no check.
         if (count < 1)
         {
            throw new ArgumentOutOfRangeException("count");
         }

         // For example, a count of 100 with TimeSpan.FromSeconds(1) describes 100 events per
         // second.
         EventCount = count;
         TimePeriod = time;
      }


      /// <summary>
      /// Gets the event count.
      /// </summary>
      /// <value>
      /// The event count.
      /// </value>
      public int EventCount { get; }

      /// <summary>
      /// Gets the time period.
      /// </summary>
      /// <value>
      /// The time period.
      /// </value>
      public TimeSpan TimePeriod { get; }
   }
}
