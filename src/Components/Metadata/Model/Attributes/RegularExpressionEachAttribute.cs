using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.RegularExpressions;

namespace CA.Core.Components.Metadata.Model.Attributes;

/// <summary>
/// Validation attribute to ensure each item in a collection of strings matches a certain pattern.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public sealed class RegularExpressionEachAttribute(string pattern) : ValidationAttribute
{
    /// <summary>
    /// Compiled once per attribute instance, so each item check reuses the same pattern.
    /// </summary>
    private readonly Regex regex = new(pattern, RegexOptions.Compiled);

    /// <summary>
    /// Gets the pattern.
    /// </summary>
    public string Pattern { get; } = pattern;

    /// <inheritdoc/>
    public override bool IsValid(object? value)
    {
        // Null or non-string collections pass unchecked, keeping optional lists valid.
        if (value is not IEnumerable<string> stringCollection)
            return true;

        // Null items are skipped here and left to NoNullItems; "abc_defg" matches the ID pattern.
        return stringCollection
            .Where(item => item != null)
            .All(regex.IsMatch);
    }

    /// <inheritdoc/>
    public override string FormatErrorMessage(string name)
    {
        return $"Each item in the field {name} must match the pattern '{Pattern}'.";
    }
}
