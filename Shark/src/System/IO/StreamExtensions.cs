using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace System.IO
{
    /// <summary>
    /// Defines extension methods for <see cref="Stream"/>
    /// </summary>
    public static class StreamExtensions
    {
        /// <summary> 
        /// Attempts to read specific amount byte from the stream to a byte array
        /// </summary>
        /// <param name="source">Input stream that given number of bytes will be attempted to read</param> 
        /// <param name="count">Number of bytes that must be read from input stream</param>
        /// <param name="timeout">Maximum allowed time in milliseconds to await receiving of data 
        /// from stream that has data shorter that requested number of bytes</param>
        /// <returns>Bytes that received from given amount of stream</returns>
        public static byte[] ReadBytes(this Stream source, long count, int timeout)
        {
            // Length and Position are read here, so a stream that cannot seek throws before
            // anything is copied.
            if (count < 0 || count > source.Length - source.Position)
                throw new IndexOutOfRangeException("count is negative or greater than the length of stream remaining data");

            using (var output = new MemoryStream())
            {
                // Each byte received restarts the timeout, so a slow but steady stream can take
                // longer than the timeout overall.
                source.CopyTo(output, count, timeout);
                return output.ToArray();
            }
        }

        /// <summary> 
        /// Attempts to read a sequence of bytes from input stream
        /// </summary>
        /// <param name="source">Input stream that given byte sequence will be attempted to read</param> 
        /// <param name="sequence">Sequence of bytes that must be read in input stream</param>
        /// <param name="timeout">Maximum allowed time in milliseconds to await receiving of data 
        /// from stream that has data shorter that requested number of bytes</param>
        /// <param name="limitPosition">Maximum position that is allowed to be reached during searching, use -1 to disable this limitation</param>
        public static void CopyUntil(this Stream source, Stream output, byte[] sequence, int timeout, long limitPosition = -1)
        {
            if (output == null) throw new ArgumentNullException("output");
            if (sequence == null) throw new ArgumentNullException("sequence");

            // The buffer keeps sequence.Length - 1 bytes from each block for the next read, so a
            // marker split across two reads is still found; with a 4-byte marker the block holds
            // 1027 bytes and 3 carry over.
            int overlap = sequence.Length - 1, blockMaxSize = 1024 + overlap, sourceBlockSize = 0, bufferedBlockSize = 0, matchedPosition = -1;
            byte[] sourceBlock = new byte[blockMaxSize];

            // The deadline is reset after every read that returns data, so the timeout only limits
            // a wait with no new bytes.
            DateTime limit = DateTime.UtcNow.AddMilliseconds(timeout);

            do
            {
                // Read data from source with respect to specified limit position
                sourceBlockSize = source.Read(sourceBlock, bufferedBlockSize, limitPosition > -1 ? // Is there any limit?
                    (int)Math.Min(blockMaxSize - bufferedBlockSize, limitPosition - source.Position) : // Read with respect to limit
                    blockMaxSize - bufferedBlockSize); // Read without limitation

                // This is a fast method to search sub-array in array
                matchedPosition = sourceBlock.IndexOfSequence(sequence, 0, sourceBlockSize + bufferedBlockSize);

                // If end of read data or specified limit position is reached
                if (matchedPosition < 0 && limitPosition > -1 && // A Limitation is set
                    source.Position == limitPosition) // Reached limit position
                // Sequence position will be calculated out of read data, this may result in -1 as matched position
                    matchedPosition = sourceBlockSize + bufferedBlockSize - sequence.Length;

                // Stop reading once the sequence is matched
                if (matchedPosition > -1) break;

                // We don't have match sequence, consider overlapping
                if (sourceBlockSize + bufferedBlockSize > overlap)
                {
                    // Everything but the last overlap bytes is written out, because those bytes
                    // may be the start of a marker that ends in the next read.
                    output.Write(sourceBlock, 0, sourceBlockSize + bufferedBlockSize - overlap);
                    // Keep and carry over data
                    Buffer.BlockCopy(sourceBlock, sourceBlockSize + bufferedBlockSize - overlap, sourceBlock, 0, overlap);
                    // After a carry-over the next read fills the buffer from offset overlap
                    // onward, so the search always covers the carried bytes too.
                    bufferedBlockSize = overlap;
                }
                else bufferedBlockSize += sourceBlockSize;
                
                // Limit is only byte counting, we have to increase its effectiveness in time as well!
                if (sourceBlockSize > 0) limit = DateTime.UtcNow.AddMilliseconds(timeout);
            }
            while (DateTime.UtcNow < limit);

            // Read data (including sequence) is copied to output stream
            if (matchedPosition > -1)
            {
                // The output gets the data up to and including the marker, also when the marker is at
                // position 0.
                output.Write(sourceBlock, 0, matchedPosition + sequence.Length);
                // Replace source statement of read data by desire position
                source.Seek(sequence.Length + matchedPosition - sourceBlockSize - bufferedBlockSize, SeekOrigin.Current);
            }
            else throw new TimeoutException("Could not read any data from source stream after timeout eslapsed");
        }

        /// <summary> 
        /// Attempts to read a sequence of bytes from input stream
        /// </summary>
        /// <param name="source">Stream that sequence of bytes will be attempted to read</param> 
        /// <param name="sequence">Sequence of bytes that must be read in input stream</param>
        /// <param name="timeout">Maximum allowed time in milliseconds to await receiving of data
        /// from stream that has data shorter than requested number of bytes</param>
        /// <param name="limitPosition">Maximun position that is allowed to be reached during searching, use -1 to disable this limitation</param>
        /// <returns>Bytes that were read in stream until processing sequence</returns>
        public static byte[] ReadUntil(this Stream source, byte[] sequence, int timeout, long limitPosition = -1)
        {
            // The output holds the bytes read up to and including the marker, not just the data
            // before it.
            using (var output = new MemoryStream())
            {
                source.CopyUntil(output, sequence, timeout, limitPosition);
                return output.ToArray();
            }
        }

        /// <summary>
        /// Copies a specified amount of bytes from input stream to output stream
        /// </summary>
        /// <param name="source">Source stream that <paramref name="count"/> bytes from its position will be copied to output stream</param>
        /// <param name="output">Stream that specified amount of bytes from source stream will be copied to</param>
        /// <param name="count">Number of byte from current position in source stream that must be copied to output stream</param>
        /// <param name="timeout">Maximum allowed time in milliseconds to await receiving of data from stream that has data shorter than
        /// requested number of bytes</param>
        public static void CopyTo(this Stream source, Stream output, long count, int timeout)
        {
            // When count is 0 or less the loop never runs and nothing is read.
            if (output == null) throw new ArgumentNullException("output is null");
            long streamCounter = count;
            DateTime limit = DateTime.UtcNow.AddMilliseconds(timeout);

            while (streamCounter > 0 && DateTime.UtcNow < limit)
            {
                // Reads are at most 1024 bytes and never more than what is left, so no bytes past
                // count are taken from the source.
                byte[] data = new byte[Math.Min(1024, streamCounter)];

                int length = source.Read(data, 0, data.Length);
                output.Write(data, 0, length);

                // A read of zero bytes does not move the deadline, so an ended or silent source
                // only stops once a whole timeout passes with no data.
                if (length > 0) // Actual timeout will be sitll limited in receiving new data
                    limit = DateTime.UtcNow.AddMilliseconds(timeout);

                streamCounter -= length;
            }

            // A partial copy is not undone: bytes already written stay in output when the timeout
            // is thrown.
            if (streamCounter > 0)
                throw new TimeoutException("Could not read any data from source stream after timeout eslapsed");
        }
    }
}
