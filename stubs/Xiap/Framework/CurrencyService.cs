// Stand-in for the platform's currency service: converts an amount at the exchange rates of the
// store (a rate from one currency to another, in force from its date), at the rate in force on
// the policy's inception date (today for other components).
using System;
using System.Linq;
using Xiap.StandIn;
using Xiap.UW.BusinessComponent;

namespace Xiap.Framework.Common.CurrencyService
{
    public class ExchangeRate
    {
        public string FromCurrencyCode { get; set; }
        public string ToCurrencyCode { get; set; }
        public DateTime EffectiveDate { get; set; }

        /// <summary>Units of the To currency for one unit of the From currency.</summary>
        public decimal Rate { get; set; }
    }

    public class CurrencyConversionResult
    {
        public decimal ConvertedAmount { get; set; }
        public decimal ExchangeRate { get; set; }
    }

    public interface ICurrencyService
    {
        CurrencyConversionResult GetAmount(IBusinessComponent component, string fromCurrencyCode, string toCurrencyCode, decimal amount);
    }

    public static class CurrencyServiceFactory
    {
        public static ICurrencyService GetCurrencyService()
        {
            return new StoreCurrencyService();
        }

        private class StoreCurrencyService : ICurrencyService
        {
            /// <summary>Uses the direct rate, else the inverse of the reverse rate; throws when there is neither.</summary>
            public CurrencyConversionResult GetAmount(IBusinessComponent component, string fromCurrencyCode, string toCurrencyCode, decimal amount)
            {
                decimal rate = fromCurrencyCode == toCurrencyCode ? 1m : Rate(fromCurrencyCode, toCurrencyCode, RateDate(component));
                return new CurrencyConversionResult { ConvertedAmount = amount * rate, ExchangeRate = rate };
            }

            private static DateTime RateDate(IBusinessComponent component)
            {
                return (component as Header)?.LatestHeaderVersion?.InceptionDate ?? DateTime.Today;
            }

            private static decimal Rate(string from, string to, DateTime date)
            {
                var rates = Store.Current.ExchangeRates.Where(r => r.EffectiveDate <= date).OrderByDescending(r => r.EffectiveDate).ToList();
                var direct = rates.FirstOrDefault(r => r.FromCurrencyCode == from && r.ToCurrencyCode == to);
                if (direct != null)
                {
                    return direct.Rate;
                }

                var reverse = rates.FirstOrDefault(r => r.FromCurrencyCode == to && r.ToCurrencyCode == from);
                if (reverse != null && reverse.Rate != 0)
                {
                    return 1m / reverse.Rate;
                }

                throw new InvalidOperationException(string.Format("No exchange rate from {0} to {1} on {2:yyyy-MM-dd}", from, to, date));
            }
        }
    }
}
