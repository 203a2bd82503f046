// Stand-in for the platform's process results: the messages a business transaction's
// processing and validation produce, with their severities.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xiap.Framework.ProcessHandling
{
    /// <summary>Ordered: a higher level is more severe.</summary>
    public enum XiapSeverityLevel
    {
        None = 0,
        Warning = 2,
        Error = 3
    }

    /// <summary>The severity a platform process gives a result; a validation failure is an error.</summary>
    public enum ErrorSeverity
    {
        Validation = 3
    }

    public enum ProcessInvocationPoint
    {
        Invocation = 1
    }

    public class ProcessResult
    {
        public ProcessResult()
        {
        }

        public ProcessResult(string messageTitle, string message)
        {
            MessageTitle = messageTitle;
            Message = message;
        }

        /// <summary>A result on the component: the message of the key, filled from the arguments.</summary>
        public ProcessResult(object component, object field, ErrorSeverity severity, string key, params object[] args)
        {
            Component = component;
            Key = key;
            Severity = (XiapSeverityLevel)severity;
            MessageTitle = key;
            Message = Messages.MessageServiceFactory.GetMessageBody(key, args);
        }

        public object Component { get; }
        public string Key { get; }
        public XiapSeverityLevel Severity { get; set; }
        public string MessageTitle { get; set; }
        public string Message { get; set; }

        public override string ToString()
        {
            return string.Format("{0}: {1}", MessageTitle, Message);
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

        public void Add(string key, ProcessInvocationPoint invocationPoint, ProcessResult result)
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
