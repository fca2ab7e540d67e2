/*
 * Stores an RGBA colour as four bytes and converts it to and from one int, packed with red in the
 * highest byte down to alpha in the lowest.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace RMS.Data
{
    [ProtoContract]
    [DataContract]
    public class Colour
    {
        [ProtoMember(1)]
        [DataMember]
        public byte Red { get; private set; }

        [ProtoMember(2)]
        [DataMember]
        public byte Green { get; private set; }

        [ProtoMember(3)]
        [DataMember]
        public byte Blue { get; private set; }

        [ProtoMember(4)]
        [DataMember]
        public byte Alpha { get; private set; }

        private Colour() : base() { }

        public Colour(byte red, byte green, byte blue, byte alpha) : base()
        {
            Red = red;
            Green = green;
            Blue = blue;
            Alpha = alpha;
        }

        /// <summary>
        /// Unpacks each byte by shift and mask: 0x11223344 gives Red 0x11, Green 0x22, Blue 0x33
        /// and Alpha 0x44. The mask drops sign-extended bits, so negative ints unpack too.
        /// </summary>
        public Colour(int index) : base()
        {
            Red = (byte)((index >> 0x18) & 0xFF);
            Green = (byte)((index >> 0x10) & 0xFF);
            Blue = (byte)((index >> 0x8) & 0xFF);
            Alpha = (byte)((index >> 0x0) & 0xFF);
        }

        public static explicit operator int (Colour color)
        {
            // This is the inverse of the int constructor. A red value of 0x80 or more lands in the
            // sign bit, so the int is negative.
            return (color.Red << 0x18) + (color.Green << 0x10) + (color.Blue << 0x8) + color.Alpha;
        }
    }
}
