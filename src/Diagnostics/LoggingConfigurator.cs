/*
 * Makes the logger pass exceptions through CleanUp before writing them, unless the
 * UseDefaultStackTraces development flag is on, in which case nothing is changed.
 */
using Telvonex.Core.Logging;
using CA.Core.FeatureToggling;

namespace CA.Core.Diagnostics;

public static class LoggingConfigurator
{
    public static void SetupExceptionDecoratorFunc()
    {
        if (DevelopmentFeatures.UseDefaultStackTraces)
        {
            return;
        }

        LogConfig.ExceptionDecoraterFunc = exception => exception.CleanUp();
    }
}
