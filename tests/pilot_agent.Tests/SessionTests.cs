/*
 * Covers session handling and malformed or incomplete requests, plus what happens to a client's
 * jobs when it disconnects. The Jobs helpers watch the agent's static job list, keyed by
 * msgIdentifier, polling until a job reaches a state or disappears, with a 60-second limit.
 */
using System;
using System.Threading;
using pilot_agent.Model;
using pilot_agent.NetworkTests;
using pilot_agent.WebSock.Service;
using Xunit;

namespace pilot_agent.Tests
{
    [Collection("Agent")]
    public class SessionTests
    {
        private readonly AgentFixture agent;

        public SessionTests(AgentFixture agent)
        {
            this.agent = agent;
        }

        [Fact]
        public void StartSession_AnswersSessionStartedToTheRequest()
        {
            using (AgentClient client = new AgentClient(agent.Url))
            {
                client.Send(messagetype.StartSession, "start-1");
                messagebo answer = client.Expect(messagetype.SessionStarted, "start-1");
                // The answer carries a fresh msgIdentifier of its own; the request's id is only in
                // reqIdentifier.
                Assert.NotEqual("start-1", answer.msgIdentifier);
            }
        }

        [Fact]
        public void StopSession_StopsTheSession_ThenAnswersSessionNotStarted()
        {
            using (AgentClient client = new AgentClient(agent.Url))
            {
                client.StartSession();
                client.Send(messagetype.StopSession, "stop-1");
                client.Expect(messagetype.SessionStopped, "stop-1");
                // Once the session has stopped, a second stop is answered as if none had been
                // started.
                client.Send(messagetype.StopSession, "stop-2");
                client.Expect(messagetype.SessionNotStarted, "stop-2");
            }
        }

        [Fact]
        public void TextThatIsNotJson_AnswersInvalidData()
        {
            using (AgentClient client = new AgentClient(agent.Url))
            {
                client.SendText("this is not json");
                // No identifier can be read from text that is not JSON, so the reply's
                // reqIdentifier is the empty string.
                client.Expect(messagetype.InvalidData, "");
            }
        }

        [Fact]
        public void StartTest_WithoutSession_AnswersSessionNotStarted()
        {
            using (AgentClient client = new AgentClient(agent.Url))
            {
                client.StartTest("nosession-1", "sfu", "udp", "127.0.0.1", 10000);
                client.Expect(messagetype.SessionNotStarted, "nosession-1");
                // Without a session the job is refused before it is added to lstTestJobs.
                Assert.False(JobProcess.lstTestJobs.ContainsKey("nosession-1"));
            }
        }

        [Fact]
        public void StartTest_OfUnknownType_ReportsInvalidTestCommand()
        {
            using (AgentClient client = new AgentClient(agent.Url))
            {
                client.StartSession();
                // "wss" is not a test type the agent runs.
                client.StartTest("unknown-1", "wss", "udp", "127.0.0.1", 1);
                messagebo report = client.Expect(messagetype.TestReport, "unknown-1");
                Assert.Equal("invalid test command", Assert.Single(Assert.Single(report.tests).ports).status);
            }
        }

        [Fact]
        public void StartTest_WithoutProtocolOrHost_ReportsWithoutWaiting()
        {
            using (AgentClient client = new AgentClient(agent.Url))
            {
                client.StartSession();
                var noProtocol = new { ip = "127.0.0.1", type = "sfu", protocol = (string)null, ports = new[] { new { port = 1 } } };
                // noProtocol has no hostname, and noHost has a null hostname and no ip.
                var noHost = new { hostname = (string)null, type = "sip", protocol = "udp", ports = new[] { new { port = 1 } } };
                client.SendText(Newtonsoft.Json.JsonConvert.SerializeObject(new { msgType = (int)messagetype.StartTest, msgIdentifier = "nulls-1", tests = new object[] { noProtocol, noHost } }));
                // The two results come back in one report, in the order the tests were sent. The
                // longer timeout allows the second test to wait out its no-response time.
                messagebo report = client.Expect(messagetype.TestReport, "nulls-1", 20000);
                Assert.Equal("invalid test command", Assert.Single(report.tests[0].ports).status);
                Assert.Equal("no response", Assert.Single(report.tests[1].ports).status);
            }
        }

        [Fact]
        public void ClientThatDisconnects_IsForgottenAndItsQueuedJobsSkipped()
        {
            using (AgentClient client = new AgentClient(agent.Url))
            {
                client.StartSession();
                Jobs.StartRunningAndQueued(client, "gone");
            }
            // Leaving the using closes the socket, and the agent must drop the client from
            // lstConnUsers. This relies on no other test client being connected, which the shared
            // collection ensures by running its tests one at a time.
            Jobs.Wait(() => CommsService.lstConnUsers.Count == 0);
            // The queued job must leave the list even though its client is gone.
            Jobs.WaitUntilGone("gone-queued");
        }
    }

    static class Jobs
    {
        /// <summary>
        /// Queues PREFIX-running and PREFIX-queued, SIP over UDP to a port with nothing behind it
        /// (some seconds each), and waits until the first runs.
        /// </summary>
        public static void StartRunningAndQueued(AgentClient client, string prefix)
        {
            // UDP this time, since the SIP test is sent over UDP. The socket is closed on return,
            // so nothing answers on this port.
            int deadPort = AgentFixture.FreePort(System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
            client.StartTest(prefix + "-running", "sip", "udp", "127.0.0.1", deadPort);
            client.StartTest(prefix + "-queued", "sip", "udp", "127.0.0.1", deadPort);
            // Only the first job is waited on; the tests rely on the second still being queued
            // while the first runs.
            WaitForState(prefix + "-running", ProcessingState.InProcess);
        }

        /// <summary>
        /// Waits until the jobs are done, then checks that no message came for them.
        /// </summary>
        public static void AssertNoReportUntilGone(AgentClient client, params string[] msgIdentifiers)
        {
            foreach (string msgIdentifier in msgIdentifiers)
                WaitUntilGone(msgIdentifier);
            // Gives a late message one second to arrive before the queue is counted.
            Thread.Sleep(1000);
            Assert.Equal(0, client.Pending);
        }

        public static void WaitForState(string msgIdentifier, ProcessingState state)
        {
            JobBO job;
            // job is filled by TryGetValue inside the lambda and is read only when the key was
            // found.
            Wait(() => JobProcess.lstTestJobs.TryGetValue(msgIdentifier, out job) && job.pState == state);
        }

        public static void WaitUntilGone(string msgIdentifier)
        {
            Wait(() => !JobProcess.lstTestJobs.ContainsKey(msgIdentifier));
        }

        public static void Wait(Func<bool> condition)
        {
            // The condition is checked before the deadline, so a condition that holds on its last
            // try still passes; it is polled every 20 ms for up to 60 seconds.
            DateTime end = DateTime.Now.AddSeconds(60);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out waiting for the job worker");
                Thread.Sleep(20);
            }
        }
    }
}
