/*
 * Gives derived services a shared helper that adds an underwriting event to a transaction's header
 * and then fills that event from supplied event data.
 */
using Xiap.UW.BusinessComponent;
using Xiap.UW.BusinessTransaction;
using Xiap.Framework.Exceptions;
using Xiap.Framework.ServiceHost;
using Xiap.UW.Data;
using Xiap.Metadata.Data.Enums;
using Xiap.Framework.Metadata;
using Xiap.Metadata.Data;
using Filters = Xiap.Metadata.Data.Filters;

namespace TeldeLix.Underwriting
{
    public class AmendUwServiceBase
    {

        public AmendUwServiceBase() { }

    	protected UwEvent CreateUwEvent(IUWBusinessTransaction transaction, UwEventData uwEventData)
    	{
            // The header creates the event from the product event ID first, and only then does
            // UpdateData apply the data to it; the same event is returned so callers can keep
            // working on it.
            UwEvent uwEvent = transaction.Header.AddNewUwEvent((long)uwEventData.ProductUwEventID);
            uwEvent.UpdateData(uwEventData, true);
            return uwEvent;
    	}
    }
}
