// Stand-in for the outside Telvonex.Core.Logging.LogConfig: settings of the logging facade. When
// ExceptionDecoraterFunc is set, Log hands every exception it writes through it first (the host sets it
// to give demystified stack traces).
using System;

namespace Telvonex.Core.Logging
{
    public static class LogConfig
    {
        /// <summary>Null writes exceptions as they are.</summary>
        public static Func<Exception, Exception> ExceptionDecoraterFunc { get; set; }
    }
}
