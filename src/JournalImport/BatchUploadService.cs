using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Transactions;
using Xiap.Framework;
using Xiap.Framework.Common;
using Xiap.Framework.Data;
using Xiap.Framework.Logging;
using Xiap.Framework.Scheduling;
using Xiap.Framework.Security;
using Xiap.Accounts.BusinessLogic.JournalImport;
namespace TeldeLix.JournalImport
{
    /// <summary>
    /// Journal batch upload service implementation.
    /// </summary>
    [Serializable]
    public class BatchUploadService : IBatchUploadService
    {
        #region Private fields

        private static readonly ILogger logger = LoggerFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion Private fields

        #region IBatchUploadService Members

        /// <summary>
        /// Processes the journal upload file by calling business logic layer 
        /// Input will be a file upload , Return any messages to be displayed to accountant
        /// </summary>
        /// <param name="filename"> Name of the file</param>
        /// <param name="fileFormat"> File Format JSON XML and CSV</param>
        /// <param name="uploadDescription">Description of the journal upload</param>
        /// <returns></returns>
        public List<MessageData> ProcessJournalUploadFile(string filename, string fileFormat, string uploadDescription)
        {
            
            List<MessageData> messageDataList = null;

            try
            {
                var batchProcess = Xiap.Framework.ObjectFactory.Resolve<IJournalBatchUploadProcess>();
                if (batchProcess != null)
                    messageDataList = batchProcess.ProcessJournalUploadFile(filename, fileFormat, uploadDescription);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new System.ServiceModel.FaultException(ex.Message);
            }

            return messageDataList;
        }



        /// <summary>
        /// Submit journals batch processor
        /// Service to call BL for processing staging table row by row, validation
        /// after successful validation  it will create journal header and items in the Accounting
        /// Entities, set the status after the process done 
        /// </summary>
        /// <param name="batchControlLogID"></param>
        /// <param name="journalBatchUploadID"></param>
        /// <returns></returns>
        public ScheduledTaskResult CreateJournals(long batchControlLogID, long journalBatchUploadID)
        {
            ScheduledTaskResult scheduledTaskResult = ScheduledTaskResult.ExecutedSuccessfully;

            try
            {
                var batchProcess = Xiap.Framework.ObjectFactory.Resolve<IJournalBatchUploadProcess>();
                if (batchProcess != null)
                    scheduledTaskResult = batchProcess.CreateJournals(batchControlLogID, journalBatchUploadID);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new System.ServiceModel.FaultException(ex.Message);
            }

            return scheduledTaskResult;
        }

        /// <summary>
        /// Creates journals straight from JSON data using the processing-details code, with no
        /// staging file. Returns null when no upload process is registered.
        /// </summary>
        public List<MessageData> CreateJournals(string jsonData, string journalBatchUploadProcessingDetailsCode)
        {
            List<MessageData> messageDataList = null;

            try
            {
                var batchProcess = Xiap.Framework.ObjectFactory.Resolve<IJournalBatchUploadProcess>();
                if (batchProcess != null)
                    messageDataList = batchProcess.CreateJournals(jsonData, journalBatchUploadProcessingDetailsCode);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new System.ServiceModel.FaultException(ex.Message);
            }

            return messageDataList;
        }

        /// <summary>
        /// Stop journal upload batch
        /// </summary>
        /// <param name="batchControlLogID"></param>
        public void StopJournalUploadBatch(long batchControlLogID)
        {
            try
            {
                var batchProcess = Xiap.Framework.ObjectFactory.Resolve<IJournalBatchUploadProcess>();
                if (batchProcess != null)
                    batchProcess.StopJournalUploadBatch(batchControlLogID);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new System.ServiceModel.FaultException(ex.Message);
            }
        }
        #endregion IBatchUploadService Members
    }
}
