using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace pilot_agent.NetworkTests.STUN_TURN
{
    /// <summary>
    /// Sends a STUN request to a TURN server over a TCP connection and reads its answer.
    /// </summary>
    public class TEST_TURN_TCP_TLS
    {
        /// <summary>
        /// host is the server as "stun://ip:port".
        /// </summary>
        public async Task<SMessage> ExecuteTest(SMessage request, string host)
        {
            Uri server = new Uri(host);
            using (TcpClient client = new TcpClient())
            {
                await client.ConnectAsync(server.Host, server.Port);
                // The answer is read synchronously; a silent server makes the read throw.
                client.ReceiveTimeout = Helpers.RequestTimeout;
                NetworkStream stream = client.GetStream();

                byte[] data = request.Serialize();
                await stream.WriteAsync(data, 0, data.Length);

                return new SMessage(stream);
            }
        }
    }
}
