// Stand-in for the platform's claim and name transfer control: the static operations on the
// transfer control logs of the store. An entry is logged Unprocessed; PrepareBatch takes the
// oldest Unprocessed entries that are in no batch into the batch; the caller then marks each one.
// A batch is identified by its batch control log ID.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Xiap.Metadata.BusinessComponent;
using Xiap.Metadata.Data.Enums;
using Xiap.StandIn;

namespace Xiap.Framework.Common
{
    internal static class ControlLog
    {
        internal const short Unprocessed = 1, Pending = 2, Batched = 3, Transferred = 4, Error = 5;

        internal static T Entry<T>(List<T> log, long id) where T : TransferControlLog
        {
            var entry = log.FirstOrDefault(e => e.ControlLogID == id);
            if (entry == null)
            {
                throw new InvalidOperationException(string.Format("No transfer control log entry {0}", id));
            }

            return entry;
        }

        internal static T Add<T>(List<T> log, T entry) where T : TransferControlLog
        {
            lock (Store.Current)
            {
                entry.ControlLogID = Store.Current.NextId();
                log.Add(entry);
            }

            Store.Commit();
            return entry;
        }

        /// <summary>Changes the entries, then writes the store.</summary>
        internal static void Change<T>(IEnumerable<T> entries, Action<T> change) where T : TransferControlLog
        {
            lock (Store.Current)
            {
                foreach (var entry in entries.ToList())
                {
                    change(entry);
                }
            }

            Store.Commit();
        }

        internal static IEnumerable<T> InBatch<T>(List<T> log, long batchId) where T : TransferControlLog
        {
            return log.Where(e => e.BatchControlLogID == batchId);
        }

        internal static List<T> PrepareBatch<T>(List<T> log, int batchSize, long batchId) where T : TransferControlLog
        {
            var taken = log.Where(e => e.TransferStatus == Unprocessed && e.BatchControlLogID == null).OrderBy(e => e.ControlLogID).Take(batchSize).ToList();
            Change(taken, e =>
            {
                e.BatchControlLogID = batchId;
                e.TransferStatus = Batched;
            });
            return taken;
        }

        internal static bool DoMoreRecordsExist<T>(List<T> log) where T : TransferControlLog
        {
            return log.Any(e => e.TransferStatus == Unprocessed && e.BatchControlLogID == null);
        }

        /// <summary>The highest message level of the batch's completion statuses (0 when none is a failure).</summary>
        internal static short ErrorLevel<T>(List<T> log, long batchId) where T : TransferControlLog
        {
            return InBatch(log, batchId).Select(e => Level(e.CompletionStatus)).DefaultIfEmpty((short)0).Max();
        }

        private static short Level(short? completionStatus)
        {
            switch ((StaticValues.CompletionStatus?)completionStatus)
            {
                case StaticValues.CompletionStatus.SucceededWithWarnings:
                    return (short)StaticValues.MessageLevel.Warning;
                case StaticValues.CompletionStatus.SucceededWithErrors:
                case StaticValues.CompletionStatus.Error:
                case StaticValues.CompletionStatus.Errored:
                    return (short)StaticValues.MessageLevel.Error;
                default:
                    return 0;
            }
        }

        /// <summary>A batch is complete when none of its entries waits to be transferred.</summary>
        internal static bool IsBatchComplete<T>(List<T> log, long batchId) where T : TransferControlLog
        {
            return InBatch(log, batchId).All(e => e.TransferStatus == Transferred || e.TransferStatus == Error);
        }

        internal static void AddToBatch<T>(List<T> log, List<long> ids, long batchId, short status) where T : TransferControlLog
        {
            Change(ids.Select(id => Entry(log, id)), e =>
            {
                e.BatchControlLogID = batchId;
                e.TransferStatus = status;
            });
        }

        internal static void UpdateStatus<T>(List<T> log, IEnumerable<long> ids, short status, short completionStatus) where T : TransferControlLog
        {
            Change(ids.Select(id => Entry(log, id)), e =>
            {
                e.TransferStatus = status;
                e.CompletionStatus = completionStatus;
            });
        }

        /// <summary>The reference's entries leave the batch; those still waiting in it go back to Unprocessed.</summary>
        internal static void RemoveFromBatch<T>(List<T> log, long batchId, string reference) where T : TransferControlLog
        {
            Change(InBatch(log, batchId).Where(e => e.Reference == reference), e =>
            {
                e.BatchControlLogID = null;
                if (e.TransferStatus == Batched)
                {
                    e.TransferStatus = Unprocessed;
                }
            });
        }

        /// <summary>The whole batch goes back to Unprocessed, out of the batch, to be prepared again.</summary>
        internal static void ResetBatchUnprocessed<T>(List<T> log, long batchId) where T : TransferControlLog
        {
            Change(InBatch(log, batchId), e =>
            {
                e.BatchControlLogID = null;
                e.TransferStatus = Unprocessed;
                e.CompletionStatus = null;
            });
        }

        /// <summary>The batch's errored entries are taken into the batch again.</summary>
        internal static void ResubmitBatch<T>(List<T> log, long batchId) where T : TransferControlLog
        {
            Change(InBatch(log, batchId).Where(e => e.TransferStatus == Error), e =>
            {
                e.TransferStatus = Batched;
                e.CompletionStatus = null;
            });
        }
    }

    public static class ClaimTransfer
    {
        private static List<ClaimTransferControlLog> Log => Store.Current.ClaimTransferControlLogs;

        public static long AddControlLogRequest(short claimTransferType, string claimReference, string claimHeaderStatus, long? claimTransactionHeaderID, long? claimDetailID)
        {
            return ControlLog.Add(Log, new ClaimTransferControlLog
            {
                ClaimTransferType = claimTransferType,
                Reference = claimReference,
                ClaimHeaderStatus = claimHeaderStatus,
                ClaimTransactionHeaderID = claimTransactionHeaderID,
                ClaimDetailID = claimDetailID,
                TransferStatus = ControlLog.Unprocessed
            }).ControlLogID;
        }

        /// <summary>A copy of the entry, out of any batch, with the given statuses.</summary>
        public static long CopyControlLogRequest(long claimTransferControlLogID, StaticValues.ClaimTransferStatus claimTransferStatus, StaticValues.CompletionStatus completionStatus)
        {
            var source = ControlLog.Entry(Log, claimTransferControlLogID);
            return ControlLog.Add(Log, new ClaimTransferControlLog
            {
                ClaimTransferType = source.ClaimTransferType,
                Reference = source.Reference,
                ClaimHeaderStatus = source.ClaimHeaderStatus,
                ClaimTransactionHeaderID = source.ClaimTransactionHeaderID,
                ClaimDetailID = source.ClaimDetailID,
                TransferStatus = (short)claimTransferStatus,
                CompletionStatus = (short)completionStatus
            }).ControlLogID;
        }

        /// <summary>Throws ValidationException when the claim does not exist or the transaction header ID is not a number.</summary>
        public static void ValidateClaimForTransfer(string claimReference, string claimTransactionHeaderID)
        {
            if (!Store.Current.ClaimHeaders.Any(h => h.ClaimReference == claimReference))
            {
                throw new ValidationException(string.Format("Claim {0} does not exist", claimReference));
            }

            if (!string.IsNullOrEmpty(claimTransactionHeaderID) && !long.TryParse(claimTransactionHeaderID, out _))
            {
                throw new ValidationException(string.Format("Claim transaction header {0} is not valid", claimTransactionHeaderID));
            }
        }

        public static List<ClaimTransferRequest> PrepareBatch(int batchSize, long batchControlLogID)
        {
            return ControlLog.PrepareBatch(Log, batchSize, batchControlLogID).Select(e => new ClaimTransferRequest
            {
                ClaimTransferControlLogID = e.ControlLogID,
                ClaimTransferType = e.ClaimTransferType,
                ClaimReference = e.Reference,
                ClaimHeaderStatus = e.ClaimHeaderStatus,
                ClaimTransactionHeaderID = e.ClaimTransactionHeaderID,
                ClaimDetailID = e.ClaimDetailID
            }).ToList();
        }

        /// <summary>Whether Unprocessed entries remain that no batch has taken.</summary>
        public static bool DoMoreRecordsExist(long claimTransferControlLogID) => ControlLog.DoMoreRecordsExist(Log);

        public static short GetControlLogErrorLevel(long batchControlLogID) => ControlLog.ErrorLevel(Log, batchControlLogID);

        public static bool IsBatchComplete(long batchControlLogID) => ControlLog.IsBatchComplete(Log, batchControlLogID);

        public static void AddControlLogToBatch(List<long> claimTransferControlLogIDs, long batchControlLogID, StaticValues.ClaimTransferStatus claimTransferStatus)
        {
            ControlLog.AddToBatch(Log, claimTransferControlLogIDs, batchControlLogID, (short)claimTransferStatus);
        }

        public static void UpdateControlLogStatus(long claimTransferControlLogID, StaticValues.ClaimTransferStatus claimTransferStatus, StaticValues.CompletionStatus completionStatus)
        {
            ControlLog.UpdateStatus(Log, new[] { claimTransferControlLogID }, (short)claimTransferStatus, (short)completionStatus);
        }

        public static void UpdateControlLogStatusInString(List<long> claimTransferControlLogIDs, StaticValues.ClaimTransferStatus claimTransferStatus, StaticValues.CompletionStatus completionStatus)
        {
            ControlLog.UpdateStatus(Log, claimTransferControlLogIDs, (short)claimTransferStatus, (short)completionStatus);
        }

        /// <summary>
        /// The given entry and the claim's other entries in its batch take both statuses; the batch's
        /// other entries take the transfer status only. An entry in no batch is its own batch.
        /// </summary>
        public static void UpdateControlLogBatchStatus(string claimReference, StaticValues.ClaimTransferStatus claimTransferStatus, StaticValues.CompletionStatus completionStatus, long claimTransferControlLogID)
        {
            var entry = ControlLog.Entry(Log, claimTransferControlLogID);
            var batch = entry.BatchControlLogID == null ? new List<ClaimTransferControlLog> { entry } : ControlLog.InBatch(Log, entry.BatchControlLogID.Value).ToList();
            ControlLog.Change(batch, e =>
            {
                e.TransferStatus = (short)claimTransferStatus;
                if (e == entry || e.Reference == claimReference)
                {
                    e.CompletionStatus = (short)completionStatus;
                }
            });
        }

        public static void RemoveControlLogEntriesFromBatch(long batchControlLogID, string claimReference) => ControlLog.RemoveFromBatch(Log, batchControlLogID, claimReference);

        public static void ResetControlLogBatchUnprocessed(long batchControlLogID) => ControlLog.ResetBatchUnprocessed(Log, batchControlLogID);

        /// <summary>The entry leaves its batch and waits as Pending, to be processed on its own.</summary>
        public static void ResetControlLogEntryFromBatch(long claimTransferControlLogID)
        {
            ControlLog.Change(new[] { ControlLog.Entry(Log, claimTransferControlLogID) }, e =>
            {
                e.BatchControlLogID = null;
                e.TransferStatus = ControlLog.Pending;
                e.CompletionStatus = null;
            });
        }

        public static void ResubmitBatch(long batchControlLogID) => ControlLog.ResubmitBatch(Log, batchControlLogID);
    }

    public static class NameTransfer
    {
        private static List<NameTransferControlLog> Log => Store.Current.NameTransferControlLogs;

        public static long AddControlLogRequest(string nameReference, long userID)
        {
            return ControlLog.Add(Log, new NameTransferControlLog { Reference = nameReference, UserID = userID, TransferStatus = ControlLog.Unprocessed }).ControlLogID;
        }

        /// <summary>A name can be transferred when the directory holds a name with that reference.</summary>
        public static bool ValidateNameForTransfer(string nameReference)
        {
            return Store.Current.Names.Any(n => n.NameReference == nameReference);
        }

        public static List<NameTransferRequest> PrepareBatch(int batchSize, long batchControlLogID)
        {
            return ControlLog.PrepareBatch(Log, batchSize, batchControlLogID)
                .Select(e => new NameTransferRequest { NameTransferControlLogID = e.ControlLogID, NameReference = e.Reference, UserID = e.UserID }).ToList();
        }

        /// <summary>Whether Unprocessed entries remain that no batch has taken.</summary>
        public static bool DoMoreRecordsExist(long nameTransferControlLogID) => ControlLog.DoMoreRecordsExist(Log);

        public static short GetControlLogErrorLevel(long batchControlLogID) => ControlLog.ErrorLevel(Log, batchControlLogID);

        public static bool IsBatchComplete(long batchControlLogID) => ControlLog.IsBatchComplete(Log, batchControlLogID);

        public static void AddControlLogToBatch(List<long> nameTransferControlLogIDs, long batchControlLogID, StaticValues.NameTransferStatus nameTransferStatus)
        {
            ControlLog.AddToBatch(Log, nameTransferControlLogIDs, batchControlLogID, (short)nameTransferStatus);
        }

        public static void UpdateControlLogStatus(long nameTransferControlLogID, StaticValues.NameTransferStatus nameTransferStatus, StaticValues.CompletionStatus completionStatus)
        {
            ControlLog.UpdateStatus(Log, new[] { nameTransferControlLogID }, (short)nameTransferStatus, (short)completionStatus);
        }

        /// <summary>Every entry of the name that is in a batch takes both statuses.</summary>
        public static void UpdateControlLogBatchStatus(string nameReference, StaticValues.NameTransferStatus nameTransferStatus, StaticValues.CompletionStatus completionStatus)
        {
            ControlLog.UpdateStatus(Log, Log.Where(e => e.Reference == nameReference && e.BatchControlLogID != null).Select(e => e.ControlLogID), (short)nameTransferStatus, (short)completionStatus);
        }

        public static void RemoveControlLogEntriesFromBatch(long batchControlLogID, string nameReference) => ControlLog.RemoveFromBatch(Log, batchControlLogID, nameReference);

        public static void ResetControlLogBatchUnprocessed(long batchControlLogID) => ControlLog.ResetBatchUnprocessed(Log, batchControlLogID);

        public static void ResubmitBatch(long batchControlLogID) => ControlLog.ResubmitBatch(Log, batchControlLogID);

        /// <summary>
        /// Applies the components an external system changed to the directory. The root element
        /// names the name by its NameReference attribute; each child element is a component of that
        /// name (Name, NameUsage, NameFinancialAccount, NameToAddress, Address, CompanyDetailVersion,
        /// PersonDetailVersion) addressed by its ID attribute (for example NameUsageID), whose child
        /// elements hold the new property values. The name's batched entries record the transaction ID.
        /// </summary>
        public static void UpdateName(XmlElement changedComponents, string transactionID)
        {
            var store = Store.Current;
            string nameReference = changedComponents.GetAttribute("NameReference");
            var name = store.Names.FirstOrDefault(n => n.NameReference == nameReference);
            if (name == null)
            {
                throw new InvalidOperationException(string.Format("Name {0} does not exist", nameReference));
            }

            lock (store)
            {
                foreach (var element in changedComponents.ChildNodes.OfType<XmlElement>())
                {
                    var component = name.Component(element.Name, long.Parse(element.GetAttribute(element.Name + "ID")));
                    foreach (var value in element.ChildNodes.OfType<XmlElement>())
                    {
                        var property = component.GetType().GetProperty(value.Name);
                        if (property == null || !property.CanWrite || value.Name.EndsWith("ID"))
                        {
                            throw new InvalidOperationException(string.Format("{0} has no changeable {1}", element.Name, value.Name));
                        }

                        var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                        property.SetValue(component, value.IsEmpty ? null : Convert.ChangeType(value.InnerText, type, System.Globalization.CultureInfo.InvariantCulture));
                    }
                }

                foreach (var entry in Log.Where(e => e.Reference == nameReference && e.BatchControlLogID != null))
                {
                    entry.TransactionID = transactionID;
                }
            }

            Store.Commit();
        }
    }
}
