// Stand-in for the platform's logging: writes to the trace listeners (the console when tests
// run, the host's log when hosted). Every method accepts null (callers log ex.InnerException).
using System;
using System.Diagnostics;

namespace Xiap.Framework.Logging
{
    public interface ILogger
    {
        bool IsDebugEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsWarnEnabled { get; }
        bool IsErrorEnabled { get; }
        void Debug(object message);
        void LogDebug(object message);
        void Info(object message);
        void Warn(object message);
        void Error(object message);
        void Exception(Exception exception);
    }

    public static class LoggerFactory
    {
        public static ILogger GetLogger(Type type)
        {
            return new TraceLogger(type);
        }

        private class TraceLogger : ILogger
        {
            private readonly string name;

            public TraceLogger(Type type)
            {
                name = type == null ? string.Empty : type.FullName;
            }

            public bool IsDebugEnabled => true;
            public bool IsInfoEnabled => true;
            public bool IsWarnEnabled => true;
            public bool IsErrorEnabled => true;

            public void Debug(object message) => Write("DEBUG", message);
            public void LogDebug(object message) => Write("DEBUG", message);
            public void Info(object message) => Write("INFO", message);
            public void Warn(object message) => Write("WARN", message);
            public void Error(object message) => Write("ERROR", message);
            public void Exception(Exception exception) => Write("ERROR", exception);

            private void Write(string level, object message)
            {
                if (message != null)
                {
                    Trace.WriteLine(string.Format("{0} {1}: {2}", level, name, message));
                }
            }
        }
    }
}
