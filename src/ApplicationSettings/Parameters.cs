/*
 * Exposes one process-wide ParameterStorage through static methods that forward straight to it, so
 * every caller shares the same namespaces and values.
 */
namespace CA.Core.ApplicationSettings
{
    public static class Parameters
    {
        static Parameters()
        {
            // Created once by the static constructor, before the first member is used.
            Storage = new ParameterStorage();
        }

        private static ParameterStorage Storage { get; set; }

        public static T Get<T>(string parameterNamespace, string parameterName)
        {
            return Storage.Get<T>(parameterNamespace, parameterName);
        }

        public static object Get(string parameterNamespace, string parameterName)
        {
            return Storage.Get(parameterNamespace, parameterName);
        }

        public static void Add(string parameterNamespace, string parameterName, object value)
        {
            Storage.Add(parameterNamespace, parameterName, value);
        }
    }
}
