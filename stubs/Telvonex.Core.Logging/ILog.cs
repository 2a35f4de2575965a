// Stand-in for the outside Telvonex.Core.Logging.ILog: a logger instance made by Log.Create().
namespace Telvonex.Core.Logging
{
    public interface ILog
    {
        void Trace(string message);
        void Trace(string format, params object[] args);
        void Debug(string message);
        void Debug(string format, params object[] args);
        void Info(string message);
        void Info(string format, params object[] args);
        void Warn(string message);
        void Warn(string format, params object[] args);
        void Error(string message);
        void Error(string format, params object[] args);
        void Fatal(string message);
        void Fatal(string format, params object[] args);
    }
}
