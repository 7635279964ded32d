using ApplicationLogger;
using pilot_agent.Model;
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace pilot_agent.NetworkTests.STUN_TURN
{
    /// <summary>
    /// Result of a TURN server test on the UDP channel
    /// </summary>
    public class TURN_UDP_Test_Result
    {
        public double rtt;
        public string output = string.Empty;
        public string ipaddress = string.Empty;
        public TURN_UDP_Test_Result() { }
        /// <summary>
        /// Fields are public and filled by callers. The default constructor leaves both strings
        /// empty and rtt at zero.
        /// </summary>
        public TURN_UDP_Test_Result(string output_, double rtt_, string ipaddress_)
        {
            this.output = output_;
            this.rtt = rtt_;
            this.ipaddress = ipaddress_;
        }
    }

    /// <summary>
    /// Sends a STUN request to a TURN server over UDP and reads its answer.
    /// </summary>
    public class TEST_TURN_UDP
    {
        /// <summary>
        /// host is the server as "stun://ip:port".
        /// </summary>
        public async Task<SMessage> SendRequest(SMessage request, string host)
        {
            Uri server = new Uri(host);
            using (UdpClient UDPSocket = new UdpClient(server.Host, server.Port))
            {
                byte[] data = request.Serialize();
                await UDPSocket.SendAsync(data, data.Length);

                UdpReceiveResult response = await Helpers.AwaitWithTimeout(UDPSocket.ReceiveAsync(), Helpers.RequestTimeout);
                using (MemoryStream stream = new MemoryStream(response.Buffer))
                {
                    return new SMessage(stream);
                }
            }
        }
    }
}
