/*
 * Exposes period-end processing operations as service calls. Each call resolves the unnamed
 * IPeriodEndProcess registration from ObjectFactory when it starts and forwards its arguments to
 * it. Nothing is cached between calls. When resolution yields null, void methods return without
 * action, methods returning objects or lists return null, and boolean methods return false.
 * Exceptions are logged and rethrown as a FaultException with only the message;
 * ProcessDeferredItems has no try/catch, so its exceptions are neither logged nor wrapped here.
 */
using System;
using System.ServiceModel;
using System.Collections.Generic;
using Xiap.Framework;
using Xiap.Framework.Common;
using Xiap.Framework.Logging;
using System.Reflection;
using Xiap.Framework.Common.PeriodEndProcessing;
using Xiap.Metadata.Data.Enums;
using Xiap.Framework.Data;

namespace TeldeLix.PeriodEndProcessing
{
    public class PeriodEndProcessService : IPeriodEndProcessService
    {
        #region Private Member Variables

        /// <summary>
        /// Static logger named after this class through reflection and shared by all instances.
        /// </summary>
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        /// <summary>
        /// Period End Batch Submission.
        /// </summary>
        /// <param name="searchRequestID">SearchRequestID received. </param>
        #region Public Methods
        
        public void SubmitBatchRequest(long searchRequestID)
        {
            try
            {
                // Resolved fresh on every call with no registration name, unlike the
                // payment-extract service, which picks a named process per batch type.
                IPeriodEndProcess process = ObjectFactory.Resolve<IPeriodEndProcess>();

                if (process != null)
                {
                    process.SubmitBatchRequest(searchRequestID);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Forwards to the process member ReSubmittPeriodEndRequest, whose name differs from this
        /// service method.
        /// </summary>
        public void ReSubmitBatchRequest(long searchRequestID)
        {
            try
            {
                IPeriodEndProcess process = ObjectFactory.Resolve<IPeriodEndProcess>();

                if (process != null)
                {
                    process.ReSubmittPeriodEndRequest(searchRequestID);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }


        public PeriodEndResponse ProcessPeriodEndRequest(PeriodEndRequest request)
        {
            try
            {
                IPeriodEndProcess process = ObjectFactory.Resolve<IPeriodEndProcess>();
                // Null is returned both when no process is resolved and when the process itself
                // returns null; the caller cannot tell these apart.
                if (process != null)
                    return process.ProcessPeriodEndRequest(request);
                else return null;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }


        /// <summary>
        /// Works on a batch control-log id, not a search request id like the submit methods.
        /// </summary>
        public void StopPeriodEndBatchProcess(long batchControlLogID)
        {
            try
            {
                IPeriodEndProcess process = ObjectFactory.Resolve<IPeriodEndProcess>();
                if (process != null)
                {
                    process.StopPeriodEndBatchProcess(batchControlLogID);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Forwards to InitialiseReorganisationProcess and returns its ids. When no process is
        /// resolved it returns null rather than an empty sequence.
        /// </summary>
        public IEnumerable<long> InitialiseLedgerReorganisation(PeriodEndRequest request)
        {
            try
            {
                IPeriodEndProcess process = ObjectFactory.Resolve<IPeriodEndProcess>();
                if (process != null)
                    return process.InitialiseReorganisationProcess(request);
                else return null;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// One call handles a single ledger account id within the given request. The response comes
        /// back unchanged, or null when no process is resolved.
        /// </summary>
        public PeriodEndResponse Invoke(PeriodEndRequest request, long ledgerAccountID)
        {
            try
            {
                IPeriodEndProcess process = ObjectFactory.Resolve<IPeriodEndProcess>();
                if (process != null)
                    return process.Invoke(request, ledgerAccountID);
                else return null;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Forwards to FinishReorganisationProcess, the closing counterpart of
        /// InitialiseLedgerReorganisation.
        /// </summary>
        public bool FinishLedgerReorganisation(PeriodEndRequest request)
        {
            try
            {
                IPeriodEndProcess process = ObjectFactory.Resolve<IPeriodEndProcess>();
                if (process != null)
                    return process.FinishReorganisationProcess(request);
                else return false;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// False here means either that the process returned false or that none was resolved.
        /// </summary>
        public bool ProcessAutoAdvancePeriod(PeriodEndRequest request)
        {
            try
            {
                IPeriodEndProcess process = ObjectFactory.Resolve<IPeriodEndProcess>();
                if (process != null)
                    return process.ProcessAutoAdvancePeriod(request);
                else return false;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Forwards to ProcessPeriodEndProcessingReports, which is named differently from this
        /// service method.
        /// </summary>
        public bool ProcessReports(PeriodEndRequest request)
        {
            try
            {
                IPeriodEndProcess process = ObjectFactory.Resolve<IPeriodEndProcess>();
                if (process != null)
                    return process.ProcessPeriodEndProcessingReports(request);
                else return false;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }

        public bool ProcessYearEndRevenueAccountTransfer(PeriodEndRequest request)
        {
            try
            {
                IPeriodEndProcess process = ObjectFactory.Resolve<IPeriodEndProcess>();
                if (process != null)
                    return process.ProcessYearEndRevenueAccountTransfer(request);
                else return false;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// The nullable isReportingPeriod is forwarded as is, including null, together with the
        /// auto-advance flag.
        /// </summary>
        public List<MessageData> AdvanceCurrentPeriod(string AccCompanyCode,bool? isReportingPeriod, bool isAutoAdvance)
        {
            try
            {
                IPeriodEndProcess process = ObjectFactory.Resolve<IPeriodEndProcess>();
                if (process != null)
                    return process.AdvanceCurrentPeriod(AccCompanyCode, isReportingPeriod,isAutoAdvance);
                else return null;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// The process reference and company code are forwarded without checks on empty or null
        /// strings.
        /// </summary>
        public bool ProcessCustomPeriodendProcess(string processRefereence, string accCompanyCode)
        {
            try
            {
                IPeriodEndProcess process = ObjectFactory.Resolve<IPeriodEndProcess>();
                if (process != null)
                    return process.ProcessCustomPeriodendProcess(processRefereence, accCompanyCode);
                else return false;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }


        #region Period End Run Batch Activities

        /// <summary>
        /// All seven values are forwarded in order. The final and batch statuses travel as raw
        /// shorts, while completionStatus is a nullable enum that may be null.
        /// </summary>
        public void CompletePeriodEndBatchProcess(string accComapnyCode, string transactionID, long periodEndRunID, short periodEndFinalStatus, long batchControlLogID, short batchStatus, StaticValues.CompletionStatus? completionStatus)
        {
            try
            {
                IPeriodEndProcess process = ObjectFactory.Resolve<IPeriodEndProcess>();
                if (process != null)
                {
                    process.CompletePeriodEndBatchProcess(accComapnyCode, transactionID, periodEndRunID, periodEndFinalStatus, batchControlLogID, batchStatus, completionStatus);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }


        public bool ProcessDeferredItems(PeriodEndRequest request)
        {
            IPeriodEndProcess process = ObjectFactory.Resolve<IPeriodEndProcess>();

            // Calls the resolved process directly, so an exception here reaches the WCF host as it
            // is rather than being logged and turned into a FaultException.
            return process.ProcessDeferredItems(request);
        }

        #endregion


        /// <summary>
        /// Returns the process's list of messages for the company code and period behaviour, or
        /// null when no process is resolved.
        /// </summary>
        public List<MessageData> PreValidatePeriodEndRun(string accCompanyCode, StaticValues.AdvancePeriodBehaviour? periodBehaviour)
        {
            try
            {
                IPeriodEndProcess process = ObjectFactory.Resolve<IPeriodEndProcess>();
                if (process != null)
                    return process.PreValidatePeriodEndRun(accCompanyCode, periodBehaviour);
                else return null;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }


        /// <summary>
        /// An overload of SubmitBatchRequest that WCF callers reach by this signature. Both
        /// nullable arguments are forwarded as is, so null behaviour or batch type values are left
        /// to the process.
        /// </summary>
        public void SubmitBatchRequest(long searchRequestId, StaticValues.AdvancePeriodBehaviour? periodBehaviour, StaticValues.BatchType? batchType)
        {
            try
            {
                IPeriodEndProcess process = ObjectFactory.Resolve<IPeriodEndProcess>();

                if (process != null)
                {
                    process.SubmitBatchRequest(searchRequestId, periodBehaviour, batchType);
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
