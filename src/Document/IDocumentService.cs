/*
 * WCF contract for write-back documents. It uploads underwriting and claim documents as whole byte
 * arrays, located either by name and reference or by write-back data and a market reference. It
 * also fetches a document as a stream by URL and creates a write-back document record.
 */
using System.IO;
using System.ServiceModel;
using Xiap.Claims.Data;
using Xiap.Framework.Service;
using Xiap.Metadata.Data;
using Xiap.UW.Data;

namespace TeldeLix.Document
{
    #region Service Contract

    /// <summary>
    /// Document service contract used for WriteBack document processing
    /// </summary>
    [ServiceContract]
    [XiapContractBehavior]
    public interface IDocumentService
    {
        [OperationContract]
        void UploadUWDocument(byte[] document, string documentName, string productDocumentReference, string reference);
        [OperationContract]
        void UploadUwDocumentByUniqueMarketReference(byte[] document, WriteBackDocumentData writebackDocumentdata, string productDocumentReference, string umr);
        [OperationContract]
        void UploadClaimDocument(byte[] document, string documentName, string productDocumentReference, string reference);
        [OperationContract]
        void UploadClaimDocumentByInsuranceMarketClaimReference(byte[] document, WriteBackDocumentData writebackDocumentdata, string productDocumentReference, string ucr);
        /// <summary>
        /// Returns a Stream, so the caller reads the content rather than receiving it as one byte
        /// array like the uploads.
        /// </summary>
        [OperationContract]
        Stream GetDocument(string destUrl);
        [OperationContract]
        void CreateWritebackDocumentRecord(WriteBackDocumentData writeBackDocumentData, string ucr, string transactionReference);

    }
    #endregion
}
