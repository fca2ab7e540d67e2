/*
 * Sends requests through Communicator.Request on loopback to the HelloWorld example service and to
 * an unknown service name. Each test first starts the process-wide servers through TestHost.
 */
using Shark.Net;
using Shark.Net.Protocols;
using Xunit;

namespace Tests
{
    public class SharkNetTests
    {
        const string HelloWorld = "Shark.Examples.HelloWorld";

        [Fact]
        public void HelloWorld_answers_a_request_over_Fat()
        {
            TestHost.Start();

            // The padded name " Ann " comes back trimmed in the greeting.
            Assert.Equal(RequestResult.OK, Communicator.Request("127.0.0.1", Server<Fat>.Port, HelloWorld, " Ann ", out string answer));
            Assert.Equal("Hello Ann!", answer);
            // With an empty name, the service greets a stranger instead.
            Assert.Equal(RequestResult.OK, Communicator.Request("127.0.0.1", Server<Fat>.Port, HelloWorld, "", out answer));
            Assert.Equal("Hello stranger!", answer);
        }

        [Fact]
        public void A_service_the_server_does_not_have_comes_back_unrecognized()
        {
            TestHost.Start();

            // A service name that no server offers still returns a result code, and the answer
            // stays null.
            Assert.Equal(RequestResult.UnrecognizedService, Communicator.Request("127.0.0.1", Server<Fat>.Port, "Nobody.Here", "Ann", out string answer));
            Assert.Null(answer);
        }

        [Fact]
        public void HelloWorld_answers_a_request_over_Fox()
        {
            TestHost.StartFox();

            // Fox listens on TestHost.FoxPort, a port found free when TestHost loads, and not on a
            // Server<Fat> port.
            Assert.Equal(RequestResult.OK, Communicator.Request("127.0.0.1", TestHost.FoxPort, HelloWorld, " Ann ", out string answer));
            Assert.Equal("Hello Ann!", answer);
        }
    }
}
