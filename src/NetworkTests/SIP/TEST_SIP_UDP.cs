using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using pilot_agent.Model;
using ApplicationLogger;

namespace pilot_agent.NetworkTests.SIP
{
    /// <summary>
    /// The purpose of this class is to test SIP communication over UDP, opening a socket and reporting the result of the exchange
    /// </summary>
    public class TEST_SIP_UDP
    {
        /// <summary>
        /// Execute testing for SIP with UDP.
        /// </summary>
        /// <param name="Hostname"></param>
        /// <param name="Port"></param>
        /// <returns></returns>
        public async Task<SIP_Test_Result> ExecuteTest(string Hostname, int Port)
        {
            try
            {
                // Only the first resolved address is probed. A name that resolves to nothing
                // throws here, and the catch below reports it as "no response".
                IPAddress[] IPs = Dns.GetHostAddresses(Hostname);
                return await SendRequest_SIP_UDP(IPs[0].ToString(), Port );
            }
            catch (Exception)
            {
                // Resolution errors and probe errors give the same result: "no response" with zero
                // rtt and an empty address.
                return new SIP_Test_Result("no response", 0, string.Empty);
            }
        }

        /// <summary>
        /// Socket connection and data sending operation
        /// </summary>
        /// <param name="RemoteServer"></param>
        /// <param name="RemotePort"></param>
        /// <returns></returns>
        private async Task<SIP_Test_Result> SendRequest_SIP_UDP(string RemoteServer, int RemotePort)
        {
            try
            {
                // The clock starts before the socket is created, so the measured time includes
                // socket setup, the send and the wait for the reply.
                DateTime dTime_SendTime = DateTime.Now;
                // This constructor connects the socket to the remote endpoint, which binds a local
                // port, so LocalEndPoint is already set when it is read below.
                using (UdpClient UDPSocket = new UdpClient(RemoteServer, RemotePort))
                {
                    string IP = string.Empty;
                    string Port = string.Empty;

                    Util.ExtractData_Endpoint(UDPSocket.Client.LocalEndPoint.ToString(), ref IP, ref Port);

                    string strMessage = Util.GenerateSIPOptionsPacket_UDP(RemoteServer, IP, Port);

                    Byte[] data_toServer = Encoding.Default.GetBytes(strMessage);
                    UDPSocket.Send(data_toServer, data_toServer.Length);

                    // Wait async for response; a timeout throws into the catch below
                    UdpReceiveResult UDPResponseWait = await STUN_TURN.Helpers.AwaitWithTimeout(UDPSocket.ReceiveAsync(), STUN_TURN.Helpers.RequestTimeout);
                    double rtt = (DateTime.Now - dTime_SendTime).TotalMilliseconds;

                    string response = Encoding.Default.GetString(UDPResponseWait.Buffer);
                    if (response == null)
                    {
                        return new SIP_Test_Result("invalid response", 0, string.Empty);
                    }
                    // The match ignores case and can appear anywhere in the reply, so any
                    // reply containing "200 alive" counts as a success.
                    if (response.Trim().ToLower().Contains("200 alive"))
                    {
                        // Only a successful result carries the rtt and the probed address. All
                        // other outcomes report zero and an empty string.
                        return new SIP_Test_Result("ok", rtt, RemoteServer);
                    }
                    return new SIP_Test_Result("invalid response", 0, string.Empty);
                }
            }
            catch (Exception Exc_)
            {
                Logger.WriteLog("(SIP_UDP) Error while connecting. Remote Server:" + RemoteServer + " Error:" + Exc_.Message, LogLevel.WARN);
                Logger.WriteException(Exc_);
                return new SIP_Test_Result("no response", 0, string.Empty);
            }
        }
    }
}
