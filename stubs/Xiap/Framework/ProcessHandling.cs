// Stand-in for the platform's process results: the messages a platform process or a business
// transaction's validation adds for its caller, with their severities.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xiap.Framework.ProcessHandling
{
    /// <summary>Ordered: a higher level is more severe.</summary>
    public enum XiapSeverityLevel
    {
        None = 0,
        Information = 1,
        Warning = 2,
        Error = 3
    }

    public class ProcessResult
    {
        public ProcessResult(string messageTitle, string message)
        {
            MessageTitle = messageTitle;
            Message = message;
        }

        public string MessageTitle { get; }

        public string Message { get; }

        public XiapSeverityLevel Severity { get; set; } = XiapSeverityLevel.Error;

        public override string ToString()
        {
            return MessageTitle + ": " + Message;
        }
    }

    public class ProcessResultsCollection
    {
        private readonly List<ProcessResult> results = new List<ProcessResult>();

        public IEnumerable<ProcessResult> Results => results;

        /// <summary>The highest severity of the results, None when there are none.</summary>
        public XiapSeverityLevel MaximumSeverity => results.Count == 0 ? XiapSeverityLevel.None : results.Max(r => r.Severity);

        public void Add(ProcessResult result)
        {
            results.Add(result);
        }
    }

    public class ProcessException : Exception
    {
        public ProcessException(ProcessResultsCollection errors)
            : base(string.Join("; ", errors.Results.Select(r => r.ToString())))
        {
            Errors = errors;
        }

        public ProcessResultsCollection Errors { get; }
    }

    /// <summary>How much validation a processing step runs.</summary>
    public class ValidationLevel
    {
        private ValidationLevel()
        {
        }

        public static ValidationLevel None()
        {
            return new ValidationLevel();
        }
    }
}
