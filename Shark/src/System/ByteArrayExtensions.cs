using System;

namespace System
{
    /// <summary>
    /// Defines extension methods of byte array
    /// </summary>
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// Finds the zero-based index of the first item in a sequence that matches specific byte sequence
        /// </summary>
        /// <param name="sequence">A sequence of bytes that the sequence found will be matched against</param>
        /// <param name="offset">The zero-based index of offset</param>
        /// <param name="length">The length bytes to compare</param>
        /// <returns>The zero-based index of the first occurrence of the byte sequence within the array</returns>
        public static int IndexOfSequence(this byte[] array, byte[] sequence, int offset, int length)
        {
            if (array == null) throw new ArgumentNullException("array");
            if (sequence == null) throw new ArgumentNullException("sequence");

            // An empty sequence or one longer than the searched range can never match, so -1 is
            // returned before any indexing.
            if (sequence.Length > length || sequence.Length == 0) return -1;

            // The limit is the last start position where the whole sequence still fits; for offset
            // 0, length 10 and a 3-byte sequence it is 8, so starts 0 to 7 are tried.
            int i = offset, s = 0, count = sequence.Length, limit = length + offset - count + 1;

            while (i < limit)
            {
                if (array[i + s] == sequence[s])
                {
                    s++;
                    // Sequence found
                    if (s == count) return i;
                }
                else
                {
                    // On a mismatch the search restarts one byte after the current start, not
                    // after the mismatching byte, so overlapping candidates such as "aab" inside
                    // "aaab" are still found.
                    s = 0;
                    i++;
                }

            }
            // Sequence is not found
            return -1;
        }
    }
}
