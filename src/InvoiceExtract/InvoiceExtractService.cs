/*
 * Passes invoice extract requests to an IInvoiceExtractProcess that is resolved from ObjectFactory
 * on each call. If resolution returns null the call does nothing, and any exception is logged and
 * rethrown as a FaultException carrying only its message.
 */
using System;
using System.Reflection;
using System.ServiceModel;
using Xiap.Framework;
using Xiap.Framework.Common.InvoiceProcessing;
using Xiap.Framework.Logging;

namespace TeldeLix.InvoiceExtract
{
    public class InvoiceExtractService : IInvoiceExtractService
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #region Implementation of IInvoiceExtractService

        public void SubmitBatchRequest(long searchRequestId)
        {
            try
            {
                // The process is resolved anew on every call, so no instance is kept between
                // requests.
                IInvoiceExtractProcess invoiceExtractProcess = ObjectFactory.Resolve<IInvoiceExtractProcess>();

                // A null resolution is not an error: the request is silently dropped and the
                // method returns normally.
                if (invoiceExtractProcess != null)
                {
                    invoiceExtractProcess.SubmitBatchRequest(searchRequestId);
                }
            }
            catch (Exception exception)
            {
                logger.Error(exception);
                throw new FaultException(exception.Message);
            }
        }

        /// <summary>
        /// The request object goes to the process unchanged; this service does no validation of its
        /// own.
        /// </summary>
        public void ProcessInvoiceRequest(InvoiceExtractRequest request)
        {
            try
            {
                IInvoiceExtractProcess invoiceExtractProcess = ObjectFactory.Resolve<IInvoiceExtractProcess>();

                if (invoiceExtractProcess != null)
                {
                    invoiceExtractProcess.ProcessInvoiceRequest(request);
                }
            }
            catch (Exception exception)
            {
                logger.Error(exception);
                throw new FaultException(exception.Message);
            }
        }

        /// <summary>
        /// Asks the resolved process to stop the batch, with the same null-skip and fault wrapping
        /// as the other two operations.
        /// </summary>
        public void StopInvoiceBatchProcess(long batchControlLogId)
        {
            try
            {
                IInvoiceExtractProcess invoiceExtractProcess = ObjectFactory.Resolve<IInvoiceExtractProcess>();

                if (invoiceExtractProcess != null)
                {
                    invoiceExtractProcess.StopBatchProcess(batchControlLogId);
                }
            }
            catch (Exception exception)
            {
                logger.Error(exception);
                throw new FaultException(exception.Message);
            }
        }
        #endregion
    }
}
