using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RMS.Data
{
    /// <summary>
    /// Represents a combine of fixed value and percentage fee and tax
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class AppliedFee
    {
        /// <summary> ID of FeeData instance this applied fee was created with</summary>
        [ProtoMember(1)]
        [DataMember]
        public ulong FeeDataID { get; private set; }

        /// <summary> Human friendly name of this fee </summary>
        [ProtoMember(2)]
        [DataMember]
        public string Name { get; set; }

        /// <summary> Percentage fee value. Can be negative and positive. </summary>
        [ProtoMember(3)]
        [DataMember]
        public decimal PercentageValue { get; set; }

        /// <summary> Fixed amount fee value. Can be negative and positive. </summary>
        [ProtoMember(4)]
        [DataMember]
        public Price FixedValue { get; set; }

        /// <summary> Group index value of the fee. Used for fee resolving. </summary>
        [ProtoMember(5)]
        [DataMember]
        public uint GroupIndex { get; private set; }

        /// <summary> Indicates the fee type. </summary>
        [ProtoMember(6)]
        [DataMember]
        public FeeTypes Type { get; private set; }

        /// <summary> The positive values in this fee </summary>
        public AppliedFee PositiveFee
        {
            // Splits off the positive parts. A fee of +10% and -5 fixed gives 10% with no fixed
            // part here. The same FixedValue reference is passed on, not a copy.
            get
            {
                return new AppliedFee(FeeDataID, GroupIndex, Type, Name,
                    PercentageValue > 0 ? PercentageValue : 0,
                    !(FixedValue != null && FixedValue.Value > 0) ? null : FixedValue);
            }
        }

        /// <summary> The negative values in this fee </summary>
        public AppliedFee NegativeFee
        {
            // Mirror of PositiveFee. For +10% and -5 fixed, this gives 0% and fixed -5.
            get
            {
                return new AppliedFee(FeeDataID, GroupIndex, Type, Name,
                    PercentageValue < 0 ? PercentageValue : 0,
                    !(FixedValue != null && FixedValue.Value < 0) ? null : FixedValue);
            }
        }

        /// <summary>
        /// Creates a new AppliedFee from the given FeeData.
        /// </summary>
        /// <param name="feeData"> The source of the new AppliedFee </param>
        public static AppliedFee Create(FeeData feeData)
        {
            // A null FeeData gives null rather than an empty fee.
            if (feeData == null)
                return null;

            // Builds the display suffix for the name. With 12.5% and no fixed part, a fee named
            // "Service" becomes "Service (12.5%)". When both parts are zero, the suffix is "(0%)".
            string large = null;
            if (feeData.PercentageValue != 0)
            {
                // "##,0.##" keeps at most two decimals and groups thousands. Under a culture with
                // comma grouping, 1234.567 becomes "1,234.57".
                large = feeData.PercentageValue.ToString("##,0.##") + "%";
            }
            if (feeData.FixedValue != null && feeData.FixedValue.Value != 0)
            {
                large = (large == null) ? feeData.FixedValue.ToString() : large + " & " + feeData.FixedValue.ToString();
            }
            if (large == null)
                large = "0%";

            return new AppliedFee(feeData.ID, feeData.GroupIndex, feeData.Type, feeData.Name + " (" + large + ")", feeData.PercentageValue, feeData.FixedValue);
        }

        public override string ToString()
        {
            string large = null;
            if (PercentageValue != 0)
            {
                large = PercentageValue.ToString("##,0.##") + "%";
            }
            if (FixedValue != null && FixedValue.Value != 0)
            {
                large = (large == null) ? FixedValue.ToString() : large + " & " + FixedValue.ToString();
            }
            if (large == null)
                large = "0%";

            return large;
        }

        /// <summary> The fixed amount of the fee if present, otherwise its percentage value. </summary>
        public decimal Value
        {
            get
            {
                // Whenever a fixed part exists, it wins, even if a percentage is also set.
                if (FixedValue != null)
                    return FixedValue.Value;

                return PercentageValue;
            }
        }

        /// <summary>
        /// Creates a new AppliedFee instance from the given values.
        /// </summary>
        /// <param name="feeDataID">ID of the FeeData the new instance's based upon to</param>
        /// <param name="type">The type of the new instance</param>
        /// <param name="name">The name of the new instance</param>
        /// <param name="percent">The percentage value of the new instance</param>
        public static AppliedFee Create(ulong feeDataID, uint groupIndex, FeeTypes type, string name, decimal percent)
        {
            return new AppliedFee(feeDataID, groupIndex, type, name, percent, null);
        }

        /// <summary>
        /// Creates a new AppliedFee instance from the given values.
        /// </summary>
        /// <param name="feeDataID">ID of the FeeData the new instance's based upon to</param>
        /// <param name="type">The type of the new instance</param>
        /// <param name="name">The name of the new instance</param>
        /// <param name="value">The fixed value of the new instance</param>
        public static AppliedFee Create(ulong feeDataID, uint groupIndex, FeeTypes type, string name, Price value)
        {
            // Unlike the percentage overloads, the fixed-value overloads return null for a null
            // value.
            if (value == null)
                return null;

            return new AppliedFee(feeDataID, groupIndex, type, name, 0, value);
        }

        /// <summary>
        /// Creates a new pure-fixed AppliedFee instance from the given value.
        /// </summary>
        /// <param name="value">The fixed value of the new instance</param>
        public static AppliedFee Create(string name, Price value)
        {
            if (value == null)
                return null;

            return new AppliedFee(0, 0, FeeTypes.Unknown, name, 0, value);
        }

        /// <summary>
        /// Creates a new pure-percentage AppliedFee instance from the given values.
        /// </summary>
        /// <param name="percent">The percentage value of the new instance</param>
        public static AppliedFee Create(string name, decimal percent)
        {
            return Create(0, 0, FeeTypes.Unknown, name, percent);
        }

        /// <summary>
        /// Creates a new pure-fixed AppliedFee instance from the given value.
        /// </summary>
        /// <param name="value">The fixed value of the new instance</param>
        public static AppliedFee Create(Price value)
        {
            return Create(string.Empty, value);
        }

        /// <summary>
        /// Creates a new pure-percentage AppliedFee instance from the given values.
        /// </summary>
        /// <param name="percent">The percentage value of the new instance</param>
        public static AppliedFee Create(decimal percent)
        {
            return Create(string.Empty, percent);
        }

        public static AppliedFee Clone(AppliedFee fee)
        {
            if (fee == null)
                return null;

            // FixedValue goes through Price.Clone, so the new fee does not share the caller's
            // Price reference.
            return new AppliedFee(fee.FeeDataID, fee.GroupIndex, fee.Type, fee.Name, fee.PercentageValue, Price.Clone(fee.FixedValue));
        }

        /// <summary> Clones the instance </summary>
        public AppliedFee Clone()
        {
            return Clone(this);
        }

        public bool IsEmpty
        {
            get
            {
                // Applies the fee to a price of 1 and checks that the net change is zero. For
                // example, +10% with a fixed -0.1 counts as empty, because 1 × 1.1 − 0.1 = 1.
                return ToFixed(Price.Create(1)).Value == 0;
            }
        }

        #region Operators

        /// <summary>
        /// Adds the fee on the price and gets the result.
        /// (Performs some slight percentage to fixed value conversions for precise calculation)
        /// </summary>
        public static Price operator +(Price price, AppliedFee fee)
        {
            // A null fee leaves the amount unchanged.
            if (fee == null)
                return Price.Clone(price);

            // The percentage is applied first and the fixed part second. Price 200 with 10% and +5
            // gives 200 × 1.1 + 5 = 225.
            price *= (100 + fee.PercentageValue) / 100;
            if (fee.FixedValue != null)
            {
                price += fee.FixedValue;
            }

            return price;
        }

        /// <summary>
        /// Adds the fee on the price and gets the result.
        /// (Performs some slight percentage to fixed value conversions for precise calculation)
        /// </summary>
        public static Price operator +(AppliedFee fee, Price price)
        {
            return price + fee;
        }

        /// <summary>
        /// Subtracts the price of the fees and gets the result.
        /// (Performs some slight percentage to fixed value conversions for precise calculation)
        /// </summary>
        public static Price operator -(Price price, AppliedFee fee)
        {
            if (fee == null)
                return Price.Clone(price);

            // The fixed part is removed before the percentage, the reverse of the order in the
            // addition operator. Price 225 with 10% and +5 gives (225 − 5) × 0.9 = 198.
            if (fee.FixedValue != null)
            {
                price -= fee.FixedValue;
            }
            price *= (100 - fee.PercentageValue) / 100;

            return price;
        }

        /// <summary>
        /// Unifies the two fees values in a single fee.
        /// </summary>
        public static AppliedFee operator +(AppliedFee fee1, AppliedFee fee2)
        {
            // When one side is null, the result is a clone of the other side.
            if (fee1 == null)
                return Clone(fee2);
            else if (fee2 == null)
                return Clone(fee1);

            // The combined fee keeps only fee1's GroupIndex. FeeDataID, Type and Name are reset.
            return new AppliedFee(0, fee1.GroupIndex, FeeTypes.Unknown, string.Empty, fee1.PercentageValue + fee2.PercentageValue, fee1.FixedValue + fee2.FixedValue);
        }
        
        /// <summary>
        /// The single fee goes first and null entries are skipped. The array's order is kept.
        /// </summary>
        public static AppliedFee[] operator +(AppliedFee fee, AppliedFee[] fees)
        {
            var list = new List<AppliedFee>();
            if (fee != null)
                list.Add(fee);
            if (fees != null)
                list.AddRange(fees);
            return list.ToArray();
        }

        /// <summary>
        /// The array's order is kept, the single fee is appended last, and null entries are
        /// skipped.
        /// </summary>
        public static AppliedFee[] operator +(AppliedFee[] fees, AppliedFee fee)
        {
            var list = new List<AppliedFee>();
            if (fees != null)
                list.AddRange(fees);
            if (fee != null)
                list.Add(fee);
            return list.ToArray();
        }

        /// <summary> Changes currency of AppliedFee. </summary>
        public static AppliedFee operator ^(AppliedFee fee, CurrencyData currency)
        {
            if (fee == null)
                return null;

            // The fee is cloned first, so ChangeTo is called on the copy rather than on the
            // caller's fee.
            fee = AppliedFee.Clone(fee);
            if (fee.FixedValue != null)
                fee.FixedValue.ChangeTo(currency);
            return fee;
        }

        /// <summary>
        /// Gets the Percentage value of the fee as decimal.
        /// </summary>
        public static explicit operator decimal(AppliedFee fee)
        {
            // A null fee converts to 0 percent.
            if (fee == null)
                return 0;

            return fee.PercentageValue;
        }

        /// <summary>
        /// Gets the fixed value of the tax as price object.
        /// </summary>
        public static explicit operator Price(AppliedFee fee)
        {
            if (fee == null)
                return null;

            // This returns the fee's own FixedValue reference, which may be null.
            return fee.FixedValue;
        }

        /// <summary>
        /// Gets the string representation of the AppliedFee instance.
        /// </summary>
        public static implicit operator string(AppliedFee fee)
        {
            // A null fee displays as "0%", matching ToString for an empty fee.
            return fee == null ? "0%" : fee.ToString();
        }

        /// <summary>
        /// Creates a new pure-percentage AppliedFee instance consists of the given value.
        /// </summary>
        public static explicit operator AppliedFee(decimal percent)
        {
            return Create(percent);
        }

        #endregion

        /// <summary>
        /// Resolves the total applied fee on the given price.
        /// </summary>
        public AppliedFee ToPercentage(Price price)
        {
            // A null or zero price returns an empty fee instead of dividing by zero.
            if (price == null || price == 0)
                return new AppliedFee();

            // Price 200 with 10% and +5 gives 225, and (225 × 100) / 200 − 100 = 12.5%.
            var total = price + this;

            return Create((total.Value * 100) / price.Value - 100);
        }

        public AppliedFee ToFixed(Price price)
        {
            // The result is the net change the fee makes on this price, kept under this fee's
            // Name. Price 200 with 10% and +5 gives 25.
            var total = price + this;

            return (total - price).ToAppliedFee(Name);
        }
        #region Constructors

        /// <summary>
        /// Creates a new AppliedFee instance from the given values.
        /// </summary>
        private AppliedFee(ulong feeDataID, uint groupIndex, FeeTypes type, string name, decimal percentageValue, Price fixedValue)
            : base()
        {
            this.FeeDataID = feeDataID;
            this.Name = name;
            this.PercentageValue = percentageValue;
            this.FixedValue = fixedValue;
            this.GroupIndex = groupIndex;
            this.Type = type;
        }

        /// <summary>
        /// Creates a new empty (0% and 0) AppliedFee instance.
        /// </summary>
        public AppliedFee()
            : base()
        {
            // This is the empty fee: 0%, no fixed part, and Unknown type.
            this.FeeDataID = 0;
            this.Name = string.Empty;
            this.PercentageValue = 0;
            this.FixedValue = null;
            this.GroupIndex = 0;
            this.Type = FeeTypes.Unknown;
        }

        #endregion
    }
}
