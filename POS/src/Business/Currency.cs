/*
 * Wraps cached currency records and converts both ways between entity and record; a record
 * converts to null when the registered operator rejects it or none is registered.
 */
using Shark.Runtime;
using RMS.Data;
using RMS.Net;

namespace POS.Business
{
    public class Currency
        : BusinessEntity<Currency, CurrencyData>
    {
        public static Currency DefaultCurrency { get { return Configuration.DefaultCurrency; } }

        public static implicit operator CurrencyData(Currency currency) { return currency == null ? null : currency.Data; }

        public static implicit operator Currency(CurrencyData data) { return data == null ? null : Get(data.ID); }

        public string Name { get { return Data?.Name ?? string.Empty; } }

        public override string SearchableForm { get { return Name; } }
    }
}
