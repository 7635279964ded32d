/*
 * Sends one UDP datagram carrying a fixed request token to the given address and port, then waits
 * for a single reply under the shared STUN_TURN timeout. ExecuteTest only forwards to
 * SendRequest_SFU, which returns an SFU_Test_Result. A reply reading PONG gives "ok" with the
 * measured round-trip time, and any other reply gives "invalid response". Any exception, such as a
 * timeout or a socket failure, gives "no response", and both failure results carry rtt 0.
 */
using ApplicationLogger;
using pilot_agent.Model;
using System;
using System.Text;
using System.Threading.Tasks;
using System.Net.Sockets;

namespace pilot_agent.NetworkTests.SFU
{
    /// <summary>
    /// It establishes UDP communication with server
    /// </summary>
    public class TEST_SFU_UDP
    {
        /// <summary>
        /// It triggers the SFU + UDP communication to remote server
        /// </summary>
        /// <param name="IPAddresss">Remote IP Address</param>
        /// <param name="Port">Port</param>
        /// <returns></returns>
        public async Task<SFU_Test_Result> ExecuteTest(string IPAddresss, int Port)
        {
            return await SendRequest_SFU(IPAddresss, Port, "<SFU_PING_TOKEN>" );
        }

        /// <summary>
        /// Private service for handling SFU + UDP operations
        /// </summary>
        /// <param name="IPAddresss"></param>
        /// <param name="Port"></param>
        /// <param name="RequestParam"></param>
        /// <returns></returns>
        private async Task<SFU_Test_Result> SendRequest_SFU(string IPAddresss, int Port, string RequestParam)
        {
            try
            {
                // The clock starts before the socket is created, so rtt also includes client setup
                // and the send, not only the network round trip.
                DateTime dTime_SendTime = DateTime.Now;
                using (UdpClient UDPSocket = new UdpClient(IPAddresss, Port))
                {
                    Byte[] data_toServer = Encoding.Default.GetBytes(RequestParam);
                    await UDPSocket.SendAsync(data_toServer, data_toServer.Length);

                    // Wait async for response; a timeout throws into the catch below
                    UdpReceiveResult UDPResponseWait = await STUN_TURN.Helpers.AwaitWithTimeout(UDPSocket.ReceiveAsync(), STUN_TURN.Helpers.RequestTimeout);

                    DateTime dTime_RTTRevTime = DateTime.Now;
                    TimeSpan span = dTime_RTTRevTime - dTime_SendTime;
                    // Elapsed time is rounded to five decimals, so 12.3456789 ms becomes 12.34568.
                    // Both branches below log which calculation case was used.
                    double rtt = Math.Round(span.TotalMilliseconds, 5);
                    if(rtt <= 0 )
                    {
                        rtt = span.Milliseconds;
                        Logger.WriteLog("*** SFU + UDP Test For IP:" + IPAddresss + " Port:"+Port.ToString() + " rtt calculation (case-2-MS):" + rtt.ToString() + " Test Start Time:" + Util.GetTime_Log(dTime_SendTime) + " Test End Time:" + Util.GetTime_Log(dTime_RTTRevTime), LogLevel.INFO);
                    }
                    else
                    {
                        Logger.WriteLog("*** SFU + UDP Test For IP:" + IPAddresss + " Port:" + Port.ToString() + " rtt calculation (case-1-TMS):" + rtt.ToString() + " Test Start Time:" + Util.GetTime_Log(dTime_SendTime) + " Test End Time:" + Util.GetTime_Log(dTime_RTTRevTime), LogLevel.INFO);
                    }
                    
                    // Trimming and upper-casing mean a reply such as " pong\n" also counts as
                    // PONG.
                    string response = Encoding.Default.GetString(UDPResponseWait.Buffer);
                    if (response == null)
                    {
                        return new SFU_Test_Result("invalid response", 0);
                    }
                    else if (response.Trim().ToUpper() == "PONG")
                    {
                        return new SFU_Test_Result("ok", rtt);
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.WriteLog(exc.Message, LogLevel.WARN);
                Logger.WriteException(exc);
                return new SFU_Test_Result("no response", 0);
            }

            // Reached when a reply arrived but was not PONG.
            return new SFU_Test_Result("invalid response", 0);
            
        }
    }
}
