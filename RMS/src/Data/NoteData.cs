/*
 * Represents a suggested note whose identity is its normalized text. Create trims the input,
 * collapses runs of spaces and title-cases it with the current culture, and returns null for null
 * or blank text. The operators, Equals and GetHashCode compare only Text, ignoring ID, HitCount
 * and LastUpdate, and a plain string is first normalized through Create before comparing. HitCount
 * and LastUpdate have public setters so a stored note can be updated in place.
 */
using System;
using System.Linq;
using ProtoBuf;
using System.Runtime.Serialization;
using System.Globalization;

namespace RMS.Data
{
    /// <summary>
    /// A data structure to handle suggested notes.
    /// </summary>
    [ProtoContract, DataContract]
    public class NoteData : IUniqueID, IHistorical, ICloneable<NoteData>
    {
        [ProtoMember(1), DataMember]
        public ulong ID { get; private set; }
        [ProtoMember(2), DataMember]
        public string Text { get; private set; }
        [ProtoMember(3), DataMember]
        public uint HitCount { get; set; }
        [ProtoMember(4), DataMember]
        public DateTime LastUpdate { get; set; }

        private NoteData() { }

        /// <summary>
        /// No separate creation time is stored, so CreationTime simply reports LastUpdate.
        /// </summary>
        public DateTime CreationTime
        {
            get { return this.LastUpdate; }
        }
        public static NoteData Create(ulong id, string text, uint hitCount, DateTime lastUpdate)
        {
            if (text == null) return null;
            text = text.Trim();
            if (text == string.Empty) return null;
            var note = new NoteData();
            note.ID = id;
            // Example: "extra   spicy" splits on single spaces with empty pieces dropped, joins
            // back to "extra spicy" and is title-cased to "Extra Spicy" under the current culture.
            // Only the space character is collapsed, so tabs remain.
            note.Text = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(string.Join(" ", text.Split(new[] {@" "}, StringSplitOptions.RemoveEmptyEntries)));
            note.HitCount = hitCount;
            note.LastUpdate = lastUpdate;
            return note;
        }
        public static NoteData Create(ulong id, string text, DateTime lastUpdate)
        {
            return Create(id, text, 0, lastUpdate);
        }
        public static bool operator ==(NoteData note1, NoteData note2)
        {
            // Casting to object keeps the null checks from re-entering this operator; two nulls
            // are equal and a single null is not.
            if ((object)note1 == null && (object)note2 == null) return true;
            if ((object)note1 == null || (object)note2 == null) return false;
            return note1.Text == note2.Text;
        }
        public static bool operator !=(NoteData note1, NoteData note2)
        {
            if ((object)note1 == null && (object)note2 == null) return false;
            if ((object)note1 == null || (object)note2 == null) return true;
            return note1.Text != note2.Text;
        }
        public static bool operator ==(NoteData note, string text)
        {
            // The string goes through Create, so "  extra spicy" equals a note holding "Extra
            // Spicy". A null or blank string makes Create return null, which then matches only a
            // null note.
            return note == Create(0, text, DateTime.Now);
        }
        public static bool operator !=(NoteData note, string text)
        {
            return note != Create(0, text, DateTime.Now);
        }
        public static bool operator ==(string text, NoteData note)
        {
            return note == text;
        }
        public static bool operator !=(string text, NoteData note)
        {
            return note != text;
        }
        public override bool Equals(object obj)
        {
            if (obj is NoteData) return this == (NoteData)obj;
            if (obj is string) return this == (string)obj;
            // Anything other than a note or a string falls back to reference equality.
            return base.Equals(obj);
        }
        public NoteData Clone()
        {
            return Create(this.ID, this.Text, this.HitCount, this.LastUpdate);
        }
        public override int GetHashCode()
        {
            // Hashing Text keeps hash codes consistent with the text-only equality above.
            return this.Text.GetHashCode();
        }
    }
}
