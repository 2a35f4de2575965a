namespace System
{
    /// <summary>
    /// ArgumentNullException.ThrowIfNull, which .NET Framework 4.8 lacks.
    /// </summary>
    public static class ArgumentNullExceptionExtension
    {
        extension(ArgumentNullException)
        {
            /// <summary>
            /// Throws an <see cref="ArgumentNullException"/> if <paramref name="argument"/> is null.
            /// </summary>
            public static void ThrowIfNull(object argument, string paramName = null)
            {
                if (argument is null)
                {
                    throw new ArgumentNullException(paramName);
                }
            }
        }
    }
}
