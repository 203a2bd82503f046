// Stand-in for the platform's underwriting data objects.
namespace Xiap.UW.Data
{
    public class UwEventData
    {
        public long? ProductUwEventID { get; set; }
    }
}
