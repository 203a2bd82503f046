/*
 * Exposes one operation that reopens a quote by risk reference, overwrites its header status code
 * and completes the transaction. On any failure it cancels the transaction if one was opened. The
 * caller then receives a FaultException with code Sender that holds only the original message.
 */
#region using...

using System.ServiceModel;
using System.Reflection;
using Xiap.Framework.Logging;
using Xiap.Framework.BusinessTransaction;
using Xiap.UW.BusinessTransaction;
using Xiap.LDRModel;
using Xiap.Framework.Services.DataReplication;
using Xiap.Framework.Data;
using Xiap.Framework;
using Xiap.Framework.BusinessComponent.Format.Control;

#endregion

namespace TeldeLix.Underwriting
{
    public class AmendQuote : AmendUwServiceBase, IAmendQuote
    {
        #region logger...
        private static readonly ILogger _Logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        public void SetQuoteStatus(string riskRef, string statusCode)
        {
            _Logger.Info(string.Format("SetQuoteStatus({0}, {1})", riskRef, statusCode));

            IUWBusinessTransaction tran = null;

            try
            {
                tran = UWBusinessTransactionFactory.AmendQuote(riskRef, true);

                tran.Header.HeaderStatusCode = statusCode;
                tran.Complete();
            }
            catch (System.Exception ex)
            {
                // Null when AmendQuote itself threw, so there is nothing to cancel.
                if (tran != null)
                {
                    tran.Cancel();
                }

                _Logger.Error(ex);
                // The inner exception is logged here because the fault below carries only the
                // outer message.
                _Logger.Error(ex.InnerException);

                throw new FaultException(new FaultReason(ex.Message), new FaultCode("Sender"));
            }
        }
    }
}
