using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Xiap.Framework;
using Xiap.Framework.BusinessTransaction;
using Xiap.Framework.Common;
using Xiap.Framework.Configuration;
using Xiap.Framework.Logging;
using Xiap.Framework.ProcessHandling;
using Xiap.Metadata.Data;
using Xiap.Metadata.Data.Enums;
using System.Configuration;
using System.Reflection;
using Xiap.Metadata.BusinessComponent;

namespace TeldeLix.ClaimTransferService
{
    /// <summary>
    /// Claim transfer operations. Each one delegates to ClaimTransfer, logs the exception and its
    /// inner exception, and returns the message to the client as a FaultException.
    /// </summary>
    public class TransferService : ITransferService
    {
        // logging class
        private static readonly ILogger _Logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string ErrorProductEventReference = "TransferService.ClaimErrorProductEventReference";

        #region Public Methods

        /// <summary>
        /// Method to validate claims before transfer to UM
        /// </summary>
        /// <param name="claimreference"></param>
        /// <param name="claimTransactionHeaderID"></param>
        /// <returns></returns>
        public ValidateClaimResponse ValidateClaimForTransfer(string claimreference, string claimTransactionHeaderID)
        {
            // IsValid stays false unless validation returns without throwing.
            ValidateClaimResponse response = new ValidateClaimResponse();

            try
            {
                Xiap.Framework.Common.ClaimTransfer.ValidateClaimForTransfer(claimreference, claimTransactionHeaderID);
                response.IsValid = true;
            }
            // used to capture claims in claim clear validation
            catch (ValidationException valex)
            {
                // A ValidationException is an expected outcome: it is reported in the response
                // instead of as a fault, so the caller can drop just that claim.
                _Logger.Error(valex);
                response.IsValid = false;
                response.ErrorMessage = valex.Message;
            }
            catch (Exception ex)
            {
                // Any other failure is treated as a service error rather than an invalid claim.
                _Logger.Error(ex);
                _Logger.Error(ex.InnerException);
                throw new FaultException(ex.Message);
            }

            return response;
        }

        /// <summary>
        /// Method to get the error level of a batch (control log event)
        /// </summary>
        /// <param name="batchcontrollogid"></param>
        /// <returns></returns>
        public Int16 GetControlLogErrorLevel(long batchcontrollogid)
        {
            try
            {
                // The error level is read from the batch's control log; its meaning is defined by
                // ClaimTransfer.
                return Xiap.Framework.Common.ClaimTransfer.GetControlLogErrorLevel(batchcontrollogid);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                _Logger.Error(ex.InnerException);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Method to prepare batches 
        /// </summary>
        /// <param name="batchSize"></param>
        /// <param name="claimTransferControlLogID"></param>
        /// <returns>returns the claim transfer requests of the batch</returns>
        public List<ClaimTransferRequest> PrepareBatch(int batchSize, long claimTransferControlLogID)
        {
            try
            {
                // Returns the requests allocated to this batch, at most batchSize as passed on to
                // ClaimTransfer.
                return Xiap.Framework.Common.ClaimTransfer.PrepareBatch(batchSize, claimTransferControlLogID);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                _Logger.Error(ex.InnerException);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Method to determine whether more records still need to be processed
        /// </summary>
        /// <param name="claimTransferControlLogID"></param>
        /// <returns>boolean</returns>
        public bool DoMoreRecordsExist(long claimTransferControlLogID)
        {
            try
            {
                // Callers loop on this to decide whether to prepare another batch for the same
                // control log.
                return Xiap.Framework.Common.ClaimTransfer.DoMoreRecordsExist(claimTransferControlLogID);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                _Logger.Error(ex.InnerException);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Method to remove an ClaimTransferControlLog from a batch (handles claims that error during pre-transfer validation)
        /// </summary>
        /// <param name="batchcontrollogid"></param>
        /// <param name="claimreference"></param>
        public void RemoveControlLogEntriesFromBatch(Int64 batchcontrollogid, string claimreference)
        {

            try
            {
                // Used when a claim fails pre-transfer validation, so the rest of the batch can
                // still go ahead.
                Xiap.Framework.Common.ClaimTransfer.RemoveControlLogEntriesFromBatch(batchcontrollogid, claimreference);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                _Logger.Error(ex.InnerException);
                throw new FaultException(ex.Message);
            }
        }

        ///<summary>
        /// Method to update the status and completion status of a request
        /// </summary>
        /// <param name="claimTransferControlLogId"></param>
        /// <param name="claimTransferStatus"></param>
        /// <param name="completionStatus"></param>
        public void UpdateControlLogStatus(long claimTransferControlLogId,
            StaticValues.ClaimTransferStatus claimTransferStatus, StaticValues.CompletionStatus completionStatus)
        {

            try
            {
                Xiap.Framework.Common.ClaimTransfer.UpdateControlLogStatus(claimTransferControlLogId,
                    claimTransferStatus, completionStatus);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                _Logger.Error(ex.InnerException);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Method to bulk update the status of multiple control logs
        /// </summary>
        /// <param name="claimTransferControlLogIDs"></param>
        /// <param name="claimTransferStatus"></param>
        /// <param name="completionStatus"></param>
        public void UpdateControlLogStatusInString(List<long> claimTransferControlLogIDs,
            StaticValues.ClaimTransferStatus claimTransferStatus, StaticValues.CompletionStatus completionStatus)
        {
            try
            {
                // Applies one status pair to every id in the list in a single call.
                Xiap.Framework.Common.ClaimTransfer.UpdateControlLogStatusInString(claimTransferControlLogIDs, claimTransferStatus, completionStatus);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                _Logger.Error(ex.InnerException);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Method to update the status and Completion Status of a batch
        /// </summary>
        /// <param name="claimReference"></param>
        /// <param name="claimTransferStatus"></param>
        /// <param name="completionStatus"></param>
        /// <param name="claimTransferControlLogId"></param>
        public void UpdateControlLogBatchStatus(string claimReference,
            StaticValues.ClaimTransferStatus claimTransferStatus, StaticValues.CompletionStatus completionStatus,
            long claimTransferControlLogId)
        {

            try
            {
                // Updates the batch status for the claim reference and control log together.
                Xiap.Framework.Common.ClaimTransfer.UpdateControlLogBatchStatus(claimReference,
                    claimTransferStatus, completionStatus, claimTransferControlLogId);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                _Logger.Error(ex.InnerException);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        ///set controltransferlog to ClaimTransferStatus.ClaimError and CompletionStatus.Errored
        ///all other batch claims to ClaimTransferStatus.ClaimError
        /// </summary>
        /// <param name="claimReference"></param>
        /// <param name="errorText"></param>
        /// <param name="claimTransferControlLogId"></param>
        public void SetControlLogInError(string claimReference, string errorText,
            long claimTransferControlLogId)
        {
            try
            {
                // The status is updated before the event is created, so if event creation throws,
                // the claim is still marked as errored while the caller gets a fault.
                Xiap.Framework.Common.ClaimTransfer.UpdateControlLogBatchStatus(claimReference,
                    StaticValues.ClaimTransferStatus.ClaimError, StaticValues.CompletionStatus.Errored,
                    claimTransferControlLogId);

                //create an error event on the claim
                if (ConfigurationManager.AppSettings[ErrorProductEventReference] != null)
                {
                    // The event is located by claim reference only, with no transaction header or
                    // product version.
                    Xiap.Claims.BusinessTransaction.CreateEvent bus =
                        (Xiap.Claims.BusinessTransaction.CreateEvent)Xiap.Claims.BusinessTransaction.ClaimsBusinessTransactionFactory.CreateEvent
                    (
                        claimReference, // Claim reference
                        true, // Claim reference only
                        null, // Claim transaction header id
                        null, // Product pack version id
                        ConfigurationManager.AppSettings[ErrorProductEventReference] // Error event id
                    );
                    // The error text is stored on the event's first custom text field.
                    bus.ClaimEvent.CustomText01 = errorText;
                    bus.Complete();
                }
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                _Logger.Error(ex.InnerException);
                throw new FaultException(ex.Message);
            }


        }

        /// <summary>
        /// Method to add claim transfer id to a batch
        /// </summary>
        /// <param name="claimTransferControlLogids"></param>
        /// <param name="batchid"></param>
        /// <param name="claimTransferStatus"></param>
        public void AddControlLogToBatch(List<long> claimTransferControlLogids,
            long batchid, StaticValues.ClaimTransferStatus claimTransferStatus)
        {

            try
            {
                // Assigns the listed control logs to the batch and sets each one to the given
                // status.
                Xiap.Framework.Common.ClaimTransfer.AddControlLogToBatch(claimTransferControlLogids,
                    batchid, claimTransferStatus);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                _Logger.Error(ex.InnerException);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Method to determine whether a batch is complete
        /// </summary>
        /// <param name="batchcontrollogid"></param>
        /// <returns></returns>
        public bool IsBatchComplete(long batchcontrollogid)
        {

            try
            {
                return Xiap.Framework.Common.ClaimTransfer.IsBatchComplete(batchcontrollogid);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                _Logger.Error(ex.InnerException);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Method to reset ClaimTransferControlLog records 
        /// to Unprocessed status
        /// </summary>
        /// <param name="batchcontrollogid"></param>
        public void ResetControlLogBatchUnprocessed(long batchcontrollogid)
        {

            try
            {
                // Puts the whole batch back to unprocessed so it can be prepared again.
                Xiap.Framework.Common.ClaimTransfer.ResetControlLogBatchUnprocessed(batchcontrollogid);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                _Logger.Error(ex.InnerException);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Method to add a (claim event) request for transfer
        /// </summary>
        /// <param name="claimtransfertype"></param>
        /// <param name="claimreference"></param>
        /// <returns>returns the ClaimTransferControlLog Instance Id</returns>
        public Int64 AddControlLogRequest(Int16 claimtransfertype, string claimreference,
            string claimheaderstatus, Nullable<long> claimtransactionheaderid, Nullable<long> claimDetailID)
        {

            try
            {
                // Header, transaction and detail ids may be null, depending on the kind of
                // transfer request.
                return Xiap.Framework.Common.ClaimTransfer.AddControlLogRequest(claimtransfertype,
                    claimreference, claimheaderstatus, claimtransactionheaderid, claimDetailID);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                _Logger.Error(ex.InnerException);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Method to copy a (claim event) request that need to be resubmitted
        /// </summary>
        /// <param name="ClaimTransferControlLogId"></param>
        /// <param name="claimTransferStatus"></param>
        /// <param name="completionStatus"></param>
        /// <returns>returns the ClaimTransferControlLogId</returns>
        public Int64 CopyControlLogRequest(Int64 ClaimTransferControlLogId, StaticValues.ClaimTransferStatus claimTransferStatus, StaticValues.CompletionStatus completionStatus)
        {
            try
            {
                // Resubmits by copying the request under a new id with the given statuses; the
                // returned id is the copy's.
                return Xiap.Framework.Common.ClaimTransfer.CopyControlLogRequest(ClaimTransferControlLogId, claimTransferStatus, completionStatus);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                _Logger.Error(ex.InnerException);
                throw new FaultException(ex.Message);
            }
        }        

        /// <summary>
        /// Method to Reset ClaimTransferControlLog record to Pending Status
        /// to process individual records from a errored batch
        /// </summary>
        /// <param name="claimTransferControlLogID"></param>
        public void ResetControlLogEntryFromBatch(Int64 claimTransferControlLogID)
        {

            try
            {
                // Sets one entry back to pending so it can be processed apart from its errored
                // batch.
                Xiap.Framework.Common.ClaimTransfer.ResetControlLogEntryFromBatch(claimTransferControlLogID);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                _Logger.Error(ex.InnerException);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Method to resubmit a errored batch if a valid uwlaim_reference row exists in Product Manger
        /// </summary>
        /// <param name="batchControlLogID"></param>
        public void ReSubmitBatch(long batchControlLogID)
        {
            try
            {
                // Note the different casing: this calls ResubmitBatch.
                Xiap.Framework.Common.ClaimTransfer.ResubmitBatch(batchControlLogID);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                _Logger.Error(ex.InnerException);
                throw new FaultException(ex.Message);
            }
        }
        #endregion
    }
}
