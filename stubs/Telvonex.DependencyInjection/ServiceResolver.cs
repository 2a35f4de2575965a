// Stand-in for the outside Telvonex.DependencyInjection.ServiceResolver: an Autofac container that the
// host builds once over the assemblies it names. Every concrete class that has a public constructor is
// registered as its interfaces,
// [SingleInstance] ones (on the class or on one of its interfaces) as one shared instance, and
// [ExcludeRegistration] ones are skipped.
namespace Telvonex.DependencyInjection
{
    using System.Reflection;
    using System.Runtime.CompilerServices;

    using Autofac;

    using Telvonex.Core.DependencyInjection;

    public static class ServiceResolver
    {
        private static IContainer container;

        /// <summary>Builds the container; <paramref name="register"/> adds what the host hands in.</summary>
        public static IContainer Build(IEnumerable<Assembly> assemblies, Action<ContainerBuilder> register = null)
        {
            var builder = new ContainerBuilder();
            foreach (var type in assemblies.SelectMany(GetLoadableTypes).Where(IsRegistered))
            {
                var interfaces = type.GetInterfaces().Where(i => !i.IsGenericType || !i.ContainsGenericParameters).ToArray();
                var registration = builder.RegisterType(type).As(interfaces);
                if (type.IsDefined(typeof(SingleInstanceAttribute), false)
                    || interfaces.Any(i => i.IsDefined(typeof(SingleInstanceAttribute), false)))
                {
                    registration.SingleInstance();
                }
            }

            register?.Invoke(builder);
            container?.Dispose();
            container = builder.Build();
            return container;
        }

        public static T Resolve<T>() => Container.Resolve<T>();

        public static object Resolve(Type type) => Container.Resolve(type);

        private static IContainer Container =>
            container ?? throw new InvalidOperationException("ServiceResolver.Build has not been called");

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        /// <summary>False for a type this runtime cannot load (a WPF part under Mono), which is skipped.</summary>
        private static bool HasConstructors(Type type)
        {
            try
            {
                return type.GetConstructors().Length > 0;
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }

        private static bool IsRegistered(Type type) =>
            type.IsClass
            && !type.IsAbstract
            && !type.ContainsGenericParameters
            && HasConstructors(type)
            && !type.IsDefined(typeof(CompilerGeneratedAttribute), false)
            && !type.IsDefined(typeof(ExcludeRegistrationAttribute), false)
            && !typeof(Attribute).IsAssignableFrom(type)
            && !typeof(Exception).IsAssignableFrom(type)
            && !typeof(Delegate).IsAssignableFrom(type)
            && type.GetInterfaces().Length > 0;
    }
}
