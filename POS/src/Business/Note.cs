/*
 * Wraps note records and orders search results by HitCount, highest first.
 */
using System;
using System.Linq;
using Shark.Runtime;
using RMS.Data;

namespace POS.Business
{
    public class Note
        : BusinessEntity<Note, NoteData>
    {
        public override string SearchableForm { get { return Text; } }


        public string Text { get { return Data?.Text ?? string.Empty; } }
        public uint HitCount { get { return Data?.HitCount ?? 0; } }

        public static new Note[] Search(string query, bool useLastResults = true)
        {
            var results = BusinessEntity<Note, NoteData>.Search(query, useLastResults);
            var weights = new uint[results.Length];
            for(int i = 0; i < results.Length; i ++)
            {
                weights[i] = results[i].HitCount;
            }
            // Sorts notes by hit count ascending, then reverses, so counts 2, 9, 5 become 9, 5, 2.
            // This sorts in place the array Search keeps for narrowing its next query. Equal
            // counts keep no fixed order.
            Array.Sort(weights, results);
            Array.Reverse(results);
            return results;
        }
    }
}
