/*
 * Exposes two service operations, one to submit a batch for a search request and one to stop a
 * running batch. Each call resolves an IAutomaticBankStatementLoadProcess from ObjectFactory and
 * passes the id straight to it. Any exception is logged and rethrown as a FaultException that
 * carries only its message.
 */
using Xiap.Framework;
using Xiap.Framework.Common;
using Xiap.Framework.Logging;
using System;
using System.ServiceModel;

namespace TeldeLix.AutomaticBankStatementLoad
{
    public class AutomaticBankStatementLoadService : IAutomaticBankStatementLoadService
    {
        #region Declarations

        private static readonly ILogger logger = LoggerFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region IAutomaticBankStatementLoadService Members


        public void SubmitBatchRequest(long searchRequestId)
        {
            try
            {
                var automaticBankStatementLoadProcess = ObjectFactory.Resolve<IAutomaticBankStatementLoadProcess>();
                // If the resolve returns null, the call does nothing and returns normally, so the
                // caller gets no error.
                if (automaticBankStatementLoadProcess != null)
                    automaticBankStatementLoadProcess.SubmitBatchRequest(searchRequestId);
            }
            catch (System.Exception e)
            {
                logger.Error(e);
                // The caller receives only the message text as a fault, while the exception type
                // and stack trace stay in the log.
                throw new FaultException(e.Message);
            }
        }


        public void StopBatchProcess(long batchControlLogId)
        {
            try
            {
                var automaticBankStatementLoadProcess = ObjectFactory.Resolve<IAutomaticBankStatementLoadProcess>();
                if (automaticBankStatementLoadProcess != null)
                    automaticBankStatementLoadProcess.StopBatchProcess(batchControlLogId);
            }
            catch (System.Exception e)
            {
                logger.Error(e);
                throw new FaultException(e.Message);
            }
        }

        #endregion
    }
}
