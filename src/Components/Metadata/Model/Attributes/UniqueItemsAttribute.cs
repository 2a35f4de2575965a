using System;
using System.Collections;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace CA.Core.Components.Metadata.Model.Attributes;

/// <summary>
/// Validation attribute to ensure that a collection does not contain any item more than once.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public sealed class UniqueItemsAttribute : ValidationAttribute
{
    /// <inheritdoc/>
    public override bool IsValid(object? value)
    {
        // Null passes, so an absent optional list is valid, as with NoNullItems.
        if (value is not IEnumerable collection)
            return true;

        var items = collection.Cast<object>().ToList();
        return items.Distinct().Count() == items.Count;
    }

    /// <inheritdoc/>
    public override string FormatErrorMessage(string name)
    {
        return $"The field {name} must not contain duplicate items.";
    }
}
