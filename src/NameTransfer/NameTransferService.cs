/*
 * Exposes name-transfer control-log and batch operations as service calls by forwarding each call,
 * with its arguments unchanged, to the static Xiap.Framework.Common.NameTransfer class and
 * returning whatever it returns. No state is kept between calls apart from a static logger shared
 * by all instances. Every method follows the same pattern: on any exception it logs the exception
 * and then its inner exception, and throws a FaultException carrying only the message text.
 */
namespace TeldeLix.NameTransfer
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.Transactions;
    using System.Xml;

    using Xiap.Framework.Logging;
    using Xiap.Metadata.BusinessComponent;
    using Xiap.Metadata.Data.Enums;
    using System.Reflection;
    using Xiap.Framework.Common;

    public class NameTransferService : INameTransferService
    {
        #region Private Variables
        /// <summary>
        /// MethodBase.GetCurrentMethod().DeclaringType evaluates to NameTransferService inside this
        /// static initializer, so log entries are filed under this class without naming it as a
        /// literal.
        /// </summary>
        private static readonly ILogger _Logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region Public Method
        /// <summary>
        /// The batch size and control-log id go through untouched; this method does no check on a
        /// zero or negative size before forwarding.
        /// </summary>
        public List<NameTransferRequest> PrepareBatch(int batchsize, long nameTransferControlLogID)
        {
            try
            {
                return Xiap.Framework.Common.NameTransfer.PrepareBatch(batchsize, nameTransferControlLogID);
            }
            catch (Exception ex)
            {
                // Both the outer and the inner exception are written to the log because only
                // ex.Message reaches the client.
                _Logger.Error(ex);
                _Logger.Error(ex.InnerException);
                // The original exception is replaced, so the caller receives a SOAP fault with the
                // message text but not the exception type or stack trace.
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// The library's answer is returned directly; a failed lookup reaches the caller as a
        /// fault, not as false.
        /// </summary>
        public bool DoMoreRecordsExist(long nameTransferControlLogID)
        {
            try
            {
                return Xiap.Framework.Common.NameTransfer.DoMoreRecordsExist(nameTransferControlLogID);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                _Logger.Error(ex.InnerException);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Takes a batch control-log id, the same kind of id that GetControlLogErrorLevel,
        /// IsBatchComplete and ReSubmitBatch take, rather than the per-name control-log id that
        /// PrepareBatch and UpdateControlLogStatus take.
        /// </summary>
        public void ResetControlLogBatchUnprocessed(long batchControlLogID)
        {
            try
            {
                Xiap.Framework.Common.NameTransfer.ResetControlLogBatchUnprocessed(batchControlLogID);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                _Logger.Error(ex.InnerException);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// The short error level is passed back as the library gives it; this layer neither maps
        /// nor range-checks it.
        /// </summary>
        public short GetControlLogErrorLevel(long batchControlLogID)
        {
            try
            {
                return Xiap.Framework.Common.NameTransfer.GetControlLogErrorLevel(batchControlLogID);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                _Logger.Error(ex.InnerException);
                throw new FaultException(ex.Message);
            }
        }

        public bool IsBatchComplete(long batchControlLogID)
        {
            try
            {
                return Xiap.Framework.Common.NameTransfer.IsBatchComplete(batchControlLogID);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                _Logger.Error(ex.InnerException);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// The whole id list and the status go to the library in one call; an empty list is
        /// forwarded as it is.
        /// </summary>
        public void AddControlLogToBatch(List<long> nameTransferControlLogIDList, long batchID, StaticValues.NameTransferStatus nameTransferStatus)
        {
            try
            {
                Xiap.Framework.Common.NameTransfer.AddControlLogToBatch(nameTransferControlLogIDList, batchID, nameTransferStatus);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                _Logger.Error(ex.InnerException);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Both status values are StaticValues enums and are forwarded without conversion.
        /// </summary>
        public void UpdateControlLogStatus(long nameTransferControlLogID, StaticValues.NameTransferStatus nameTransferStatus, StaticValues.CompletionStatus completionStatus)
        {
            try
            {
                Xiap.Framework.Common.NameTransfer.UpdateControlLogStatus(nameTransferControlLogID, nameTransferStatus, completionStatus);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                _Logger.Error(ex.InnerException);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Keyed by a batch id plus a name reference, whereas UpdateControlLogBatchStatus below is
        /// keyed by the name reference alone.
        /// </summary>
        public void RemoveControlLogEntriesFromBatch(long batchControlLogID, string nameReference)
        {
            try
            {
                Xiap.Framework.Common.NameTransfer.RemoveControlLogEntriesFromBatch(batchControlLogID, nameReference);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                _Logger.Error(ex.InnerException);
                throw new FaultException(ex.Message);
            }
        }

        public void UpdateControlLogBatchStatus(string nameReference, StaticValues.NameTransferStatus nameTransferStatus, StaticValues.CompletionStatus completionStatus)
        {
            try
            {
                Xiap.Framework.Common.NameTransfer.UpdateControlLogBatchStatus(nameReference, nameTransferStatus, completionStatus);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                _Logger.Error(ex.InnerException);
                    throw new FaultException(ex.Message);
             }
        }

        /// <summary>
        /// The long id produced by the library for this name reference and user is returned
        /// unchanged.
        /// </summary>
        public long AddControlLogRequest(string nameReference, long userID)
        {
            try
            {
                return Xiap.Framework.Common.NameTransfer.AddControlLogRequest(nameReference, userID);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                _Logger.Error(ex.InnerException);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// The changed components arrive as an XmlElement and are passed on with the transaction id
        /// without being parsed or checked here.
        /// </summary>
        public void UpdateName(XmlElement changedComponents, string transactionID)
        {
            try
            {
                Xiap.Framework.Common.NameTransfer.UpdateName(changedComponents, transactionID);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                _Logger.Error(ex.InnerException);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// A false result is an ordinary answer; only an exception becomes a fault.
        /// </summary>
        public bool ValidateNameForTransfer(string nameReference)
        {
            try
            {
                return Xiap.Framework.Common.NameTransfer.ValidateNameForTransfer(nameReference);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                _Logger.Error(ex.InnerException);
                throw new FaultException(ex.Message);
            }
        }

        #endregion

        #region NameTransferResubmission

        /// <summary>
        /// The service-facing name ReSubmitBatch forwards to the library's ResubmitBatch, which
        /// differs only in letter case.
        /// </summary>
        public void ReSubmitBatch(long batchControlLogID)
        {
            try
            {
                Xiap.Framework.Common.NameTransfer.ResubmitBatch(batchControlLogID);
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
