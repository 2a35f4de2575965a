using System;
using System.Collections;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace CA.Core.Components.Metadata.Model.Attributes;

/// <summary>
/// Validation attribute to ensure that a collection does not contain any null items.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public sealed class NoNullItemsAttribute : ValidationAttribute
{
    /// <inheritdoc/>
    public override bool IsValid(object? value)
    {
        // Null passes, so an absent optional list is valid; MinLength handles emptiness.
        if (value is not IEnumerable collection)
            return true;

        // Any single null element fails validation; an empty collection passes.
        return collection.Cast<object>().All(item => item != null);
    }

    /// <inheritdoc/>
    public override string FormatErrorMessage(string name)
    {
        return $"The field {name} must not contain null items.";
    }
}
