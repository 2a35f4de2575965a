/*
 * Reads the iMeasure value under the current user's Control Panel\International registry key: the
 * string "1" means US units and any other value means metric.
 */
using Telvonex.Core.DependencyInjection;
using CA.Core.RegistryAccess;

namespace CA.Core.Localization.Private
{
    [SingleInstance]
    internal class MeasurementSystemService : IMeasurementSystemService
    {
        private const string InternationalBasePath = @"Control Panel\International";
        private const string MeasurementSystemKey = "iMeasure";

        private readonly IRegistryAccessorFactory registryAccessorFactory;

        public MeasurementSystemService(IRegistryAccessorFactory registryAccessorFactory)
        {
            this.registryAccessorFactory = registryAccessorFactory;
        }

        public MeasurementSystem GetMeasurementSystem()
        {
            // The key is read afresh through a new accessor on every call rather than cached.
            return registryAccessorFactory.CreateCurrentUser(InternationalBasePath).GetString(MeasurementSystemKey) == "1"
                ? MeasurementSystem.US
                : MeasurementSystem.Metric;
        }
    }
}
