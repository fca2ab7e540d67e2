/*
 * Represents a decimal amount in an optional currency, where a null currency acts as the base with
 * conversion factor 1. Conversion multiplies by the source factor and divides by the target
 * factor. Most operators between two prices first convert the right operand into the left one's
 * currency, so results keep the left currency. Text uses the currency's format string or the
 * global default, and Parse reads the K/M/B/T suffixes that ToShortString writes. The fee
 * operators merge fees per group and apply the groups in a fixed order, passing the running price
 * from one group to the next.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using System.Runtime.Serialization;

using ProtoBuf;

namespace RMS.Data
{
	[ProtoContract, DataContract]
	public class Price
	{
		#region Attributes
		[ProtoMember(1), DataMember]
		public Decimal Value { get; private set; }

		[ProtoMember(2), DataMember]
		public CurrencyData Currency { get; private set; }
		#endregion

		#region Methods
		/// <summary>
		/// Returns a new price and leaves this one untouched. For example, 10 in a currency with
		/// factor 3, converted to one with factor 1.5, gives 10 * 3 / 1.5 = 20. A zero factor on
		/// either side yields null rather than a division error.
		/// </summary>
		public Price ConvertTo(CurrencyData currency)
		{
			Decimal targetConversion = currency == null ? 1M : currency.Conversion;
			Decimal sourceConversion = Currency == null ? 1M : Currency.Conversion;

			if(targetConversion == 0M || sourceConversion == 0M) return null;

			return Create(Value * sourceConversion / targetConversion, currency);
		}
		/// <summary>
		/// Uses the same arithmetic as ConvertTo but rewrites this instance in place. It returns
		/// false, leaving the instance unchanged, when either factor is zero.
		/// </summary>
		public Boolean ChangeTo(CurrencyData currency)
		{
			Decimal targetConversion = currency == null ? 1M : currency.Conversion;
			Decimal sourceConversion = Currency == null ? 1M : Currency.Conversion;

			if(targetConversion == 0M || sourceConversion == 0M) return false;

			Value = Value * sourceConversion / targetConversion;
			Currency = currency;
			return true;
		}

		public static Price Clone(Price price)
		{
			if(price == null) return null;
			return Create(price.Value, price.Currency);
		}

		public override String ToString() { return Value.ToString(Currency == null ? RMS.Common.GlobalSettings.DefaultCurrencyFormat : Currency.FormatString, Common.GlobalSettings.NumberFormat); }
		/// <summary>
		/// Without the currency, keeps only the first run of digits, '#', ',' and '.' from the
		/// currency format and drops the symbols around it. If the format has no such run, it falls
		/// back to '##,0.##'.
		/// </summary>
		public String ToString(Boolean currencyIncluded)
		{
			if(!currencyIncluded)
			{
				Match match = Regex.Match(Currency == null ? RMS.Common.GlobalSettings.DefaultCurrencyFormat : Currency.FormatString, "([0#,\\.]+)");
				if(!match.Success) return Value.ToString("##,0.##", Common.GlobalSettings.NumberFormat);
				else return Value.ToString(match.Groups[1].Value, Common.GlobalSettings.NumberFormat);
			}
			else return ToString();
		}
		/// <summary>
		/// Scales the value by the largest of thousand, million, billion or trillion that its
		/// magnitude reaches, checked from the largest down. The sign is kept because the division
		/// uses Value, not the absolute value.
		/// </summary>
		public String ToShortString(
			Int32 decimalDigits = 11,
			Boolean currencyIncluded = true,
			String ThousandReplacer = "K", String MillionReplacer = "M", String BillionReplacer = "B", String TrillionReplacer = "T"
		)
		{
			String shorten;
			Decimal d = Math.Abs(Value);
			if(d >= 1000000000000M)
			{
				shorten = TrillionReplacer;
				d = Value / 1000000000000M;
			}
			else if(d >= 1000000000M)
			{
				shorten = BillionReplacer;
				d = Value / 1000000000M;
			}
			else if(d >= 1000000M)
			{
				shorten = MillionReplacer;
				d = Value / 1000000M;
			}
			else if(d >= 1000M)
			{
				shorten = ThousandReplacer;
				d = Value / 1000M;
			}
			else
			{
				shorten = "";
				d = Value;
			}

			// Builds '.' followed by decimalDigits '#' marks; with zero digits only the bare '.'
			// remains and it is left out. For 1,234,567 with two digits the pattern becomes
			// '##,0.##M ', and the scaled value 1.234567 prints as 1.23M followed by a space.
			String numberFormat = ".";
			for(Int32 a = 0; a < decimalDigits; a++) numberFormat += "#";
			shorten = "##,0" + (numberFormat.Length > 1 ? (numberFormat) : "") + shorten + " ";

			// When the currency is included, the numeric part of the currency format is swapped
			// for the shortened pattern, so the symbols around it stay in place.
			return d.ToString(currencyIncluded ? Regex.Replace(Currency == null ? RMS.Common.GlobalSettings.DefaultCurrencyFormat : Currency.FormatString, "([0#,\\.]+)", shorten) : shorten, Common.GlobalSettings.NumberFormat);
		}
		/// <summary>
		/// Reverses ToShortString. It strips every character other than signs, digits, ',', '.' and
		/// the suffix strings, then treats the last remaining character as a possible suffix. For
		/// '15K' this leaves '15', which is multiplied by 1000 to give 15000. Only a single
		/// character is compared against each suffix, and Decimal.Parse throws when the remaining
		/// text is not a number.
		/// </summary>
		public static Price Parse(
			String input, CurrencyData currency,
			String ThousandReplacer = "K", String MillionReplacer = "M", String BillionReplacer = "B", String TrillionReplacer = "T"
		)
		{
			String inputOnlyNumbers = Regex.Replace(input, "([^\\+\\-0-9,\\." + ThousandReplacer + MillionReplacer + BillionReplacer + TrillionReplacer + "])", "");
			String shortener = inputOnlyNumbers.Substring(inputOnlyNumbers.Length - 1);
			inputOnlyNumbers = inputOnlyNumbers.Length > 1 ? inputOnlyNumbers.Substring(0, inputOnlyNumbers.Length - 1) : "";

			Price price = new Price();

			if(shortener == TrillionReplacer)
			{
				price.Value = Decimal.Parse(inputOnlyNumbers, Common.GlobalSettings.NumberFormat) * 1000000000000M;
			}
			else if(shortener == BillionReplacer)
			{
				price.Value = Decimal.Parse(inputOnlyNumbers, Common.GlobalSettings.NumberFormat) * 1000000000M;
			}
			else if(shortener == MillionReplacer)
			{
				price.Value = Decimal.Parse(inputOnlyNumbers, Common.GlobalSettings.NumberFormat) * 1000000M;
			}
			else if(shortener == ThousandReplacer)
			{
				price.Value = Decimal.Parse(inputOnlyNumbers, Common.GlobalSettings.NumberFormat) * 1000M;
			}
			else
			{
				// With no suffix the last character belongs to the number and is appended back.
				// This branch parses with the shared number format, like the suffixed branches.
				price.Value = Decimal.Parse(inputOnlyNumbers + shortener, Common.GlobalSettings.NumberFormat);
			}

			price.Currency = currency;

			return price;
		}

		/// <summary>
		/// Converts first, so the text uses the target currency's format string.
		/// </summary>
		public String ToString(CurrencyData currency) { return ConvertTo(currency).ToString(); }
		public Price Clone() { return Clone(this); }
		#region Functions
		/// <summary>
		/// Fees that share a GroupIndex are summed into one fee, seeded with an empty fee of that
		/// group, so each group is applied once.
		/// </summary>
		public static Price operator +(Price price, AppliedFee[] fees)
		{
			// combine up duplicated fees
			Dictionary<uint, AppliedFee> appliedFees = new Dictionary<uint, AppliedFee>();
			for(int f = 0; f < fees.Length; f++)
			{
				if(!appliedFees.ContainsKey(fees[f].GroupIndex))
					appliedFees[fees[f].GroupIndex] = AppliedFee.Create(0, fees[f].GroupIndex, FeeTypes.Unknown, string.Empty, 0M);
				appliedFees[fees[f].GroupIndex] += fees[f];
			}
			// The merged fees are copied out of the dictionary, whose enumeration order is not the
			// group order, and are then put in ascending GroupIndex order by an exchange sort.
			fees = new AppliedFee[appliedFees.Count];
			appliedFees.Values.CopyTo(fees, 0);
			
			// sort by GroupIndex
			for(int f = 0; f < fees.Length - 1; f++)
			{
				for(int ff = f + 1; ff < fees.Length; ff++)
				{
					if(fees[f].GroupIndex > fees[ff].GroupIndex)
					{
						AppliedFee buff = fees[f];
						fees[f] = fees[ff];
						fees[ff] = buff;
					}
				}
			}

			// apply fees
			for(int f = 0; f < fees.Length; f++) price += fees[f];

			// Each group is added to the price produced by the lower groups, so for groups 1 and 2
			// the second group is applied to the price plus group 1.
			return price;
		}
		/// <summary>
		/// Mirrors the + overload but sorts the groups descending and subtracts them. The highest
		/// group comes off first, the reverse of the order in which + adds them.
		/// </summary>
		public static Price operator -(Price price, AppliedFee[] fees)
		{
			// combine up duplicated fees
			Dictionary<uint, AppliedFee> appliedFees = new Dictionary<uint, AppliedFee>();
			for(int f = 0; f < fees.Length; f++)
			{
				if(!appliedFees.ContainsKey(fees[f].GroupIndex))
					appliedFees[fees[f].GroupIndex] = AppliedFee.Create(0, fees[f].GroupIndex, FeeTypes.Unknown, string.Empty, 0M);
				appliedFees[fees[f].GroupIndex] += fees[f];
			}
			fees = new AppliedFee[appliedFees.Count];
			appliedFees.Values.CopyTo(fees, 0);
			
			// sort by GroupIndex
			for(int f = 0; f < fees.Length - 1; f++)
			{
				for(int ff = f + 1; ff < fees.Length; ff++)
				{
					if(fees[f].GroupIndex < fees[ff].GroupIndex)
					{
						AppliedFee buff = fees[f];
						fees[f] = fees[ff];
						fees[ff] = buff;
					}
				}
			}

			// apply fees
			for(int f = 0; f < fees.Length; f++) price -= fees[f];

			return price;
		}
		/// <summary>
		/// Returns each fee turned into a fixed amount through ToFixed, ordered by ascending
		/// GroupIndex. Unlike +, fees in a group stay separate. Every fee in a group is fixed
		/// against the same running price, which grows by the group's sum only after the whole
		/// group is processed.
		/// </summary>
		public AppliedFee[] GetFixedFees(AppliedFee[] fees)
		{
			Dictionary<uint, List<AppliedFee>> appliedFees = new Dictionary<uint, List<AppliedFee>>();
			for(int f = 0; f < fees.Length; f++)
			{
				if(!appliedFees.ContainsKey(fees[f].GroupIndex))
					appliedFees[fees[f].GroupIndex] = new List<AppliedFee>();
				appliedFees[fees[f].GroupIndex].Add(fees[f]);
			}
			List<AppliedFee>[] sortedFees = new List<AppliedFee>[appliedFees.Count];
			appliedFees.Values.CopyTo(sortedFees, 0);
			for(int f = 0; f < sortedFees.Length - 1; f++)
			{
				for(int ff = f + 1; ff < sortedFees.Length; ff++)
				{
					// Groups are ordered by their first fee, because every fee in a list shares
					// that list's GroupIndex.
					if(sortedFees[f][0].GroupIndex > sortedFees[ff][0].GroupIndex)
					{
						List<AppliedFee> buff = sortedFees[f];
						sortedFees[f] = sortedFees[ff];
						sortedFees[ff] = buff;
					}
				}
			}

			List<AppliedFee> result = new List<AppliedFee>();
			// Works on a copy, so this price itself stays unchanged.
			Price price = this.Clone();
			for(int f = 0; f < sortedFees.Length; f++)
			{
				AppliedFee sumOfAppliedFeesInGroup = new AppliedFee();
				for(int ff = 0; ff < sortedFees[f].Count; ff++)
				{
					result.Add(sortedFees[f][ff].ToFixed(price));
					sumOfAppliedFeesInGroup += sortedFees[f][ff];
				}
				price += sumOfAppliedFeesInGroup;
			}

			return result.ToArray();
		}
		/// <summary>
		/// A null operand yields a copy of the other operand. A failed conversion (zero factor)
		/// yields a copy of the left operand and ignores the right one. Otherwise the result is in
		/// the left operand's currency.
		/// </summary>
		public static Price operator +(Price obj1, Price obj2)
		{
			if(obj1 == null) return Clone(obj2);
			if(obj2 == null) return Clone(obj1);

			Price obj1a = obj2.ConvertTo(obj1.Currency);
			if(obj1a == null) return Clone(obj1);

			return Create(obj1.Value + obj1a.Value, obj1.Currency);
		}
		/// <summary>
		/// Uses the same null and conversion handling as +, so a null left operand gives a copy of
		/// the right operand as it is.
		/// </summary>
		public static Price operator -(Price obj1, Price obj2)
		{
			if(obj1 == null) return Clone(obj2);
			if(obj2 == null) return Clone(obj1);

			Price obj1a = obj2.ConvertTo(obj1.Currency);
			if(obj1a == null) return Clone(obj1);

			return Create(obj1.Value - obj1a.Value, obj1.Currency);
		}
		/// <summary>
		/// Adds a plain number in the price's own currency with no conversion; a null price gives
		/// null.
		/// </summary>
		public static Price operator +(Price obj, Decimal value)
		{
			if(obj == null) return null;

			return Create(obj.Value + value, obj.Currency);
		}
		public static Price operator -(Price obj, Decimal value) { return obj + (-value); }
		public static Price operator *(Price obj, Decimal value)
		{
			if(obj == null) return null;

			return Create(obj.Value * value, obj.Currency);
		}
		/// <summary>
		/// Division or remainder by zero returns null rather than throwing.
		/// </summary>
		public static Price operator /(Price obj, Decimal value)
		{
			if(obj == null || value == 0M) return null;

			return Create(obj.Value / value, obj.Currency);
		}
		public static Price operator %(Price obj, Decimal value)
		{
			if(obj == null || value == 0M) return null;

			return Create(obj.Value % value, obj.Currency);
		}
		public static Price operator +(Decimal value, Price obj) { return obj + value; }
		public static Price operator -(Decimal value, Price obj)
		{
			if(obj == null) return null;

			return Create(value - obj.Value, obj.Currency);
		}
		public static Price operator *(Decimal value, Price obj) { return obj * value; }
		/// <summary>
		/// Changes the instance itself and returns it, so every other reference to the same price
		/// sees the new value.
		/// </summary>
		public static Price operator ++(Price obj)
		{
			if(obj == null) return null;

			++obj.Value;
			return obj;
		}
		public static Price operator --(Price obj)
		{
			if(obj == null) return null;

			--obj.Value;
			return obj;
		}
		/// <summary>
		/// Compares after converting the right price into the left one's currency. The object casts
		/// keep the null checks from calling this operator again. A zero conversion factor makes
		/// the prices unequal.
		/// </summary>
		public static Boolean operator ==(Price obj1, Price obj2)
		{
			if((object) obj1 == null && (object) obj2 == null) return true;
			if((object) obj1 == null || (object) obj2 == null) return false;

			Price obj2a = obj2.ConvertTo(obj1.Currency);
			if(obj2a == null) return false;

			return obj1.Value == obj2a.Value;
		}
		public static Boolean operator !=(Price obj1, Price obj2)
		{
			if(obj1 == null && obj2 == null) return false;
			if(obj1 == null || obj2 == null) return true;

			Price obj2a = obj2.ConvertTo(obj1.Currency);
			if(obj2a == null) return true;

			return obj1.Value != obj2a.Value;
		}
		/// <summary>
		/// Compares the raw value in the price's own currency, with no conversion.
		/// </summary>
		public static Boolean operator ==(Price obj, Decimal value)
		{
			if(obj == null) return false;

			return obj.Value == value;
		}
		public static Boolean operator !=(Price obj, Decimal value)
		{
			if(obj == null) return true;

			return obj.Value != value;
		}
		public static Boolean operator ==(Decimal value, Price obj) { return obj == value; }
		public static Boolean operator !=(Decimal value, Price obj) { return obj != value; }
		/// <summary>
		/// The ordering operators return false when either side is null or the conversion fails, so
		/// in those cases both a &lt; b and a &gt;= b are false.
		/// </summary>
		public static Boolean operator >(Price obj1, Price obj2)
		{
			if(obj1 == null || obj2 == null) return false;

			Price obj2a = obj2.ConvertTo(obj1.Currency);
			if(obj2a == null) return false;

			return obj1.Value > obj2a.Value;
		}
		public static Boolean operator <(Price obj1, Price obj2)
		{
			if(obj1 == null || obj2 == null) return false;

			Price obj2a = obj2.ConvertTo(obj1.Currency);
			if(obj2a == null) return false;

			return obj1.Value < obj2a.Value;
		}
		public static Boolean operator >=(Price obj1, Price obj2)
		{
			if(obj1 == null || obj2 == null) return false;

			Price obj2a = obj2.ConvertTo(obj1.Currency);
			if(obj2a == null) return false;

			return obj1.Value >= obj2a.Value;
		}
		public static Boolean operator <=(Price obj1, Price obj2)
		{
			if(obj1 == null || obj2 == null) return false;

			Price obj2a = obj2.ConvertTo(obj1.Currency);
			if(obj2a == null) return false;

			return obj1.Value <= obj2a.Value;
		}
		public static Boolean operator >(Price obj, Decimal value)
		{
			if(obj == null) return false;

			return obj.Value > value;
		}
		public static Boolean operator <(Price obj, Decimal value)
		{
			if(obj == null) return false;

			return obj.Value < value;
		}
		public static Boolean operator >=(Price obj, Decimal value)
		{
			if(obj == null) return false;

			return obj.Value >= value;
		}
		public static Boolean operator <=(Price obj, Decimal value)
		{
			if(obj == null) return false;

			return obj.Value <= value;
		}
		/// <summary>
		/// The decimal-first forms swap the operands and flip the comparison.
		/// </summary>
		public static Boolean operator >(Decimal value, Price obj) { return obj < value; }
		public static Boolean operator <(Decimal value, Price obj) { return obj > value; }
		public static Boolean operator >=(Decimal value, Price obj) { return obj <= value; }
		public static Boolean operator <=(Decimal value, Price obj) { return obj >= value; }
		/// <summary>
		/// Converts a price to another currency, written as price ^ currency.
		/// </summary>
		public static Price operator ^(Price price, CurrencyData currency)
		{
			if(price == null) return null;
			return price.ConvertTo(currency);
		}
		#endregion
		/// <summary>
		/// A Price argument uses the currency-aware equality. Anything else is unboxed as Decimal,
		/// so a boxed value of another type, such as the int 5, throws the caught cast exception
		/// and counts as unequal.
		/// </summary>
		public override Boolean Equals(object obj)
		{
			if(obj == null) return false;
			if(obj is Price) return this == (Price) obj;

			try { return this == (Decimal) obj; }
			catch(InvalidCastException) { return false; }
		}
		/// <summary>
		/// Hashes the value converted into the base currency, in line with ==, which also compares
		/// across currencies.
		/// </summary>
		public override Int32 GetHashCode() { return ConvertTo(null).Value.GetHashCode(); }

		public static Price Create(Decimal value, CurrencyData currency)
		{
			Price inst = new Price();

			inst.Value = value;
			inst.Currency = currency;

			return inst;
		}
		public static Price Create(Decimal value) { return Create(value, null); }

		/// <summary>
		/// Starts at zero with no currency, which ConvertTo treats as factor 1.
		/// </summary>
		public Price() { Value = 0M; Currency = null; }
		#region ToAppliedFee
		public AppliedFee ToAppliedFee(String name) { return AppliedFee.Create(name, this); }
		public AppliedFee ToAppliedFee() { return AppliedFee.Create(this); }

		public static explicit operator AppliedFee(Price data) { return AppliedFee.Create(data); }
		#endregion
		#region String
		/// <summary>
		/// A null price becomes an empty string instead of throwing.
		/// </summary>
		public static implicit operator String(Price data) { return (object) data == null ? String.Empty : data.ToString(); }
		#endregion
		#endregion
	}
}
