using ProtoBuf;
using System;
using System.Runtime.Serialization;

namespace RMS.Data
{
    /// <summary>
    /// One configuration exists per shop. IUniqueID is satisfied by exposing ShopID as ID.
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class ConfigurationData : IUniqueID, IHistorical, ICloneable<ConfigurationData>
    {
        #region UniqueID
        /// <summary>
        /// The ProtoMember numbers below are wire tags. Adding fields needs new numbers, and
        /// existing numbers must stay fixed.
        /// </summary>
        [ProtoMember(1)]
        [DataMember]
        public ulong ShopID { get; private set; }
        #endregion

        [ProtoMember(2)]
        [DataMember]
        public ulong DefaultCurrencyID { get; private set; }

        [ProtoMember(3)]
        [DataMember]
        public string DefaultCurrencyFormat { get; private set; }

        [ProtoMember(4)]
        [DataMember]
        public bool HideIncomeMode { get; private set; }

        [ProtoMember(5)]
        [DataMember]
        public bool AllowFreeExtraAndDiscount { get; private set; }

        [ProtoMember(6)]
        [DataMember]
        public bool UseBartenderMode { get; private set; }

        #region IHistorical
        [ProtoMember(7)]
        [DataMember]
        public DateTime CreationTime { get; private set; }

        [ProtoMember(8)]
        [DataMember]
        public DateTime LastUpdate { get; private set; }
        #endregion

        [ProtoMember(9)]
        [DataMember]
        public WeekDays WorkingDays { get; private set; }

        /// <summary>
        /// The time of opening the shop in the day.
        /// </summary>
        [ProtoMember(10)]
        [DataMember]
        public DateTime OpenTime { get; private set; }

        /// <summary>
        /// The time of closing the shop in the day.
        /// </summary>
        [ProtoMember(11)]
        [DataMember]
        public DateTime CloseTime { get; private set; }

        /// <summary>
        /// The offset from the UTC time zone.
        /// </summary>
        [ProtoMember(12)]
        [DataMember]
        public double TimeZoneOffset { get; private set; }

        /// <summary>
        /// The string which is used to separate the integer part of a decimal number from its fraction part.
        /// </summary>
        [ProtoMember(13)]
        [DataMember]
        public string NumberDecimalSeparator { get; private set; }

        /// <summary>
        /// The string which is used to separate the thousand groups of a decimal number.
        /// </summary>
        [ProtoMember(14)]
        [DataMember]
        public string NumberGroupSeparator { get; private set; }

        /// <summary>
        /// The size of thousand groups of a decimal number.
        /// </summary>
        [ProtoMember(15)]
        [DataMember]
        public uint NumberGroupSize { get; private set; }

        /// <summary>
        /// The default width of printed papers.
        /// </summary>
        [ProtoMember(16)]
        [DataMember]
        public uint DefaultPaperWidth { get; private set; }

        /// <summary>
        /// The default name of the shop.
        /// </summary>
        [ProtoMember(17)]
        [DataMember]
        public string ShopName { get; private set; }

        /// <summary>
        /// The default address of the shop.
        /// </summary>
        [ProtoMember(18)]
        [DataMember]
        public string ShopAddress { get; private set; }

        [ProtoMember(19)]
        [DataMember]
        public PrintOptions PrintOptions { get; private set; }

        [ProtoMember(20)]
        [DataMember]
        public string LanguageName { get; private set; }

        [ProtoMember(21)]
        [DataMember]
        public string BillFooter { get; private set; }

        /// <summary>
        /// Number of canceables periods of a SaleInvoice (days)
        /// </summary>
        [ProtoMember(22)]
        [DataMember]
        public uint CancelablePeriod { get; private set; }

        [ProtoMember(23)]
        [DataMember]
        public Colour MenuBackgroundColor { get; private set; }



        /// <summary>
        /// ID exists only to satisfy IUniqueID. It always equals ShopID.
        /// </summary>
        public ulong ID
        {
            get { return ShopID; }
        }

        /// <summary>
        /// Serializers need this parameterless constructor. In code, build instances through
        /// Create.
        /// </summary>
        ConfigurationData() : base() { }

        /// <summary>
        /// CreationTime and LastUpdate are copied unchanged. PrintOptions and MenuBackgroundColor
        /// are passed as the same references, not duplicated.
        /// </summary>
        public ConfigurationData Clone()
        {
            // The argument order must follow Create's parameters, which differs from the
            // ProtoMember order. For example, cancelablePeriod comes seventh here. Reordering the
            // parameters without updating this call would silently swap same-typed values.
            return Create(ShopID, DefaultCurrencyID, DefaultCurrencyFormat, HideIncomeMode, AllowFreeExtraAndDiscount, UseBartenderMode, CancelablePeriod,
                WorkingDays, OpenTime, CloseTime, TimeZoneOffset, NumberDecimalSeparator, NumberGroupSeparator,
                NumberGroupSize, DefaultPaperWidth, ShopName, ShopAddress, PrintOptions, LanguageName, BillFooter, MenuBackgroundColor, CreationTime, LastUpdate);
        }

        /// <summary>
        /// Creates a new ConfigurationData from the given values.
        /// </summary>
        public static ConfigurationData Create(ulong shopID, ulong defaultCurrencyID, string defaultCurrencyFormat, bool hideIncomeMode, bool allowFreeExtraAndDiscount,bool userBartenderMode,
            uint cancelablePeriod, WeekDays workingDays, DateTime openTime, DateTime closeTime, double timeZoneOffset, string numberDecimalSeparator,
            string numberGroupSeparator, uint numberGroupSize, uint paperWidth, string shopName, string shopAddress, PrintOptions printOptions, string languageName, string billFooter, Colour menuBGColor, DateTime creationTime, DateTime lastUpdate)
        {
            // Every field is assigned here. A field added to the class must also be added to
            // Create and Clone, or clones will lose it.
            ConfigurationData data = new ConfigurationData();

            data.ShopID = shopID;
            data.DefaultCurrencyID = defaultCurrencyID;
            data.DefaultCurrencyFormat = defaultCurrencyFormat;
            data.HideIncomeMode = hideIncomeMode;
            data.AllowFreeExtraAndDiscount = allowFreeExtraAndDiscount;
            data.UseBartenderMode = userBartenderMode;
            data.WorkingDays = workingDays;
            data.OpenTime = openTime;
            data.CloseTime = closeTime;
            data.TimeZoneOffset = timeZoneOffset;
            data.NumberDecimalSeparator = numberDecimalSeparator;
            data.NumberGroupSeparator = numberGroupSeparator;
            data.NumberGroupSize = numberGroupSize;
            data.CreationTime = creationTime;
            data.LastUpdate = lastUpdate;
            data.DefaultPaperWidth = paperWidth;
            data.ShopAddress = shopAddress;
            data.ShopName = shopName;
            data.PrintOptions = printOptions;
            data.LanguageName = languageName;
            data.BillFooter = billFooter;
            data.CancelablePeriod = cancelablePeriod;
            data.MenuBackgroundColor = menuBGColor;
            return data;
        }
    }
}
