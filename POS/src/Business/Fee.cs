/*
 * Presents a cached fee record's fields with neutral defaults when the record is missing, such as
 * zero percentage, zero month, day and hour bounds, and a zero fixed price in the default
 * currency.
 */
using System;
using Shark.Runtime;
using RMS.Common;
using RMS.Data;

namespace POS.Business
{
	public class Fee
        : BusinessEntity<Fee, FeeData>
    {
        public override string SearchableForm { get { return Name; } }

        public string Name { get { return Data?.Name ?? string.Empty; } }
        public Price FixedValue { get { return Data?.FixedValue ?? Price.Create(decimal.Zero, Configuration.DefaultCurrency); } }
        public decimal PercentageValue { get { return Data?.PercentageValue ?? decimal.Zero; } }        
        public uint StartMonth { get { return Data?.StartMonth ?? 0; } }
        public uint EndMonth { get { return Data?.EndMonth ?? 0; } }
        public uint StartDay { get { return Data?.StartDay ?? 0; } }
        public uint EndDay { get { return Data?.EndDay ?? 0; } }
        public double StartHour { get { return Data?.StartHour ?? 0; } }
        public double EndHour { get { return Data?.EndHour ?? 0; } }
        public WeekDays ApplyingDays { get { return Data?.ApplyingDays ?? (WeekDays)0; } }
        public FeeTypes Type { get { return Data?.Type ?? (FeeTypes)0; } }
        public uint GroupIndex { get { return Data?.GroupIndex ?? 0; } }

        /// <summary>
        /// The record is read once into a local so the null check and AppliedFee.Create use the
        /// same record; without one an empty AppliedFee is returned.
        /// </summary>
        public AppliedFee AppliedFee { get { var data = Data; return data != null ? AppliedFee.Create(data) : new AppliedFee(); } }
    }
}
