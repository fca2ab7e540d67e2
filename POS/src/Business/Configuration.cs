/*
 * Exposes the shop configuration as static settings read from the first cached configuration
 * record, with fixed defaults when no record is cached. Its operator accepts only records whose ID
 * equals that first record's ID and refuses to delete exactly those.
 */
using System;
using Shark.Runtime;
using RMS.Common;
using RMS.Data;
using RMS.Runtime;

namespace POS.Business
{
	public class Configuration
        : BusinessEntity<Configuration, ConfigurationData>
    {
        public class Operator : SynchronizedEntityOperator<ConfigurationData>
        {
            public override bool IsValid(ConfigurationData data) { return Configuration.Data?.ID == data.ID; }

            public override bool IsDeletable(ConfigurationData data) { return data.ID != Configuration.Data?.ID; }
        }

        /// <summary>
        /// Inside this class, Data names the static property below, which hides the inherited
        /// instance one. SearchableForm and the operator therefore read the first cached record,
        /// whatever key this instance holds.
        /// </summary>
        public override string SearchableForm { get { return Data?.ShopName + " " + Data?.ShopAddress + " " + Data?.ID; } }

        /// <summary>
        /// The getter takes index 0 of the cached records and gives null when there are none; the
        /// setter stores the value under key 1.
        /// </summary>
        internal static ConfigurationData Data
        {
            get
            {
                var all = Cache<ulong, ConfigurationData>.Data;
                return all.Length > 0 ? all[0] : null;
            }

            set { Cache<ulong, ConfigurationData>.Update(1, value); }
        }

        public static ulong ShopID { get { return Data?.ShopID ?? 0; } }
        public static double TimeZoneOffset { get { return Data?.TimeZoneOffset ?? 0; } }
        public static Currency DefaultCurrency { get { return Currency.Get(Data?.DefaultCurrencyID ?? 0); } }
        /// <summary>
        /// These static CreationTime and LastUpdate hide the inherited instance ones and fall back
        /// to GlobalSettings.BeginOfTime rather than RMSTime.BeginOfTime.
        /// </summary>
        public static DateTime CreationTime { get { return Data?.CreationTime ?? GlobalSettings.BeginOfTime; } }
        public static DateTime LastUpdate { get { return Data?.LastUpdate ?? GlobalSettings.BeginOfTime; } }
        /// <summary>
        /// Without a record, the default combines the six flags listed here.
        /// </summary>
        public static PrintOptions PrintOptions { get { return Data?.PrintOptions ?? (PrintOptions.PRINT_DRINKS | PrintOptions.PRINT_FOODS | PrintOptions.PRINT_FOODS_ALONE | PrintOptions.PRINT_ORDERS | PrintOptions.PRINT_BILLS | PrintOptions.ONE_LINE_BREAK); } }
        public static DateTime OpenTime { get { return Data?.OpenTime ?? GlobalSettings.BeginOfTime; } }
        public static DateTime CloseTime { get { return Data?.CloseTime ?? GlobalSettings.BeginOfTime; } }
        public static String BillFooter { get { return Data?.BillFooter ?? String.Empty; } }
        public static uint DefaultPaperWidth { get { return Data?.DefaultPaperWidth ?? 0; } }        
        public static string ShopName { get { return Data?.ShopName ?? String.Empty; } }
        public static string ShopAddress { get { return Data?.ShopAddress ?? String.Empty; } }
        public static bool AllowFreeExtraAndDiscount { get { return Data?.AllowFreeExtraAndDiscount ?? false; } }
        public static ConfigurationData ClonedData { get { return Data?.Clone() ?? null; } }
        public static uint CancelablePeriod { get { return Data?.CancelablePeriod ?? 0; } }
        public static bool UseBartenderMode { get { return Data?.UseBartenderMode ?? false; } }
        public static bool HideIncomeMode { get { return Data?.HideIncomeMode ?? false; } }
    }
}
