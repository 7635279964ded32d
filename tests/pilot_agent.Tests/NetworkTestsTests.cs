/*
 * Drives each test type through the agent and checks the port results it reports. RunTest opens a
 * client, starts a session, sends one test, and returns the single port result from the matching
 * TestReport. Other tests call the test classes directly against sockets that never answer, to
 * bound their timeouts. The stop tests use the Jobs helpers to put one job running and one queued,
 * then check the agent's replies and that no report follows.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using pilot_agent.Model;
using pilot_agent.NetworkTests.SFU;
using pilot_agent.NetworkTests.SIP;
using pilot_agent.NetworkTests.STUN_TURN;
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

        /// <summary>
        /// Assert.Single is applied twice, so the report must hold exactly one test with exactly
        /// one port.
        /// </summary>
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

        /// <summary>
        /// Each row gives the type, protocol, host, port and expected publicip; the message
        /// identifier is built from the type and protocol, such as "sip-tls". The sfu row expects a
        /// null publicip.
        /// </summary>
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
            // An ok result must also carry a positive round-trip time.
            Assert.True(result.rtt > 0, "rtt " + result.rtt);
            Assert.Equal(publicip, result.publicip);
        }

        [Fact]
        public void PortWithNothingBehindIt_ReportsNoResponse()
        {
            // Nothing listens on this port after FreePort closes it, so the connection attempt
            // gets no answer; the status is "no response" with rtt 0.
            int deadPort = AgentFixture.FreePort(SocketType.Stream, ProtocolType.Tcp);
            portdata result = RunTest("dead-1", "turn", "tcp", "127.0.0.1", deadPort);
            Assert.Equal("no response", result.status);
            Assert.Equal(0, result.rtt);
        }

        [Fact]
        public void ServerThatNeverAnswers_EndsEachTestWithinItsTimeout()
        {
            // Both sockets are bound but never read or answer. The TCP listener's backlog lets a
            // connection open without a single byte coming back, so each test waits for an answer
            // that never arrives.
            using (UdpClient silentUdp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                TcpListener silentTcp = new TcpListener(IPAddress.Loopback, 0);
                silentTcp.Start();
                try
                {
                    int udpPort = ((IPEndPoint)silentUdp.Client.LocalEndPoint).Port;
                    int tcpPort = ((IPEndPoint)silentTcp.LocalEndpoint).Port;
                    // SIP over TLS and TURN over TCP read synchronously, so they run off this thread.
                    Task<SFU_Test_Result> sfu = new TEST_SFU_UDP().ExecuteTest("127.0.0.1", udpPort);
                    Task<SIP_Test_Result> sipUdp = new TEST_SIP_UDP().ExecuteTest("127.0.0.1", udpPort);
                    Task<SIP_Test_Result> sipTls = Task.Run(() => new TEST_SIP_TLS().ExecuteTest("127.0.0.1", tcpPort));
                    Task<SMessage> turnUdp = new TEST_TURN_UDP().SendRequest(new SMessage(), "stun://127.0.0.1:" + udpPort);
                    Task<SMessage> turnTcp = Task.Run(() => new TEST_TURN_TCP_TLS().ExecuteTest(new SMessage(), "stun://127.0.0.1:" + tcpPort));

                    // The three tests that return a result must finish within 15 seconds, each
                    // with "no response".
                    Assert.True(Task.WaitAll(new Task[] { sfu, sipUdp, sipTls }, 15000), "a test still waits for its answer");
                    Assert.Equal("no response", sfu.Result.output);
                    Assert.Equal("no response", sipUdp.Result.output);
                    Assert.Equal("no response", sipTls.Result.output);
                    // Task.Wait returns false on timeout and throws AggregateException only when
                    // the task faulted or was canceled, so these pass only if the TURN requests
                    // fail within 15 seconds.
                    Assert.Throws<AggregateException>(() => turnUdp.Wait(15000));
                    Assert.Throws<AggregateException>(() => turnTcp.Wait(15000));
                }
                finally
                {
                    // The UdpClient is disposed by the using, but the TcpListener needs an
                    // explicit Stop.
                    silentTcp.Stop();
                }
            }
        }

        [Fact]
        public void StopSingleTest_StopsQueued_RefusesRunningAndFinished()
        {
            using (AgentClient client = new AgentClient(agent.Url))
            {
                client.StartSession();
                // An unknown type is reported at once, so single-finished is done before the
                // running and queued jobs are added.
                client.StartTest("single-finished", "wss", "udp", "127.0.0.1", 1);
                client.Expect(messagetype.TestReport, "single-finished");
                Jobs.StartRunningAndQueued(client, "single");

                // The stop request's own id comes back in the reply's reqIdentifier, and the job
                // to stop is named in the request's reqIdentifier.
                client.Send(messagetype.StopSingleTest, "stop-queued", "single-queued");
                client.Expect(messagetype.SingleTestStopped, "stop-queued");
                client.Send(messagetype.StopSingleTest, "stop-running", "single-running");
                client.Expect(messagetype.StopFailed_InProcess, "stop-running");
                client.Send(messagetype.StopSingleTest, "stop-finished", "single-finished");
                client.Expect(messagetype.StopFailed_AlreadyProcessed, "stop-finished");

                // Waits until single-running leaves the job list and then checks that no message
                // at all arrived after the stop replies.
                Jobs.AssertNoReportUntilGone(client, "single-running");
            }
        }

        [Fact]
        public void StopAllTests_DropsTheUsersJobs()
        {
            using (AgentClient client = new AgentClient(agent.Url))
            {
                client.StartSession();
                Jobs.StartRunningAndQueued(client, "all");

                // Sent without a reqIdentifier; it covers every job of this client.
                client.Send(messagetype.StopAllTests, "stop-all");
                client.Expect(messagetype.AllTestsStopped, "stop-all");

                // Both jobs must leave the list with no TestReport sent for either.
                Jobs.AssertNoReportUntilGone(client, "all-running", "all-queued");
            }
        }
    }
}
