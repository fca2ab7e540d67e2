using System;

namespace System
{
    /// <summary>
    /// Date and time extensions.
    /// </summary>
    /// <creationDate>27/9/2011</creationDate>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Add monthly period to provided <see cref="DateTime"/>.
        /// </summary>
        /// <remarks>
        /// The dates might differ from adding periods by days if months' end don't have the same days.
        /// Ex: instance.AddMonths(30) is not instance.AddDays(30 * 30) because July and August
        /// have 31 days.
        /// </remarks>
        /// <param name="instance">Instance <see cref="DateTime"/>.</param>
        /// <param name="months">Number of months to add.</param>
        public static DateTime AddMonths(this DateTime instance, double months)
        {
            // Calculate number of whole months to add.
            DateTime wholeMonths = instance.AddMonths((int) Math.Floor(months));
            
            // Calculate number of month's ticks.
            DateTime month = new DateTime(wholeMonths.Year, wholeMonths.Month, 1, 0 ,0, 0);
            // The fraction is scaled by the length of the target month, so 0.5 is about 14 days in
            // February of a non-leap year and 15.5 days in a 31-day month.
            long ticksPerMonth = (month.AddMonths(1) - month).Ticks;
            
            // Math.Floor keeps the fraction positive for negatives: -1.25 is -2 whole months plus
            // 0.75 of a month.
            return wholeMonths.AddTicks((long) ((months - Math.Floor(months)) * ticksPerMonth));
        }
        
        
        /// <summary>
        /// Add yearly period to provided <see cref="DateTime"/>.
        /// </summary>
        /// <remarks>
        /// The dates might differ from adding periods by days if years' end don't have the same days.
        /// Ex: instance.AddYears(5) is not instance.AddDays(5 * 365) because some years will be leap
		/// years.
        /// </remarks>
        /// <param name="instance">Instance <see cref="DateTime"/>.</param>
        /// <param name="years">Number of years to add.</param>
        public static DateTime AddYears(this DateTime instance, double years)
        {
            // Calculate number of whole years to add.
            DateTime wholeYears = instance.AddYears((int) Math.Floor(years));
            
            // Calculate number of year's ticks.
            DateTime year = new DateTime(wholeYears.Year, 1, 1, 0 ,0, 0);
            // A leap year has one more day, so 0.5 of a year adds 183 days rather than 182.5.
            long ticksPerYear = (year.AddYears(1) - year).Ticks;
            
            // The fraction is applied after the whole years, so it is measured against the landing
            // year, not the start year.
            return wholeYears.AddTicks((long) ((years - Math.Floor(years)) * ticksPerYear));
        }
        
        
        /// <summary>
        /// Gets number of months between this instance and previous date as <see cref="double"/>.
        /// </summary>
        /// <param name="instance">Instance <see cref="DateTime"/>.</param>
        /// <param name="from">Prevous date.</param>
        public static double GetTotalMonthsFrom(this DateTime instance, DateTime from)
        {
            // Whole calendar months between the two month starts, before correcting for the day
            // and time inside each month.
            double months = (instance.Year - from.Year) * 12 + instance.Month - from.Month;
            
            // Calculate number of month's ticks for "from".
            DateTime oldMonth = new DateTime(from.Year, from.Month, 1, 0, 0, 0);
            double oldTicksPerMonth = (oldMonth.AddMonths(1) - oldMonth).Ticks;
            
            // The fraction of "from"'s own month already used is taken away; 15 January noon
            // removes 14.5 of 31 days.
            months -= (from - oldMonth).Ticks / oldTicksPerMonth;
            
            // Calculate number of month's ticks.
            DateTime thisMonth = new DateTime(instance.Year, instance.Month, 1, 0 ,0, 0);
            double thisTicksPerMonth = (thisMonth.AddMonths(1) - thisMonth).Ticks;
            
            // The fraction of the current month is added, measured against that month's length, so
            // the result is not an exact inverse of AddMonths.
            months += (instance - thisMonth).Ticks / thisTicksPerMonth;
            
            // The result is negative when "from" is later than this instance.
            return months;
        }
        
        
        /// <summary>
        /// Gets number of years between this instance and previous date as <see cref="double"/>.
        /// </summary>
        /// <param name="instance">Instance <see cref="DateTime"/>.</param>
        /// <param name="from">Prevous date.</param>
        public static double GetTotalYearsFrom(this DateTime instance, DateTime from)
        {
            // Same scheme as months: whole calendar years, then the fractions within each year are
            // applied.
            double years = instance.Year - from.Year;
            
            // Calculate number of year's ticks for "from".
            DateTime oldYear = new DateTime(from.Year, 1, 1, 0, 0, 0);
            double oldTicksPerYear = (oldYear.AddYears(1) - oldYear).Ticks;
            
            // The fraction is measured against the length of "from"'s year, 365 or 366 days.
            years -= (from - oldYear).Ticks / oldTicksPerYear;
            
            // Calculate number of year's ticks.
            DateTime thisYear = new DateTime(instance.Year, 1, 1, 0 ,0, 0);
            double thisTicksPerYear = (thisYear.AddYears(1) - thisYear).Ticks;
            
            years += (instance - thisYear).Ticks / thisTicksPerYear;
            
            return years;
        }
    }
}
