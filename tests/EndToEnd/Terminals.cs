using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using POS.Business;
using POS.Data;
using POS.Net;
using RMS.Net;
using RMS.Runtime;
using RMS.Security;
using Shark;
using Shark.Runtime;
using Shark.Net;
using Shark.Net.Protocols;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EndToEnd
{
    /// <summary>
    /// Started once for the whole run: the central server replacement as a child process on
    /// 127.0.0.1, a terminal in this process logged in as the shop (the host), and a second
    /// terminal in an application domain of its own that joins the first as a client.
    /// </summary>
    public sealed class Terminals : IDisposable
    {
        Process _Central;
        static readonly string Bin = Path.GetDirectoryName(typeof(Terminals).Assembly.Location);
        public readonly string Root = Path.Combine(Path.GetTempPath(), "pos-e2e-" + Guid.NewGuid().ToString("N"));
        public readonly SecondTerminal Second;

        public Terminals()
        {
            Directory.CreateDirectory(Root);
            File.Copy(Path.Combine(Bin, "shop.xml"), Path.Combine(Root, "shop.xml"));
            StartCentral();

            Start(Path.Combine(Root, "host"));
            Assert.True(Shop.Login("shop", "secret"));
            Assert.True(SpinWait.SpinUntil(Joined, 60000));

            var domain = AppDomain.CreateDomain("second terminal", null, new AppDomainSetup { ApplicationBase = Bin });
            Second = (SecondTerminal)domain.CreateInstanceAndUnwrap(typeof(SecondTerminal).Assembly.FullName, typeof(SecondTerminal).FullName);
            Assert.True(Second.Start(Path.Combine(Root, "second")));
        }

        /// <summary>
        /// Starts the central server replacement on the shop's data file and waits until it accepts.
        /// </summary>
        public void StartCentral()
        {
            _Central = Mono("CentralServer.exe", "--data \"" + Path.Combine(Root, "shop.xml") + "\"", Root);
            string line;
            while ((line = _Central.StandardOutput.ReadLine()) != null && !line.StartsWith("Central server accepting")) { }
            Assert.NotNull(line);
        }

        /// <summary>
        /// Stops the central server replacement at the end of its input.
        /// </summary>
        public void StopCentral()
        {
            _Central.StandardInput.Close();
            if (!_Central.WaitForExit(10000))
                _Central.Kill();
        }

        /// <summary>
        /// Waits for the result that an ...ASync call hands to its callback.
        /// </summary>
        public static T Async<T>(Action<AsyncOperationCallback<T>> call)
        {
            var result = default(T);
            var done = new ManualResetEvent(false);
            call((r, state) => { result = r; done.Set(); });
            Assert.True(done.WaitOne(60000));
            return result;
        }

        /// <summary>
        /// Logs the staff in on this terminal, unless it is the current one already.
        /// </summary>
        public static Staff LoginStaff(ulong id, string pin)
        {
            if (Staff.Current?.ID != id)
                Assert.Equal(LoginResult.Succeeded, Staff.Get(id).Login(pin));
            return Staff.Current;
        }

        /// <summary>
        /// Puts one of each menu item on the table, once its last order is gone and it is free of
        /// locks, on this terminal.
        /// </summary>
        public static void AddItems(Table table, params ulong[] menuItems)
        {
            // The table's last order may still be on its way out.
            Assert.True(SpinWait.SpinUntil(() => table.Order == null && !table.IsLocked, 10000));
            Assert.True(table.AddItems(menuItems.Select(id => RMS.Data.OrderingItem.Create(id, null, null, 1, "")).ToArray()));
        }

        /// <summary>
        /// Whether this terminal has joined a host and holds the shop's data.
        /// </summary>
        public static bool Joined() => Client.Started && Table.Count >= 4 && Staff.Count >= 5 && MenuItem.Count >= 4;

        /// <summary>
        /// What the central server holds now, asked the way the terminal asks it.
        /// </summary>
        public static ShopData Central() => RMSCommunicator.Request<Dictionary<DataTypes, DateTime>, ShopData>("POS.Data.Get_5_1_1015",
            Enum.GetValues(typeof(DataTypes)).Cast<DataTypes>().Distinct().ToDictionary(t => t, t => RMSTime.BeginOfTime), null);

        /// <summary>
        /// Starts a terminal as Operator.RMSStart does, with its data in the given folder.
        /// </summary>
        public static void Start(string dataPath)
        {
            Directory.CreateDirectory(dataPath);
            Shop.HostSearchAddress = IPAddress.Loopback;
            // Synchronisation cycles of 5 s instead of a minute.
            RMS.Common.GlobalSettings.SynchronizationDelay = 5;
            // E2E_LOG=1 writes each terminal's log to the log folder under its data folder.
            Shop.Initialize(dataPath, dataPath, "127.0.0.1", Environment.GetEnvironmentVariable("E2E_LOG") == "1" ? (o, t, ty, m) => { } : (Shark.OnLoggedHandler)null);
            Assert.True(SpinWait.SpinUntil(() => Shop.Initialised && Server<Fat>.IsAcceptingSocket, 30000));
        }

        /// <summary>
        /// The server's token for a terminal's emergency key, as the central server replacement prints it.
        /// </summary>
        public string Token(string key)
        {
            var token = Mono("CentralServer.exe", "token " + key, Root);
            string output = token.StandardOutput.ReadToEnd().Trim();
            token.WaitForExit();
            return output;
        }

        /// <summary>
        /// Starts one of the programs built beside the tests, its input and output redirected.
        /// </summary>
        public static Process Mono(string program, string arguments, string workingDirectory) => Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, program) + "\" " + arguments)
        {
            UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = workingDirectory
        });

        public void Dispose()
        {
            Second.Stop();
            Shop.Stop();
            StopCentral();
        }
    }

    /// <summary>
    /// Runs a class's tests in the order they are written, so that the shop's logout comes last.
    /// </summary>
    public class DeclarationOrder : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
            => testCases.OrderBy(t => ((IReflectionMethodInfo)t.TestMethod.Method).MethodInfo.MetadataToken);
    }

    [CollectionDefinition("Terminals")]
    public class TerminalsCollection : ICollectionFixture<Terminals> { }

    /// <summary>
    /// The second terminal, driven from the tests across its application domain.
    /// </summary>
    public class SecondTerminal : MarshalByRefObject
    {
        public bool Start(string dataPath)
        {
            Terminals.Start(dataPath);
            return SpinWait.SpinUntil(Terminals.Joined, 60000);
        }

        /// <summary>
        /// Whether this terminal has joined the host and holds the shop's data from it.
        /// </summary>
        public bool Joined() => Terminals.Joined();

        public LoginResult StaffLogin(ulong staff, string pin) => Staff.Get(staff).Login(pin);

        /// <summary>
        /// Staff member 2 puts the menu item on the table; the order's ID.
        /// </summary>
        public ulong Order(ulong table, ulong menuItem)
        {
            var t = Table.Get(table);
            Assert.Equal(LoginResult.Succeeded, StaffLogin(2, "2222"));
            Terminals.AddItems(t, menuItem);
            Assert.True(SpinWait.SpinUntil(() => t.Order != null, 10000));
            return t.Order.ID;
        }

        public bool Lock(ulong table) => Table.Get(table).Lock();

        public void Stop() => Shop.Stop();

        public bool Unlock(ulong table) => Table.Get(table).Unlock();

        public override object InitializeLifetimeService() => null;
    }
}
