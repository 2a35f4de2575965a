namespace System
{
    public static class ArrayExtension
    {
        extension(Array)
        {
            /// <summary>
            /// The largest number of elements an array may hold (Array.MaxLength of newer .NET).
            /// </summary>
            public static int MaxLength => 0x7FFFFFC7;
        }
    }
}
