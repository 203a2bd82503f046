using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Xml;
using Xiap.Framework;
using Xiap.Framework.Common;
using Xiap.Framework.Logging;
using Xiap.Metadata.BusinessComponent;
using Xiap.Metadata.Data.Enums;
using Xiap.Framework.Security;
using Xiap.Framework.Utils;
using Xiap.UW.BusinessLogic;

namespace TeldeLix.Underwriting
{
    public class MultiYearProcessService : IMultiYearProcessService
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// Submits a batch request message to search and process multi year events
        /// </summary>
        /// <param name="searchRequestID"></param>
        public void SubmitBatchRequest(long searchRequestID)
        {
            // The permission check is inside the try, so if it throws, the caller gets the same
            // fault as for any other error.
            try
            {
                //Ensures caller has required permissions
                XiapSecurity.Assert("UW.EP.MultiYearProcess");
                IMetadataQuery metadataQuery = ObjectFactory.Resolve<IMetadataQuery>();

                SearchRequest searchRequest = metadataQuery.GetSearchRequest(searchRequestID);

                // An unknown search request ID is not treated as an error: nothing is recorded or
                // queued and the method simply returns.
                if (searchRequest != null)
                {
                    List<InvocationArg> parameterList = new List<InvocationArg>();
                    LoadSearchCriteriaValues(searchRequest, parameterList);

                    //Get header reference as a batch identifier
                    string batchIdentifier = (parameterList.First(delegate(InvocationArg x)
                                              {
                                                  // LoadSearchCriteriaValues always adds this entry,
                                                  // so First finds it. Its value is an empty string
                                                  // when the criteria XML lacks the element.
                                                  return x.Name == "HeaderReference";
                                              })).Value.ToString();
                    
                    //Add entry to batch control
                    long batchControlID = Xiap.Framework.Common.BatchControl.AddBatchEntry(StaticValues.BatchType.MULTIYEARPROCESS, searchRequest.SearchRequestDescription, batchIdentifier, StaticValues.BatchStatus.NOTSTARTED);
                    
                    // The batch entry is created as NOTSTARTED, described by the search request,
                    // before the message goes out. Its ID then travels in the message as
                    // BatchControlLogID, next to the search request ID.
                    parameterList.Add(new InvocationArg("BatchControlLogID", batchControlID.ToString()));
                    parameterList.Add(new InvocationArg("SearchRequestID", searchRequest.SearchRequestID.ToString()));

                    // The writer is opened with the queue settings before sending and is disposed
                    // by the using block afterwards. The message is the invocation serialised to
                    // an XML string, with its arguments in the order HeaderReference,
                    // BatchControlLogID, SearchRequestID.
                    using (IMessageWriter messageWriter = (ObjectFactory.Resolve<IMessageWriter>()))
                    {
                        messageWriter.Open(MessageQueueSettings.Contract, MessageQueueSettings.SendService, MessageQueueSettings.ReceiveService);
                        messageWriter.Send(MessageQueueSettings.MessageType, SerialisationUtils.ToXmlString(new AsynchronousInvocationMessage("MultiYearResign", parameterList.ToArray())));
                    }
                }
            }
            catch (Exception exp)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error(string.Format("CreateMultiYearContract failed with message {0}", exp.Message));
                }

                // The fault carries the inner exception's message when there is one, otherwise the
                // outer message. The log entry records only the outer message.
                string message = exp.Message;
                if (exp.InnerException != null)
                    message = exp.InnerException.Message;

                throw new FaultException(new FaultReason(message),
                    new FaultCode("MultiYearProcessService.CreateMultiYearContract"));
            }
        }

        /// <summary>
        /// Process a polciy for multiyear logic
        /// </summary>
        /// <param name="batchcontrolID"></param>
        /// <param name="headerReference"></param>
        /// <returns></returns>
        public bool ProcessMultiYear(long batchcontrolID, string headerReference)
        {
            try
            {
                IMultiYearProcess multiyearMasterProcess = ObjectFactory.Resolve<IMultiYearProcess>();
                // The boolean from CreateMultiYearContract is returned unchanged. Exceptions are
                // logged and rethrown as a fault that carries just the message.
                return multiyearMasterProcess.CreateMultiYearContract(batchcontrolID, headerReference);
            }
            catch (Exception exp)
            {
                logger.Error(exp);
                throw new FaultException(exp.Message);
            }
        }

        /// <summary>
        /// Set the search critera parameters of XML from the searchRequestDto
        /// </summary>
        /// <param name="searchRequest"></param>
        /// <param name="parameterList"></param>
        private static void LoadSearchCriteriaValues(SearchRequest searchRequest, List<InvocationArg> parameterList)
        {
            XmlDocument xmlParameters = new XmlDocument();
            // LoadXml throws on criteria that are not well-formed XML, and that exception reaches
            // the catch in SubmitBatchRequest.
            xmlParameters.LoadXml(searchRequest.SearchCriteria);

            // Only the header reference is read from the criteria; no other search fields become
            // invocation arguments.
            parameterList.Add(new InvocationArg("HeaderReference", GetNodeInnerText("HeaderReference", xmlParameters)));
        }

        /// <summary>
        /// Get Search Parameter elemnt text of the referenced xml
        /// </summary>
        /// <param name="name"></param>
        /// <param name="xmlParameters"></param>
        /// <returns></returns>
        private static string GetNodeInnerText(string name, XmlDocument xmlParameters)
        {
            const string parameterRequestRootElement = "MultiYearProcessSearchCriteria";
            // Example: the name "HeaderReference" gives the path
            // /MultiYearProcessSearchCriteria/HeaderReference, so for
            // <MultiYearProcessSearchCriteria><HeaderReference>H1</HeaderReference></MultiYearProcessSearchCriteria>
            // the result is "H1".
            string nodeXpath = string.Format("/{0}/{1}", parameterRequestRootElement, name);

            if(xmlParameters.SelectSingleNode(nodeXpath) != null)
            {
               return (xmlParameters.SelectSingleNode(nodeXpath).InnerText);
            }
            // A different root element or a missing node yields an empty string, not null, and
            // that empty string is passed on as the header reference.
            return string.Empty;
        }
    }
}
