/*
 * Turns Schedule P and T and Schedule F extract requests into batch-control entries and queued
 * asynchronous invocation messages, and reads saved runs back as request objects. For Schedule P
 * and T, SaveSchedulePAndTBatchRequest stores a run and returns its ID.
 * SubmitSchedulePAndTBatchRequest then opens a batch entry, links it to that run through a control
 * log and queues a "SchedulePAndTExtract" message. GetSchedulePAndTDetails follows that control
 * log back to the run. Schedule F starts from a stored search request whose XML criteria are
 * parsed into arguments, checked against a decision table and queued as "ScheduleFExtract".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Transactions;
using System.Xml;
using Xiap.Accounts.BusinessComponent;
using Xiap.Accounts.BusinessLogic.Repository;
using Xiap.Framework;
using Xiap.Framework.Common;
using Xiap.Framework.DecisionTable;
using Xiap.Framework.Logging;
using Xiap.Framework.Messages;
using Xiap.Framework.Utils;
using Xiap.Metadata.BusinessComponent;

namespace TeldeLix.ScheduleExtract
{
	/// <summary>
	/// Service to process ScheduleExtract
	/// </summary>
	public class ScheduleExtractService : IScheduleExtractService
	{
		/// <summary>
		/// One logger shared by all instances, named after the declaring type; only
		/// SubmitScheduleFBatchRequest writes to it.
		/// </summary>
		private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Decision table code looked up by ValidateAccCompanyForScheduleFType to find the Schedule
		/// F type allowed for an accounting company.
		/// </summary>
		private const string ScheduleFTypeDecisionTable = "X-SCHFTYPE";

		/// <summary>
		/// Builds the "ScheduleFExtract" argument list from the search request's criteria XML. Each
		/// value is read by GetNodeInnerText, so an absent element yields an empty string before
		/// conversion. Arguments are added in a fixed order; the caller appends BatchControlLogID
		/// and SearchRequestID after them.
		/// </summary>
		private static List<InvocationArg> LoadSearchCriteriaValues(SearchRequest searchRequest)
		{
			List<InvocationArg> invocationArgs = new List<InvocationArg>();
			XmlDocument xmlParameters = new XmlDocument();
			// LoadXml throws XmlException when SearchCriteria is empty or not well-formed XML, so
			// nothing is added to the list in that case.
			xmlParameters.LoadXml(searchRequest.SearchCriteria);

			invocationArgs.Add(new InvocationArg("AccCompanyCode", GetNodeInnerText("AccCompanyCode", xmlParameters)));
			invocationArgs.Add(new InvocationArg("ScheduleFType", GetNodeInnerText("ScheduleFType", xmlParameters)));

			// Convert.ToInt32 on the empty string returned for a missing element throws
			// FormatException, so both period bounds must be present and numeric, e.g.
			// "<ScheduleFPeriodStart>5</ScheduleFPeriodStart>" gives 5.
			invocationArgs.Add(new InvocationArg("ScheduleFPeriodStart", Convert.ToInt32(GetNodeInnerText("ScheduleFPeriodStart", xmlParameters))));
			invocationArgs.Add(new InvocationArg("ScheduleFPeriodEnd", Convert.ToInt32(GetNodeInnerText("ScheduleFPeriodEnd", xmlParameters))));

			// Run status and aging basis are converted to short and, like the periods, throw
			// FormatException when missing or non-numeric.
			invocationArgs.Add(new InvocationArg("ScheduleFRunStatus", Convert.ToInt16(GetNodeInnerText("ScheduleFRunStatus", xmlParameters))));
			invocationArgs.Add(new InvocationArg("AgingDateBasis", Convert.ToInt16(GetNodeInnerText("AgingDateBasis", xmlParameters))));

			// Grace days are optional: an absent or empty element becomes a null int?, while "30"
			// becomes 30.
			invocationArgs.Add(new InvocationArg("AgingGraceDaysQS", ParseToNullable<int>(GetNodeInnerText("AgingGraceDaysQS", xmlParameters))));
			invocationArgs.Add(new InvocationArg("AgingGraceDaysXL", ParseToNullable<int>(GetNodeInnerText("AgingGraceDaysXL", xmlParameters))));
			invocationArgs.Add(new InvocationArg("AgingGraceDaysFC", ParseToNullable<int>(GetNodeInnerText("AgingGraceDaysFC", xmlParameters))));

			// Convert.ToBoolean parses "true" or "false", ignoring case; an absent element, or
			// text such as "1", throws FormatException.
			invocationArgs.Add(new InvocationArg("IsScheduleFAssumedDataExtracted", Convert.ToBoolean(GetNodeInnerText("IsScheduleFAssumedDataExtracted", xmlParameters))));
			invocationArgs.Add(new InvocationArg("IsScheduleFCededDataExtracted", Convert.ToBoolean(GetNodeInnerText("IsScheduleFCededDataExtracted", xmlParameters))));
			// The run reference is passed on as raw text and is an empty string when the element
			// is absent.
			invocationArgs.Add(new InvocationArg("ScheduleFRunReference", GetNodeInnerText("ScheduleFRunReference", xmlParameters)));

			invocationArgs.Add(new InvocationArg("IsAssumedWrittenPremiumIncluded", Convert.ToBoolean(GetNodeInnerText("IsAssumedWrittenPremiumIncluded", xmlParameters))));
			invocationArgs.Add(new InvocationArg("IsAssumedLossReserveAndRecoveryReserveIncluded", Convert.ToBoolean(GetNodeInnerText("IsAssumedLossReserveAndRecoveryReserveIncluded", xmlParameters))));
			invocationArgs.Add(new InvocationArg("IsUnAuthorisedAssumedLossPaymentsAndRecoveryReceiptsIncluded", Convert.ToBoolean(GetNodeInnerText("IsUnAuthorisedAssumedLossPaymentsAndRecoveryReceiptsIncluded", xmlParameters))));
			invocationArgs.Add(new InvocationArg("IsUnpaidAssumedLossPaymentsAndRecoveryReceiptsIncluded", Convert.ToBoolean(GetNodeInnerText("IsUnpaidAssumedLossPaymentsAndRecoveryReceiptsIncluded", xmlParameters))));
			invocationArgs.Add(new InvocationArg("IsAssumedUnallocatedPremiumIncluded", Convert.ToBoolean(GetNodeInnerText("IsAssumedUnallocatedPremiumIncluded", xmlParameters))));

			invocationArgs.Add(new InvocationArg("IsAssumedAllocationsPostEndDateIncluded", Convert.ToBoolean(GetNodeInnerText("IsAssumedAllocationsPostEndDateIncluded", xmlParameters))));
			invocationArgs.Add(new InvocationArg("IsAssumedClaimAllocationsPostEndDateIncluded", Convert.ToBoolean(GetNodeInnerText("IsAssumedClaimAllocationsPostEndDateIncluded", xmlParameters))));
			invocationArgs.Add(new InvocationArg("IsAssumedUnearnedPremiumIncluded", Convert.ToBoolean(GetNodeInnerText("IsAssumedUnearnedPremiumIncluded", xmlParameters))));

			invocationArgs.Add(new InvocationArg("IsAssumedFundsHeldIncluded", Convert.ToBoolean(GetNodeInnerText("IsAssumedFundsHeldIncluded", xmlParameters))));

			invocationArgs.Add(new InvocationArg("IsCededWrittenPremiumIncluded", Convert.ToBoolean(GetNodeInnerText("IsCededWrittenPremiumIncluded", xmlParameters))));

			invocationArgs.Add(new InvocationArg("IsCededKnownLossReservesandRecoveryReservesIncluded", Convert.ToBoolean(GetNodeInnerText("IsCededKnownLossReservesandRecoveryReservesIncluded", xmlParameters))));
			invocationArgs.Add(new InvocationArg("IsCededKnownLossPaymentsAndRecoveryReceiptsIncluded", Convert.ToBoolean(GetNodeInnerText("IsCededKnownLossPaymentsAndRecoveryReceiptsIncluded", xmlParameters))));

			invocationArgs.Add(new InvocationArg("IsCededUnearnedPremiumIncluded", Convert.ToBoolean(GetNodeInnerText("IsCededUnearnedPremiumIncluded", xmlParameters))));
			invocationArgs.Add(new InvocationArg("IsCededPeriodAllocationIncluded", Convert.ToBoolean(GetNodeInnerText("IsCededPeriodAllocationIncluded", xmlParameters))));
			invocationArgs.Add(new InvocationArg("IsCededAllocationPostEndDateIncluded", Convert.ToBoolean(GetNodeInnerText("IsCededAllocationPostEndDateIncluded", xmlParameters))));
			invocationArgs.Add(new InvocationArg("IsCededFundsHeldIncluded", Convert.ToBoolean(GetNodeInnerText("IsCededFundsHeldIncluded", xmlParameters))));

			return invocationArgs;
		}

		/// <summary>
		/// Returns null for a null or empty string; otherwise the TypeDescriptor converter for T
		/// parses the text, e.g. "7" to 7 for int.
		/// </summary>
		private static Nullable<T> ParseToNullable<T>(string value) where T : struct
		{
			Nullable<T> output = null;
			if (!string.IsNullOrEmpty(value))
			{
				var convert = TypeDescriptor.GetConverter(typeof(T));
				// Text the converter cannot parse, such as "abc" for int, makes ConvertFrom throw
				// rather than return null.
				output = (T)convert.ConvertFrom(value);
			}
			return output;
		}

		/// <summary>
		/// Reads one child of the fixed ScheduleFExtractSearchCriteria root, e.g. name
		/// "ScheduleFType" gives the XPath "/ScheduleFExtractSearchCriteria/ScheduleFType".
		/// Elements under any other root are not found.
		/// </summary>
		private static string GetNodeInnerText(string name, XmlDocument xmlParameters)
		{
			string searchCriteria = "ScheduleFExtractSearchCriteria";
			string xpath = string.Format("/{0}/{1}", searchCriteria, name);
			if (xmlParameters.SelectSingleNode(xpath) != null)
			{
				return xmlParameters.SelectSingleNode(xpath).InnerText;
			}
			// A missing element gives an empty string, never null, which is what the Convert and
			// ParseToNullable calls above receive.
			return string.Empty;
		}

		/// <summary>
		/// Submits the S and P T batch request.
		/// </summary>
		/// <param name="schedulePAndTRunID">The schedule P and T run ID.</param>
		public void SubmitSchedulePAndTBatchRequest(long schedulePAndTRunID)
		{
			// Declared outside the repository block so the ID is still in scope when the queue
			// message is built after the repository is disposed.
			long batchControlLogId;

			// The run lookup, the batch entry, the control log insert and the queue send share one
			// ambient transaction at ReadUncommitted isolation. Resources enlisted in it are
			// rolled back if any step throws before Complete.
			using (var scope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions() { IsolationLevel = IsolationLevel.ReadUncommitted }))
			{
				using (var scheduleExtractRepository = ObjectFactory.Resolve<IScheduleExtractRepository>())
				{
					var schedulePAndTRun = scheduleExtractRepository.GetSchedulePAndTRun(schedulePAndTRunID);
					if (schedulePAndTRun == null)
					{
						// An unknown run ID is reported with a "Sender" fault code before any
						// batch entry is created.
						throw new FaultException("Invalid SchedulePAndTRunID", new FaultCode("Sender"));
					}

					// The batch entry is typed as SchedulePAndT and labelled with the run's own
					// reference; its returned ID identifies the batch from here on.
					batchControlLogId = Xiap.Framework.Common.BatchControl.AddBatchEntryWithErrorLog((short)BatchTypeEnum.SchedulePAndT, schedulePAndTRun.SchedulePAndTRunReference);

					// Links the new batch control log to the run; GetSchedulePAndTDetails later
					// uses this link to find the run from the batch ID.
					scheduleExtractRepository.AddSchedulePAndTRunControlLog(batchControlLogId, schedulePAndTRunID);
				}

				using (var queueMessage = ObjectFactory.Resolve<IMessageWriter>())
				{
					queueMessage.Open(MessageQueueSettings.Contract, MessageQueueSettings.SendService, MessageQueueSettings.ReceiveService);

					// Both IDs are sent as strings, so the message receiver must parse them back
					// to long.
					InvocationArg[] args = new InvocationArg[]
					{
						new InvocationArg() { Name = "SchedulePAndTRunID", Value = Convert.ToString(schedulePAndTRunID)  },
						new InvocationArg() { Name = "BatchControlLogID", Value = Convert.ToString(batchControlLogId) }
					};

					AsynchronousInvocationMessage invocationMessage = new AsynchronousInvocationMessage("SchedulePAndTExtract", args);
					queueMessage.Send(MessageQueueSettings.MessageType, SerialisationUtils.ToXmlString(invocationMessage));
				}

				// Complete is reached only after the message is sent, so a failed send leaves the
				// transaction uncommitted.
				scope.Complete();
			}
		}

		/// <summary>
		/// Submits the schedule F batch request.
		/// </summary>
		/// <param name="searchRequestId">The search request id.</param>
		public void SubmitScheduleFBatchRequest(long searchRequestId)
		{
			// Every failure below, including XML parsing, conversion and validation errors, is
			// logged and rethrown as a FaultException carrying only the original message.
			try
			{
				IMetadataQuery metadataQuery = ObjectFactory.Resolve<IMetadataQuery>();
				SearchRequest searchRequest = metadataQuery.GetSearchRequest(searchRequestId);
				// An unknown search request ID does nothing: no batch entry is created, no message
				// is queued and no error is raised.
				if (searchRequest != null)
				{
					List<InvocationArg> invocationsArg = LoadSearchCriteriaValues(searchRequest);
					XmlDocument xmlParameters = new XmlDocument();
					// The criteria are parsed a second time here to read the run reference and the
					// validation fields directly.
					xmlParameters.LoadXml(searchRequest.SearchCriteria);
					string ScheduleFRunReference = GetNodeInnerText("ScheduleFRunReference", xmlParameters);
					// The batch entry is typed ScheduleF and labelled with the run reference from
					// the criteria, which may be empty.
					long BatchControlLogID = Xiap.Framework.Common.BatchControl.AddBatchEntryWithErrorLog((short)BatchTypeEnum.ScheduleF, ScheduleFRunReference);

					// The batch and search request IDs go after the criteria arguments, so the
					// queued message carries them too.
					invocationsArg.Add(new InvocationArg("BatchControlLogID", BatchControlLogID));
					invocationsArg.Add(new InvocationArg("SearchRequestID", searchRequest.SearchRequestID));

					//Validation of AccCompanyCode for ScheduleFTypeCode
					string accCompanyCode = GetNodeInnerText("AccCompanyCode", xmlParameters);
					string scheduleFTypeCode = GetNodeInnerText("ScheduleFType", xmlParameters);
					// The check is skipped when AccCompanyCode is empty. Otherwise the request
					// fails unless the decision table maps the company to this exact type, e.g.
					// company "C1" whose table row gives "A" passes for ScheduleFType "A" and
					// throws for "B".
					if (!(string.IsNullOrEmpty(accCompanyCode) || ValidateAccCompanyForScheduleFType(accCompanyCode, scheduleFTypeCode)))
					{
						throw new Exception(MessageServiceFactory.GetMessageBody("ScheduleFTypeDoesnotMatchForAccCompany"));
					}

					using (var queueMessage = ObjectFactory.Resolve<IMessageWriter>())
					{
						queueMessage.Open(MessageQueueSettings.Contract, MessageQueueSettings.SendService, MessageQueueSettings.ReceiveService);
						AsynchronousInvocationMessage invocationMessage = new AsynchronousInvocationMessage("ScheduleFExtract", invocationsArg.ToArray());
						queueMessage.Send(MessageQueueSettings.MessageType, SerialisationUtils.ToXmlString(invocationMessage));
					}
				}
			}
			catch (Exception ex)
			{
				logger.Error(ex);
				// The fault has no fault code, unlike the Sender faults raised in the other
				// methods.
				throw new FaultException(ex.Message);
			}
		}

		/// <summary>
		/// Saves the S and P T batch request.
		/// </summary>
		/// <param name="schedulePandTExtractRequest">The schedule and T extract request.</param>
		public long SaveSchedulePAndTBatchRequest(SchedulePAndTExtractRequest schedulePandTExtractRequest)
		{
			using (var scheduleExtractRepository = ObjectFactory.Resolve<IScheduleExtractRepository>())
			{
				// AddSchedulePAndTRun supplies a new run that is filled from the request and
				// persisted by SaveChanges.
				var schedulePAndTRun = scheduleExtractRepository.AddSchedulePAndTRun();

				schedulePAndTRun.AccCompanyCode = schedulePandTExtractRequest.AccCompanyCode;
				schedulePAndTRun.SchedulePAndTRunReference = schedulePandTExtractRequest.SchedulePAndTRunReference;
				schedulePAndTRun.ExtractPeriodFrom = schedulePandTExtractRequest.ExtractPeriodFrom;
				schedulePAndTRun.ExtractPeriodTo = schedulePandTExtractRequest.ExtractPeriodTo;
				schedulePAndTRun.SchedulePAndTTypeCode = schedulePandTExtractRequest.SchedulePAndTTypeCode;

				scheduleExtractRepository.SaveChanges();

				// The returned run ID is what SubmitSchedulePAndTBatchRequest expects as its
				// argument.
				return schedulePAndTRun.SchedulePAndTRunID;
			}
		}

		/// <summary>
		/// Gets the schedule P and T details.
		/// </summary>
		/// <param name="batchControlLogID">The batch control log ID.</param>
		/// <returns>SchedulePAndTExtractRequest</returns>
		public SchedulePAndTExtractRequest GetSchedulePAndTDetails(long batchControlLogID)
		{
			SchedulePAndTRun schedulePAndTRun = null;
			SchedulePAndTExtractRequest schedulePAndTExtractRequest = null;
			using (var scheduleExtractRepository = ObjectFactory.Resolve<IScheduleExtractRepository>())
			{
				// Resolves the run ID from the control log row written by
				// SubmitSchedulePAndTBatchRequest.
				long schedulePAndTRunID = scheduleExtractRepository.GetSchedulePAndTRunIDFromControlLog(batchControlLogID);
				schedulePAndTRun = scheduleExtractRepository.GetSchedulePAndTRun(schedulePAndTRunID);
				// A run that cannot be found raises a "Sender" fault instead of returning null.
				if (schedulePAndTRun == null)
				{
					throw new FaultException("Invalid SchedulePAndTRunID", new FaultCode("Sender"));
				}
				schedulePAndTExtractRequest = new SchedulePAndTExtractRequest();
				schedulePAndTExtractRequest.AccCompanyCode = schedulePAndTRun.AccCompanyCode;
				schedulePAndTExtractRequest.ExtractPeriodFrom = schedulePAndTRun.ExtractPeriodFrom;
				schedulePAndTExtractRequest.ExtractPeriodTo = schedulePAndTRun.ExtractPeriodTo;
				schedulePAndTExtractRequest.SchedulePAndTRunID = schedulePAndTRun.SchedulePAndTRunID;
				schedulePAndTExtractRequest.SchedulePAndTRunReference = schedulePAndTRun.SchedulePAndTRunReference;
				schedulePAndTExtractRequest.SchedulePAndTTypeCode = schedulePAndTRun.SchedulePAndTTypeCode;
			}
			return schedulePAndTExtractRequest;
		}

		/// <summary>
		/// Gets the schedule F run details.
		/// </summary>
		/// <param name="batchControlLogID">The batch control log ID.</param>
		public ScheduleFExtractRequest GetScheduleFRunDetails(long batchControlLogID)
		{
			ScheduleFRun scheduleFRun = null;
			ScheduleFExtractRequest scheduleFExtractRequest = null;
			using (var scheduleExtractRepository = ObjectFactory.Resolve<IScheduleExtractRepository>())
			{
				// Same control-log lookup pattern as GetSchedulePAndTDetails, but for Schedule F
				// runs; every run field is then copied onto the request.
				long scheduleFRunID = scheduleExtractRepository.GetScheduleFRunIDFromControlLog(batchControlLogID);
				scheduleFRun = scheduleExtractRepository.GetScheduleFRun(scheduleFRunID);
				if (scheduleFRun == null)
				{
					throw new FaultException("Invalid SchedulePAndTRunID", new FaultCode("Sender"));
				}
				scheduleFExtractRequest = new ScheduleFExtractRequest();
				scheduleFExtractRequest.AccCompanyCode = scheduleFRun.AccCompanyCode;
				scheduleFExtractRequest.AgingDateBasis = scheduleFRun.AgingDateBasis;
				scheduleFExtractRequest.AgingGraceDaysQS = scheduleFRun.AgingGraceDaysQS;
				scheduleFExtractRequest.AgingGraceDaysFC = scheduleFRun.AgingGraceDaysFC;
				scheduleFExtractRequest.AgingGraceDaysXL = scheduleFRun.AgingGraceDaysXL;
				scheduleFExtractRequest.IsScheduleFAssumedDataExtracted = scheduleFRun.IsScheduleFAssumedDataExtracted;
				scheduleFExtractRequest.IsScheduleFCededDataExtracted = scheduleFRun.IsScheduleFCededDataExtracted;
				scheduleFExtractRequest.ScheduleFPeriodEnd = scheduleFRun.ScheduleFPeriodEnd;
				scheduleFExtractRequest.ScheduleFPeriodStart = scheduleFRun.ScheduleFPeriodStart;
				scheduleFExtractRequest.ScheduleFRunDate = scheduleFRun.ScheduleFRunDate;
				scheduleFExtractRequest.ScheduleFRunID = scheduleFRun.ScheduleFRunID;
				scheduleFExtractRequest.ScheduleFRunReference = scheduleFRun.ScheduleFRunReference;
				scheduleFExtractRequest.ScheduleFRunStatus = scheduleFRun.ScheduleFRunStatus;
				scheduleFExtractRequest.ScheduleFType = scheduleFRun.ScheduleFType;

			}
			return scheduleFExtractRequest;
		}

		/// <summary>
		/// Returns true only when the decision table call succeeds and its Action1 value, converted
		/// to a string, equals scheduleFTypeCode. The comparison is ordinal, so it is
		/// case-sensitive.
		/// </summary>
		private bool ValidateAccCompanyForScheduleFType(string accCompanyCode, string scheduleFTypeCode)
		{
			IDictionary<int, string> parameters = new Dictionary<int, string>() { 
				{ 59, accCompanyCode } 
			};

			IDecisionTableComponent decisionTableComponent;

			// The table is evaluated as of the current time with no business components, and the
			// company code is passed under parameter key 59. Because && short-circuits,
			// decisionTableComponent is only read when TryCall returns true.
			return ObjectFactory.Resolve<IDecisionTableHelper>().TryCall(ScheduleFTypeDecisionTable, DateTime.Now, Enumerable.Empty<IBusinessComponent>(), parameters, out decisionTableComponent, DecisionTableConstants.UseContextDataItems) 
				&& Convert.ToString(decisionTableComponent.Action1) == scheduleFTypeCode;
		}
	}
}
