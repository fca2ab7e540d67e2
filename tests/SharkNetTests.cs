using System.Net;
using System.Net.Sockets;
using System.Threading;
using Shark;
using Shark.Net;
using Shark.Net.Protocols;
using Xunit;

namespace Tests
{
    public class SharkNetTests
    {
        const string HelloWorld = "Shark.Examples.HelloWorld";
        static readonly int FatPort = FreePort(), FoxPort = FreePort();

        static SharkNetTests()
        {
            Framework.LogEnabled = true; Server<Fat>.Ports = new[] { FatPort };
            Server<Fox>.Ports = new[] { FoxPort };
        }

        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static void StartServers()
        {
            Framework.Start();
            Assert.True(SpinWait.SpinUntil(() => Server<Fat>.IsAcceptingSocket && Server<Fox>.IsAcceptingSocket, 10000));
        }

        [Fact]
        public void HelloWorld_answers_a_request_over_Fat()
        {
            StartServers();

            Assert.Equal(RequestResult.OK, Communicator.Request("127.0.0.1", FatPort, HelloWorld, " Ann ", out string answer));
            Assert.Equal("Hello Ann!", answer);
            Assert.Equal(RequestResult.OK, Communicator.Request("127.0.0.1", FatPort, HelloWorld, "", out answer));
            Assert.Equal("Hello stranger!", answer);
        }

        [Fact]
        public void A_service_the_server_does_not_have_comes_back_unrecognized()
        {
            StartServers();

            Assert.Equal(RequestResult.UnrecognizedService, Communicator.Request("127.0.0.1", FatPort, "Nobody.Here", "Ann", out string answer));
            Assert.Null(answer);
        }

        [Fact]
        public void HelloWorld_answers_a_request_over_Fox()
        {
            StartServers();

            Assert.Equal(RequestResult.OK, Communicator.Request("127.0.0.1", FoxPort, HelloWorld, " Ann ", out string answer));
            Assert.Equal("Hello Ann!", answer);
        }
    }
}
