/*
 * Keeps the first length characters, 255 by default; null, empty or shorter text is returned
 * unchanged.
 */
namespace CA.Core.Text
{
    public static class TextTruncater
    {
        public static string Truncate(string text, int length = 255)
        {
            return !string.IsNullOrEmpty(text) && text.Length > length ? text.Substring(0, length) : text;
        }
    }
}
