/*
 * Extension methods that format decimal values as invariant-culture strings for display.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace CA.Core.Diagnostics
{
   [SuppressMessage("ReSharper", "RedundantAssignment")]
   static class Converters
   {
      public static string ToMegabyte(this decimal d)
      {
         // Divides a byte count by 1048576 (1024 × 1024) and rounds up, so 1 byte gives "1" and
         // 1048577 bytes gives "2".
         return Math.Ceiling(d / 1048576).ToString(CultureInfo.InvariantCulture);
      }

      public static string ToPercentage(this decimal d)
      {
         // Keeps one decimal place with no percent sign and no scaling by 100, so 12.34 gives
         // "12.3".
         return d.ToString("0.0", CultureInfo.InvariantCulture);
      }
   }
}
