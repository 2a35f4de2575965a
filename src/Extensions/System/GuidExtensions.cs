/*
 * Tests whether a Guid equals Guid.Empty.
 */
using System;

namespace CA.Core.Extensions.System;

public static class GuidExtensions
{
    public static bool IsEmpty(this Guid value) => value == Guid.Empty;
}
