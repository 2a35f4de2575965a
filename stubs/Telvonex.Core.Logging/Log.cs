// Stand-in for the outside Telvonex.Core.Logging.Log facade: writes each line (time, level, text)
// to System.Diagnostics.Trace (and to log4net once a Log4NetConfiguration is activated), each
// exception through LogConfig.ExceptionDecoraterFunc. A message with no arguments is written as it is.
using System.Diagnostics;
using System.Globalization;

namespace Telvonex.Core.Logging
{
    public static class Log
    {
        [ThreadStatic]
        private static string context;

        internal static string CurrentContext => context;

        public static ILog Create() => new Logger();

        public static void Trace(string message) => Write("TRACE", message);
        public static void Trace(string format, params object[] args) => Write("TRACE", format, args);
        public static void Trace(Func<string> message) => Write("TRACE", message());
        public static void Trace(Exception exception) => Write("TRACE", Decorate(exception).ToString());
        public static void Trace(string message, Exception exception) => Write("TRACE", message, exception);

        public static void Debug(string message) => Write("DEBUG", message);
        public static void Debug(string format, params object[] args) => Write("DEBUG", format, args);
        public static void Debug(Func<string> message) => Write("DEBUG", message());
        public static void Debug(Exception exception) => Write("DEBUG", Decorate(exception).ToString());
        public static void Debug(string message, Exception exception) => Write("DEBUG", message, exception);

        public static void Info(string message) => Write("INFO", message);
        public static void Info(string format, params object[] args) => Write("INFO", format, args);
        public static void Info(Func<string> message) => Write("INFO", message());
        public static void Info(Exception exception) => Write("INFO", Decorate(exception).ToString());
        public static void Info(string message, Exception exception) => Write("INFO", message, exception);

        public static void Warn(string message) => Write("WARN", message);
        public static void Warn(string format, params object[] args) => Write("WARN", format, args);
        public static void Warn(Func<string> message) => Write("WARN", message());
        public static void Warn(Exception exception) => Write("WARN", Decorate(exception).ToString());
        public static void Warn(string message, Exception exception) => Write("WARN", message, exception);

        public static void Error(string message) => Write("ERROR", message);
        public static void Error(string format, params object[] args) => Write("ERROR", format, args);
        public static void Error(Func<string> message) => Write("ERROR", message());
        public static void Error(Exception exception) => Write("ERROR", Decorate(exception).ToString());
        public static void Error(string message, Exception exception) => Write("ERROR", message, exception);

        public static void Fatal(string message) => Write("FATAL", message);
        public static void Fatal(string format, params object[] args) => Write("FATAL", format, args);
        public static void Fatal(Func<string> message) => Write("FATAL", message());
        public static void Fatal(Exception exception) => Write("FATAL", Decorate(exception).ToString());
        public static void Fatal(string message, Exception exception) => Write("FATAL", message, exception);

        /// <summary>Runs the action with the log context named after the calling thread.</summary>
        public static void Context(Action action) => Context(Thread.CurrentThread.Name, action);

        public static T Context<T>(Func<T> func) => Context(Thread.CurrentThread.Name, func);

        public static void Context(string name, Action action) => Context<object>(name, () => { action(); return null; });

        public static T Context<T>(string name, Func<T> func)
        {
            var previous = context;
            context = name;
            try
            {
                return func();
            }
            finally
            {
                context = previous;
            }
        }

        /// <summary>Set by Log4NetConfiguration.Activate: gets each line (level, text) for log4net.</summary>
        internal static Action<string, string> Appender;

        private static Exception Decorate(Exception exception) => LogConfig.ExceptionDecoraterFunc?.Invoke(exception) ?? exception;

        /// <summary>A message with a placeholder takes the exception as its argument; else it is appended.</summary>
        private static void Write(string level, string message, Exception exception)
        {
            if (message.Contains("{0"))
            {
                Write(level, message, new object[] { exception });
            }
            else
            {
                Write(level, message + " " + Decorate(exception));
            }
        }

        private static void Write(string level, string format, object[] args)
        {
            args = args?.Select(arg => arg is Exception exception ? Decorate(exception) : arg).ToArray();
            string text;
            try
            {
                text = args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
            }
            catch (FormatException)
            {
                text = format + " " + string.Join(", ", args);
            }

            Write(level, text);
        }

        private static void Write(string level, string message)
        {
            var prefix = context == null ? string.Empty : "[" + context + "] ";
            Appender?.Invoke(level, prefix + message);
            global::System.Diagnostics.Trace.WriteLine(
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + level + " " + prefix + message);
        }

        private sealed class Logger : ILog
        {
            public void Trace(string message) => Log.Trace(message);
            public void Trace(string format, params object[] args) => Log.Trace(format, args);
            public void Debug(string message) => Log.Debug(message);
            public void Debug(string format, params object[] args) => Log.Debug(format, args);
            public void Info(string message) => Log.Info(message);
            public void Info(string format, params object[] args) => Log.Info(format, args);
            public void Warn(string message) => Log.Warn(message);
            public void Warn(string format, params object[] args) => Log.Warn(format, args);
            public void Error(string message) => Log.Error(message);
            public void Error(string format, params object[] args) => Log.Error(format, args);
            public void Fatal(string message) => Log.Fatal(message);
            public void Fatal(string format, params object[] args) => Log.Fatal(format, args);
        }
    }
}
