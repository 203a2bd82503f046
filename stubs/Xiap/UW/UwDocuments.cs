// Stand-in for the platform's underwriting: policy documents (UWBusinessTransactionFactory
// creates them).
using Xiap.Framework.DPService;
using Xiap.Metadata.Data;

namespace Xiap.UW.BusinessComponent
{
    /// <summary>A new document of a policy.</summary>
    public class UwDocument : BusinessDocument
    {
        public UwDocument(Document record)
            : base(record)
        {
        }
    }
}
