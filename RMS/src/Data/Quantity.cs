/*
 * Represents an amount in an optional unit, where a null unit is the base and a unit's Conversion
 * factor turns its values into base values. The ^ operator converts between units. Arithmetic uses
 * it to bring the right operand into the left one's unit, and comparisons use it to bring both
 * operands to the base. Unlike Price, a null quantity mostly acts as zero: arithmetic returns the
 * other operand and comparisons test against 0.
 */
using System;

using System.Runtime.Serialization;

using ProtoBuf;

namespace RMS.Data
{
    [ProtoContract, DataContract]
    public sealed class Quantity
    {
        #region Attributes
        [ProtoMember(1), DataMember]
        public Decimal Value { get; private set; }

        [ProtoMember(2), DataMember]
        public UnitData Unit { get; private set; }
        #endregion

        #region Methods
        private Quantity(Decimal value, UnitData unit)
        {
            Value = value;
            Unit = unit;
        }
        public Quantity()
        {
            Value = 0;
            Unit = null;
        }

        public static Quantity Clone(Quantity quantity)
        {
            if(quantity == null) return null;
            return Create(quantity.Value, quantity.Unit);
        }

        public static Quantity Create(decimal value, UnitData unit = null)
        {
            return new Quantity(value, unit);
        }

        /// <summary>
        /// Converting 2 in a unit with factor 1000 to a unit with factor 1 gives 2 * 1000 / 1 =
        /// 2000. Converting to null only multiplies by the source factor, and converting from null
        /// only divides by the target factor.
        /// </summary>
        public static Quantity operator ^(Quantity q, UnitData u)
        {
            if(q == null) return null;
            if(u == null) return q.Unit == null ? Clone(q) : Create(q.Value * q.Unit.Conversion, null);
            if(q.Unit == null) return Create(q.Value / u.Conversion, u);
            return Create(q.Value * q.Unit.Conversion / u.Conversion, u);
        }

        public static Quantity operator +(Quantity q, decimal d)
        {
            if(q == null) return Create(d, null);
            return Create(q.Value + d, q.Unit);
        }
        public static Quantity operator +(Quantity q1, Quantity q2)
        {
            // The ^= reassigns only the local parameter, so the caller's object is unchanged and
            // the sum keeps the left unit.
            if(q1 == null) return Clone(q2);
            if(q2 == null) return Clone(q1);
            q2 ^= q1.Unit;
            return q1 + q2.Value;
        }

        public static Quantity operator -(Quantity q, decimal d) { return q + (-d); }
        public static Quantity operator -(Quantity q1, Quantity q2)
        {
            // With no left operand, returns the right operand negated in its own unit.
            if(q1 == null) return q2 == null ? null : Create(-q2.Value, q2.Unit);
            if(q2 == null) return Clone(q1);
            q2 ^= q1.Unit;
            return q1 - q2.Value;
        }

        public static Quantity operator *(Quantity q, decimal d)
        {
            if(q == null) return null;
            return Create(q.Value * d, q.Unit);
        }

        public static Quantity operator /(Quantity q, decimal d)
        {
            if(q == null) return null;
            return Create(q.Value / d, q.Unit);
        }
        /// <summary>
        /// Returns a unitless ratio of both amounts in base units. For example, 500 in the base
        /// unit over 2 in a unit with factor 1000 is 500 / 2000 = 0.25. A null numerator gives 0,
        /// and a null denominator throws DivideByZeroException.
        /// </summary>
        public static decimal operator /(Quantity q1, Quantity q2)
        {
            if(q1 == null) return 0;
            if(q2 == null) throw new DivideByZeroException();

            return (q1.Value * (q1.Unit == null ? 1 : q1.Unit.Conversion)) /
                (q2.Value * (q2.Unit == null ? 1 : q2.Unit.Conversion));
        }

        /// <summary>
        /// A value with no unit prints followed by ' ?', and a null quantity converts to '0 ?'.
        /// </summary>
        public override string ToString() { return Unit == null ? Value + " ?" : Value.ToString(Unit.FormatString); }
        public static implicit operator string(Quantity q) { return q == null ? "0 ?" : q.ToString(); }

        /// <summary>
        /// Both sides are reduced to base units before comparing, and the object casts keep the
        /// null checks from re-entering this operator.
        /// </summary>
        public static bool operator ==(Quantity q1, Quantity q2)
        {
            if((object)q1 == null && (object)q2 == null) return true;
            if((object)q1 == null || (object)q2 == null) return false;
            q1 ^= null;
            q2 ^= null;
            return q1.Value == q2.Value;
        }
        public static bool operator !=(Quantity q1, Quantity q2)
        {
            q1 ^= null;
            q2 ^= null;
            if(q1 == null && q2 == null) return false;
            if(q1 == null || q2 == null) return true;
            return q1.Value != q2.Value;
        }
        /// <summary>
        /// A null side counts as zero, so null &gt; q holds only when q is negative.
        /// </summary>
        public static bool operator >(Quantity q1, Quantity q2)
        {
            q1 ^= null;
            q2 ^= null;
            if(q1 == null && q2 == null) return false;
            if(q1 == null) return q2.Value < 0;
            if(q2 == null) return q1.Value > 0;
            return q1.Value > q2.Value;
        }
        public static bool operator >=(Quantity q1, Quantity q2)
        {
            q1 ^= null;
            q2 ^= null;
            if(q1 == null && q2 == null) return true;
            if(q1 == null) return q2.Value <= 0;
            if(q2 == null) return q1.Value >= 0;
            return q1.Value >= q2.Value;
        }
        /// <summary>
        /// The less-than forms swap the operands and reuse the greater-than logic.
        /// </summary>
        public static bool operator <(Quantity q1, Quantity q2) { return q2 > q1; }
        public static bool operator <=(Quantity q1, Quantity q2) { return q2 >= q1; }

        /// <summary>
        /// Comparisons with a decimal use the value in the quantity's own unit with no conversion,
        /// and a null quantity counts as zero.
        /// </summary>
        public static bool operator >(Quantity q, decimal d)
        {
            if(q == null) return d < 0;
            return q.Value > d;
        }
        public static bool operator >=(Quantity q, decimal d)
        {
            if(q == null) return d <= 0;
            return q.Value >= d;
        }

        public static bool operator <(Quantity q, decimal d)
        {
            if(q == null) return d > 0;
            return q.Value < d;
        }
        public static bool operator <=(Quantity q, decimal d)
        {
            if(q == null) return d >= 0;
            return q.Value <= d;
        }

        public static bool operator ==(Quantity q, decimal d)
        {
            if(q == null) return d == 0;
            return q.Value == d;
        }
        public static bool operator !=(Quantity q, decimal d)
        {
            if(q == null) return d != 0;
            return q.Value != d;
        }
        #endregion
    }
}
