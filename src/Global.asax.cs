/*
 * Application lifecycle hooks for the service host. At startup it logs and initialises
 * XiapStateManager. At the end of each request it clears the thread's ambient transaction, and it
 * logs unhandled errors. At shutdown it logs the runtime's shutdown reason and then calls
 * ObjectFactory.EndApplication. The shutdown reason is read through reflection on non-public
 * HttpRuntime fields. If those fields are absent, the lookup throws and the failure is swallowed.
 */
#region using...
using System;
using System.Reflection;
using System.Transactions;
using System.Web;
using System.IdentityModel.Services;

using Xiap.Framework.Logging;
using Xiap.Framework;
using Xiap.Framework.Caching;

#endregion

namespace TeldeLix
{
    public class Global : System.Web.HttpApplication
    {
        /// <summary>
        /// One static logger for the class; each level check below avoids building messages for
        /// levels that are disabled.
        /// </summary>
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected void Application_Start(object sender, EventArgs e)
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info("ServiceHost web application starting");
            }

            XiapStateManager.Init();
        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {
        }

        protected void Application_EndRequest(object sender, EventArgs e)
        {
            // The host's WCF handler (Mono) can leave an ambient transaction it never completes on the
            // request thread; a later request's TransactionScope on that pool thread would join it, so none
            // outlives its request.
            Transaction.Current = null;
        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {
        }

        protected void Application_Error(object sender, EventArgs e)
        {
            if (logger.IsErrorEnabled)
            {
                Exception ex = Server.GetLastError();
                // The error is only logged, not cleared, so ASP.NET still produces its own error
                // response.
                logger.Error(ex);
            }
        }

        protected void Application_End(object sender, EventArgs e)
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info("ServiceHost web Application end");
                // Any reflection failure is ignored, so shutdown still goes on to release the
                // object factory.
                try
                {
                    LogApplicationEndReason();
                }
                catch
                {
                    //hack: Using reflection to get the application end reason.    
                }
            }

            // Runs at every log level, and its own catch keeps an exception from escaping
            // Application_End.
            try
            {
                ObjectFactory.EndApplication();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private static void LogApplicationEndReason()
        {
            if (logger.IsInfoEnabled)
            {
                // Reads the private static runtime instance; the target is null because the field
                // is static.
                HttpRuntime runtime = (HttpRuntime)typeof(HttpRuntime).InvokeMember("_theRuntime",
                          BindingFlags.NonPublic
                          | BindingFlags.Static
                          | BindingFlags.GetField,
                          null,
                          null,
                          null);

                // Without a runtime instance there are no shutdown fields to read.
                if (runtime == null)
                    return;

                //Get the reason for application end
                string shutDownMessage = (string)runtime.GetType().InvokeMember("_shutDownMessage",
                         BindingFlags.NonPublic
                         | BindingFlags.Instance
                         | BindingFlags.GetField,
                         null,
                         runtime,
                         null);

                logger.Info(string.Format("ShutDownMessage={0}", shutDownMessage));

                // The shutdown stack is logged only when debug logging is on, while the message
                // above needs only info level.
                if (logger.IsDebugEnabled)
                {
                    //Get the stack trace the to application end
                    string shutDownStack = (string)runtime.GetType().InvokeMember("_shutDownStack",
                             BindingFlags.NonPublic
                             | BindingFlags.Instance
                             | BindingFlags.GetField,
                             null,
                             runtime,
                             null);

                    logger.Debug(string.Format("ShutDownStack={0}", shutDownStack));
                }
            }
        }
    }
}
