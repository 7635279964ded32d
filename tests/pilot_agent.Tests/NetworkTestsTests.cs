using System.Net.Sockets;
using System.Threading;
using pilot_agent.Model;
using pilot_agent.NetworkTests;
using Xunit;

namespace pilot_agent.Tests
{
    /// <summary>
    /// Needs the stand-in servers that stubs/start runs.
    /// </summary>
    [Collection("Agent")]
    public class NetworkTestsTests
    {
        private readonly AgentFixture agent;

        public NetworkTestsTests(AgentFixture agent)
        {
            this.agent = agent;
        }

        private portdata RunTest(string id, string type, string protocol, string host, int port)
        {
            using (AgentClient client = new AgentClient(agent.Url))
            {
                client.StartSession();
                client.StartTest(id, type, protocol, host, port);
                messagebo report = client.Expect(messagetype.TestReport, id);
                return Assert.Single(Assert.Single(report.tests).ports);
            }
        }

        [Theory]
        [InlineData("turn", "udp", "127.0.0.1", 3478, "127.0.0.1")]
        [InlineData("turn", "tcp", "127.0.0.1", 3478, "127.0.0.1")]
        [InlineData("sfu", "udp", "127.0.0.1", 10000, null)]
        [InlineData("sip", "udp", "localhost", 5060, "127.0.0.1")]
        [InlineData("sip", "tls", "localhost", 5061, "127.0.0.1")]
        [InlineData("sip", "http", "rdd.service.example", 80, "127.0.0.1")]
        [InlineData("sip", "https", "rdd.service.example", 443, "127.0.0.1")]
        public void TestType_AgainstItsServer_ReportsOk(string type, string protocol, string host, int port, string publicip)
        {
            portdata result = RunTest(type + "-" + protocol, type, protocol, host, port);
            Assert.Equal("ok", result.status);
            Assert.True(result.rtt > 0, "rtt " + result.rtt);
            Assert.Equal(publicip, result.publicip);
        }

        [Fact]
        public void PortWithNothingBehindIt_ReportsNoResponse()
        {
            int deadPort = AgentFixture.FreePort(SocketType.Stream, ProtocolType.Tcp);
            portdata result = RunTest("dead-1", "turn", "tcp", "127.0.0.1", deadPort);
            Assert.Equal("no response", result.status);
            Assert.Equal(0, result.rtt);
        }

        [Fact]
        public void StopSingleTest_StopsQueued_RefusesRunningAndFinished()
        {
            int deadPort = AgentFixture.FreePort(SocketType.Dgram, ProtocolType.Udp);
            using (AgentClient client = new AgentClient(agent.Url))
            {
                client.StartSession();
                client.StartTest("single-finished", "wss", "udp", "127.0.0.1", 1);
                client.Expect(messagetype.TestReport, "single-finished");
                client.StartTest("single-running", "sip", "udp", "127.0.0.1", deadPort);
                client.StartTest("single-queued", "sip", "udp", "127.0.0.1", deadPort);
                Jobs.WaitForState("single-running", ProcessingState.InProcess);

                client.Send(messagetype.StopSingleTest, "stop-queued", "single-queued");
                client.Expect(messagetype.SingleTestStopped, "stop-queued");
                client.Send(messagetype.StopSingleTest, "stop-running", "single-running");
                client.Expect(messagetype.StopFailed_InProcess, "stop-running");
                client.Send(messagetype.StopSingleTest, "stop-finished", "single-finished");
                client.Expect(messagetype.StopFailed_AlreadyProcessed, "stop-finished");

                Jobs.WaitUntilGone("single-running");
                Thread.Sleep(1000);
                Assert.Equal(0, client.Pending);
            }
        }

        [Fact]
        public void StopAllTests_DropsTheUsersJobs()
        {
            int deadPort = AgentFixture.FreePort(SocketType.Dgram, ProtocolType.Udp);
            using (AgentClient client = new AgentClient(agent.Url))
            {
                client.StartSession();
                client.StartTest("all-running", "sip", "udp", "127.0.0.1", deadPort);
                client.StartTest("all-queued", "sip", "udp", "127.0.0.1", deadPort);
                Jobs.WaitForState("all-running", ProcessingState.InProcess);

                client.Send(messagetype.StopAllTests, "stop-all");
                client.Expect(messagetype.AllTestsStopped, "stop-all");

                Jobs.WaitUntilGone("all-running");
                Jobs.WaitUntilGone("all-queued");
                Thread.Sleep(1000);
                Assert.Equal(0, client.Pending);
            }
        }
    }
}
