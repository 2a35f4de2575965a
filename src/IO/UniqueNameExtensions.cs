using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CA.Core.IO
{
  public static class UniqueNameExtensions
  {
    /// <summary>
    /// Returns <paramref name="name"/> when no existing name equals it (ignoring case, as Windows
    /// file names do), else the first free "name (2)", "name (3)", ...
    /// </summary>
    public static string GetUniqueName(this IEnumerable<string> existingNames, string name)
    {
      var names = new HashSet<string>(existingNames, StringComparer.OrdinalIgnoreCase);
      string uniqueName = name;
      for (int i = 2; names.Contains(uniqueName); i++)
      {
        uniqueName = string.Format(CultureInfo.InvariantCulture, "{0} ({1})", name, i);
      }

      return uniqueName;
    }
  }
}
