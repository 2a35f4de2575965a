/*
 * Checks that an enumerable value has no null items and, for items that are generic KeyValuePair
 * instances, no null key or value. Anything that isn't enumerable passes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace CA.Core.Components.Metadata.Model.Attributes;

/// <summary>
/// Validation attribute to ensure that a dictionary does not contain any null keys or values.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public sealed class NoNullDictionaryEntriesAttribute : ValidationAttribute
{
    public override bool IsValid(object? value)
    {
        // A null or non-enumerable value counts as valid, so a missing optional property passes.
        if (value is not IEnumerable collection)
            return true;

        foreach (var item in collection)
        {
            if (item == null)
                return false;
            
            // Check if it's a generic dictionary entry
            var type = item.GetType();
            // Items that aren't KeyValuePair instances are only checked for null.
            if (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(KeyValuePair<,>)) 
                continue;
            
            // Reflection reads Key and Value because their types are unknown at compile time.
            var key = type.GetProperty("Key")?.GetValue(item);
            var val = type.GetProperty("Value")?.GetValue(item);
            
            if (key == null || val == null)
                return false;
        }

        return true;
    }

    public override string FormatErrorMessage(string name)
    {
        return $"The field {name} must not contain null keys or values.";
    }
}
