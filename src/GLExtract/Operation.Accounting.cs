/*
 * Exposes GL extract operations as service methods that report failures to callers as
 * FaultException messages. One class hands an extract run straight to whichever IExternalGLExtract
 * is registered. The other class checks the GL extract permission and turns a stored search
 * request's XML criteria into an ordered list of invocation arguments. It then records a batch
 * entry and posts an asynchronous GLExtract message carrying the batch id. It also queries the GL
 * holding tables for company and run period pairs, earlier than a chosen period, that still have
 * unposted detail lines, and returns them in the serialisable response types.
 */
using Xiap.Framework;
using Xiap.Framework.Logging;
using Xiap.Framework.Security;
using TeldeLix.GLExtract;
using System;
using System.Reflection;
using System.ServiceModel;
using Xiap.Metadata.Data.Enums;
using Xiap.Metadata.BusinessComponent;
using Xiap.Framework.Common;
using Xiap.Framework.Utils;
using System.Collections.Generic;
using Xiap.Framework.Exceptions;
using Xiap.Accounts.BusinessLogic;
using System.Data;
using Xiap.Framework.Data;
using System.Transactions;
using Xiap.Accounts.BusinessComponent;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Data.SqlClient;
using System.Linq;
using System.Configuration;
using System.Xml;

namespace TeldeLix.GLExtract
{
    public class ExternalGLExtractService : IExternalGLExtractService
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void RunExternalExtractProcess(long batchControlLogId, string accountingCompany, int accountingPeriod)
        {
            try
            {
                // When no implementation is registered, the call returns without doing anything
                // and without raising an error.
                if (ObjectFactory.IsRegistered<IExternalGLExtract>())
                    ObjectFactory.Resolve<IExternalGLExtract>().Run(batchControlLogId, accountingCompany, accountingPeriod);
            }
            catch (Exception exception)
            {
                // Logging happens only when the error level is enabled, but the exception is
                // rethrown as a FaultException either way, so the caller receives just its
                // message.
                if (logger.IsErrorEnabled)
                    logger.Error(exception);
                throw new FaultException(exception.Message);
            }
        }
    }

    [DataContract]
    public class UnpostedGLExtractResponse
    {
        /// <summary>
        /// The list is created here so a new response has an empty, not null, Results collection
        /// even when no rows are read.
        /// </summary>
        public UnpostedGLExtractResponse()
        {
            Results = new List<UnpostedGLExtract>();
        }

        /// <summary>
        /// The Unposted Run details.
        /// </summary>
        [DataMember]
        public List<UnpostedGLExtract> Results { get; set; }
    }

    [DataContract]
    public class UnpostedGLExtract
    {
        [DataMember]
        public string CompanyCode { get; set; }

        [DataMember]
        public int RunPeriod { get; set; }
    }

    public class GLExtractService : IGLExtractService
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Permission name passed to XiapSecurity.Assert at the start of SubmitBatchRequest.
        /// </summary>
        public const string ACC_EP_GLEXTRACTPROCESS = "ACC.EP.GLExtractProcess";

        #region IGLExtractService Members

        /// <summary>
        /// Submit the batch in the asychronous queue for processing.
        /// </summary>
        /// <param name="searchRequestId"></param>
        public void SubmitBatchRequest(Int64 searchRequestId)
        {
            try
            {
                // The check comes first, so nothing is read, recorded or sent until it has passed.
                XiapSecurity.Assert(ACC_EP_GLEXTRACTPROCESS);

                IMetadataQuery metadataQuery = ObjectFactory.Resolve<IMetadataQuery>();

                SearchRequest searchRequest = metadataQuery.GetSearchRequest(searchRequestId);

                // An unknown id is ignored: no batch entry is recorded and no message is sent.
                if (searchRequest != null)
                {
                    List<InvocationArg> invocationList = LoadSearchCriteriaValues(searchRequest);

                    // The batch entry is recorded before the message is built because its returned
                    // number travels in the message as BatchControlLogID.
                    Int64 batchNo =
                        Xiap.Framework.Common.BatchControl.AddBatchEntry(StaticValues.BatchType.GLExtract,
                                                   searchRequest.SearchRequestDescription, null, StaticValues.BatchStatus.Submit);

                    // These two arguments are appended after the fifteen criteria values, in this
                    // order.
                    invocationList.Add(new InvocationArg("BatchControlLogID", batchNo));
                    invocationList.Add(new InvocationArg("SearchRequestID", searchRequest.SearchRequestID));

                    // The writer is opened against the configured contract and services. It sends
                    // one XML-serialised AsynchronousInvocationMessage named GLExtract holding all
                    // seventeen arguments, and is disposed when the block ends.
                    using (IMessageWriter messageWriter = ObjectFactory.Resolve<IMessageWriter>())
                    {
                        messageWriter.Open(
                            MessageQueueSettings.Contract,
                            MessageQueueSettings.SendService,
                            MessageQueueSettings.ReceiveService);

                        messageWriter.Send(
                            MessageQueueSettings.MessageType,
                            SerialisationUtils.ToXmlString<AsynchronousInvocationMessage>(new AsynchronousInvocationMessage("GLExtract", invocationList.ToArray())));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }

        public UnpostedGLExtractResponse FindUnpostedExtractsForPreviousPeriods(int selectedRunPeriod, string accCompanyCode)
        {
            UnpostedGLExtractResponse response;

            try
            {
                response = new UnpostedGLExtractResponse();

                // Returns one row per company and run period that has at least one detail line
                // with IsPostedToGL 0 or NULL, and DISTINCT collapses several such lines into that
                // one row. Only periods strictly before the selected one qualify, so a
                // selectedRunPeriod of 5 covers periods up to 4. The @accCompCode IS NULL test
                // lets a NULL company parameter match every company.
                const string query = @"SELECT DISTINCT header.AccCompanyCode, header.RunPeriod FROM GL.GLExtractHoldingHeader header JOIN GL.GLExtractHoldingDetail detail ON detail.GLExtractHoldingHeaderID = header.GLExtractHoldingHeaderID WHERE header.RunPeriod < @runPeriod AND (@accCompCode IS NULL OR header.AccCompanyCode = @accCompCode) AND (detail.IsPostedToGL = 0 OR detail.IsPostedToGL IS NULL)";

                SqlParameter[] parameters =
                {
                    SqlUtils.CreateSqlParameter("@accCompCode",
                    SqlDbType.NVarChar, accCompanyCode),
                    SqlUtils.CreateSqlParameter("@runPeriod",
                    SqlDbType.Int, selectedRunPeriod)
                };

                // If this callback is not invoked, the empty response created above is the one
                // returned.
                SqlUtils.ExecuteReader(
                    ConfigurationManager.ConnectionStrings["Default"].ConnectionString,
                    query, parameters, reader =>
                    {
                        // GetUnpostedRuns reads lazily, so ToList is what drains the reader, and
                        // it does so inside the callback while the reader is still in use.
                        response = new UnpostedGLExtractResponse
                        {
                            Results = GetUnpostedRuns(reader).ToList()
                        };
                    });

                return response;
            }
            catch (Exception exception)
            {
                logger.Exception(exception);
                throw new FaultException(exception.Message);
            }
        }

        #endregion

        #region Perivate Methods

        /// <summary>
        /// Builds the fifteen criteria arguments from the SearchCriteria XML in a fixed order.
        /// Company is passed as raw text and the rest are converted. A missing element becomes an
        /// empty string, which Convert.ToInt32, Convert.ToInt64 and Convert.ToBoolean reject with a
        /// FormatException, so every element other than Company must be present. Boolean elements
        /// must hold text such as true or false.
        /// </summary>
        private static List<InvocationArg> LoadSearchCriteriaValues(SearchRequest searchRequest)
        {
            List<InvocationArg> invocationList = new List<InvocationArg>();

            XmlDocument xmlParameters = new XmlDocument();
            xmlParameters.LoadXml(searchRequest.SearchCriteria);
            invocationList.Add(new InvocationArg("Company", GetNodeInnerText("Company", xmlParameters)));
            invocationList.Add(new InvocationArg("AccountingPeriod", Convert.ToInt32(GetNodeInnerText("AccountingPeriod", xmlParameters))));
            invocationList.Add(new InvocationArg("ExtractPremiums", Convert.ToBoolean(GetNodeInnerText("ExtractPremiums", xmlParameters))));
            invocationList.Add(new InvocationArg("ExtractPaidClaims", Convert.ToBoolean(GetNodeInnerText("ExtractPaidClaims", xmlParameters))));
            invocationList.Add(new InvocationArg("ExtractCash", Convert.ToBoolean(GetNodeInnerText("ExtractCash", xmlParameters))));
            invocationList.Add(new InvocationArg("ExtractJournal", Convert.ToBoolean(GetNodeInnerText("ExtractJournal", xmlParameters))));
            invocationList.Add(new InvocationArg("ExtractOutstandingClaims", Convert.ToBoolean(GetNodeInnerText("ExtractOutstandingClaims", xmlParameters))));
            invocationList.Add(new InvocationArg("ExtractUPRDAC", Convert.ToBoolean(GetNodeInnerText("ExtractUPRDAC", xmlParameters))));
            invocationList.Add(new InvocationArg("ExtractEstimatedPremiums", Convert.ToBoolean(GetNodeInnerText("ExtractEstimatedPremiums", xmlParameters))));
            invocationList.Add(new InvocationArg("ExtractEstimatedUPRDAC", Convert.ToBoolean(GetNodeInnerText("ExtractEstimatedUPRDAC", xmlParameters))));
            invocationList.Add(new InvocationArg("ExtractFXD", Convert.ToBoolean(GetNodeInnerText("ExtractFXD", xmlParameters))));
            invocationList.Add(new InvocationArg("RunMapping", Convert.ToBoolean(GetNodeInnerText("RunMapping", xmlParameters))));
            invocationList.Add(new InvocationArg("ExtractAllocatedAmount", Convert.ToBoolean(GetNodeInnerText("ExtractAllocatedAmount", xmlParameters))));
            invocationList.Add(new InvocationArg("RunGLPosting", Convert.ToBoolean(GetNodeInnerText("RunGLPosting", xmlParameters))));
            invocationList.Add(new InvocationArg("UserID", Convert.ToInt64(GetNodeInnerText("UserID", xmlParameters))));

            return invocationList;
        }

        private static string GetNodeInnerText(string name, XmlDocument xmlParameters)
        {
            // The path is anchored at the root, so only a direct child of a
            // GLExtractSearchCriteria root element is found; for example, the name RunMapping
            // selects /GLExtractSearchCriteria/RunMapping.
            string xPathString = String.Format("/GLExtractSearchCriteria/{0}", name);

            if (xmlParameters.SelectSingleNode(xPathString) != null)
            {
                return xmlParameters.SelectSingleNode(xPathString).InnerText;
            }

            // A missing element yields an empty string, not null.
            return string.Empty;
        }

        /// <summary>
        /// Yields the current row before calling Read, so it expects the reader to be positioned on
        /// a row already when enumeration starts. Column 0 is the company code and column 1 the run
        /// period, matching the SELECT order.
        /// </summary>
        private IEnumerable<UnpostedGLExtract> GetUnpostedRuns(IDataReader reader)
        {
            do
            {
                yield return new UnpostedGLExtract
                {
                    CompanyCode = reader.GetString(0),
                    RunPeriod = reader.GetInt32(1)
                };
            } while (reader.Read());
        }

        #endregion

    }
}
