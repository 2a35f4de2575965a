namespace CA.Core.Text
{
   using System;
   using System.Globalization;
   using System.Linq;

   /// <summary>
   /// Provides a formatting like System.String.Format, but
   /// with the invariant culture hard-coded, to make text handling
   /// safer when used cross cultures.
   /// </summary>
   public static class Txt
   {
      private static readonly CultureInfo TextCultureInfo;

      /// <summary>
      /// Invariant culture with the short date pattern replaced by yyyy-MM-dd.
      /// </summary>
      static Txt()
      {
         //we need to use custom date formatter with correct '-' dash
         var customDateTimeFormatInfo = (DateTimeFormatInfo)CultureInfo.InvariantCulture.DateTimeFormat.Clone();
         customDateTimeFormatInfo.ShortDatePattern = @"yyyy-MM-dd";

         // Clones are required because the shared invariant culture and its formats are read-only.
         TextCultureInfo = (CultureInfo)CultureInfo.InvariantCulture.Clone();
         TextCultureInfo.DateTimeFormat = customDateTimeFormatInfo;
      }

      public static String I(FormattableString formattable)
      {
         // The interpolation holes are formatted with TextCultureInfo, never with the current
         // culture.
         return String.Format(TextCultureInfo, formattable.Format, formattable.GetArguments());
      }

      public static String I(params FormattableString[] stringsToJoin)
      {
         // Formats each part separately, then concatenates them with no separator.
         return String.Join(String.Empty, stringsToJoin.Select(I));
      }
   }
}
