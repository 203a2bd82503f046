// Stand-in for the platform's journal import: an upload (from a file, or JSON sent directly) is
// staged as a record of the store in a batch of its own; its messages are the batch's error log.
// Creating the journals marks the staged upload as journalised and completes the batch.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using Xiap.Framework;
using Xiap.Framework.Common;
using Xiap.Framework.Data;
using Xiap.Metadata.Data.Enums;
using Xiap.StandIn;

namespace Xiap.Accounts.BusinessLogic.JournalImport
{
    public class JournalBatchUpload
    {
        public long JournalBatchUploadID { get; set; }
        public long BatchControlLogID { get; set; }
        public string FileName { get; set; }
        public string FileFormat { get; set; }
        public string UploadDescription { get; set; }
        public string ProcessingDetailsCode { get; set; }
        public string Data { get; set; }
        public bool JournalsCreated { get; set; }
    }

    public interface IJournalBatchUploadProcess
    {
        List<MessageData> ProcessJournalUploadFile(string filename, string fileFormat, string uploadDescription);
        ScheduledTaskResult CreateJournals(long batchControlLogID, long journalBatchUploadID);
        List<MessageData> CreateJournals(string jsonData, string processingDetailsCode);
        void StopJournalUploadBatch(long batchControlLogID);
    }

    [StandInFor(typeof(IJournalBatchUploadProcess))]
    public class JournalBatchUploadProcess : IJournalBatchUploadProcess
    {
        /// <summary>Stages the file's content in a new batch; a missing file is an error of the batch.</summary>
        public List<MessageData> ProcessJournalUploadFile(string filename, string fileFormat, string uploadDescription)
        {
            long batchControlLogId = BatchControl.AddBatchEntryWithErrorLog((short)StaticValues.BatchType.JournalBatchUpload, uploadDescription);
            if (!File.Exists(filename))
            {
                BatchControl.AddErrorLogDetail(BatchControl.GetBatchErrorLogHeaderID(batchControlLogId), StaticValues.MessageLevel.Error, "File not found: " + filename, null);
            }
            else
            {
                Stage(new JournalBatchUpload { BatchControlLogID = batchControlLogId, FileName = filename, FileFormat = fileFormat, UploadDescription = uploadDescription, Data = File.ReadAllText(filename) });
            }

            return Messages(batchControlLogId);
        }

        public ScheduledTaskResult CreateJournals(long batchControlLogID, long journalBatchUploadID)
        {
            var upload = Store.Current.JournalBatchUploads.FirstOrDefault(u => u.JournalBatchUploadID == journalBatchUploadID && u.BatchControlLogID == batchControlLogID);
            if (upload == null)
            {
                throw new InvalidOperationException(string.Format("No journal batch upload {0} in batch {1}", journalBatchUploadID, batchControlLogID));
            }

            upload.JournalsCreated = true;
            BatchControl.UpdateBatchStatus(batchControlLogID, StaticValues.BatchStatus.Completed, StaticValues.CompletionStatus.Success, true);
            return ScheduledTaskResult.ExecutedSuccessfully;
        }

        /// <summary>Creates the journals from the JSON in a new batch; JSON that does not parse is an error of the batch.</summary>
        public List<MessageData> CreateJournals(string jsonData, string processingDetailsCode)
        {
            long batchControlLogId = BatchControl.AddBatchEntryWithErrorLog((short)StaticValues.BatchType.JournalBatchUpload, processingDetailsCode);
            try
            {
                new JavaScriptSerializer().DeserializeObject(jsonData);
            }
            catch (Exception e)
            {
                BatchControl.AddErrorLogDetail(BatchControl.GetBatchErrorLogHeaderID(batchControlLogId), StaticValues.MessageLevel.Error, e.Message, null);
                return Messages(batchControlLogId);
            }

            Stage(new JournalBatchUpload { BatchControlLogID = batchControlLogId, ProcessingDetailsCode = processingDetailsCode, FileFormat = "JSON", Data = jsonData, JournalsCreated = true });
            BatchControl.UpdateBatchStatus(batchControlLogId, StaticValues.BatchStatus.Completed, StaticValues.CompletionStatus.Success, true);
            return Messages(batchControlLogId);
        }

        public void StopJournalUploadBatch(long batchControlLogID)
        {
            BatchControl.UpdateBatchStatus(batchControlLogID, StaticValues.BatchStatus.Cancelled, null, false);
        }

        private static void Stage(JournalBatchUpload upload)
        {
            var store = Store.Current;
            lock (store)
            {
                upload.JournalBatchUploadID = store.NextId();
                store.JournalBatchUploads.Add(upload);
            }

            Store.Commit();
        }

        private static List<MessageData> Messages(long batchControlLogId)
        {
            long headerId = BatchControl.GetBatchErrorLogHeaderID(batchControlLogId);
            return Store.Current.BatchErrorLogDetails.Where(d => d.BatchErrorLogHeaderID == headerId)
                .Select(d => new MessageData { MessageAlias = d.MessageAlias, MessageText = d.Message }).ToList();
        }
    }
}
