namespace TeldeLix.ScheduledTask
{
    using System;
    using System.Reflection;
    using System.ServiceModel;

    using Xiap.Framework;
    using Xiap.Framework.Common;
    using Xiap.Framework.Extensions;
    using Xiap.Framework.Logging;
    using Xiap.Framework.Validation;

    /// <summary>
    /// The scheduled task service.
    /// </summary>
    public class ScheduledTaskService : IScheduledTaskService
    {
        /// <summary>
        /// Private instance of the logger that will be used for logging purpose.
        /// </summary>
        private static readonly ILogger _Logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Invokes a scheduled task.
        /// </summary>
        /// <param name="taskName">
        /// The name of the taskto be invoked.
        /// </param>
        /// <param name="args">
        /// Any arguments that need to be passed to the task.
        /// </param>
        /// <returns>
        /// The response from the task execution.
        /// </returns>
        public ScheduledTaskResponse Invoke(string taskName, string[] args)
        {
            // Every failure, including a missing task name or an unregistered task, is logged and
            // rethrown as a FaultException carrying only the message text.
            try
            {
                ArgumentCheck.ArgumentNullCheck(taskName, "taskName");

                if (_Logger.IsDebugEnabled)
                {
                    _Logger.Debug(string.Format("Invoke({0}, {1})", taskName, args != null ? string.Join(",", args) : string.Empty));
                }

                // The task is looked up by name in the object factory; checking registration first
                // turns an unknown name into a clear message rather than a resolve failure.
                if (!ObjectFactory.IsRegistered<IScheduledTask>(taskName))
                {
                    throw new InvalidOperationException(string.Format("No scheduled task configured for scheduler {0}", taskName));
                }

                // Args are passed through unchanged and may be null; the debug lines print null
                // args as an empty string.
                var response = ObjectFactory.Resolve<IScheduledTask>(taskName).Invoke(args);

                if (_Logger.IsDebugEnabled)
                {
                    _Logger.Debug(
                        string.Format(
                            "Invoke({0}, {1}) outcome => {2}",
                            taskName,
                            args != null ? string.Join(",", args) : string.Empty,
                            response));
                }

                return response;
            }
            catch (Exception e)
            {
                _Logger.Error(e);
                throw new FaultException(e.Message);
            }
        }
    }
}
