// Stand-in for the platform's performance logger: logs how long its scope took, when that is at
// least the given number of milliseconds.
using System;
using System.Diagnostics;

namespace Xiap.Framework.Logging
{
    public sealed class PerfLogger : IDisposable
    {
        private readonly ILogger logger;
        private readonly string description;
        private readonly int minDurationToLog;
        private readonly Stopwatch watch = Stopwatch.StartNew();

        public PerfLogger(Type type, string description, int minDurationToLog)
        {
            logger = LoggerFactory.GetLogger(type);
            this.description = description;
            this.minDurationToLog = minDurationToLog;
        }

        public void Dispose()
        {
            watch.Stop();
            if (watch.ElapsedMilliseconds >= minDurationToLog)
            {
                logger.Info(string.Format("{0} took {1} ms", description, watch.ElapsedMilliseconds));
            }
        }
    }
}
