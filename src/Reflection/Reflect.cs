/*
 * Tests whether a type carries an attribute of one exact type, either directly or on any interface
 * it implements.
 */
using System;
using System.Linq;

namespace CA.Core.Reflection
{
    public static class Reflect
    {
        public static bool HasAttribute(Type type, Type attributeType)
        {
            // Exact type equality ignores attribute subclasses, and false skips attributes
            // inherited from base classes.
            return type.GetCustomAttributes(false)
                       .FirstOrDefault(attribute => attribute.GetType() == attributeType) != null ||
                   type.GetInterfaces()
                       .FirstOrDefault(i => i.GetCustomAttributes(false)
                                             .FirstOrDefault(attribute => attribute.GetType() == attributeType) !=
                                         null) != null;
            
        }
    }
}
