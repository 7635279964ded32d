/*
 * Builds a shared running agent for the tests and a client that talks to it over WebSocket. The
 * fixture starts a secure service on a free loopback port and then the job worker on that service,
 * and it exposes the wss URL. Each test opens its own AgentClient on that URL; the client's
 * receive handler queues the decoded replies, and Receive and Expect take them in arrival order.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using pilot_agent.Model;
using pilot_agent.NetworkTests;
using pilot_agent.WebSock.Service;
using WebSocketSharp;
using Xunit;

namespace pilot_agent.Tests
{
    /// <summary>
    /// The agent joined as the window joins it: a secure CommsService with the embedded
    /// certificate, /agentcomms registered, and the job worker started on it.
    /// </summary>
    public sealed class AgentFixture : IDisposable
    {
        public readonly string Url;
        private readonly CommsService service = new CommsService();
        private readonly JobProcess jobs = new JobProcess();

        public AgentFixture()
        {
            // The port is free when it is looked up but is not held until Start binds it.
            int port = FreePort(SocketType.Stream, ProtocolType.Tcp);
            // The third argument turns on secure mode, which is why Url uses wss.
            Assert.True(service.Start("127.0.0.1", port, true));
            Assert.True(service.RegisterAuthService());
            jobs.Start(service);
            Url = "wss://127.0.0.1:" + port + "/agentcomms";
        }

        /// <summary>
        /// Binding to port 0 lets the OS pick an unused port; the socket is closed on return, so
        /// the caller gets a number that is free but not reserved.
        /// </summary>
        public static int FreePort(SocketType socketType, ProtocolType protocol)
        {
            using (Socket socket = new Socket(AddressFamily.InterNetwork, socketType, protocol))
            {
                socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                return ((IPEndPoint)socket.LocalEndPoint).Port;
            }
        }

        public void Dispose()
        {
            // Reverse of the start order: the worker stops before the service it was started on.
            jobs.Stop();
            service.Stop();
        }
    }

    /// <summary>
    /// Every test class marked [Collection("Agent")] shares one AgentFixture instance, and xUnit
    /// does not run the tests of one collection in parallel.
    /// </summary>
    [CollectionDefinition("Agent")]
    public class AgentCollection : ICollectionFixture<AgentFixture>
    {
    }

    /// <summary>
    /// A WebSocket client of the agent that queues every message it receives.
    /// </summary>
    public sealed class AgentClient : IDisposable
    {
        private readonly WebSocket socket;
        /// <summary>
        /// OnMessage runs on the WebSocket library's thread, so replies pass through this blocking
        /// queue to the test thread.
        /// </summary>
        private readonly BlockingCollection<messagebo> received = new BlockingCollection<messagebo>();

        public AgentClient(string url)
        {
            socket = new WebSocket(url);
            // The callback returns true for every certificate, so the connection succeeds whatever
            // certificate the agent presents.
            socket.SslConfiguration.ServerCertificateValidationCallback = (sender, cert, chain, errors) => true;
            socket.OnMessage += (sender, e) => received.Add(JsonConvert.DeserializeObject<messagebo>(e.Data));
            socket.Connect();
            // Fails the test at once if the handshake did not open the connection.
            Assert.True(socket.IsAlive);
        }

        public void SendText(string text)
        {
            socket.Send(text);
        }

        public void Send(messagetype type, string msgIdentifier, string reqIdentifier = "")
        {
            // msgType is sent as the enum's integer value, with the two identifiers beside it.
            SendText(JsonConvert.SerializeObject(new { msgType = (int)type, msgIdentifier, reqIdentifier }));
        }

        /// <summary>
        /// A StartTest of one test with one port.
        /// </summary>
        public void StartTest(string msgIdentifier, string type, string protocol, string host, int port)
        {
            // The one host value fills both ip and hostname.
            var test = new { ip = host, hostname = host, type, protocol, ports = new[] { new { port } } };
            SendText(JsonConvert.SerializeObject(new { msgType = (int)messagetype.StartTest, msgIdentifier, tests = new[] { test } }));
        }

        public messagebo Receive(int timeoutMs = 60000)
        {
            messagebo message;
            // TryTake returns false after timeoutMs with nothing queued, which fails the assertion
            // with the given text.
            Assert.True(received.TryTake(out message, timeoutMs), "no message from the agent");
            return message;
        }

        public messagebo Expect(messagetype type, string reqIdentifier, int timeoutMs = 60000)
        {
            messagebo message = Receive(timeoutMs);
            Assert.Equal((int)type, message.msgType);
            // The agent echoes the request's msgIdentifier in reqIdentifier, which is how a reply
            // is matched to its request.
            Assert.Equal(reqIdentifier, message.reqIdentifier);
            return message;
        }

        /// <summary>
        /// Uses the fixed identifier "session" and consumes the SessionStarted reply, so it is not
        /// left in the queue.
        /// </summary>
        public void StartSession()
        {
            Send(messagetype.StartSession, "session");
            Expect(messagetype.SessionStarted, "session");
        }

        public int Pending
        {
            // Replies received but not yet taken.
            get { return received.Count; }
        }

        public void Dispose()
        {
            socket.Close();
        }
    }
}
