/*
 * Builds a display string for an object from its type's DebuggerDisplay value by replacing each
 * {Name} placeholder with the value of the field or property of that name. When no DebuggerDisplay
 * value is found, or when any step throws, it falls back to the object's ToString.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using CA.Core.Reflection;

namespace CA.Core.Extensions.System;

public static class ObjectExtensions
{
    public static string GetDebuggerDisplayString(this object obj)
    {
        try
        {
            var str = obj.GetType().GetAttribute<DebuggerDisplayAttribute>()?.Value;

            if (str == null)
            {
                return obj.ToString()!;
            }

            var members = obj.GetType()
                             .GetMembers(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);

            // Group 1 is the placeholder including its braces, and group 2 is the bare name. Only
            // word characters match, so placeholders such as {A.B} or {X,nq} are left as written.
            var matches = Regex.Matches(str, @"({(\w+)})", RegexOptions.CultureInvariant);
            foreach (Match match in matches)
            {
                // Array.Find takes the first member with that name. Methods and other member kinds
                // give a null value, as do fields or properties holding null, and in those cases
                // the placeholder stays unchanged.
                var mi = Array.Find(members, x => x.Name == match.Groups[2].Value);
                var value = (mi != null) && (mi.MemberType == MemberTypes.Field)
                                ? ((FieldInfo) mi).GetValue(obj)
                                : (mi != null) && (mi.MemberType == MemberTypes.Property)
                                    ? ((PropertyInfo) mi).GetValue(obj)
                                    : null;

                if (value != null)
                {
                    // Replaces every occurrence of this placeholder text; for example, "Id={Id}"
                    // with Id 7 becomes "Id=7".
                    str = str.Replace(match.Groups[1].Value, value.ToString(), StringComparison.InvariantCulture);
                }
            }

            return str;
        }
        catch
        {
            return obj.ToString()!;
        }
    }
}
