/*
 * Parses the XML criteria stored on a search request into read-only criteria objects for LDR
 * extract runs and LDR return runs. Both FromSearchRequest factories load
 * SearchRequest.SearchCriteria into an XmlDocument and read each value through the
 * GetNodeInnerText extension, so any criterion that is absent or blank comes back as null rather
 * than as an empty string.
 */
using System.Data.Entity;
using System.Xml;
using Xiap.Framework.Common;
using Xiap.Metadata.BusinessComponent;
using Xiap.Metadata.Data.Enums;
using Xiap.LDRModel;
using Xiap.LDRModel.Pocos;
using Xiap.LDRModel.Repositories;
using Xiap.Framework.Utils;
using Xiap.UW.BusinessLogic;
using Xiap.UW.BusinessLogic.Repository;
using Xiap.Framework;

namespace TeldeLix.LDR
{
    /// <summary>
    /// Every value is fixed at construction and exposed only through getters; any of them may be
    /// null when its element was absent or held only whitespace.
    /// </summary>
    internal class LDRExtractSearchCriteria
    {
        private readonly string accCompanyCode;
        private readonly string syndicateNumber;
        private readonly string syndicateName;
        private readonly string productCode;
        private readonly string emailNotification;
        private readonly string ldrExtractHeaderUUID;
        private readonly string lloydsPartVIITransferStatus;

        public LDRExtractSearchCriteria(string accCompanyCode, string syndicateNumber, string syndicateName, string productCode, string emailNotification, string ldrExtractHeaderUUID, string lloydsPartVIITransferStatus)
        {
            this.accCompanyCode = accCompanyCode;
            this.syndicateNumber = syndicateNumber;
            this.syndicateName = syndicateName;
            this.productCode = productCode;
            this.emailNotification = emailNotification;
            this.ldrExtractHeaderUUID = ldrExtractHeaderUUID;
            this.lloydsPartVIITransferStatus = lloydsPartVIITransferStatus;
        }

        public string AccCompanyCode { get { return accCompanyCode; } }

        public string SyndicateNumber { get { return syndicateNumber; } }
        public string SyndicateName { get { return syndicateName; } }
        public string ProductCode { get { return productCode; } }

        public string EMailNotification { get { return emailNotification; } }
        public string LDRExtractHeaderUUID { get { return ldrExtractHeaderUUID; } }
        public string LloydsPartVIITransferStatus { get { return lloydsPartVIITransferStatus; } }

        /// <summary>
        /// Each element is looked up by name anywhere in the document, so the root element name is
        /// not checked. Malformed XML makes LoadXml throw an XmlException before any criteria
        /// object is built.
        /// </summary>
        public static LDRExtractSearchCriteria FromSearchRequest(SearchRequest searchRequest)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(searchRequest.SearchCriteria);

            return new LDRExtractSearchCriteria(
                xmlDocument.GetNodeInnerText("AccCompanyCode"),
                xmlDocument.GetNodeInnerText("SyndicateNumber"),
                xmlDocument.GetNodeInnerText("SyndicateName"),
                xmlDocument.GetNodeInnerText("ProductCode"),
                xmlDocument.GetNodeInnerText("EMailNotification"),
                xmlDocument.GetNodeInnerText("LDRExtractHeaderUUID"),
                xmlDocument.GetNodeInnerText("LloydsPartVIITransferStatus")
            );
        }
    }

    internal class LDRReturnSearchCriteria
    {
        private readonly string ldrExtractHeaderUUID;

        public LDRReturnSearchCriteria(string ldrExtractHeaderUUID)
        {
            this.ldrExtractHeaderUUID = ldrExtractHeaderUUID;
        }

        public string LDRExtractHeaderUUID { get { return ldrExtractHeaderUUID; } }

        /// <summary>
        /// Reads only LDRExtractHeaderUUID, with the same lookup and the same null result for a
        /// missing or blank element as the extract criteria.
        /// </summary>
        public static LDRReturnSearchCriteria FromSearchRequest(SearchRequest searchRequest)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(searchRequest.SearchCriteria);

            return new LDRReturnSearchCriteria(
                xmlDocument.GetNodeInnerText("LDRExtractHeaderUUID")
            );
        }
    }

    public static class XmlDocumentExtensions
    {
        public static string GetNodeInnerText(this XmlDocument xmlDocument, string nodeName)
        {
            // The // path matches the first element with this name at any depth, in document
            // order; for example, nodeName ProductCode becomes //ProductCode.
            XmlNode node = xmlDocument.SelectSingleNode(string.Format("//{0}", nodeName));
            // Whitespace-only text is treated like a missing node and gives null, unlike the
            // GLExtract lookup, which returns an empty string for a missing node and returns blank
            // text unchanged.
            if (node != null && !string.IsNullOrWhiteSpace(node.InnerText))
            {
                return node.InnerText;
            }

            return null;
        }
    }
}
