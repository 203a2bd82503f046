/*
 * Manages LDR policy exclusions kept in LDREntities and queues LDR extract and return batches for
 * asynchronous processing. On the exclusion side, ValidateAddLDRExclusion gathers messages about a
 * policy header, AddLDRExclusion saves only when that list is empty, and DeleteLDRExclusion clears
 * the IsPolicyExcluded flag while keeping the row, so a later add can reuse it.
 * GetLDRExclusionList loads the active rows and fills in user names, references and titles. The
 * submit and resubmit methods assert the LDR extract privilege, write any batch control entries
 * inside a ReadUncommitted TransactionScope, and then call SendAsynchronousInvocationMessage. They
 * return without waiting for the processing to finish. The only state shared across calls is the
 * static logger.
 */
using System;
using System.Collections.Generic;
using System.Data.Objects;
using System.Linq;
using Xiap.Accounts.BusinessComponent;
using Xiap.Accounts.BusinessComponent.Journal;
using Xiap.Claims.BusinessComponent;
using Xiap.Framework;
using Xiap.Framework.Common;
using Xiap.Framework.Data.Accounts;
using Xiap.Framework.Data.Claims;
using Xiap.Framework.Data.Underwriting;
using Xiap.Framework.Data.Reports;
using Xiap.Framework.Data.InsuranceDirectory;
using Xiap.Framework.Extensions;
using Xiap.Framework.Logging;
using Xiap.Framework.Messages;
using Xiap.Framework.Metadata;
using Xiap.Framework.Scheduling;
using Xiap.Framework.Security;
using Xiap.Framework.Utils;
using Xiap.InsuranceDirectory.BusinessComponent;
using Xiap.Metadata.BusinessComponent;
using Xiap.Metadata.Data.Enums;
using Xiap.Metadata.Data.XML;
using Xiap.UW.BusinessComponent;
using Xiap.UW.BusinessLogic;
using Xiap.LDR;
using InvoiceDetail = Xiap.Accounts.BusinessComponent.InvoiceDetail;
using InvoiceHeader = Xiap.Accounts.BusinessComponent.InvoiceHeader;
using ISettlementQuery = Xiap.Accounts.BusinessComponent.ISettlementQuery;
using Reinsurer = Xiap.LDR.Reinsurer;
using InwardsOutwardsType = Xiap.Framework.Data.Underwriting.InwardsOutwardsType;
using StaticValues = Xiap.Metadata.Data.Enums.StaticValues;
using SearchRequest = Xiap.Metadata.BusinessComponent.SearchRequest;
using System.ServiceModel;
using System.Transactions;

namespace TeldeLix.LDR
{
    /// <summary>
    /// Contains all the business related to submission of LDR uploads
    /// </summary>
    public class LloydsDirectReportingService : ILloydsDirectReportingService
    {
        /// <summary>
        /// The ldr ep ldr process.
        /// </summary>
        private const string LDR_EP_LDRPROCESS = "LDR.EP.LDRExtractProcess";

        /// <summary>
        /// One logger per type, found by reflection on the declaring type; the batch methods log
        /// through it before they rethrow.
        /// </summary>
        private static readonly ILogger logger = LoggerFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region ILloydsDirectReportingService Members

        /// <summary>
        /// Method to Get the list of LDR exclusion based on the criteria specified.
        /// </summary>
        /// <returns> IEnumerable.</returns>
        public IEnumerable<LDRExcludedPolicyLog> GetLDRExclusionList()
        {
            // The context is resolved by the name "LDREntities" and is disposed when the block
            // ends, so the rows are loaded with ToList and enriched while it is still open.
            using (var entities = Xiap.Framework.ObjectFactory.Resolve<LDREntities>("LDREntities"))
            {

                // Only active exclusions are returned; rows re-included by DeleteLDRExclusion stay
                // in the table with IsPolicyExcluded false and are filtered out here. No ordering
                // is applied.
                var unorderedPolicyExclusions = (from ldrExLog in entities.LDRExcludedPolicyLog
                                                 where ldrExLog.IsPolicyExcluded == true
                                                 select ldrExLog).ToList();

                // Enrichment changes these same entity instances in place and returns the same
                // list, adding ExcludedBy, HeaderReference and HeaderTitle.
                var ldrExcludedPolicyLogList = GetReferenceAndTitleDetails(unorderedPolicyExclusions);

                return ldrExcludedPolicyLogList;
            }
        }

        /// <summary>
        /// Determine whether the LDR Process is completed
        /// </summary>
        /// <param name="batchControlLogID">Batch perform filtering on</param>
        /// <returns>bool returns true or false</returns>
        public bool LDRReturnControlLog(long batchControlLogID)
        {
            return Xiap.Framework.Common.BatchControl.IsBatchCompletedForExtract(batchControlLogID);
        }

        /// <summary>
        /// Returns user-facing messages; an empty result means the exclusion may be added. The
        /// checks add up rather than stopping at the first failure, so for example an unauthorised
        /// quote yields two messages. A missing header is the only case that returns early, because
        /// every later check reads the header.
        /// </summary>
        public IEnumerable<string> ValidateAddLDRExclusion(string headerReference)
        {
            List<string> errorEvents = new List<string>();
            Header header = null;
            header = Xiap.Framework.ObjectFactory.Resolve<IUnderwritingQuery>().GetHeader(headerReference);

            if (header == null)
            {
                // The message template receives the reference as its first argument.
                errorEvents.Add(string.Format(MessageServiceFactory.GetMessageBody("LDRInvalidPolicyReference"), headerReference));
                return errorEvents;
            }


            // Only an active exclusion counts as a duplicate, because GetLDRExcludedPolicyLog
            // filters on IsPolicyExcluded. A policy that was excluded and then re-included passes
            // this check.
            using (var entities = Xiap.Framework.ObjectFactory.Resolve<LDREntities>("LDREntities"))
            {

                LDRExcludedPolicyLog ldrExcludedPolicyLog = GetLDRExcludedPolicyLog(entities, header.HeaderID);

                // The template gets the reference and the earlier DateExcluded value.
                if (ldrExcludedPolicyLog != null)
                    errorEvents.Add(string.Format(MessageServiceFactory.GetMessageBody("LDRPolicyAlreadyExcluded"), headerReference, ldrExcludedPolicyLog.DateExcluded));

            }


            // The stage, authorisation, direction and processing checks still run when an
            // exclusion already exists, so one call can report several problems.
            if (header.UnderwritingStage != (int)StaticValues.UnderwritingStage.Policy)
            {
                // Finds the long description for the header's stage code in the current user's
                // language; Single throws unless exactly one cached entry matches.
                string underwritingStageDesc = StaticValueCache.StaticValueNames(6).Single(a => a.Code == header.UnderwritingStage.Value && a.LanguageID == XiapSecurity.GetUser().LanguageId).LongDescription;
                string errorMessage = string.Format(MessageServiceFactory.GetMessageBody("LDRNotAPolicy"), headerReference, underwritingStageDesc);
                errorEvents.Add(errorMessage);
            }
            if (header.HeaderAuthorisationStatus != (int)StaticValues.AuthorisationStatus.Authorised)
            {
                errorEvents.Add(string.Format(MessageServiceFactory.GetMessageBody("LDRPolicyNotAuthorised"), headerReference));
            }
            // Only the Outwards value is rejected; any other InwardsOutwards value passes.
            if (header.InwardsOutwards == (int)StaticValues.InwardsOutwards.Outwards)
            {
                errorEvents.Add(string.Format(MessageServiceFactory.GetMessageBody("LDRPolicyIsNotInwards"), headerReference));
            }
            // Fails when any latest version has IsLDRProcessingActive false or null. Versions
            // whose IsLatestVersion is null or false are ignored.
            if (header.HeaderVersions.Any(p => p.IsLatestVersion == true && p.IsLDRProcessingActive != true))
            {
                errorEvents.Add(string.Format(MessageServiceFactory.GetMessageBody("LDRProcessingNotActive"), headerReference));
            }
            return errorEvents;
        }


        /// <summary>
        /// Adds LDR Exclusion Entry with HeaderReference as criteria
        /// </summary>
        /// <param name="headerReference"></param>
        /// <returns></returns>
        public bool AddLDRExclusion(string headerReference)
        {
            // Returns true only after a row has been saved. Any validation message makes it return
            // false and write nothing.
            bool result = false;

            Header header = null;
            // This header lookup is separate from the IUnderwritingQuery lookup used in
            // validation. The underwriting context is disposed right away, and SingleOrDefault
            // throws if two headers share the reference.
            using (var underwritingEntities = UnderwritingEntitiesFactory.GetUnderwritingEntities())
            {
                header = underwritingEntities.Header.Where(hdr => hdr.HeaderReference == headerReference).SingleOrDefault();
            }

            // The validation messages are only counted here, not passed back. Callers that need
            // the reasons call ValidateAddLDRExclusion themselves.
            if (ValidateAddLDRExclusion(headerReference).Count() == 0)
            {
                using (LDREntities entities = Xiap.Framework.ObjectFactory.Resolve<LDREntities>("LDREntities"))
                {
                    // This lookup ignores IsPolicyExcluded, so a row left by an earlier
                    // re-inclusion is reused instead of adding a second row for the header.
                    // SingleOrDefault throws if two rows already exist.
                    LDRExcludedPolicyLog ldrExcludedPolicyLog = entities.LDRExcludedPolicyLog.Where(ldrExLog => ldrExLog.HeaderID == header.HeaderID).SingleOrDefault();

                    if (ldrExcludedPolicyLog != null)
                    {
                        // Clearing the re-inclusion date and user makes a reused row look like a
                        // new exclusion.
                        ldrExcludedPolicyLog.DateIncluded = default(DateTime?);
                        ldrExcludedPolicyLog.IncludedByUserID = default(long?);
                    }
                    else
                    {
                        // The new row is attached before its fields are set; nothing is written
                        // until SaveChanges below.
                        ldrExcludedPolicyLog = new LDRExcludedPolicyLog();
                        entities.LDRExcludedPolicyLog.AddObject(ldrExcludedPolicyLog);
                        ldrExcludedPolicyLog.HeaderID = header.HeaderID;
                    }

                    ldrExcludedPolicyLog.IsPolicyExcluded = true;
                    // The exclusion stores the full timestamp, while DeleteLDRExclusion stores
                    // only the date (DateTime.Today) for re-inclusion.
                    ldrExcludedPolicyLog.DateExcluded = DateTime.Now;
                    ldrExcludedPolicyLog.ExcludedByUserID = XiapSecurity.GetUser().UserID;
                    entities.SaveChanges();
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// True only when an active exclusion exists for the header. This is the same condition
        /// DeleteLDRExclusion needs in order to change anything.
        /// </summary>
        public bool IsDeleteLDRExclusionAllowed(long headerId)
        {
            using (var ldrEntities = Xiap.Framework.ObjectFactory.Resolve<LDREntities>("LDREntities"))
            {
                if (GetLDRExcludedPolicyLog(ldrEntities, headerId) != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Deletes LDR Exclusion
        /// </summary>
        /// <param name="headerId"></param>
        /// <returns></returns>
        public bool DeleteLDRExclusion(long headerId)
        {
            // Soft delete: the row is kept with IsPolicyExcluded false and the re-inclusion date
            // and user are stamped. Returns false when there is no active exclusion.
            bool result = false;


            using (LDREntities entities = Xiap.Framework.ObjectFactory.Resolve<LDREntities>("LDREntities"))
            {
                LDRExcludedPolicyLog ldrExcludedPolicyLog = GetLDRExcludedPolicyLog(entities, headerId);

                if (ldrExcludedPolicyLog != null)
                {
                    ldrExcludedPolicyLog.IsPolicyExcluded = false;
                    ldrExcludedPolicyLog.DateIncluded = DateTime.Today;
                    ldrExcludedPolicyLog.IncludedByUserID = XiapSecurity.GetUser().UserID;
                    entities.SaveChanges();
                    result = true;
                }
            }
            return result;
        }




        /// <summary>
        /// Thin lookup used by the submit methods to load the stored search criteria by id.
        /// </summary>
        public SearchRequest GetSearchRequest(long searchRequestId)
        {
            var metadataQuery = Xiap.Framework.ObjectFactory.Resolve<IMetadataQuery>();
            return metadataQuery.GetSearchRequest(searchRequestId);
        }

        /// <summary>
        /// Submits the batch in to the queue for picking it up for processing. this method wont be wait for the acknowledgment.
        /// </summary>
        /// <param name="searchRequestID">The id of the search request.</param>
        public void SubmitBatchRequest(long searchRequestID)
        {
            // Any exception is logged and rethrown with throw; so the original stack trace is
            // kept.
            try
            {
                // Instantiate the XIAP security that confirms that the caller of this service has LDRExtractProcess privileges.
                XiapSecurity.Assert(LDR_EP_LDRPROCESS);

                // The search request is loaded after the privilege assertion and parsed into
                // extract criteria, whose fields become the message arguments.
                var searchRequest = GetSearchRequest(searchRequestID);
                var ldrExtractSearchCriteria = LDRExtractSearchCriteria.FromSearchRequest(searchRequest);
                

                // Required joins an ambient transaction or starts a new one. If anything throws
                // before Complete, the scope is disposed uncommitted and the batch entry is not
                // kept.
                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required,
                    new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadUncommitted }))
                {
                    // The batch starts as AwaitingAcknowledgement, with the search request id
                    // stored as a string. The returned id is sent in the message as
                    // BatchControlLogID.
                    var batchControlLogId = Xiap.Framework.Common.BatchControl.AddBatchEntry(StaticValues.BatchType.LDRExtract, searchRequest.SearchRequestDescription, searchRequestID.ToString(), StaticValues.BatchStatus.AwaitingAcknowledgement);

                    // Each key becomes an InvocationArg name in the message XML, in this
                    // dictionary's order.
                    var invocationArgs = new Dictionary<string, object>
                                             {
                                                 { "BatchControlLogID"                  , batchControlLogId                                          },
                                                 { "SearchRequestID"                    , searchRequestID                                            },
                                                 { "Description"                        , searchRequest.SearchRequestDescription                     },
                                                 { "AccCompanyCode"                     , ldrExtractSearchCriteria.AccCompanyCode                    },
                                                 { "SyndicateNumber"                    , ldrExtractSearchCriteria.SyndicateNumber                   },
                                                 { "SyndicateName"                      , ldrExtractSearchCriteria.SyndicateName                     },
                                                 { "ProductCode"                        , ldrExtractSearchCriteria.ProductCode                       },
                                                 { "EMailNotification"                  , ldrExtractSearchCriteria.EMailNotification                 },
                                                 {"LDRExtractHeaderUUID"                , ldrExtractSearchCriteria.LDRExtractHeaderUUID              },
                                                 {"LloydsPartVIITransferStatus"         , ldrExtractSearchCriteria.LloydsPartVIITransferStatus}
                                             };

                    // The "LDRExtract" receiver name is written into the message; the method does
                    // not wait for any reply.
                    SendAsynchronousInvocationMessage("LDRExtract", invocationArgs);

                    // Complete only marks the scope; the commit happens when the using block
                    // disposes it.
                    scope.Complete();
                    if (logger.IsDebugEnabled)
                        logger.Debug("LDRExtractControlLog Created and Batch Submit");
                
                }


            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw;
            }
        }


        /// <summary>
        /// Submits the batch entry
        /// </summary>
        /// <param name="searchRequestID">The id of the search request.</param>
        public long SubmitProcessReturnFileBatchRequest(long searchRequestID)
        {
            // Same flow as SubmitBatchRequest with the LDRReturn batch type, but it also writes an
            // LDR control log entry and returns the new batch control id to the caller.
            try
            {
                // Instantiate the XIAP security that confirms that the caller of this service has LDRExtractProcess privileges.
                XiapSecurity.Assert(LDR_EP_LDRPROCESS);



                var searchRequest = GetSearchRequest(searchRequestID);
                // The return criteria must carry the UUID of an earlier extract, because the
                // control log lookup below depends on it.
                var ldrReturnSearchCriteria = LDRReturnSearchCriteria.FromSearchRequest(searchRequest);




                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required,
                    new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadUncommitted }))
                {
                    var batchControlLogId = Xiap.Framework.Common.BatchControl.AddBatchEntry(StaticValues.BatchType.LDRReturn, searchRequest.SearchRequestDescription, searchRequestID.ToString(), StaticValues.BatchStatus.AwaitingAcknowledgement);

                    // add the LDR process return file batch to LDRControlLog
                    var extractControlLog = Xiap.Framework.Common.BatchControl.GetLDRExtractControlLogEntry(Guid.Parse(ldrReturnSearchCriteria.LDRExtractHeaderUUID), StaticValues.BatchType.LDRExtract);
                    // Guid.Parse throws FormatException on a malformed UUID, which leaves the
                    // scope uncompleted. The company, member company and product codes are copied
                    // from the extract's control log, so the return batch carries the same
                    // identifiers as its extract.
                    Xiap.Framework.Common.BatchControl.AddLDRExtractControlLogEntry(batchControlLogId, ldrReturnSearchCriteria.LDRExtractHeaderUUID, null, 
                        extractControlLog.AccCompanyCode,
                        extractControlLog.InsuranceMarketMemberCompanyCode,
                        extractControlLog.ProductCode);
                    
                    // Only the identifiers are sent; the receiver gets no copy of the return
                    // criteria themselves.
                    var invocationArgs = new Dictionary<string, object>
                                             {
                                                 { "BatchControlLogID"                  , batchControlLogId                                          },
                                                 { "SearchRequestID"                    , searchRequestID                                            },
                                                 { "Description"                        , searchRequest.SearchRequestDescription                     },
                                                 {"LDRExtractHeaderUUID"                , ldrReturnSearchCriteria.LDRExtractHeaderUUID   }
                                             };

                    SendAsynchronousInvocationMessage("LDRProcessReturnFile", invocationArgs);

                    scope.Complete();
                    logger.LogDebug("LDRExtractControlLog Created and Batch Submit");
                    // Returning from inside the using block disposes the completed scope, which
                    // commits both entries before the id reaches the caller.
                    return batchControlLogId;
                }


            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw;
            }
        }



        /// <summary>
        /// Resubmits the LDR Exract again for further processing from the service layer
        /// </summary>
        /// <param name="batchControlLogID"></param>
        public void ResubmitLDRExtract(long batchControlLogID)
        {
            // No new batch entry is written: the existing batch control id is sent again under the
            // "LDRExtractResubmit" receiver. The privilege and error handling are the same as for
            // submission.
            try
            {
                // Instantiate the XIAP security that confirms that the caller of this service has LDRExtractProcess privileges.
                XiapSecurity.Assert(LDR_EP_LDRPROCESS);


                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required,
                    new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadUncommitted }))
                {


                    var invocationArgs = new Dictionary<string, object>
                                             {
                                                 { "BatchControlLogID"                  , batchControlLogID                                          }
                                             };

                    SendAsynchronousInvocationMessage("LDRExtractResubmit", invocationArgs);

                    scope.Complete();



                }

            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw;
            }
        }


        #endregion

        #region Private Methods

        /// <summary>
        /// Turns each dictionary entry into an InvocationArg in enumeration order, serializes an
        /// AsynchronousInvocationMessage for the named receiver to XML, and sends it through a
        /// resolved IMessageWriter. The writer opens with the contract and service names from
        /// MessageQueueSettings and is disposed after one send.
        /// </summary>
        private static void SendAsynchronousInvocationMessage(string receiver, IDictionary<string, object> arguments)
        {
            InvocationArg[] invocationArgs = arguments.Select(arg => new InvocationArg(arg.Key, arg.Value)).ToArray();
            string xmlString = new AsynchronousInvocationMessage(receiver, invocationArgs).ToXmlString();

            using (var sender = Xiap.Framework.ObjectFactory.Resolve<IMessageWriter>())
            {
                sender.Open(MessageQueueSettings.Contract, MessageQueueSettings.SendService, MessageQueueSettings.ReceiveService);
                sender.Send(MessageQueueSettings.MessageType, xmlString);
            }
        }

        /// <summary>
        /// Thin wrapper over IClaimsQuery that returns its reference for the id.
        /// </summary>
        public string GetClaimHeaderReference(long claimHeaderID)
        {
            var claimsQuery = Xiap.Framework.ObjectFactory.Resolve<IClaimsQuery>();
            return claimsQuery.GetClaimHeaderReference(claimHeaderID);
        }

        /// <summary>
        /// Thin wrapper over IUnderwritingQuery that returns its policy reference for the id.
        /// </summary>
        public string GetPolicyReference(long headerID)
        {
            var underwritingQuery = Xiap.Framework.ObjectFactory.Resolve<IUnderwritingQuery>();
            return underwritingQuery.GetPolicyReference(headerID);
        }

        /// <summary>
        /// Returns a reinsurer information for given Insurance Market Member Company Broker Number
        /// </summary>
        /// <param name="syndicate">Insurance Market Member Company</param>
        /// <returns>LDR.Reinsurer with a broker number, a company legal name, a DUNS number</returns>
        public Reinsurer GetReinsurer(string syndicate)
        {
            // Two chained lookups: syndicate to market member company, then its broker number to a
            // directory company.
            InsuranceMarketMemberCompany insuranceMarketCompany =
                Xiap.Framework.ObjectFactory.Resolve<IMetadataQuery>()
                    .GetInsuranceMarketMemberCompany(syndicate);

            if (insuranceMarketCompany == null)
            {
                // The second argument names the missing entity, not a method parameter. For
                // example, an unknown syndicate "X" gives "Insurance Market Member Company not
                // found for syndicate X.".
                throw new ArgumentException
                    (string.Format("Insurance Market Member Company not found for syndicate {0}.", syndicate),
                     "InsuranceMarketMemberCompany");
            }

            ICompany company = Xiap.Framework.ObjectFactory.Resolve<IInsuranceDirectoryQuery>()
                .GetCompanyForMemberCompany(insuranceMarketCompany.BrokerNumber);

            if (company == null)
            {
                throw new ArgumentException
                    (string.Format("Company not found for broker number {0}.", insuranceMarketCompany.BrokerNumber),
                    "Company");
            }

            // The broker number comes from the member company; the legal name and DUNS number come
            // from the directory company.
            return new Xiap.LDR.Reinsurer(insuranceMarketCompany.BrokerNumber, company.LegalName, company.DUNSNumber);
        }
        #endregion Private Methods

        #region GetReferenceAndTitleDetails
        /// <summary>
        /// Fills in user names first, then header reference and title. Every row must have a
        /// HeaderID, because .Value throws on null.
        /// </summary>
        private List<LDRExcludedPolicyLog> GetReferenceAndTitleDetails(List<LDRExcludedPolicyLog> ldrExcludedPolicyLogList)
        {
            AddUserDescriptionToPolicyLogList(ldrExcludedPolicyLogList);

            var underwritingService = Xiap.Framework.ObjectFactory.Resolve<IUnderwritingService>();
            List<long> headerIdList = ldrExcludedPolicyLogList.Select(x => x.HeaderID.Value).ToList();
            // These projected LDRExcludedPolicyLog objects are never attached to a context. They
            // only carry HeaderID, reference and title to the matching loop below.
            List<LDRExcludedPolicyLog> referenceAndTitleList = (
                from a in underwritingService.GetLatestHeaderVersionListDetails(headerIdList)
                select new LDRExcludedPolicyLog
                {
                    HeaderID = a.HeaderID,
                    HeaderReference = a.HeaderReference,
                    HeaderTitle = a.HeaderTitle
                }).ToList();

            // Compares every header with every row, so duplicate HeaderIDs all get the same
            // values. Rows with no matching header keep their existing reference and title.
            foreach (var policyRef in referenceAndTitleList)
            {
                foreach (var ldrExcludedPolicyLog in ldrExcludedPolicyLogList)
                {
                    if (policyRef.HeaderID == ldrExcludedPolicyLog.HeaderID)
                    {
                        ldrExcludedPolicyLog.HeaderReference = policyRef.HeaderReference;
                        ldrExcludedPolicyLog.HeaderTitle = policyRef.HeaderTitle;
                    }
                }
            }

            return ldrExcludedPolicyLogList;
        }

        /// <summary>
        /// Collects the ExcludedByUserID values that are set (duplicates included), fetches the
        /// users in one call and writes ExcludedBy as forename, a space, then surname. For example,
        /// forename A and surname B give "A B". Rows with no matching user are left unchanged.
        /// </summary>
        private void AddUserDescriptionToPolicyLogList(List<LDRExcludedPolicyLog> ldrExcludedPolicyLogList)
        {
            List<User> userNameList = new List<User>();

            // MetadataEntities is created directly rather than through ObjectFactory, and it is
            // disposed once the user list has been read.
            using (var metadataEntities = new MetadataEntities())
            {
                userNameList =
                    metadataEntities.GetUsersByUserId(
                        ldrExcludedPolicyLogList.Where(x => x.ExcludedByUserID.HasValue).Select(x => x.ExcludedByUserID.Value).ToList());
            }

            foreach (User user in userNameList)
            {
                foreach (var ldrExcludedPolicyLog in ldrExcludedPolicyLogList)
                {
                    if (user.UserID == ldrExcludedPolicyLog.ExcludedByUserID)
                        ldrExcludedPolicyLog.ExcludedBy = user.Forename + " " + user.Surname;
                }
            }

        }
        #endregion

        /// <summary>
        /// Returns the active exclusion row for a header. FirstOrDefault means duplicate active
        /// rows do not throw here, unlike the SingleOrDefault lookup in AddLDRExclusion.
        /// </summary>
        private LDRExcludedPolicyLog GetLDRExcludedPolicyLog(LDREntities ldrEntities, long headerId)
        {
            return ldrEntities.LDRExcludedPolicyLog.Where(ldrExLog => ldrExLog.HeaderID == headerId && ldrExLog.IsPolicyExcluded == true).FirstOrDefault();

        }



        /// <summary>
        /// Mirrors ResubmitLDRExtract: it resends the existing batch control id, this time to the
        /// "LDRReturnResubmit" receiver, without creating a new batch entry.
        /// </summary>
        public void ResubmitLDRReturn(long batchControlLogID)
        {
            try
            {
                // Instantiate the XIAP security that confirms that the caller of this service has LDRExtractProcess privileges.
                XiapSecurity.Assert(LDR_EP_LDRPROCESS);


                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required,
                    new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadUncommitted }))
                {


                    var invocationArgs = new Dictionary<string, object>
                                             {
                                                 { "BatchControlLogID"                  , batchControlLogID                                          }
                                             };

                    SendAsynchronousInvocationMessage("LDRReturnResubmit", invocationArgs);

                    scope.Complete();
                }

            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw;
            }
        }
    }
}
