/*
 * Routes overdue-reminder service calls to an IOverdueReminderProcess that is resolved once from
 * ObjectFactory in the constructor and held for the life of the service instance. Every method
 * first checks that the process is not null. When it is null, the void methods return without
 * doing anything and GetOverdueReminderProcedures returns an empty list. Exceptions are logged and
 * rethrown as a FaultException that carries only the message.
 */
using System;
using System.ServiceModel;
using System.Collections.Generic;
using System.Reflection;
using Xiap.Framework;
using Xiap.Framework.Logging;
using Xiap.Framework.Common;
using Xiap.Framework.Common.OverdueReminder;
using Xiap.Metadata.Data.Enums;

namespace TeldeLix.OverdueReminder
{
    public class OverdueReminderService : IOverdueReminderService
    {
        /// <summary>
        /// Assigned only in the constructor, so each service instance holds its own resolved
        /// process.
        /// </summary>
        private IOverdueReminderProcess overdueReminderProcess;

        #region Private Variables
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region Constructor
        public OverdueReminderService()
        {
            // Resolution happens at construction, so an exception here is raised outside the
            // try/catch blocks of the service methods and is not turned into a FaultException by
            // them.
            overdueReminderProcess = ObjectFactory.Resolve<IOverdueReminderProcess>();
        }
        #endregion

        #region Public Methods
        public void SubmitReminder(long searchRequestId)
        {
            try
            {
                // With no process resolved, the call returns without doing anything and without
                // raising a fault.
                if (overdueReminderProcess != null)
                {
                    overdueReminderProcess.SubmitReminder(searchRequestId);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }

        public void AttachOverdueReminders(long batchControlLogId, long searchRequestId)
        {
            try
            {
                if (overdueReminderProcess != null)
                {
                    overdueReminderProcess.AttachOverdueReminders(batchControlLogId, searchRequestId);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Returns an empty list, not null, when no process is resolved, so callers can iterate the
        /// result without a null check.
        /// </summary>
        public List<OverdueReminderProcedureResultRow> GetOverdueReminderProcedures(long searchRequestID)
        {
            try
            {
                if (overdueReminderProcess != null)
                {
                    return overdueReminderProcess.GetOverdueReminderProcedures(searchRequestID);
                }
                else return new List<OverdueReminderProcedureResultRow>();
                
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// The procedure rows are handed to the process as received, together with the batch
        /// control-log id.
        /// </summary>
        public void ProcessOverdueReminders(long batchControlLogId, List<OverdueReminderProcedureResultRow> overdueReminderProcedures)
        {
            try
            {
                if (overdueReminderProcess != null)
                {
                    overdueReminderProcess.ProcessOverdueReminders(batchControlLogId, overdueReminderProcedures);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }

        public void UpdateBatchStatus(long batchControlLogId, StaticValues.BatchStatus batchStatus)
        {
            try
            {
                if (overdueReminderProcess != null)
                {
                    overdueReminderProcess.UpdateBatchStatus(batchControlLogId, batchStatus);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }
        #endregion
    }

}
