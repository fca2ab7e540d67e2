/*
 * Tests the Shark framework: a service and an automation registered through assembly attributes,
 * the Cache of protobuf Note values keyed by int, and logging. The static constructor starts the
 * test host before any test runs. The service and automation tests start it again themselves and
 * stop the framework when they finish. The cache tests use separate keys, 7, 8 and 9, so that no
 * test reads back another test's entry.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using ProtoBuf;
using Shark;
using Shark.Components;
using Shark.Runtime;
using Shark.Utilities;
using Xunit;

[assembly: SharkService("Tests.Greet", typeof(Tests.GreetHandler))]
[assembly: SharkAutomation(typeof(Tests.Ticker))]
[assembly: TestCollectionOrderer("Tests.LayerOrderer", "Tests")]

namespace Tests
{
    public class GreetHandler : ServiceHandler<string, string>
    {
        /// <summary>
        /// Answers each request with "Hello " followed by the request's data.
        /// </summary>
        protected override string Process(ServiceRequestInfo<string> request) => "Hello " + request.Data;
    }

    public class Ticker : Worker, IAutomation
    {
        public static int Ticks;

        /// <summary>
        /// Registers a single task that atomically increments the static Ticks counter, which the
        /// tests read to see the automation running.
        /// </summary>
        public Ticker() { RegisterTask(_ => Interlocked.Increment(ref Ticks)); }
    }

    [ProtoContract]
    public class Note
    {
        /// <summary>
        /// Protobuf field 1 is what the cache stores and reads back for a Note.
        /// </summary>
        [ProtoMember(1)] public string Text;
    }

    public class SharkTests
    {
        static SharkTests()
        {
            TestHost.Start();
        }

        [Fact]
        public void Service_registered_by_assembly_attribute_is_reached_after_start()
        {
            TestHost.Start();
            try
            {
                Assert.Equal("Hello Ann", Services.Process<string, string>("Tests.Greet", "Ann"));
                // A service name with no handler returns the default passed as the third argument.
                Assert.Equal("none", Services.Process<string, string>("Tests.Nobody", "Ann", "none"));
            }
            finally { Framework.Stop(); }
        }

        [Fact]
        public void Start_runs_a_registered_automation_and_stop_ends_it()
        {
            TestHost.Start();
            var ticker = Automations.Get<Ticker>();
            try
            {
                Assert.True(Framework.IsRunning);
                Assert.True(ticker.IsRunning);
                var start = Ticker.Ticks;
                // At least two more ticks within 5 s show that the task repeats rather than
                // running once.
                Assert.True(SpinWait.SpinUntil(() => Ticker.Ticks > start + 1, 5000));
            }
            finally { Framework.Stop(); }

            // Framework.Stop also stops the registered automation.
            Assert.False(Framework.IsRunning);
            Assert.False(ticker.IsRunning);
        }

        /// <summary>
        /// NoInlining keeps the Note created here out of the test method's frame, so nothing in the
        /// test references it when the collections run.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteNote() => Assert.True(Cache<int, Note>.Update(7, new Note { Text = "kept" }));

        [Fact]
        public void Cache_entry_is_read_back_from_disk_after_memory_drops_it()
        {
            WriteNote();
            // Collects, runs finalizers, then collects again so objects released by finalizers are
            // reclaimed as well before the entry is read.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            var entry = Cache<int, Note>.GetEntry(7);
            Assert.Equal("kept", entry.Data.Text);
            // The data was read back from the entry's primary file, not from memory.
            Assert.Equal(CacheExtractionModes.PrimaryFileContents, entry.DataExtractionMode);

            // An entry written with no data reads back as empty text.
            Assert.True(Cache<int, Note>.Update(9, null));
            Assert.Equal("", Cache<int, Note>.GetEntry(9).ToString());
        }

        [Fact]
        public void A_deleted_cache_entry_no_longer_reads_back_the_data_still_held_in_memory()
        {
            var note = new Note { Text = "paid" };
            Assert.True(Cache<int, Note>.Update(8, note));
            var entry = Cache<int, Note>.GetEntry(8);
            // Reading the times keeps them in the entry's memory.
            Assert.True(entry.CreationTimeUtc <= DateTime.UtcNow);
            Assert.True(Cache<int, Note>.Delete(8));

            // Deleting the entry stops it from returning data, even though the note is still held
            // in memory.
            Assert.Null(Cache<int, Note>.Retrive(8));
            // Keeps the note alive until after the read, so the null result comes from the delete
            // and not from garbage collection.
            GC.KeepAlive(note);

            // Written again, the entry is created anew, not updated with its old times.
            var actions = new ConcurrentQueue<CacheEntryActions>();
            // Only events for the entry read earlier are recorded, ignoring other entries.
            CacheEntryModifiedEventHandler<int, Note> seen = (e, action) => { if (e == entry) actions.Enqueue(action); };
            CacheEntry<int, Note>.EntryModified += seen;
            try { Assert.True(Cache<int, Note>.Update(8, note)); }
            finally { CacheEntry<int, Note>.EntryModified -= seen; }
            // Exactly one action is recorded, and it is Create.
            Assert.Equal(CacheEntryActions.Create, Assert.Single(actions));
        }

        [Fact]
        public void Log_entry_reaches_OnLogged_and_its_file()
        {
            var seen = new BlockingCollection<string>();
            // Records only warnings, formatted as the topic, a colon and the message.
            OnLoggedHandler handler = (topic, trace, type, message) => { if (type == LogType.Warning) seen.Add(topic + ": " + message); };
            // Logging is switched on for this test and off again in the finally block.
            Framework.LogEnabled = true;
            Framework.OnLogged += handler;
            try
            {
                Log.Write(typeof(SharkTests), LogType.Warning, "disk almost full");
                Assert.True(seen.TryTake(out var line, 5000));
                Assert.Equal("Tests.SharkTests: disk almost full", line);
                // Exactly one file ending in SharkTests.log must exist in the log folder under the
                // framework's data directory.
                var files = Directory.GetFiles(Path.Combine(Framework.DataDirectory, "log"), "*SharkTests.log");
                Assert.Contains("disk almost full", File.ReadAllText(Assert.Single(files)));
            }
            finally
            {
                Framework.OnLogged -= handler;
                Framework.LogEnabled = false;
            }
        }
    }
}
