using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RMS.Net;
using Shark;
using Shark.Net;
using Shark.Net.Protocols;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One process-wide setup for all tests: a fresh data folder, a Fat server on the first free
    /// port of those RMSCommunicator tries, and the central server at 127.0.0.1.
    /// </summary>
    static class TestHost
    {
        public static readonly int FoxPort = FreePort();

        static TestHost()
        {
            Framework.DataDirectory = Path.Combine(Path.GetTempPath(), "pos-tests-" + Guid.NewGuid().ToString("N"));
            Server<Fat>.Ports = new[] { 2017, 1805, 2801, 2802, 2803, 2804, 80, 88, 8080 };
            RMSCommunicator.ServerDomain = "127.0.0.1";
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static void Start()
        {
            Framework.Start();
            Assert.True(SpinWait.SpinUntil(() => Server<Fat>.IsAcceptingSocket, 10000));
        }

        /// <summary>
        /// Runs a Fox server too, which the terminal itself switches off.
        /// </summary>
        public static void StartFox()
        {
            Start();
            Server<Fox>.Ports = new[] { FoxPort };
            Assert.True(SpinWait.SpinUntil(() => Server<Fox>.IsAcceptingSocket, 10000));
        }
    }
}

namespace Tests
{
    /// <summary>
    /// Runs the test classes layer by layer, lowest first, in the shared process.
    /// </summary>
    public class LayerOrderer : Xunit.ITestCollectionOrderer
    {
        static readonly string[] Layers = { "SharkTests", "SharkNetTests", "RMSTests", "POSTests" };

        public System.Collections.Generic.IEnumerable<Xunit.Abstractions.ITestCollection> OrderTestCollections(System.Collections.Generic.IEnumerable<Xunit.Abstractions.ITestCollection> testCollections)
        {
            return System.Linq.Enumerable.OrderBy(testCollections, c => System.Array.FindIndex(Layers, layer => c.DisplayName.EndsWith("." + layer)));
        }
    }
}
