/*
 * Uploads claim and underwriting documents, and returns stored documents as streams. The public
 * upload methods find the target claim or policy and pass the bytes to UploadDocument or
 * UploadPolicyDocument. Each of these opens a business transaction for a new document, strips
 * characters from the file name, can tag the document with a writeback document ID appended to its
 * name, and records a control log entry with the size in kilobytes. It then hands the bytes to the
 * external document handler and completes the transaction. The writeback methods first look up a
 * writeback document record that must already exist, and they upload only when no control log
 * exists for it yet. Every failure cancels any open transaction and goes through HandleException,
 * which logs it and rethrows it as a FaultException.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Text.RegularExpressions;
using Xiap.Claims.BusinessComponent;
using Xiap.Claims.BusinessTransaction;
using Xiap.Claims.BusinessLogic.WriteBack;
using Xiap.Claims.Data;
using Xiap.Framework;
using Xiap.Framework.BusinessTransaction;
using Xiap.Framework.Common;
using Xiap.Framework.Logging;
using Xiap.Framework.Validation;
using Xiap.Metadata.Data;
using Xiap.Metadata.Data.Enums;
using Xiap.UW.BusinessComponent;
using Xiap.UW.BusinessTransaction;

namespace TeldeLix.Document
{
    /// <summary>
    /// Holds no instance state; the only field is the static logger that all instances share.
    /// </summary>
    public class DocumentService : IDocumentService
    {
        /// <summary>
        /// The logger is keyed to the declaring type, so every entry is filed under this service.
        /// </summary>
        private static readonly ILogger _Logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region IDocumentService Members
        /// <summary>
        /// Upload the supplied UW document
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="documentName">The document file name.</param>
        /// <param name="productDocumentReference">The product document.</param>
        /// <param name="reference">The product reference.</param>
        public void UploadUWDocument(byte[] document, string documentName, string productDocumentReference, string reference)
        {
            // Passes no writeback ID, so the stored name is not suffixed and no
            // WriteBackDocumentID is set.
            UploadPolicyDocument(document, documentName, productDocumentReference, reference);
        }

        /// <summary>
        /// Uploads the claim document.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="documentName">Name of the document.</param>
        /// <param name="productDocumentReference">The product document reference.</param>
        /// <param name="claimReference">The claim reference.</param>
        public void UploadClaimDocument(byte[] document, string documentName, string productDocumentReference, string claimReference)
        {
            // Same as the underwriting upload but through the claim path: no writeback ID, so the
            // name keeps only the character stripping.
            UploadDocument(document, documentName, productDocumentReference, claimReference);
        }

        /// <summary>
        /// Gets the document.
        /// </summary>
        /// <param name="docURL">The doc URL.</param>
        /// <returns></returns>
        public Stream GetDocument(string docURL)
        {
            // Rejects a null or empty URL before any handler is resolved.
            ArgumentCheck.ArgumentNullOrEmptyCheck(docURL, "DocURL");
            // The handler is resolved from ObjectFactory on each call instead of being cached.
            IDocumentManagementHandler documentManagementHandler = ObjectFactory.Resolve<IDocumentManagementHandler>();
            // The stream comes back as the handler returns it; unlike the upload methods,
            // exceptions here are not turned into faults.
            return documentManagementHandler.GetDocument(docURL);
        } 
        #endregion

        #region Private Methods
        /// <summary>
        /// Uploads the claim document.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="documentName">Name of the document.</param>
        /// <param name="productDocumentReference">The product document reference.</param>
        /// <param name="claimReference">The claim reference.</param>
        /// <param name="writebackDocumentId">The writeback document Id.</param>
        private void UploadDocument(byte[] document, string documentName, string productDocumentReference, string claimReference, long? writebackDocumentId = null)
        {
            // Declared outside the try so the catch block can cancel a transaction that was
            // already created.
            IBusinessTransaction transaction = null;
            IDocument claimDocument = null;
            try
            {
                // Creates a document transaction against the claim reference; if this throws,
                // transaction stays null and nothing is cancelled.
                transaction = ClaimsBusinessTransactionFactory.CreateDocument(claimReference, false,
                    productDocumentReference);

                // A component that is not a ClaimDocument throws InvalidCastException, which the
                // catch turns into a cancel and a fault.
                claimDocument = (ClaimDocument)transaction.Component;

                // Stays null for an empty document, so the control log gets no size instead of
                // zero.
                long? documentSize = null;

                // Removes each character in the class, including tab, braces and tilde; for
                // example "a/b:c.pdf" becomes "abc.pdf". A null name throws here and ends as a
                // fault.
                string documentNameAfterRegEx = Regex.Replace(documentName, "[?:*\"<>|#%&:<>?{|}/*\\t~]",
                    string.Empty);

                // A single pass that removes ".." pairs; "x..y.pdf" becomes "xy.pdf", and "...pdf"
                // becomes ".pdf".
                documentNameAfterRegEx = documentNameAfterRegEx.Replace("..", string.Empty);

                // A null document array throws here; the exception is caught and reported as a
                // fault.
                if (document.Length != 0)
                {
                    // Size in kilobytes rounded up: 1500 bytes gives 1.46, stored as 2; exactly
                    // 1024 bytes gives 1.
                    documentSize = (long)Math.Ceiling(document.Length / 1024f);
                }

                // Only a positive ID tags the document; null, zero or a negative ID leaves both
                // the record and the name as they are.
                if (writebackDocumentId != null && writebackDocumentId > 0)
                {
                    ((IDocumentData)claimDocument).WriteBackDocumentID = writebackDocumentId;
                    // Appends the ID before the extension, for example "claim.pdf" with ID 42
                    // becomes "claim_42.pdf".
                    documentNameAfterRegEx = FormatDocumentName(documentNameAfterRegEx, (long)writebackDocumentId);
                    // Compares against the name as received, so the log also fires when only the
                    // stripping changed it.
                    if (documentNameAfterRegEx != documentName)
                    {
                        _Logger.Info(string.Format("Previous Document name - {0} changed to - {1}", documentName, documentNameAfterRegEx));
                    }
                }

                ((ClaimDocument)claimDocument).AddNewDocumentControlLog(documentName,
                    StaticValues.DocumentStatus.NotFound, documentSize);

                // The control log above keeps the name as received, with status NotFound, while
                // the handler receives the stripped and suffixed name.
                Xiap.Framework.DPService.DocumentHandler.ProcessExternalDocument(document, claimDocument,
                    documentNameAfterRegEx, claimReference);

                // Commits only after the handler returns; any earlier exception skips this and
                // cancels instead.
                transaction.Complete();
            }
            catch (Exception ex)
            {
                // Null when CreateDocument itself failed, so there is nothing to cancel.
                if (transaction != null)
                {
                    transaction.Cancel();
                }

                // HandleException always throws, so this method never returns normally after a
                // failure.
                HandleException(ex);
            }
        }

        /// <summary>
        /// Handles the exception.
        /// </summary>
        /// <param name="ex">The ex.</param>
        private void HandleException(Exception ex)
        {
            // Logs the outer exception and then its inner exception, only when error logging is
            // enabled.
            if (_Logger.IsErrorEnabled)
            {
                _Logger.Error(ex);
                _Logger.Error(ex.InnerException);
            }

            // A security exception wrapped inside becomes a fault that carries only the inner
            // message and no fault code.
            if (ex.InnerException is System.Security.SecurityException)
            {
                throw new FaultException(ex.InnerException.Message);
            }

            // Any other failure becomes a fault with code "Sender" and the outer exception's
            // message as its reason.
            throw new FaultException(new FaultReason(ex.Message), new FaultCode("Sender"));
        }
        #endregion

        #region Methods Added for ECF
        /// <summary>
        /// Uploads the claim document by insurance market claim reference.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="writebackDocumentData">The writeback document data.</param>
        /// <param name="productDocumentReference">Product document reference.</param>
        /// <param name="ucr">Unique claim reference.</param>
        public void UploadClaimDocumentByInsuranceMarketClaimReference(byte[] document, Xiap.Claims.Data.WriteBackDocumentData writebackDocumentData, string productDocumentReference,
            string ucr)
        {
            // Stays null unless the UCR resolves to a claim header.
            string claimReference = null;
            IClaimsQuery claimsQuery = ObjectFactory.Resolve<IClaimsQuery>();
            // Finds the claim by its unique claim reference. An unknown UCR faults before the try,
            // so the catch below neither logs it nor wraps it.
            ClaimHeader claimHeader = claimsQuery.GetClaimHeaderByUCR(ucr);
            if (claimHeader != null)
            {
                claimReference = claimHeader.ClaimReference;
            }
            else
            {
                throw new FaultException(new FaultReason(
                string.Format("ClaimReference not found for UCR:{0}", ucr)), new FaultCode("Sender"));
            }

            try
            {
                WriteBackDocument writeBackDocument = null;
                // Only the first writeback claim header is searched. With none, the method ends
                // silently: nothing is uploaded, logged or thrown.
                WriteBackClaimHeader writebackClaimHeader = ((claimHeader.WriteBackClaimHeaders == null) ? null : claimHeader.WriteBackClaimHeaders.FirstOrDefault());

                if (writebackClaimHeader != null)
                {
                    if (writebackClaimHeader.WriteBackDocuments != null)
                    {
                        // An ECF document ID takes precedence; the document reference is used only
                        // when the ECF ID is empty. If both are empty, no record is found and the
                        // error below is logged.
                        if (!string.IsNullOrEmpty(writebackDocumentData.ECFDocumentID))
                        {
                            writeBackDocument = writebackClaimHeader.WriteBackDocuments.FirstOrDefault(x => x.ECFDocumentID == writebackDocumentData.ECFDocumentID);
                        }
                        else if (!string.IsNullOrEmpty(writebackDocumentData.DocumentReference))
                        {
                            writeBackDocument = writebackClaimHeader.WriteBackDocuments.FirstOrDefault(x => x.DocumentReference == writebackDocumentData.DocumentReference);
                        }

                        if (writeBackDocument != null)
                        {
                            // Copies the stored record's ID into the incoming data.
                            writebackDocumentData.WriteBackDocumentID = writeBackDocument.WriteBackDocumentID;

                            // Access parties are added only when the request brings some and the
                            // stored record has none; existing parties are never replaced, and the
                            // skip is only logged.
                            if (writebackDocumentData.WriteBackDocumentAccessParties != null && writebackDocumentData.WriteBackDocumentAccessParties.Count > 0)
                            {
                                if (writeBackDocument.WriteBackDocumentAccessParties != null && writeBackDocument.WriteBackDocumentAccessParties.Count() > 0)
                                {
                                    if (_Logger.IsErrorEnabled)
                                    {
                                        _Logger.Error(string.Format("WriteBackDocumentAccessParties are not updated as it is already present under WritebackDocument where WritebackDocumentID is {0}",
                                            writeBackDocument.WriteBackDocumentID));
                                    }
                                }
                                else
                                {
                                    // Runs in its own transaction and commits before the upload,
                                    // so a later upload failure does not undo the added parties.
                                    UpdateWritebackDocument(writeBackDocument, writebackDocumentData);
                                }
                            }

                            // An existing control log for this writeback document means it was
                            // uploaded already, so a repeated call skips the upload.
                            if (claimsQuery.LoadDocumentControlLogForWritebackDocument(claimHeader.ClaimHeaderID, writeBackDocument.WriteBackDocumentID) == null)
                            {
                                LogDebugMessage(@"UploadClaimDocumentByInsuranceMarketClaimReference() = UploadDocument -> Started - WriteBackDocumentID = {0}, ECFDocumentID = {1}, DocumentReference = {2}",
                                    writeBackDocument.WriteBackDocumentID, writeBackDocument.ECFDocumentID, writeBackDocument.DocumentReference);

                                // Uses the name from the request data, while the underwriting path
                                // uses the name stored on the record.
                                UploadDocument(document, writebackDocumentData.DocumentName, productDocumentReference, claimReference, writeBackDocument.WriteBackDocumentID);

                                LogDebugMessage(@"UploadClaimDocumentByInsuranceMarketClaimReference() = UploadDocument -> Completed WriteBackDocumentID = {0}, ECFDocumentID = {1}, DocumentReference = {2}",
                                    writeBackDocument.WriteBackDocumentID, writeBackDocument.ECFDocumentID, writeBackDocument.DocumentReference);
                            }
                            else
                            {
                                if (_Logger.IsErrorEnabled)
                                {
                                    _Logger.Error(string.Format("DocumentName:{0} already exists over Claim:{1}. So, UploadDocument is not called",
                                        writebackDocumentData.DocumentName, claimReference));
                                }
                            }
                        }
                        else
                        {
                            // A missing writeback record is only logged here; no fault reaches the
                            // caller, unlike the underwriting path.
                            if (_Logger.IsErrorEnabled)
                            {
                                _Logger.Error(string.Format("Writeback document could not be found for ECFId:{0} and document name:{1}",
                                    writebackDocumentData.ECFDocumentID, writebackDocumentData.DocumentName));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (_Logger.IsErrorEnabled)
                {
                    _Logger.Error(string.Format("UploadClaimDocumentByInsuranceMarketClaimReference failed for  UCR = {0}, ECFDocumentID = {1}, DocumentReference = {2}", ucr, writebackDocumentData.ECFDocumentID, writebackDocumentData.DocumentReference));
                }
                // Faults thrown by the inner calls are caught here as well and wrapped again, with
                // their message kept as the new reason.
                HandleException(ex);
            }
        }


        /// <summary>
        /// Creates the writeback document record.
        /// </summary>
        /// <param name="writeBackDocumentData">The writeback WriteBackDocumentData.</param>
        /// <param name="ucr">The ucr.</param>
        /// <param name="transactionReference">The transaction reference.</param>
        public void CreateWritebackDocumentRecord(Xiap.Claims.Data.WriteBackDocumentData writeBackDocumentData, string ucr, string transactionReference)
        {
            // Both the data and its unique market reference must be present before the database
            // context is opened.
            ArgumentCheck.ArgumentNullCheck(writeBackDocumentData, "writebackDocumentData");
            ArgumentCheck.ArgumentNullOrEmptyCheck(writeBackDocumentData.UniqueMarketReference, "writeBackDocumentData.UniqueMarketReference");

            try
            {
                // The claims context is disposed once the record has been created, whether or not
                // creation succeeds.
                using (ClaimsEntities context = ClaimsEntitiesFactory.GetClaimsEntities())
                {
                    WriteBackPolicyDocumentCreationUtils writeBackPolicyDocumentCreationUtils = new WriteBackPolicyDocumentCreationUtils(context);
                    // Record creation is left to the utility working on this context; any failure
                    // is reported as a fault.
                    writeBackPolicyDocumentCreationUtils.CreateWriteBackDocument(writeBackDocumentData, ucr, transactionReference);
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }


        /// <summary>
        /// Updates the writeback document.
        /// </summary>
        /// <param name="writeBackDocument">The writeback document.</param>
        /// <param name="writeBackDocumentData">The document data.</param>
        private void UpdateWritebackDocument(WriteBackDocument writeBackDocument, Xiap.Claims.Data.WriteBackDocumentData writeBackDocumentData)
        {
            // Declared outside the try so a transaction that was already created can be cancelled
            // on failure.
            CreateWritebackDocumentAccessParties transaction = null;
            try
            {
                // Opens a transaction on the stored writeback document, found by its ID.
                transaction = (CreateWritebackDocumentAccessParties)ClaimsBusinessTransactionFactory.CreateWritebackDocumentAccessParties(writeBackDocument.WriteBackDocumentID);
                // The document held by the transaction is the one that receives the new parties.
                WriteBackDocument transactionWriteBackDocument = (WriteBackDocument)transaction.Component;

                // Adds a new access party for each incoming entry and copies the entry's data into
                // it; duplicates in the request are added as separate parties.
                foreach (WriteBackDocumentAccessPartyData accessParty in writeBackDocumentData.WriteBackDocumentAccessParties)
                {
                    ((WriteBackDocumentAccessParty)transactionWriteBackDocument.AddNewWriteBackDocumentAccessParty()).UpdateData(accessParty);
                }
                // All parties are committed together, or none of them are if any step throws.
                transaction.Complete();
            }
            catch (Exception ex)
            {
                if (transaction != null)
                {
                    transaction.Cancel();
                }
                HandleException(ex);
            }
        }

        /// <summary>
        /// Uploads the policy document by unique market reference.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="writebackDocumentData">The writeback document data.</param>
        /// <param name="productDocumentReference">The product document reference.</param>
        /// <param name="umr">The unique market reference.</param>
        public void UploadUwDocumentByUniqueMarketReference(byte[] document, Xiap.Claims.Data.WriteBackDocumentData writebackDocumentData, string productDocumentReference, string umr)
        {
            HeaderVersion headerVersion;
            // Finds the policy header version for the UMR. A policy that is not found faults
            // before the try and is not logged.
            bool found = ObjectFactory.Resolve<IUnderwritingQuery>().TryWriteBackFindPolicy(umr, out headerVersion);

            if (!found)
            {
                throw new FaultException(new FaultReason(
                    string.Format("%Policy% not found for UMR:{0}", umr)), new FaultCode("Sender"));
            }

            try
            {
                WriteBackDocument writeBackDocument = null;
                IClaimsQuery claimsQuery = ObjectFactory.Resolve<IClaimsQuery>();
                // The lookup filters by the data's own UniqueMarketReference, not by the umr
                // parameter. The ECF document ID takes precedence over the document reference here
                // too.
                if (!string.IsNullOrEmpty(writebackDocumentData.ECFDocumentID))
                {
                    writeBackDocument = claimsQuery.GetWriteBackPolicyDocuments(writebackDocumentData.UniqueMarketReference)
                    .FirstOrDefault(x => x.ECFDocumentID == writebackDocumentData.ECFDocumentID);
                }
                else if (!string.IsNullOrEmpty(writebackDocumentData.DocumentReference))
                {
                    writeBackDocument = claimsQuery.GetWriteBackPolicyDocuments(writebackDocumentData.UniqueMarketReference)
                    .FirstOrDefault(x => x.DocumentReference == writebackDocumentData.DocumentReference);
                }

                // With both identifiers empty, writeBackDocument stays null and the not-found
                // branch runs.
                if (writeBackDocument != null)
                {
                    // An existing control log for this writeback ID means the document was
                    // uploaded already, so the upload is skipped.
                    if (ObjectFactory.Resolve<IUnderwritingQuery>().GetDocumentControlLogByWritebackDocumentID(writeBackDocument.WriteBackDocumentID) == null)
                    {
                        LogDebugMessage(@"UploadUwDocumentByUniqueMarketReference() = UploadPolicyDocument -> Started - WriteBackDocumentID = {0}, ECFDocumentID = {1}, DocumentReference = {2}",
                                    writeBackDocument.WriteBackDocumentID, writeBackDocument.ECFDocumentID, writeBackDocument.DocumentReference);
                        // Uploads under the stored record's name, against the header reference of
                        // the policy version found above.
                        UploadPolicyDocument(document, writeBackDocument.DocumentName, productDocumentReference, headerVersion.HeaderReference, writeBackDocument.WriteBackDocumentID);
                        LogDebugMessage(@"UploadUwDocumentByUniqueMarketReference() = UploadPolicyDocument -> Completed - WriteBackDocumentID = {0}, ECFDocumentID = {1}, DocumentReference = {2}",
                                    writeBackDocument.WriteBackDocumentID, writeBackDocument.ECFDocumentID, writeBackDocument.DocumentReference);
                    }
                    else
                    {
                        if (_Logger.IsErrorEnabled)
                        {
                            _Logger.Error(string.Format("DocumentName:{0} already exists over UMR:{1}. So, UploadDocument is not called",
                                    writebackDocumentData.DocumentName, writebackDocumentData.UniqueMarketReference));
                        }
                    }
                }
                else
                {
                    // Unlike the claim path, a missing record is both logged and thrown; the catch
                    // below logs it again and wraps it.
                    if (_Logger.IsErrorEnabled)
                    {
                        _Logger.Error(string.Format("Writeback document could not be found for ECFId : {0}, DocumentReference : {1}, Document name : {2}",
                       writebackDocumentData.ECFDocumentID, writebackDocumentData.DocumentReference, writebackDocumentData.DocumentName));
                    }
                    throw new FaultException(new FaultReason(
                    string.Format("Writeback document could not be found for ECFId : {0}, DocumentReference : {1}, Document name : {2}",
                   writebackDocumentData.ECFDocumentID, writebackDocumentData.DocumentReference, writebackDocumentData.DocumentName)), new FaultCode("Sender"));
                }
            }
            catch (Exception ex)
            {
                // Logs the identifiers from the request before HandleException rethrows the
                // failure as a fault.
                if (_Logger.IsErrorEnabled)
                {
                    _Logger.Error(string.Format("UploadUwDocumentByUniqueMarketReference failed for  UMR = {0}, ECFDocumentID = {1}, DocumentReference = {2}", writebackDocumentData.UniqueMarketReference, writebackDocumentData.ECFDocumentID, writebackDocumentData.DocumentReference));
                }
                HandleException(ex);
            }
        }


        #endregion

        /// <summary>
        /// Upload policy document.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="documentName">Name of the document.</param>
        /// <param name="productDocumentReference">The product document reference.</param>
        /// <param name="reference">The product reference.</param>
        /// <param name="writebackDocumentId">The writeback document Id.</param>
        private void UploadPolicyDocument(byte[] document, string documentName, string productDocumentReference, string reference, long? writebackDocumentId = null)
        {
            // Declared outside the try so the catch block can cancel a transaction that was
            // already created.
            IBusinessTransaction transaction = null;
            IDocument policyDocument = null;
            try
            {
                // The name is stripped before the transaction is created, so a null name fails
                // while transaction is still null and nothing is cancelled.
                string documentNameAfterRegex = Regex.Replace(documentName,
                    "[?:*\"<>|#%&:<>?{|}/*\\t~]", string.Empty);

                // Removes ".." pairs in one pass, the same way the claim path does.
                documentNameAfterRegex = documentNameAfterRegex.Replace("..", string.Empty);

                // Creates the document transaction on the policy reference; the two trailing
                // arguments are passed as null.
                transaction = UWBusinessTransactionFactory.CreateDocument(reference,
                    false, productDocumentReference, null, null);

                // A component that is not a UwDocument throws InvalidCastException and ends in a
                // cancel and a fault.
                policyDocument = (UwDocument)transaction.Component;

                // Only a positive writeback ID tags the document and suffixes its name.
                if (writebackDocumentId != null && writebackDocumentId > 0)
                {
                    ((IDocumentData)policyDocument).WriteBackDocumentID = writebackDocumentId;
                    documentNameAfterRegex = FormatDocumentName(documentNameAfterRegex, (long)writebackDocumentId);
                    if (documentNameAfterRegex != documentName)
                    {
                        _Logger.Info(string.Format("Previous Document name - {0} changed to - {1}", documentName, documentNameAfterRegex));
                    }
                }

                // Left null for an empty document, so the control log records no size.
                long? documentSize = null;

                if (document.Length != 0)
                {
                    // Kilobytes rounded up, for example 2049 bytes gives 3.
                    documentSize = (long)Math.Ceiling(document.Length / 1024f);

                }

                ((UwDocument)policyDocument).AddNewDocumentControlLog(documentName,
                    StaticValues.DocumentStatus.NotFound, documentSize);

                // The handler receives the stripped name, while the control log above keeps the
                // name as received.
                Xiap.Framework.DPService.DocumentHandler.ProcessExternalDocument(document, policyDocument,
                    documentNameAfterRegex, reference);

                // Commits only when every earlier step has succeeded.
                transaction.Complete();
            }
            catch (Exception ex)
            {
                // Null when creating the transaction or stripping the name failed first.
                if (transaction != null)
                {
                    transaction.Cancel();
                }

                HandleException(ex);
            }
        }

        private string FormatDocumentName(string documentName, long writebackDocumentId)
        {
            // Splits at the last dot, so "report.final.pdf" keeps "pdf" as its type and
            // "report.final" as its base name.
            int index = documentName.LastIndexOf('.');
            string result = documentName;

            // A name with no dot is returned unchanged, without the ID appended.
            if (index != -1)
            {
                string fileName = documentName.Substring(0, index);
                string fileType = documentName.Substring(index + 1);
                // The suffixed name is capped at 128 characters.
                int maxFileNameLength = 128;
                // Measures the whole name plus the underscore plus the ID's digits against the
                // cap.
                if (documentName.Length + "_".Length + writebackDocumentId.ToString().Length > maxFileNameLength)
                {
                    // The 2 covers the underscore and the dot. Example: a 130-character base, type
                    // "pdf" and ID 12345 give 128-(5+2+3)=118, so the result is exactly 128
                    // characters long.
                    int remainingSize = maxFileNameLength - (writebackDocumentId.ToString().Length + 2 + fileType.Length);
                    // When the base already fits in the remaining space, it is left as it is.
                    if (fileName.Length >= remainingSize)
                    {
                        fileName = fileName.Substring(0, remainingSize);
                    }
                }

                // Rebuilds the name as base_ID.type; the ID is always inserted when a dot exists.
                result = string.Format("{0}_{1}.{2}", fileName, writebackDocumentId, fileType);
            }

            return result;
        }

        /// <summary>
        /// Logs the debug message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="parameters">The parameters.</param>
        private void LogDebugMessage(string message, params object[] parameters)
        {
            // The string is formatted only when debug logging is on, so no formatting work is done
            // otherwise.
            if (_Logger.IsDebugEnabled)
            {
                _Logger.Debug(string.Format(message, parameters));
            }
        }
    }
}
