// Stand-in for the platform's underwriting query: reads the store's headers.
using System.Linq;
using Xiap.Framework;
using Xiap.StandIn;

namespace Xiap.UW.BusinessComponent
{
    public interface IUnderwritingQuery
    {
        /// <summary>The stage of the header with the reference; 0 when there is none.</summary>
        short? GetUnderwritingStage(string headerReference);
    }

    [StandInFor(typeof(IUnderwritingQuery))]
    public class UnderwritingQuery : IUnderwritingQuery
    {
        public short? GetUnderwritingStage(string headerReference)
        {
            var header = Store.Current.Headers.FirstOrDefault(h => h.HeaderReference == headerReference);
            return header == null ? (short)0 : header.UnderwritingStage;
        }
    }
}
