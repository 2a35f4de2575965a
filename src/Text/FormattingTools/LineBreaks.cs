/*
 * Removes or replaces line breaks of all three styles in a string. Remove and ReplaceWithSpaces
 * both call Replace, which throws on a null text or a null replacement.
 */
namespace CA.Core.Text.FormattingTools
{
   using System;

   public static class LineBreaks
   {
      public static String Remove(String text)
      {
         return Replace(text, String.Empty);
      }

      public static String Replace(String text, String replacement)
      {
         if (text == null)
            throw new ArgumentNullException("text");

         if (replacement == null)
            throw new ArgumentNullException("replacement");

         // CRLF is replaced first so it counts as one break. For example, "a\r\nb" with " "
         // becomes "a b", not "a  b".
         return text.Replace("\r\n", replacement)
                    .Replace("\r", replacement)
                    .Replace("\n", replacement);
      }

      public static String ReplaceWithSpaces(String text)
      {
         return Replace(text, " ");
      }
   }
}
