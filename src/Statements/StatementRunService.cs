/*
 * Exposes statement run steps as service operations, passing each call to an IStatementProcess
 * resolved fresh per call. The statement run ID ties the steps together. Most operations catch
 * every exception, log it when error logging is enabled and rethrow it as a FaultException. Its
 * code names the operation and its reason prefers the inner exception's message.
 * UpdateStatementRunStatus, UpdateStatementHeaders, UpdateBatchDetails and GetStatementRunRequest
 * let exceptions pass unchanged. Two query methods read statement run details directly from
 * account entity contexts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Transactions;
using Xiap.Accounts.BusinessLogic.Repository;
using Xiap.Accounts.BusinessComponent;
using Xiap.Framework;
using Xiap.Framework.Common;
using Xiap.Framework.Common.Statements;
using Xiap.Framework.Data;
using Xiap.Framework.Logging;
using Xiap.Metadata.BusinessComponent;
using Xiap.Metadata.Data.Enums;

namespace TeldeLix.Statements
{
	/// <summary>
	/// Service to process Statement Run functionality
	/// </summary>
	public class StatementRunService : IStatementRunService
	{
		/// <summary>
		/// Class-wide logger named after the declaring type and shared by every operation's error
		/// path.
		/// </summary>
		private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Submits the statement run.
		/// </summary>
		/// <param name="request">The request.</param>
		/// <returns>StatementRunResponse</returns>
		public StatementRunResponse SubmitStatementRun(StatementRunRequest request)
		{
			var statementRunResponse = new StatementRunResponse();
			// Starts null and is passed by ref so the process can return its validation messages
			// when submission fails.
			List<MessageData> messageDataCollection = null;
			try
			{
				var statementProcess = ObjectFactory.Resolve<IStatementProcess>();
				// A true result returns success with no messages.
				if (statementProcess.SubmitStatementRun(request, ref messageDataCollection, false))
				{
					statementRunResponse.IsSuccess = true;
				}
				else
				{
					statementRunResponse.IsSuccess = false;
					// The messages are copied into a new list; if the process returned false but
					// left the list null, this constructor throws ArgumentNullException, which the
					// catch below turns into a fault.
					statementRunResponse.Messages = new List<MessageData>(messageDataCollection);
				}
				return statementRunResponse;
			}
			catch (Exception faultEx)
			{
				// Only the exception message is logged, not its stack or inner exception.
				if (logger.IsErrorEnabled) { logger.Error(string.Format("Submit Statement Run failed with message {0}", faultEx.Message)); }
				var reason = faultEx.Message;
				// Only one level is unwrapped: an inner exception's message replaces the outer
				// one, but deeper inner exceptions are ignored.
				if (faultEx.InnerException != null)
					reason = faultEx.InnerException.Message;

				// The fault code string names this operation so callers can tell which step
				// failed.
				throw new FaultException(new FaultReason(reason), new FaultCode("StatementRunService.SubmitStatementRun"));
			}
		}

		/// <summary>
		/// Updates the status of the statement run.
		/// </summary>
		/// <param name="statementRunID">The statement run ID.</param>
		/// <param name="status">The status.</param>
		public void UpdateStatementRunStatus(long statementRunID, StaticValues.StatementRunStatus status)
		{
			// No try/catch here, so process exceptions reach the caller unchanged rather than as a
			// FaultException.
			var statementProcess = ObjectFactory.Resolve<IStatementProcess>();
			statementProcess.UpdateStatementRunStatus(statementRunID, status);
		}

		/// <summary>
		/// Creates the statement headers.
		/// </summary>
		/// <param name="statementRunID">The statement run ID.</param>
		public void CreateStatementHeaders(long statementRunID)
		{
			try
			{
				var statementProcess = ObjectFactory.Resolve<IStatementProcess>();
				statementProcess.CreateStatementHeaders(statementRunID);
			}
			catch (Exception faultEx)
			{
				if (logger.IsErrorEnabled) { logger.Error(string.Format("Create Statement Header for {0} failed with message {1}", statementRunID, faultEx.Message)); }
				var reason = faultEx.Message;
				if (faultEx.InnerException != null)
					reason = faultEx.InnerException.Message;

				throw new FaultException(new FaultReason(reason), new FaultCode("StatementRunService.CreateStatementHeader"));
			}
		}

		/// <summary>
		/// Creates the statement items.
		/// </summary>
		/// <param name="statementRunID">The statement run ID.</param>
		public void CreateStatementItems(long statementRunID)
		{
			try
			{
				var statementProcess = ObjectFactory.Resolve<IStatementProcess>();
				statementProcess.CreateStatementItems(statementRunID);
			}
			catch (Exception faultEx)
			{
				if (logger.IsErrorEnabled) { logger.Error(string.Format("Create Statement Items for {0} failed with message {1}", statementRunID, faultEx.Message)); }
				var reason = faultEx.Message;
				if (faultEx.InnerException != null)
					reason = faultEx.InnerException.Message;

				throw new FaultException(new FaultReason(reason), new FaultCode("StatementRunService.CreateStatementItems"));
			}
		}

		/// <summary>
		/// Updates the statement headers.
		/// </summary>
		/// <param name="statementRunID">The statement run ID.</param>
		public void UpdateStatementHeaders(long statementRunID)
		{
			var statementProcess = ObjectFactory.Resolve<IStatementProcess>();
			// Like UpdateStatementRunStatus, exceptions from this call are not converted to
			// faults.
			statementProcess.UpdateStatementHeaders(statementRunID);
		}

		/// <summary>
		/// Allocates the statements.
		/// </summary>
		/// <param name="statementRunID">The statement run ID.</param>
		public void AllocateStatements(long statementRunID)
		{
			try
			{
				var statementProcess = ObjectFactory.Resolve<IStatementProcess>();
				statementProcess.AllocateStatements(statementRunID);
			}
			catch (Exception faultEx)
			{
				if (logger.IsErrorEnabled) { logger.Error(string.Format("AllocateStatements for {0} failed with message {1}", statementRunID, faultEx.Message)); }
				var reason = faultEx.Message;
				if (faultEx.InnerException != null)
					reason = faultEx.InnerException.Message;

				throw new FaultException(new FaultReason(reason), new FaultCode("StatementRunService.AllocateStatements"));
			}
		}

		/// <summary>
		/// Updates the batch details.
		/// </summary>
		/// <param name="statementRunID">The statement run ID.</param>
		/// <param name="errorText">The error text.</param>
		/// <param name="batchStatus">The batch status.</param>
		/// <param name="statementrunControlLogStatus">The statementrun control log status.</param>
		public void UpdateBatchDetails(long statementRunID, string errorText, StaticValues.BatchStatus batchStatus, StaticValues.StatementRunControlLogStatus statementrunControlLogStatus)
		{
			IStatementProcess statementProcess = ObjectFactory.Resolve<IStatementProcess>();
			// The status values and error text are passed through as given; any exception
			// propagates unchanged.
			statementProcess.UpdateBatchDetails(statementRunID, errorText, batchStatus, statementrunControlLogStatus);
		}


		/// <summary>
		/// Gets the statement run request.
		/// </summary>
		/// <param name="searchrequestID">The searchrequest ID.</param>
		/// <returns>StatementRunRequest</returns>
		public StatementRunRequest GetStatementRunRequest(long searchrequestID)
		{
			IMetadataQuery metadataQuery = ObjectFactory.Resolve<IMetadataQuery>();
			SearchRequest searchRequest = metadataQuery.GetSearchRequest(searchrequestID);
			// A missing search request raises a plain Exception, not a FaultException.
			if (searchRequest == null)
			{
				throw new Exception("Invalid Search Request Identifier");
			}
			// Building the request from the stored search criteria is left entirely to
			// StatementRunRequestHelper.
			return StatementRunRequestHelper.GenerateStatementRunRequest(searchRequest);
		}

		public List<StatementRunItem> GetStatementLastRunDetails()
		{
			List<StatementRunItem> statementRunItems = new List<StatementRunItem>();
			using (AccountEntities accountEntities = AccountEntitiesFactory.GetAccountEntities())
			{
				// Groups statement headers by type code and takes the latest run date per type;
				// the DateTime? cast keeps that maximum nullable. Types with no headers are
				// absent, so an empty table yields an empty list.
				var query = from c in accountEntities.StatementHeader
							group c by c.StatementTypeCode into statementTypes
							select new { StatementType = statementTypes.Key, LastRunDate = (DateTime?)statementTypes.Max(x => x.StatementRunDate) };

				// ToList runs the query while the context is still open; the using block disposes
				// the context only after the list is returned.
				query.ToList()
					.ForEach(c =>
					{
						statementRunItems.Add(new StatementRunItem { StatementTypeCode = c.StatementType, LastRunDate = c.LastRunDate });
					});
				return statementRunItems;
			}
		}


		public List<StatementRunItem> GetStatementRunDetails()
		{
			using (IAccountEntities entities = AccountEntitiesFactory.GetIAccountEntities())
			{
				// The entities' own query builds the list, and the context is disposed when the
				// method returns.
				return entities.GetStatementRuns();
			}
		}

		/// <summary>
		/// Stops the statement run batch process.
		/// </summary>
		/// <param name="batchControlLogId">The batch control log id.</param>
		public void StopStatementRunBatchProcess(long batchControlLogId)
		{
			try
			{
				var statementProcess = ObjectFactory.Resolve<IStatementProcess>();
				// This step is keyed by batch control log ID rather than statement run ID.
				statementProcess.StopStatementRunBatchProcess(batchControlLogId);
			}
			catch (Exception ex)
			{
				logger.Error(ex);
				// The whole exception is logged, and the fault carries only the outer message with
				// no fault code, unlike the other wrapped steps.
				throw new FaultException(ex.Message);
			}
		}

		public void CreatePayments(long statementRunID)
		{
			try
			{
				var statementProcess = ObjectFactory.Resolve<IStatementProcess>();
				// Same wrapping as the other statement steps: logged message, inner message
				// preferred, operation-specific fault code.
				statementProcess.CreatePayments(statementRunID);
			}
			catch (Exception faultEx)
			{
				if (logger.IsErrorEnabled) { logger.Error(string.Format("Create Payments for {0} failed with message {1}", statementRunID, faultEx.Message)); }
				var reason = faultEx.Message;
				if (faultEx.InnerException != null)
					reason = faultEx.InnerException.Message;

				throw new FaultException(new FaultReason(reason), new FaultCode("StatementRunService.CreatePayments"));
			}
		}
	}
}
