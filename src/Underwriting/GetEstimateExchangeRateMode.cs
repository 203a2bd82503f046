/*
 * Has one member, TransactionRate, set to 1, so the default value 0 names no member.
 */
namespace TeldeLix.Underwriting
{
    public enum GetEstimateExchangeRateMode
    {
        TransactionRate = 1,
    }
}
