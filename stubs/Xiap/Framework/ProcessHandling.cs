// Stand-in for the platform's process results: the messages a platform process adds for its
// caller.
using System.Collections.Generic;

namespace Xiap.Framework.ProcessHandling
{
    public class ProcessResult
    {
        public ProcessResult(string messageTitle, string message)
        {
            MessageTitle = messageTitle;
            Message = message;
        }

        public string MessageTitle { get; }

        public string Message { get; }

        public override string ToString()
        {
            return MessageTitle + ": " + Message;
        }
    }

    public class ProcessResultsCollection
    {
        private readonly List<ProcessResult> results = new List<ProcessResult>();

        public IEnumerable<ProcessResult> Results => results;

        public void Add(ProcessResult result)
        {
            results.Add(result);
        }
    }
}
