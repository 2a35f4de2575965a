/*
 * The exception Scheduler throws once it has been stopped or disposed. It is thrown both when
 * scheduling new elements and to callers waiting for an element.
 */
namespace CA.Core.Timers
{
   using System;
   using System.Runtime.Serialization;

   [Serializable]
   public class SchedulerStoppedException : Exception
   {
      public SchedulerStoppedException() {}
      public SchedulerStoppedException(String message) : base(message) {}
      public SchedulerStoppedException(String message, Exception inner) : base(message, inner) {}
      /// <summary>
      /// The serialization constructor lets the [Serializable] exception be rebuilt from serialized
      /// data.
      /// </summary>
      protected SchedulerStoppedException(
         SerializationInfo info, 
         StreamingContext context) : base(info, context)
      {
      }
   }
}
