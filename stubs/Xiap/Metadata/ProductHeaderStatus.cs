// Stand-in for the platform's product header statuses (which status a renewal authorises or a
// lapse sets), the allowed status transitions, and the descriptions of system value codes.
using System.Linq;
using Xiap.Metadata.Data.Enums;
using Xiap.StandIn;

namespace Xiap.Metadata.BusinessComponent
{
    public class ProductHeaderStatus
    {
        public long ProductVersionID { get; set; }
        public string HeaderStatusCode { get; set; }
        public bool IsAuthorisedRenewalStatus { get; set; }
        public bool IsDefaultLapsedStatus { get; set; }
    }

    public class ProductHeaderStatusTransition
    {
        public long ProductVersionID { get; set; }
        public string HeaderStatusFromCode { get; set; }
        public string HeaderStatusToCode { get; set; }
    }

    public class SystemValue
    {
        public short SystemValueSet { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
    }

    public static class SystemValueSetCache
    {
        /// <summary>The description of the code in the set; the code itself when it has none and codeWhenMissing is set.</summary>
        public static string GetCodeDescription(string code, StaticValues.SystemValueSetCodeEnum set, bool codeWhenMissing)
        {
            var value = Store.Current.SystemValues.FirstOrDefault(v => v.SystemValueSet == (short)set && v.Code == code);
            return value != null ? value.Description : codeWhenMissing ? code : null;
        }
    }
}
