// Stand-in for the outside Telvonex.Luna.Extensions guard extension that TaskEx2 calls on its
// arguments (tasks.RequiresNotNull(nameof(tasks))).
using System;

namespace Telvonex.Luna.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>Throws ArgumentNullException naming the parameter when the value is null; else hands the value back.</summary>
        public static T RequiresNotNull<T>(this T value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }

            return value;
        }
    }
}
