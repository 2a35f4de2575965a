// The tests share process-wide state (Mono's registry and key stores, the proxy environment
// variables, the default task scheduler), so they run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CA.Core.Tests.Host
{
    using Autofac;

    using Telvonex.DependencyInjection;

    /// <summary>
    /// Does the host program's part for the tests: builds the container once over CA.Core and registers
    /// what a caller of the library hands in (the classes in this namespace, as their interfaces).
    /// </summary>
    public static class TestHost
    {
        private static readonly object Sync = new object();
        private static bool built;

        public static T Resolve<T>()
        {
            lock (Sync)
            {
                if (!built)
                {
                    ServiceResolver.Build(
                        new[] { typeof(SoftwareVersion).Assembly },
                        builder => builder
                            .RegisterAssemblyTypes(typeof(TestHost).Assembly)
                            .Where(t => t.Namespace == typeof(TestHost).Namespace && t != typeof(TestHost) && t.GetInterfaces().Length > 0)
                            .AsSelf() // WCF service types, which AutofacProviderServiceHost resolves by their own type
                            .AsImplementedInterfaces()
                            .SingleInstance());
                    built = true;
                }
            }

            return ServiceResolver.Resolve<T>();
        }
    }
}
