/*
 * Process-wide static settings: two synchronization tuning values and the default currency format
 * string that any code may read or overwrite, fixed UTC bounds for the business timeline, and one
 * shared NumberFormatInfo. All values are plain static fields, so a value set anywhere stays in
 * effect for every later reader in the process.
 */
using System;
using System.Globalization;

namespace RMS.Common
{
    public class GlobalSettings
    {
        #region Touristics * * * * * * * * * * *
        private static uint synchronizationPackageSize = 100;
        private static uint synchronizationDelay = 60;
        #endregion

        #region Business  * * * * * * * * * * * *
        private static DateTime beginOfTime = new DateTime(2014, 5, 18, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// EndOfTime sits just below DateTime.MaxValue, so adding even one millisecond to it throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static DateTime endOfTime = new DateTime(9999, 12, 31, 23, 59, 59, 999, DateTimeKind.Utc);
        #endregion

        #region Settings  * * * * * * * * * * * *
        private static string defaultCurrencyFormat = "##,0.##?";
        #endregion

        #region Expose  * * * * * * * * * * * * *
        public static DateTime BeginOfTime { get { return beginOfTime; } }
        public static DateTime EndOfTime { get { return endOfTime; } }
        public static uint SynchronizationPackageSize { get { return synchronizationPackageSize; } set { synchronizationPackageSize = value; } }
        public static uint SynchronizationDelay { get { return synchronizationDelay; } set { synchronizationDelay = value; } }
        public static string DefaultCurrencyFormat { get { return defaultCurrencyFormat; } set { defaultCurrencyFormat = value; } }
        /// <summary>
        /// Returns the same culture-independent instance on every call, so a change made through it
        /// is seen by every caller.
        /// </summary>
        public static NumberFormatInfo NumberFormat { get { return numberFormat; } }
        #endregion

        #region DataMembers  * * * * * * * * * * * *
        private static NumberFormatInfo numberFormat = new NumberFormatInfo();
        #endregion
    }
}
