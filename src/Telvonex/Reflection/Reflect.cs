/*
 * Tests whether a type, or any interface it implements, carries an attribute of one exact type.
 */
using System;
using System.Linq;

namespace Telvonex.Reflection
{
    /// <summary>
    /// Provides a number of common reflection functions.
    /// </summary>
    public static class Reflect
    {
        public static bool HasAttribute(Type type, Type attributeType)
        {
            // Attribute types are matched exactly, so subclasses of attributeType do not count.
            // The false argument means attributes on base classes are not searched.
            return type.GetCustomAttributes(false)
                       .FirstOrDefault(attribute => attribute.GetType() == attributeType)
                   != null
                   ||
                   null != type.GetInterfaces()
                               .FirstOrDefault(
                                   interfaceType =>
                                   !(null == interfaceType.GetCustomAttributes(false)
                                                .FirstOrDefault(attribute => attribute.GetType() == attributeType)));
        }
    }
}
