using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CA.Core.Reflection;

/// <summary>
/// Extension helpers that read custom attributes through reflection. Each overload accepts a null
/// target and answers false, null or an empty sequence instead of throwing.
/// </summary>
public static class ReflectionExtensions
{
    /// <summary>
    /// Determines if a given target type has a particular attribute attached
    /// </summary>
    /// <param name="type">The type to check for the attribute</param>
    /// <param name="inherit">Set to true to ignore the inherit property on the attribute</param>
    /// <param name="includeInterfaces">Set to true to include checking if attribute exists on an implemented interface.</param>
    /// <typeparam name="T">The attribute we are checking for</typeparam>
    /// <returns>True if the attribute is present, false if not</returns>
    public static bool HasAttribute<T>(this Type type, bool inherit = true, bool includeInterfaces = false)
        where T : Attribute
    {
        if (type == null)
        {
            return false;
        }

        // The cast makes the call bind to the MemberInfo overload, which checks the type itself
        // and optionally its base classes.
        if (((MemberInfo)type).HasAttribute<T>(inherit))
        {
            return true;
        }

        // Interface attributes are never picked up through the inherit flag, so implemented
        // interfaces are walked explicitly. They are checked with inherit false because
        // GetInterfaces already lists inherited interfaces.
        if (includeInterfaces)
        {
            return type.GetInterfaces()
                .Any(interfaceType => interfaceType.HasAttribute<T>(false));
        }

        return false;
    }

    /// <summary>
    /// Determines if a given target member has a particular attribute attached
    /// </summary>
    /// <param name="member">The member that holds the target attribute</param>
    /// <param name="inherit">Set to true to ignore the inherit property on the attribute</param>
    /// <typeparam name="T">The attribute we are checking for</typeparam>
    /// <returns>True if the attribute is present, false if not</returns>
    public static bool HasAttribute<T>(this MemberInfo member, bool inherit = true)
        where T : Attribute
    {
        return member != null && member.GetCustomAttributes<T>(inherit).Any();
    }

    /// <summary>
    /// Gets a custom attribute by type out of a MemberInfo
    /// </summary>
    /// <param name="type">The type to retrieve the attribute from</param>
    /// <param name="inherit">Set to true to ignore the inherit property on the attribute</param>
    /// <param name="includeInterfaces">Set to true to include checking if attribute exists on an implemented interface.</param>
    /// <typeparam name="T">Type of the attribute to retrieve</typeparam>
    /// <returns>The attribute if it exists, otherwise null</returns>
    public static T GetAttribute<T>(this Type type, bool inherit = true, bool includeInterfaces = false)
        where T : Attribute
    {
        if (type == null)
        {
            return null;
        }

        // Casting to MemberInfo binds to the member overload. Without the cast the call would
        // resolve back to this Type overload.
        var attribute = ((MemberInfo)type).GetAttribute<T>(inherit);

        // An attribute on the type or its base chain wins over one found on an interface. When
        // includeInterfaces is false, a null result is returned as is.
        if (attribute != null || !includeInterfaces)
        {
            return attribute;
        }

        // Interfaces are scanned in the order GetInterfaces returns them, which is not guaranteed,
        // so with several matches the chosen one may vary.
        return type.GetInterfaces()
            .Select(interfaceType => interfaceType.GetAttribute<T>(false))
            .FirstOrDefault(attr => attr != null);
    }

    /// <summary>
    /// Gets a custom attribute by type out of a MemberInfo
    /// </summary>
    /// <param name="member">The member to retrieve the attribute from</param>
    /// <param name="inherit">Set to true to ignore the inherit property on the attribute</param>
    /// <typeparam name="T">Type of the attribute to retrieve</typeparam>
    /// <returns>The attribute if it exists, otherwise null</returns>
    public static T GetAttribute<T>(this MemberInfo member, bool inherit = true)
        where T : Attribute
    {
        return member?.GetCustomAttributes<T>(inherit).FirstOrDefault();
    }

    /// <summary>
    /// Gets a set of custom attributes by type out of a MemberInfo
    /// </summary>
    /// <param name="type">The type to retrieve the attribute from</param>
    /// <param name="inherit">Set to true to ignore the inherit property on the attribute</param>
    /// <param name="includeInterfaces">Set to true to include checking if attribute exists on an implemented interface.</param>
    /// <typeparam name="T">Type of the attribute to retrieve</typeparam>
    /// <returns>The set of attributes if any exist, otherwise an empty set</returns>
    public static IEnumerable<T> GetAttributes<T>(this Type type, bool inherit = true, bool includeInterfaces = false)
        where T : Attribute
    {
        if (type == null)
        {
            return Enumerable.Empty<T>();
        }

        // Attributes from the type and its bases come first, followed by those from interfaces.
        // Duplicates are kept, so an attribute on both a class and its interface appears twice.
        return ((MemberInfo)type).GetAttributes<T>(inherit)
            .Concat(includeInterfaces
                ? type.GetInterfaces().SelectMany(interfaceType => interfaceType.GetAttributes<T>(false))
                : Enumerable.Empty<T>());
    }

    /// <summary>
    /// Gets a set of custom attributes by type out of a MemberInfo
    /// </summary>
    /// <param name="member">The member to retrieve the attribute from</param>
    /// <param name="inherit">Set to true to ignore the inherit property on the attribute</param>
    /// <typeparam name="T">Type of the attribute to retrieve</typeparam>
    /// <returns>The set of attributes if any exist, otherwise an empty set</returns>
    public static IEnumerable<T> GetAttributes<T>(this MemberInfo member, bool inherit = true)
        where T : Attribute
    {
        if (member == null)
        {
            return Enumerable.Empty<T>();
        }

        return member.GetCustomAttributes<T>(inherit);
    }

    /// <summary>
    /// Gets an attribute from a member or the first base type that has the attribute. Interfaces of the type are not checked.
    /// </summary>
    /// <param name="type">The type to check the attributes for</param>
    /// <param name="result">The instance of the attribute with the Type of where the attribute were defined. If attribute was not found, the instance will be null</param>
    /// <typeparam name="T">The attribute</typeparam>
    /// <returns>True if the member or base class has the attribute.</returns>
    public static bool TryGetNonInheritingAttribute<T>(this Type type, out (T attribute, Type definitionType) result)
        where T : Attribute
    {
        // GetAttribute runs before the null check. It accepts a null type and returns null, which
        // ends the recursion once BaseType runs out.
        var attribute = type.GetAttribute<T>(false);
        // Each level is checked with inherit false, so definitionType reports the exact class that
        // declares the attribute. Example: for C : B : A where only A declares it, the walk goes
        // C, B, A and returns (attr, A).
        if (type != null && attribute == null)
        {
            return TryGetNonInheritingAttribute(type.BaseType, out result);
        }

        // When nothing is found, the walk reaches a null type and result becomes (null, null).
        result = (attribute, type);
        return attribute != null;
    }

    /// <summary>
    /// Returns whether or not a given property is considered a generic enumerable type.
    /// </summary>
    /// <param name="property">The property to check.</param>
    /// <returns>True if the given type is a generic enumerable type.</returns>
    public static bool IsGenericEnumerable(this PropertyInfo property)
    {
        return property != null && property.PropertyType.IsGenericEnumerable();
    }

    /// <summary>
    /// Returns whether or not a given type is considered a generic enumerable type.
    /// </summary>
    /// <param name="type">The type to check.</param>
    /// <returns>True if the type is a generic enumerable type.</returns>
    public static bool IsGenericEnumerable(this Type type)
    {
        // This checks the open generic definition, so List<int> passes through List<>. A
        // non-generic array such as int[] fails because IsGenericType is false.
        return type != null && type.IsGenericType && typeof(System.Collections.IEnumerable).IsAssignableFrom(type.GetGenericTypeDefinition());
    }

    /// <summary>
    /// Returns the underlying type of an enumerable type. If that type is of the form IEnumerable&lt;T&gt; then this method will return T.
    /// </summary>
    /// <param name="type">The type to check.</param>
    /// <returns>The generic type if the provided type is generic, otherwise the original type.</returns>
    public static Type GetEnumerableUnderlyingType(this Type type)
    {
        if (!type.IsGenericEnumerable())
        {
            return type;
        }

        // This takes the first generic argument only. For Dictionary<string, int> it returns
        // string, not KeyValuePair<string, int>.
        return type.GetGenericArguments()[0];
    }

    /// <summary>
    /// Returns the default (i.e, null) value for the given type.
    /// </summary>
    /// <param name="type">The type to check.</param>
    /// <returns>The default value for the given type.</returns>
    public static object GetDefaultValue(this Type type)
    {
        // Nullable<T> is a value type, but its default is null, so it is excluded here. A plain
        // struct such as int yields a boxed 0.
        if (type.IsValueType && Nullable.GetUnderlyingType(type) == null)
        {
            return Activator.CreateInstance(type);
        }

        return null;
    }
}
