/*
 * Plain property holder for a member company's code, version ID, default receipt and payment
 * journal type codes and bank account ID. It has no data contract attributes, unlike the request
 * and response types beside it.
 */
using System;
using System.Web;

namespace TeldeLix.Underwriting
{
    public class GetMemberCompanyPropertiesResponse
    {
        public GetMemberCompanyPropertiesResponse()
        {
        }

        public string AccCompanyCode { get; set; }
        public Nullable<long> AccCompanyVersionID { get; set; }
        public string DefaultJournalTypeCodeForReceipt { get; set; }
        public string DefaultJournalTypeCodeForPayment { get; set; }
        public Nullable<long> AccCompanyBankAccountID { get; set; }
    }
}
