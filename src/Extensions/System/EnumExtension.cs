/*
 * Reads the text of the DescriptionAttribute declared on an enum value's field, and gives an empty
 * string when that field has none.
 */
using System;
using System.ComponentModel;

namespace CA.Core.Extensions.System;

public static class EnumExtension
{
    public static string GetDescription(this Enum enumeration)
    {
        var descriptionAttributes = (DescriptionAttribute[])enumeration.GetType()
                                                                       .GetField(enumeration.ToString())!
                                                                       .GetCustomAttributes(typeof(DescriptionAttribute), false);

        // Inherited attributes are not searched, and only the first attribute found is used.
        return (descriptionAttributes.Length > 0)
                   ? descriptionAttributes[0].Description
                   : string.Empty;
    }
}
