// Stand-in for the platform's scheduled tasks: a task is registered under its name and run by the
// scheduler with string arguments. The one task here starts the automatic bank statement load
// for each search request ID it is given.
using System;
using System.Runtime.Serialization;

namespace Xiap.Framework.Common
{
    [DataContract]
    public class ScheduledTaskResponse
    {
        /// <summary>The outcome of the run, as the task reports it.</summary>
        [DataMember] public string Message { get; set; }

        public override string ToString() => Message;
    }

    public interface IScheduledTask
    {
        ScheduledTaskResponse Invoke(string[] args);
    }

    [StandInFor(typeof(IScheduledTask), "AutomaticBankStatementLoad")]
    public class AutomaticBankStatementLoadTask : IScheduledTask
    {
        public ScheduledTaskResponse Invoke(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                throw new ArgumentException("The automatic bank statement load needs the ID of a search request");
            }

            var process = ObjectFactory.Resolve<IAutomaticBankStatementLoadProcess>();
            foreach (string searchRequestId in args)
            {
                process.SubmitBatchRequest(long.Parse(searchRequestId));
            }

            return new ScheduledTaskResponse { Message = string.Format("Automatic bank statement load submitted for search request {0}", string.Join(", ", args)) };
        }
    }
}
