// Stand-in for the outside Telvonex.Core.Logging.Loggers.StackedLogContext: the text of the current
// thread's log context (the name given to Log.Context), or null outside any context.
namespace Telvonex.Core.Logging.Loggers
{
    public static class StackedLogContext
    {
        public static string CurrentText => Log.CurrentContext;
    }
}
