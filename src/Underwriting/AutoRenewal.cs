/*
 * Runs batch renewals of underwriting headers in two phases, pre-renewal and post-renewal.
 * SubmitRenewalRun and SubmitPostRenewalRun turn a saved search into a batch control entry, add
 * one renewal request per found record, and start a workflow that carries the batch ID. That
 * workflow then calls ProcessPreRenewal or ProcessPostRenewal once per renewal control log. Each
 * of these loads the log and its source header, asks a resolved filter which path to take, and
 * hands off to a private handler: manual reminder, automatic renewal with an authorisation
 * workflow, do-not-renew, authorise, custom amend, lapse, or delete-and-lapse. Handlers record
 * outcomes through AutoRenewalHelper and BatchControl and mostly log failures instead of
 * rethrowing, and both process methods return Closed on every path that returns. The only shared
 * state is the static logger and the constant configuration paths.
 */
namespace TeldeLix.Underwriting
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Reflection;
    using System.ServiceModel;
    using System.Transactions;
    using Xiap.Framework;
    using Xiap.Framework.Common;
    using Xiap.Framework.Data.Tasks;
    using Xiap.Framework.Logging;
    using Xiap.Framework.Metadata;
    using Xiap.Framework.ProcessHandling;
    using Xiap.Framework.Utils;
    using Xiap.K2Integration.K2BPServices;
    using Xiap.Metadata.BusinessComponent;
    using Xiap.Metadata.Data.Enums;
    using Xiap.UW.BusinessComponent;
    using Xiap.UW.BusinessLogic;
    using Xiap.UW.BusinessLogic.AutoRenewals;
    using Xiap.UW.BusinessTransaction;
    using static Xiap.Metadata.Data.Enums.StaticValues;
    using PostRenewalProcessType = Xiap.Framework.Common.PostRenewalProcessType;
    using RenewalProcessType = Xiap.Framework.Common.RenewalProcessType;

    /// <summary>
    /// AutoRenewal
    /// </summary>
    public class AutoRenewal : IAutoRenewal
    {
        /// <summary>
        /// _Logger
        /// </summary>
        private static readonly ILogger _Logger = LoggerFactory.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// renewalAuthoristationProcessPath
        /// </summary>
        private const string renewalAuthoristationProcessPath = @"//RenewalAuthoristationProcessFlowMaps/RenewalAuthoristationProcessFlowMap";

        /// <summary>
        /// renewalAuthoristationProcessHandlerAlias
        /// </summary>
        private const string renewalAuthoristationProcessHandlerAlias = @"RenewalAuthoristationProcessHandler";

        /// <summary>
        /// postRenewalProcessPath
        /// </summary>
        private const string postRenewalProcessPath = @"//PostRenewalProcessFlowMaps/PostRenewalProcessFlowMap";

        /// <summary>
        /// postRenewalProcessAlias
        /// </summary>
        private const string postRenewalProcessAlias = @"PostRenewalProcessHandler";

        /// <summary>
        /// Gets DefaultConnectionString
        /// </summary>
        private static string DefaultConnectionString
        {
            // Read from application configuration on every access and used only by the direct SQL
            // update in LapsePostRenewal. If there is no "Default" entry, the indexer returns null
            // and reading ConnectionString throws.
            get
            {
                return System.Configuration.ConfigurationManager.ConnectionStrings["Default"].ConnectionString;
            }
        }

        /// <summary>
        /// Submits the renewal run.
        /// </summary>
        /// <param name="searchRequestId">The human task search request identifier.</param>
        /// <param name="deleteRequest">if set to <c>true</c> [delete request].</param>
        public void SubmitRenewalRun(long searchRequestId, bool deleteRequest)
        {
            // The deleteRequest argument is only written to this log line; nothing else in the
            // method reads it.
            _Logger.Info(string.Format("SubmitRenewalRun({0}, {1})", searchRequestId, deleteRequest));
            try
            {
                // The same search request ID selects both the records to renew and the description
                // stored on the batch entry.
                AutoRenewalSearch autoRenewalSearch = ObjectFactory.Resolve<AutoRenewalSearch>();
                List<RecordDueForRenewal> recJobsForRenewal = autoRenewalSearch.FindRecordsDueForRenewal(searchRequestId);
                string searchDescription = autoRenewalSearch.LoadSearchDescription(searchRequestId);

                // The batch entry is created as InProgress before any request is added, because
                // each request is attached to the ID it returns. The search ID is stored as its
                // string form, for example 1234 becomes "1234".
                long batchControlLogId = BatchControl.AddBatchEntry(BatchType.PreRenewal, searchDescription, searchRequestId.ToString(), BatchStatus.InProgress);
                foreach (RecordDueForRenewal recordJobForRenewal in recJobsForRenewal)
                {
                    // Enum.Parse maps the stored stage name to UnderwritingStage and is
                    // case-sensitive. An unknown name throws ArgumentException, which the catch
                    // below turns into a FaultException; this method does not undo the batch entry
                    // or the requests already added. An empty search result still creates the
                    // batch and starts the workflow.
                    BatchControl.AddRenewalRequest(batchControlLogId, (UnderwritingStage)Enum.Parse(typeof(UnderwritingStage), recordJobForRenewal.UnderwritingStage), recordJobForRenewal.HeaderID);
                }

                IProcessManagement processManagement = ProcessManagementFactory.ProcessManagement;
                // The pre-renewal workflow name is a literal here, whereas the post-renewal run
                // reads its name from configuration. The folio for batch 42 is "Batch Renewal
                // (42)", and the BatchControlLogID property gives the workflow the batch whose
                // requests it works through.
                var request = new InstantiateProcessRequest
                {
                    UserName = XiapIdentity.GetCurrentIdentity().Name,
                    ProcessName = @"Release3Workflow\PreRenewalProcess",
                    Folio = string.Format("Batch Renewal ({0})", batchControlLogId),
                    Properties = new Dictionary<string, object>
                            {
                                { "BatchControlLogID", batchControlLogId }
                            },
                    SkipLinkedComponentsNullCheck = true
                };
                // Starting the workflow is the last step, so any failure before it leaves no
                // workflow running for the batch.
                processManagement.Instantiate(request);
            }
            catch (Exception ex)
            {
                // The full exception goes to the log first, because the FaultException raised next
                // carries only the message back to the service caller.
                _Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Processes the pre renewal.
        /// </summary>
        /// <param name="renewalControlLogId">The renewal control log identifier.</param>
        /// <returns>The AutomaticRenewalStatus value.</returns>
        public AutomaticRenewalStatus ProcessPreRenewal(long renewalControlLogId)
        {
            // Runs once per renewal control log for the pre-renewal workflow and always answers
            // Closed, whether the header was renewed, skipped or failed.
            _Logger.Info(string.Format("ProcessPreRenewal({0})", renewalControlLogId));
            // Both values are declared before the try so that the catch can still report them when
            // loading fails; in that case they are 0 and empty.
            long batchControlID = 0;
            string headerReference = string.Empty;
            try
            {
                // Any failure loading or checking the log, or loading the header on the next
                // lines, goes to the catch and marks the log as Error.
                RenewalControlLog renewalControlLog = AutoRenewalHelper.LoadAndValidateRenewalControlLog(renewalControlLogId);
                batchControlID = renewalControlLog.BatchControlLog.BatchControlLogID;

                Header header = AutoRenewalHelper.LoadHeader((long)renewalControlLog.SourceHeaderID);
                header.GetLatestVersion();
                headerReference = header.HeaderReference;

                RenewalProcessType processType = RenewalProcessType.RenewalManual;
                // The RenewalManual starting value is replaced straight away, so the resolved
                // IRenewalFilter alone decides the path for this header.
                processType = ObjectFactory.Resolve<IRenewalFilter>().RenewalFilter(header);
                // DoNotProcess marks the log Processed and returns without touching the header.
                if (processType.Equals(RenewalProcessType.DoNotProcess))
                {
                    _Logger.Info("ProcessPreRenewal: Renewal Process Type is Do Not Process from renewal filter");
                    BatchControl.UpdateRenewalCompletionStatus(renewalControlLogId, CompletionStatus.Processed);
                    return AutomaticRenewalStatus.Closed;
                }
                else if (processType == RenewalProcessType.UsePolicyRenewalProcessType)
                {
                    // UsePolicyRenewalProcessType defers to the renewal process type held for the
                    // header itself. A header with none set is marked Processed and closed, the
                    // same as DoNotProcess.
                    StaticValues.RenewalProcessType? header_processType = AutoRenewalHelper.LoadRenewalRenewalProcessType(header);
                    _Logger.Info(string.Format("ProcessPreRenewal: Renewal Process Type is {0}", header_processType));
                    if (header_processType == null)
                    {
                        BatchControl.UpdateRenewalCompletionStatus(renewalControlLogId, CompletionStatus.Processed);
                        _Logger.Info("ProcessPreRenewal: Renewal Process Type is blank");
                        return AutomaticRenewalStatus.Closed;
                    }
                    else
                    {
                        // Maps the StaticValues enum onto the Framework.Common enum member for
                        // member. Any other value becomes DoNotProcess, which falls into the
                        // default of the next switch and marks the log Processed.
                        switch (header_processType) 
                        {
                            case StaticValues.RenewalProcessType.RenewalManual: processType = RenewalProcessType.RenewalManual; break;
                            case StaticValues.RenewalProcessType.RenewalAutomatic: processType = RenewalProcessType.RenewalAutomatic; break;
                            case StaticValues.RenewalProcessType.RenewalAutoReview: processType = RenewalProcessType.RenewalAutoReview; break;
                            case StaticValues.RenewalProcessType.DoNotRenew: processType = RenewalProcessType.DoNotRenew; break;
                            default: processType = RenewalProcessType.DoNotProcess; break;
                        }
                    }
                }

                // Only the default branch sets the completion status directly here. The other
                // handlers record their own outcome through AutoRenewalHelper, and they catch
                // their own errors, so a failed handler still reaches the Closed return below
                // rather than the Error catch.
                switch (processType)
                {
                    case RenewalProcessType.RenewalManual: ProcessManual(header, batchControlID, renewalControlLogId); break;
                    // RenewalAutomatic passes review as true, so a Policy-stage renewal is marked
                    // ReviewBrokerReminder. RenewalAutoReview on the next line passes false, which
                    // marks it NotifyAuthoristaion instead.
                    case RenewalProcessType.RenewalAutomatic: this.ProcessAutomatic(header, batchControlID, renewalControlLogId, true); break;
                    case RenewalProcessType.RenewalAutoReview: this.ProcessAutomatic(header, batchControlID, renewalControlLogId, false); break;
                    case RenewalProcessType.DoNotRenew: this.DoNotRenew(header, batchControlID, renewalControlLogId); break;
                    default: BatchControl.UpdateRenewalCompletionStatus(renewalControlLogId, CompletionStatus.Processed); break;
                }

                return AutomaticRenewalStatus.Closed;
            }
            catch (Exception ex)
            {
                // Failures are logged and written to the renewal error log against whatever header
                // reference and batch ID were reached. The log is then marked Error, yet Closed is
                // still returned so the workflow moves on to the next record.
                _Logger.Error(ex);
                AutoRenewalHelper.LogError(ex, headerReference, batchControlID, renewalControlLogId);
                BatchControl.UpdateRenewalCompletionStatus(renewalControlLogId, CompletionStatus.Error);
                return AutomaticRenewalStatus.Closed;
            }
        }

        /// <summary>
        /// Submits the post renewal run.
        /// </summary>
        /// <param name="searchRequestId">The human task search request identifier.</param>
        /// <param name="deleteRequest">if set to <c>true</c> [delete request].</param>
        public void SubmitPostRenewalRun(long searchRequestId, bool deleteRequest)
        {
            // Follows the same steps as SubmitRenewalRun, but takes its records from
            // AutoPostRenewalSearch and creates a PostRenewal batch. As there, deleteRequest is
            // only logged.
            _Logger.Info(string.Format("SubmitPostRenewalRun({0}, {1})", searchRequestId, deleteRequest));
            try
            {
                AutoPostRenewalSearch autoPostRenewalSearch = ObjectFactory.Resolve<AutoPostRenewalSearch>();
                List<RecordDueForRenewal> recordsForPostRenewal = autoPostRenewalSearch.FindRecordsDueForRenewal(searchRequestId);
                string searchDescription = autoPostRenewalSearch.LoadSearchDescription(searchRequestId);

                long batchControlLogId = BatchControl.AddBatchEntry(BatchType.PostRenewal, searchDescription, searchRequestId.ToString(), BatchStatus.InProgress);
                foreach (RecordDueForRenewal recordForPostRenewal in recordsForPostRenewal)
                {
                    BatchControl.AddRenewalRequest(batchControlLogId, (UnderwritingStage)Enum.Parse(typeof(UnderwritingStage), recordForPostRenewal.UnderwritingStage), recordForPostRenewal.HeaderID);
                    // Each request is logged with its batch and header ID, which ties a later
                    // failure back to the submission.
                    _Logger.Info(string.Format("Post Renewal request submitted for ({0}, {1})", batchControlLogId, recordForPostRenewal.HeaderID));
                }

                IProcessManagement processManagement = ProcessManagementFactory.ProcessManagement;
                // The workflow name comes from the post-renewal flow map in configuration, so a
                // changed mapping is picked up without a code change.
                string processName = ProcessHandlerConfigHelper.GetWorkflowName(postRenewalProcessPath, postRenewalProcessAlias);
                var request = new InstantiateProcessRequest
                {
                    UserName = XiapIdentity.GetCurrentIdentity().Name,
                    ProcessName = processName,
                    Folio = string.Format("Batch Renewal ({0})", batchControlLogId),
                    Properties = new Dictionary<string, object>
                            {
                                { "BatchControlLogID", batchControlLogId }
                            },
                    SkipLinkedComponentsNullCheck = true
                };
                // The folio and BatchControlLogID property match those of the pre-renewal run, so
                // the batch is identified the same way in both workflows.
                processManagement.Instantiate(request);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                // As in SubmitRenewalRun, only the message is passed back to the caller; the stack
                // trace is only in the log.
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Processes the manual reminders.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="batchControlID">The batch control identifier.</param>
        /// <param name="renewalControlLogId">The renewal control log identifier.</param>
        private static void ProcessManual(Header header, long batchControlID, long renewalControlLogId)
        {
            // Handles headers whose process type is RenewalManual by issuing a reminder instead of
            // creating a renewal.
            _Logger.Info(string.Format("ProcessManual({0}, {1}, {2}", header, batchControlID, renewalControlLogId));
            string headerReference = string.Empty;
            // The as cast yields null if the latest version is not a HeaderVersion, and that null
            // is passed on to the helper unchanged.
            var headerVersion = header.GetLatestVersion() as HeaderVersion;
            headerReference = header.HeaderReference;

            try
            {
                // The log is marked Processed only when SetReminderIssued returns true. On false,
                // or on an exception, this method leaves the completion status to whatever the
                // helper recorded.
                if (AutoRenewalHelper.SetReminderIssued(header, headerVersion, batchControlID, renewalControlLogId, "Manual", true))
                {
                    BatchControl.UpdateRenewalCompletionStatus(renewalControlLogId, CompletionStatus.Processed);
                }
            }
            catch (ProcessException ex)
            {
                _Logger.Error(ex);
                // Validation failures are recorded as process results against the header with an
                // empty tag. Other exceptions are written as errors; neither kind is rethrown.
                AutoRenewalHelper.RecordProcessExceptions(header.HeaderReference, (UnderwritingStage)header.UnderwritingStage, ex.Errors, batchControlID, renewalControlLogId, string.Empty);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                AutoRenewalHelper.LogError(ex, headerReference, batchControlID, renewalControlLogId);
            }
        }

        /// <summary>
        /// Closes the renewal authorisation process.
        /// </summary>
        /// <param name="hdrComponent">The header component.</param>
        /// <param name="batchControlID">The batch control identifier.</param>
        /// <param name="renewalControlLogId">The renewal control log identifier.</param>
        private void CloseRenewalAuthorisationProcess(Header hdrComponent, long batchControlID, long renewalControlLogId)
        {
            // Actions every open authorisation workflow event found for the given header so that
            // its process can move on.
            _Logger.Info(string.Format("CloseRenewalAuthorisationProcess({0})", hdrComponent.HeaderReference));
            string headerReference = hdrComponent.HeaderReference;
            long headerID = hdrComponent.HeaderID;
            // The constant is passed as the third argument of FindProcessEvents and is the same
            // value given as the ID to GetProcessId and as SystemComponentId in ProcessAutomatic.
            const long underwriting = 3;

            ITaskService taskService = ObjectFactory.Resolve<ITaskService>();
            // Keeps the part after the first backslash of the configured workflow name, so a name
            // shaped like "Release3Workflow\PreRenewalProcess" gives "PreRenewalProcess". A name
            // with no backslash makes the index throw; this, and a failing event search, happen
            // before the try, so those errors go to the caller's catch.
            string processName = ProcessHandlerConfigHelper.GetWorkflowName(renewalAuthoristationProcessPath, renewalAuthoristationProcessHandlerAlias).Split('\\')[1];

            // Locate Process Events for the header id (header.HeaderID)
            IEnumerable<IProcessEvent> procEvents = taskService.FindProcessEvents(processName, headerID, underwriting);

            try
            {
                // No events means there is nothing to close, so the method returns quietly and
                // writes to the log only when debug logging is on.
                if (procEvents == null || procEvents.Count() == 0)
                {
                    if (_Logger.IsDebugEnabled)
                    {
                        _Logger.Debug(string.Format("CloseRenewalAuthorisationProcess({0}, {1}) - no process event found", processName, headerID));
                    }

                    return;
                }

                // Locate process associated to headerID
                foreach (IProcessEvent procEvent in procEvents)
                {
                    IProcessHandlerHelper process = ObjectFactory.Resolve<IProcessHandlerHelper>();
                    // The route is looked up from the event's activity name, so each open activity
                    // is actioned along the route mapped to that activity in the flow map.
                    string route_name = ProcessHandlerConfigHelper.GetRouteName(renewalAuthoristationProcessPath, renewalAuthoristationProcessHandlerAlias, procEvent.ActivityName);

                    // Reassigns the work item, identified by its serial number, to the current
                    // identity and then actions it along the chosen route.
                    process.ReassignAndAction(XiapIdentity.GetCurrentIdentity().Name, route_name, procEvent.SerialNumber);
                }
            }
            catch (Exception ex)
            {
                // Log the Exception and continue
                _Logger.Error(ex);
                // Errors are logged and not rethrown. A failure partway through leaves the events
                // already actioned in that state.
                AutoRenewalHelper.LogError(ex, headerReference, batchControlID, renewalControlLogId);
            }
        }

        /// <summary>
        /// Processes the automatic renewals.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="batchControlID">The batch control identifier.</param>
        /// <param name="renewalControlLogId">The renewal control log identifier.</param>
        /// <param name="review">if set to <c>true</c> [review].</param>
        private void ProcessAutomatic(Header header, long batchControlID, long renewalControlLogId, bool review)
        {
            // Creates the renewed header for RenewalAutomatic and RenewalAutoReview, then starts
            // the renewal authorisation workflow for a renewed policy if none is running for it
            // yet.
            _Logger.Info(string.Format("ProcessAutomatic({0}, {1}, {2},{3}", header, batchControlID, renewalControlLogId, review));
            HeaderVersion headerVersion = header.GetLatestVersion() as HeaderVersion;
            var headerReference = string.Empty;
            headerReference = header.HeaderReference;
            // Held outside the try so that both catches can cancel the transaction only when it
            // was actually created.
            IUWBusinessTransaction transaction = null;

            try
            {
                // Unsupported underwriting stages throw InvalidOperationException from
                // LoadRenewalTransaction, which the generic catch logs.
                transaction = LoadRenewalTransaction(header);

                // The automatic renewal stage is set only on Policy-stage renewals, and this is
                // done before Complete so that the value is saved with the renewal.
                if (transaction.Header.UnderwritingStage == (int)UnderwritingStage.Policy)
                {
                    if (review)
                    {
                        transaction.Header.AutomaticRenewalStage = (short)AutomaticRenewalStage.ReviewBrokerReminder; // mark it as ReviewBrokerReminder
                    }
                    else
                    {
                        transaction.Header.AutomaticRenewalStage = (short)AutomaticRenewalStage.NotifyAuthoristaion; // mark it as Notify Authorisation
                    }
                } 

                transaction.Complete();
                // After Complete, the context's header component is the new renewed header, not
                // the source header passed in.
                var newHeader = transaction.UWContext.HeaderComponent;
                // The same transaction results are recorded twice: against the new header with the
                // "CreatedByRenewal" tag, and against the source header with an empty tag.
                AutoRenewalHelper.RecordProcessExceptions(newHeader.HeaderReference, (UnderwritingStage)newHeader.UnderwritingStage.Value, transaction.Results, batchControlID, renewalControlLogId, "CreatedByRenewal");
                AutoRenewalHelper.RecordProcessExceptions(header.HeaderReference, (UnderwritingStage)header.UnderwritingStage.Value, transaction.Results, batchControlID, renewalControlLogId, string.Empty);

                _Logger.Info("ProcessAutomatic(): Updating Renewal Target Header");
                // Links the renewal control log to the header it produced, giving its stage and
                // ID.
                BatchControl.UpdateRenewalTargetHeader(renewalControlLogId, (UnderwritingStage)newHeader.UnderwritingStage, newHeader.HeaderID);

                #region Initiate Renewal Authoristation Process
                // Locate Renewal Authoristation Process
                var processName = ProcessHandlerConfigHelper.GetWorkflowName(renewalAuthoristationProcessPath, renewalAuthoristationProcessHandlerAlias);

                // -1 stands for no existing process; GetProcessId below replaces it with the ID it
                // finds.
                long processId = -1;
                _Logger.Info("ProcessAutomatic(): ProcessName = " + processName);

                // Instantiate Renewal Authoristation Process
                if (!string.IsNullOrWhiteSpace(processName))
                {
                    // The folio used for the lookup is the source header's reference, while the
                    // process started below is given the new header's reference.
                    string folio = string.Format(headerVersion.Header.HeaderReference);

                    // Searches for a running authorisation process by folio, workflow name, the
                    // source version's header ID and the constant 3. A negative result means none
                    // was found, so a new one may be started.
                    processId = ProcessHandlerHelper.GetProcessId(folio, processName, headerVersion.HeaderID, 3);
                    _Logger.Info("ProcessAutomatic(): retValue = " + processId);

                    // If there is no process for renewal in processing add a new one
                    if (processId < 0)
                    {
                        // Only renewed headers at Policy stage get an authorisation process;
                        // Submission and Quote renewals stop after the header link is updated.
                        if (newHeader.UnderwritingStage == ((int)UnderwritingStage.Policy))
                        {
                            string renewalUser = string.Empty;
                            string renewalRole = string.Empty;
                            NotificationTarget renewalTarget = ObjectFactory.Resolve<INotificationTarget>().GetAutoRenewalTarget(header);
                            // When the target lookup succeeds, a non-empty user identity is
                            // prefixed with the configured security label, so label "K2" and
                            // identity "user1" give "K2:user1". A role is copied only if it is not
                            // empty. When the lookup fails, the current identity is used and the
                            // role stays empty.
                            if (renewalTarget.ReturnCode == true)
                            {
                                if (!string.IsNullOrEmpty(renewalTarget.UserIdentity))
                                {
                                    renewalUser =  Xiap.Framework.Configuration.ConfigurationFactory.ConfigurationManager.AppSettings["k2.connectionDetails.securityLabel"] + ":" + renewalTarget.UserIdentity;
                                }

                                if (!string.IsNullOrEmpty(renewalTarget.Role))
                                {
                                    renewalRole = renewalTarget.Role;
                                }
                            }
                            else
                            {
                                renewalUser = XiapIdentity.GetCurrentIdentity().Name;
                            }

                            // Links the new process to the renewed header through its header ID,
                            // using the component ID 3.
                            LinkedComponentItem linkedComponent = new LinkedComponentItem
                            {
                                SystemComponentId = 3,
                                ComponentId = newHeader.HeaderID
                            };
                            Dictionary<string, object> data = new Dictionary<string, object>();
                            data["RiskReference"] = newHeader.HeaderReference;
                            data["RenewalUser"] = renewalUser;
                            data["RenewalRole"] = renewalRole;
                            if (!string.IsNullOrEmpty(processName))
                            {
                                _Logger.Info("ProcessAutomatic(): Starting Process ProcessName = " + processName + "Folio =" + folio + "User =" + renewalUser + "Role = " + renewalRole );
                                // The process is started with the renewed header's reference, the
                                // chosen user and role, and the linked component built above.
                                Xiap.Framework.Common.ProcessHandlerHelper.InstantiateProcess(processName, newHeader.HeaderReference, data, linkedComponent);
                            }
                        }
                    }
                }
                #endregion
            }
            catch (ProcessException pex)
            {
                // A validation failure cancels the renewal and records its errors against the
                // source header. It then calls SetReminderIssued with "Automatic" and a final flag
                // of false, where ProcessManual passes true.
                if (transaction != null)
                {
                    transaction.Cancel();
                }
                _Logger.Error(pex);
                AutoRenewalHelper.RecordProcessExceptions(header.HeaderReference, (UnderwritingStage)header.UnderwritingStage, pex.Errors, batchControlID, renewalControlLogId, string.Empty);
                AutoRenewalHelper.SetReminderIssued(header, headerVersion, batchControlID, renewalControlLogId, "Automatic", false);
            }
            catch (Exception ex)
            {
                // Any other failure cancels the renewal if it was created and writes an error; no
                // reminder is issued in this case.
                if (transaction != null)
                {
                    transaction.Cancel();
                }
                _Logger.Error(ex);
                AutoRenewalHelper.LogError(ex, headerReference, batchControlID, renewalControlLogId);
            }
        }

        /// <summary>
        /// Loads the renewal transaction.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <returns>returns renewed header</returns>
        private IUWBusinessTransaction LoadRenewalTransaction(Header header)
        {
            _Logger.Info(string.Format("LoadRenewalTransaction({0})", header.UnderwritingStage));
            // The stage is compared as an int against the UnderwritingStage values, and each stage
            // has its own renew call.
            switch (header.UnderwritingStage)
            {
                case (int)UnderwritingStage.Submission:
                    return UWBusinessTransactionFactory.RenewSubmission(header.HeaderReference, null, null, null);

                case (int)UnderwritingStage.Quote:
                    return UWBusinessTransactionFactory.RenewQuote(header.HeaderReference, null, null, null);

                case (int)UnderwritingStage.Policy:
                    // A policy renewal passes the header reference twice, once in the second
                    // reference position, and fixed flags. The other stages pass only the
                    // reference.
                    return UWBusinessTransactionFactory.RenewPolicy(header.HeaderReference, null, null, true, header.HeaderReference, null, true, false);
            }

            // Any stage other than Submission, Quote or Policy throws, with the
            // UNSUPPORTED_UW_STAGE message formatted with the stage value.
            throw new InvalidOperationException(Xiap.Framework.Messages.MessageServiceFactory.GetMessageBody("UNSUPPORTED_UW_STAGE", header.UnderwritingStage));
        }

        /// <summary>
        /// Authorise Policy Renewal
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="batchControlID">The batch control identifier.</param>
        /// <param name="renewalControlLogId">The renewal control log identifier.</param>
        private void AuthorisePostRenewal(Header header, long batchControlID, long renewalControlLogId)
        {
            // Authorises a renewed policy by amending it to the product's authorised renewal
            // status and then closing its authorisation workflow.
            _Logger.Info(string.Format("AuthorisePostRenewal({0}, {1}, {2})", header.HeaderID, batchControlID, renewalControlLogId));
            string headerReference = header.HeaderReference;
            IUWBusinessTransaction transaction = null;
            Header amendTransaction = null;
            ProductHeaderStatus defaultAuthorisedRenewalStatus = null;
            
            try
            {
                // Create amend transaction
                transaction = UWBusinessTransactionFactory.AmendPolicy(headerReference, true);
                // From here on, changes go to the header of the amendment transaction, not to the
                // header that was passed in.
                amendTransaction = transaction.UWContext.HeaderComponent;
                
                // Load product
                ProductVersion product = amendTransaction.GetProduct();
                
                // Find the default authorised renewal status configured for the product
                defaultAuthorisedRenewalStatus = product.ProductHeaderStatuses.Where(a => a.IsAuthorisedRenewalStatus.Equals(true)).FirstOrDefault();
                
                // Update the header with the authorised renewal status identified
                if (defaultAuthorisedRenewalStatus != null)
                {
                    // The first product header status flagged IsAuthorisedRenewalStatus is used.
                    // If several are flagged, the first in the collection wins, and the automatic
                    // renewal stage is set to Processed along with it.
                    amendTransaction.HeaderStatusCode = defaultAuthorisedRenewalStatus.HeaderStatusCode;
                    amendTransaction.AutomaticRenewalStage = (short)AutomaticRenewalStage.Processed;
                }
                else
                {
                    // A product with no authorised renewal status raises a validation
                    // ProcessException naming the product description. The outer catch then
                    // cancels the amendment and records the error.
                    ProcessResultsCollection _renewalProcessResultsCollection = new ProcessResultsCollection();
                    string _Product = SystemValueSetCache.GetCodeDescription(product.ProductCode, SystemValueSetCodeEnum.ProductCode, true);
                    ProcessResult result = new ProcessResult(header, null, ErrorSeverity.Validation, "DefaultStatusNotConfigured", "Authorise renewal status", _Product);
                    _renewalProcessResultsCollection.Add(result.Key, ProcessInvocationPoint.Invocation, result);
                    throw new ProcessException(_renewalProcessResultsCollection);
                }
                
                // Complete amend renewal transaction
                try
                {
                    // The completion has its own try because its failure needs extra handling
                    // before the outer handlers run.
                    transaction.Complete();
                }
                catch (Exception e)
                {
                    // On a failed completion the amendment is cancelled and the amended header is
                    // marked by UpdateHeaderForAuthorisePostRenewalInError. The exception is then
                    // rethrown, so the matching outer catch still records or logs it.
                    if (transaction != null)
                    {
                        transaction.Cancel();
                    }

                    AutoRenewalHelper.UpdateHeaderForAuthorisePostRenewalInError(amendTransaction.HeaderID);

                    // Throw Exception                
                    throw e;
                }

                // Record process exception
                AutoRenewalHelper.RecordProcessExceptions(amendTransaction.HeaderReference, (UnderwritingStage)amendTransaction.UnderwritingStage, transaction.Results, batchControlID, renewalControlLogId, "AuthorisedByRenewal");
                // The workflow is closed only after the amendment has been completed and its
                // results recorded; an error while closing it is logged by
                // CloseRenewalAuthorisationProcess itself.
                CloseRenewalAuthorisationProcess(amendTransaction, batchControlID, renewalControlLogId);
            }
            catch (ProcessException pex)
            {
                if (transaction != null)
                {
                    transaction.Cancel();
                }
    
                // Validation errors are recorded against the original header under the
                // "ProcessedForPostRenewal" tag, not the "AuthorisedByRenewal" tag used on
                // success.
                AutoRenewalHelper.RecordProcessExceptions(headerReference, (UnderwritingStage)header.UnderwritingStage, pex.Errors, batchControlID, renewalControlLogId, "ProcessedForPostRenewal");
            }
            catch (Exception ex)
            {
                if (transaction != null)
                {
                    transaction.Cancel();
                }
                
                // Any other failure is logged and written to the renewal error log; nothing is
                // rethrown to ProcessPostRenewal.
                _Logger.Error(ex);
                AutoRenewalHelper.LogError(ex, headerReference, batchControlID, renewalControlLogId);
            }
        }

        /// <summary>
        /// Initiates Post Renewal by performing Header transition to Delete (D) for this header and Header transition to Lapse for original renewed Header
        /// by default on the destination renewed header.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="batchControlID">The batch control identifier.</param>
        /// <param name="renewalControlLogId">The renewal control log identifier.</param>
        private void DeleteAndLapse(Header header, long batchControlID, long renewalControlLogId)
        {
            // Deletes this header and lapses the header it was renewed into, as a single database
            // transaction.
            _Logger.Info(string.Format("DeleteAndLapse({0}, {1}, {2})", header, batchControlID, renewalControlLogId));
            string headerReference = header.HeaderReference;
            Header renewedHeader = null;
            Header deletedHeader = null;
            IUWBusinessTransaction transaction = null;
            // The scope is kept in a variable declared before the try so that the catches can
            // dispose it when the work fails partway.
            TransactionScope tran = null;

            try
            {
                // Create header delete transaction
                TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions() { IsolationLevel = IsolationLevel.ReadUncommitted });
                tran = transactionScope;

                // The delete, the renewal-link lookup and the lapse all run in one ambient scope
                // at ReadUncommitted. The lapse's own SqlConnection enlists in it by default, and
                // the scope commits only if transactionScope.Complete is reached; leaving it any
                // other way rolls everything back.
                using (transactionScope)
                {
                    transaction = UWBusinessTransactionFactory.DeletePolicy(headerReference, false);
                    // The as cast gives null if the delete transaction's component is not a
                    // Header.
                    deletedHeader = transaction.Component as Header;

                    // Find the forward header link for the header id to identify renewed header
                    renewedHeader = UWBusinessLogicHelper.GetRenewedHeader(deletedHeader);

                    // A header with no renewal link cannot be lapsed. A "LinkTypeRenewalNotFound"
                    // validation result is added and thrown, so nothing is deleted.
                    if (renewedHeader == null)
                    {
                        ProcessResult searchResult = new ProcessResult(
                            header,
                            null,
                            Xiap.Framework.ProcessHandling.ErrorSeverity.Validation,
                            "LinkTypeRenewalNotFound",
                            header.HeaderReference);
                        transaction.Results.Add(searchResult.Key, ProcessInvocationPoint.Invocation, searchResult);
                        throw new ProcessException(transaction.Results);
                    }

                    // Complete delete transaction
                    transaction.Complete();

                    // Lapse amended header
                    this.LapsePostRenewal(renewedHeader, batchControlID, renewalControlLogId);

                    // Complete transaction
                    transactionScope.Complete();
                }

                // Record process exception
                AutoRenewalHelper.RecordProcessExceptions(renewedHeader.HeaderReference, (UnderwritingStage)header.UnderwritingStage, transaction.Results, batchControlID, renewalControlLogId, "ProcessedForPostRenewal");
                // Runs after the scope has committed. The results are recorded against the renewed
                // header's reference but with the source header's stage, and then any
                // authorisation workflow events for the deleted header are actioned.
                CloseRenewalAuthorisationProcess(deletedHeader, batchControlID, renewalControlLogId);
            }
            catch (ProcessException pex)
            {
                // Disposing a scope that was never completed rolls back the delete and the lapse.
                // The business transaction is then cancelled as well.
                if (tran != null)
                {
                    tran.Dispose();
                }

                if (transaction != null)
                {
                    transaction.Cancel();
                }

                _Logger.Error(pex);
                // Validation failures, including a lapse refused by LapsePostRenewal, are recorded
                // against the source header with the "ProcessedForPostRenewal" tag.
                AutoRenewalHelper.RecordProcessExceptions(header.HeaderReference, (UnderwritingStage)header.UnderwritingStage, pex.Errors, batchControlID, renewalControlLogId, "ProcessedForPostRenewal");
            }
            catch (Exception ex)
            {
                if (tran != null)
                {
                    tran.Dispose();
                }

                if (transaction != null)
                {
                    transaction.Cancel();
                }

                // Any other failure is logged and not rethrown, so ProcessPostRenewal still
                // returns Closed.
                _Logger.Error(ex);
                AutoRenewalHelper.LogError(ex, headerReference, batchControlID, renewalControlLogId);
            }
        }

        /// <summary>
        /// Lapses Post Renewal.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="batchControlID">The batch control identifier.</param>
        /// <param name="renewalControlLogId">The renewal control log identifier.</param>
        private void LapsePostRenewal(Header header, long batchControlID, long renewalControlLogId)
        {
            // Sets a header to the product's default lapsed status, but only when the product
            // allows the change from the header's current status; every problem is raised as an
            // exception for the caller.
            _Logger.Info(string.Format("LapsePostRenewal({0}, {1}, {2})", header.HeaderID, batchControlID, renewalControlLogId));
            
            #region Variable declaration
            ProductVersion product = null;
            ProductHeaderStatus defaultLapseStatus = null;
            ProcessResultsCollection lapseProcessResults = new ProcessResultsCollection();
            int transitionValue = 0;
            #endregion

            try
            {
                // The product is loaded through a new entities context by header ID. First throws
                // if no header with that ID exists.
                using (UnderwritingEntities entities = UnderwritingEntitiesFactory.GetUnderwritingEntities())
                {
                    // Load product
                    product = entities.Header.Where(hdr => hdr.HeaderID.Equals(header.HeaderID)).First().GetProduct();
                }

                // Find the default lapse status configured for the product
                defaultLapseStatus = product.ProductHeaderStatuses.Where(a => a.IsDefaultLapsedStatus.Equals(true)).FirstOrDefault();

                // Update the header with the default lapse status
                if (defaultLapseStatus != null)
                {
                    _Logger.Info(string.Format("LapsePostRenewal() : DefauatltLapsestatus.HeaderStatusCode = {0}", defaultLapseStatus.HeaderStatusCode));
                    // Counts the product's transitions from the header's current status to the
                    // default lapse status, trimming both sides, so "LIV " matches "LIV". A count
                    // of zero means the change is not allowed.
                    transitionValue = product.ProductHeaderStatusTransitions.Where(a => a.HeaderStatusFromCode.Trim() == header.HeaderStatusCode.Trim() && a.HeaderStatusToCode.Trim() == defaultLapseStatus.HeaderStatusCode.Trim()).Count();
                }
                else
                {
                   // A product with no default lapse status raises a validation ProcessException
                   // naming the product description.
                   string _Product =  SystemValueSetCache.GetCodeDescription(product.ProductCode, SystemValueSetCodeEnum.ProductCode, true);
                    ProcessResult result = new ProcessResult(header, null, ErrorSeverity.Validation, "DefaultStatusNotConfigured", "Default lapse status", _Product);
                    lapseProcessResults.Add(result.Key, ProcessInvocationPoint.Invocation, result);
                    throw new ProcessException(lapseProcessResults);
                }

                _Logger.Info(string.Format("LapsePostRenewal() : TransitionValue = {0}, HeaderID = {1}", transitionValue, header.HeaderID));
                // With at least one allowed transition the header is updated. With none, the else
                // branch raises InValidHeaderStatusTransition.
                if (transitionValue > 0)
                {
                    // Update the header with the default lapse status
                    if (!string.IsNullOrEmpty(defaultLapseStatus.HeaderStatusCode))
                    {
                        // Writes the lapsed renewal status and the lapse status code straight to
                        // the header row with a parameterised statement in its own SqlTransaction,
                        // without a business transaction. An empty status code skips the update,
                        // and the method then returns without any error.
                        using (SqlConnection conn = new SqlConnection(DefaultConnectionString))
                        {
                            conn.Open();
                            string cmd = "UPDATE Uw.Header SET RenewalStatus = @RenewalStatus,  HeaderStatusCode = @HeaderStatusCode WHERE HeaderID = @HeaderID";
                            SqlTransaction sqlTransaction = conn.BeginTransaction();
                            List<SqlParameter> parameters = new List<SqlParameter>();
                            parameters.Add(SqlUtils.CreateSqlParameter("RenewalStatus", System.Data.SqlDbType.SmallInt, (short)AutomaticRenewalStatus.Lapsed));
                            parameters.Add(SqlUtils.CreateSqlParameter("HeaderStatusCode", System.Data.SqlDbType.NVarChar, defaultLapseStatus.HeaderStatusCode));
                            parameters.Add(SqlUtils.CreateSqlParameter("HeaderID", System.Data.SqlDbType.BigInt, header.HeaderID));
                            SqlUtils.ExecuteNonQuery(conn, cmd, parameters, sqlTransaction);
                            sqlTransaction.Commit();
                            sqlTransaction = null;
                            conn.Close();
                        }
                    }
                }
                else
                {
                    // The current status, target status and product codes are turned into their
                    // descriptions for the error text that is raised.
                    string _FromHeaderStatus = SystemValueSetCache.GetCodeDescription(header.HeaderStatusCode, SystemValueSetCodeEnum.HeaderStatusCode, true);
                    string _ToHeaderStatus = SystemValueSetCache.GetCodeDescription(defaultLapseStatus.HeaderStatusCode, SystemValueSetCodeEnum.HeaderStatusCode, true);
                    string _Product = SystemValueSetCache.GetCodeDescription(product.ProductCode, SystemValueSetCodeEnum.ProductCode, true);
                    
                    _Logger.Info(string.Format("LapsePostRenewal() : FromStatusCodeDesc = {0}, ToStatusCodeDesc = {1}, ProductDesc = {2}", _FromHeaderStatus, _ToHeaderStatus, _Product));
                    ProcessResult result = new ProcessResult(header, null, ErrorSeverity.Validation, "InValidHeaderStatusTransition", _FromHeaderStatus, _ToHeaderStatus, _Product);
                    lapseProcessResults.Add(result.Key, ProcessInvocationPoint.Invocation, result);
                    throw new ProcessException(lapseProcessResults);
                }
            }
            catch (Exception ex)
            {
                // Every exception is rethrown, so DeleteAndLapse and PerformLapsePostRenewal
                // decide how it is recorded.
                throw ex;
            }
        }
        
        /// <summary>
        /// Perform DoNotRenew.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="batchControlID">The batch control identifier.</param>
        /// <param name="renewalControlLogId">The renewal control log identifier.</param>
        private void DoNotRenew(Header header, long batchControlID, long renewalControlLogId)
        {
            // Handles headers whose process type is DoNotRenew without creating any renewal
            // transaction.
            _Logger.Info(string.Format("DoNotRenew({0}, {1}, {2}", header, batchControlID, renewalControlLogId));
            try
            {
                // Only the header's renewal status changes, set to Closed through
                // AutoRenewalHeaderUpdate.
                AutoRenewalHeaderUpdate.UpdateRenewalStatus(header.HeaderID, (short)AutomaticRenewalStatus.Closed);

                // An empty results collection with an empty tag is recorded for the header, so the
                // outcome is stored without any process errors.
                AutoRenewalHelper.RecordProcessExceptions(header.HeaderReference, (UnderwritingStage)header.UnderwritingStage, new ProcessResultsCollection(), batchControlID, renewalControlLogId, string.Empty);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                AutoRenewalHelper.LogError(ex, header.HeaderReference, batchControlID, renewalControlLogId);
            }
        }

        /// <summary>
        /// Perform Lapse post renewal when workflow has processed records
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="batchControlID">The batch control identifier.</param>
        /// <param name="renewalControlLogId">The renewal control log identifier.</param>
        private void PerformLapsePostRenewal(Header header, long batchControlID, long renewalControlLogId)
        {
            // Wraps LapsePostRenewal so that its exceptions are recorded here and not passed to
            // ProcessPostRenewal.
            try
            {
                // Lapse
                this.LapsePostRenewal(header, batchControlID, renewalControlLogId);
                // On success an empty results collection is recorded under
                // "ProcessedForPostRenewal", the same tag that validation errors use below.
                ProcessResultsCollection _processResults = new ProcessResultsCollection();

                // Record process exception
                AutoRenewalHelper.RecordProcessExceptions(header.HeaderReference, (UnderwritingStage)header.UnderwritingStage, _processResults, batchControlID, renewalControlLogId, "ProcessedForPostRenewal");
            }
            catch (ProcessException pex)
            {
                _Logger.Error(pex);
                AutoRenewalHelper.RecordProcessExceptions(header.HeaderReference, (UnderwritingStage)header.UnderwritingStage, pex.Errors, batchControlID, renewalControlLogId, "ProcessedForPostRenewal");
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                AutoRenewalHelper.LogError(ex, header.HeaderReference, batchControlID, renewalControlLogId);
            }
        }

        /// <summary>
        /// Authorise post renewal endorsement
        /// </summary>
        /// <param name="renewalControlLogId">The renewal control log identifier.</param>
        /// <returns>AutomaticRenewalStatus</returns>
        public AutomaticRenewalStatus ProcessPostRenewal(long renewalControlLogId)
        {
            // Runs once per renewal control log for the post-renewal workflow. Like
            // ProcessPreRenewal, it returns Closed on every path, including errors.
            _Logger.Info(string.Format("ProcessPostRenewal({0})", renewalControlLogId));
            long batchControlID = 0;
            string headerReference = string.Empty;
            try
            {
                // The Completed starting value is never returned, because every branch of the
                // switch below sets Closed.
                AutomaticRenewalStatus automaticRenewalStatus = AutomaticRenewalStatus.Completed;
                RenewalControlLog renewalControlLog = AutoRenewalHelper.LoadAndValidateRenewalControlLog(renewalControlLogId);
                batchControlID = renewalControlLog.BatchControlLog.BatchControlLogID;
                Header header = AutoRenewalHelper.LoadHeader((long)renewalControlLog.SourceHeaderID);
                headerReference = header.HeaderReference;
                PostRenewalProcessType? processType = PostRenewalProcessType.DoNotProcess;

                // Pre Policy Check call to apply Post Renewal filter
                processType = ObjectFactory.Resolve<IPostRenewalFilter>().PostRenewalFilter(header);
                _Logger.Info(string.Format("ProcessPostRenewal: Post Renewal Process Type is {0} from renewal filter", Enum.GetName(typeof(PostRenewalProcessType), processType)));

                // A null result from the filter matches no case and falls to the default branch.
                switch (processType)
                {
                    // Post Renewal Authorisation Required
                    case PostRenewalProcessType.AuthorisePostRenewal:
                        this.AuthorisePostRenewal(header, batchControlID, renewalControlLogId);
                        automaticRenewalStatus = AutomaticRenewalStatus.Closed;
                        break;
                    
                    // Custom process required
                    case PostRenewalProcessType.BespokePostRenewalProcess:
                        this.CustomProcess(header, batchControlID, renewalControlLogId);
                        automaticRenewalStatus = AutomaticRenewalStatus.Closed;
                        break;
                    
                    // Lapse post renewal
                    case PostRenewalProcessType.PostRenewalLapse:
                        // Find the renewed/destination header on Forward Header Link with link type as Renewal
                        Header renewedHeader = null;
                        using (UnderwritingEntities entities = UnderwritingEntitiesFactory.GetUnderwritingEntities())
                        {
                            // Finds a link of type Renewal in this header's HeaderToHeaderLinkTos
                            // and takes the HeaderFrom side of it as the header to lapse.
                            HeaderToHeaderLink headerLink = entities.Header.Where(h => h.HeaderID == header.HeaderID).FirstOrDefault().HeaderToHeaderLinkTos.Where(c => c.HeaderLinkType.Equals((short)LinkTypeValues.Renewal)).FirstOrDefault();

                            if (headerLink != null)
                            {
                                renewedHeader = headerLink.HeaderFrom;
                            }
                            else
                            {
                                // Header not renewed identified
                                renewedHeader = header;
                            }
                        }
                        
                        // The lapse runs after the entities context has been disposed, using the
                        // header entity chosen inside it.
                        this.PerformLapsePostRenewal(renewedHeader, batchControlID, renewalControlLogId);
                        automaticRenewalStatus = AutomaticRenewalStatus.Closed;
                        break;
                    
                    // Delete And Lapse Post Renewal
                    case PostRenewalProcessType.PostRenewalDeleteAndLapse:
                        // DeleteAndLapse works on the source header and finds the renewed header
                        // itself, inside its own transaction scope.
                        this.DeleteAndLapse(header, batchControlID, renewalControlLogId);
                        automaticRenewalStatus = AutomaticRenewalStatus.Closed;
                        break;
                    
                    // Do not process
                    case PostRenewalProcessType.DoNotProcess:
                        // Only this branch and the catch set the completion status directly; the
                        // other branches leave it to their handlers.
                        BatchControl.UpdateRenewalCompletionStatus(renewalControlLogId, CompletionStatus.Processed);
                        automaticRenewalStatus = AutomaticRenewalStatus.Closed;
                        break;

                    // Any other value, including null, closes the log without setting a completion
                    // status.
                    default:
                        automaticRenewalStatus = AutomaticRenewalStatus.Closed;
                        break;
            }

                return automaticRenewalStatus;
            }
            catch (Exception ex)
            {
                // Mirrors ProcessPreRenewal: the error is logged, the log is marked Error, and
                // Closed is still returned.
                _Logger.Error(ex);
                AutoRenewalHelper.LogError(ex, headerReference, batchControlID, renewalControlLogId);
                BatchControl.UpdateRenewalCompletionStatus(renewalControlLogId, CompletionStatus.Error);
                return AutomaticRenewalStatus.Closed;
            }
        }

        /// <summary>
        /// Perform Custom Process.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="batchControlID">The batch control identifier.</param>
        /// <param name="renewalControlLogId">The renewal control log identifier.</param>
        private void CustomProcess(Header header, long batchControlID, long renewalControlLogId)
        {
            // Handles BespokePostRenewalProcess by opening an amendment on the header and
            // completing it at once.
            _Logger.Info(string.Format("CustomProcess({0}, {1}, {2})", header.HeaderID, batchControlID, renewalControlLogId));
            string headerReference = header.HeaderReference;
            IUWBusinessTransaction transaction = null;

            try
            {
                // amend renewed transaction
                transaction = UWBusinessTransactionFactory.AmendPolicy(headerReference, true);
                // No header field is changed here, so the result is only what completing the
                // amendment itself does; a failure cancels it and writes an error without
                // rethrowing.
                transaction.Complete();
            }
            catch (Exception ex)
            {
                if (transaction != null)
                {
                    transaction.Cancel();
                }

                _Logger.Error(ex);
                AutoRenewalHelper.LogError(ex, headerReference, batchControlID, renewalControlLogId);
            }
        }
    }
}
