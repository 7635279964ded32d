/*
 * Measures the round-trip time of one HTTP or HTTPS GET to a fixed debug URL and wraps the outcome
 * in a SIP_Test_Result. ExecuteTest resolves the given host name first, but the request itself
 * always goes to the fixed URL. The first resolved address is used only as the address reported in
 * a successful result. A failure at any step becomes a "no response" result with zero time.
 */
using ApplicationLogger;
using pilot_agent.Model;
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace pilot_agent.NetworkTests.SIP
{
    public class TEST_SIP_RDD_HTTP_HTTPs
    {
        public async Task<SIP_Test_Result> ExecuteTest(string Hostname, int Port, string protocol)
        {
            try
            {
                // Takes the first returned address, of whatever family. If resolution fails, the
                // exception lands in the catch below and the result is "no response".
                IPAddress[] ipv4Addresses = Dns.GetHostAddresses(Hostname);
                return await SendRequest_Hub_HTTP_HTTPs(ipv4Addresses[0].ToString(), Port, protocol);
            }
            catch (Exception ex)
            {
                return new SIP_Test_Result("no response", 0.00, string.Empty);
            }
        }

        async Task<SIP_Test_Result> SendRequest_Hub_HTTP_HTTPs(string RemoteServer, int RemotePort, string Protocol)
        {
            try
            {
                //test http request
                string url = "http://rdd.service.example/debug";
                // Only the protocol text chooses the scheme. "https" in any letter case selects
                // HTTPS, and every other value keeps plain HTTP.
                if (Protocol.ToLower() == "https")
                {
                    url = "https://rdd.service.example/debug";
                }

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

                // The timer spans the synchronous GetResponse call, including connection setup,
                // and stops before the body is read, so the body's size does not affect RTT.
                var testStartTimeStamp = DateTime.Now;

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (StreamReader reader = new StreamReader(stream))
                {
                    var testEndTimeStamp = DateTime.Now;

                    string strResult = reader.ReadToEnd();
                    double RTT = (testEndTimeStamp - testStartTimeStamp).TotalMilliseconds;

                    if (strResult == null)
                        return new SIP_Test_Result("invalid response", 0, String.Empty);
                    return new SIP_Test_Result("ok", RTT, RemoteServer);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("(SIP_HTTP_HTTPs) Error while connecting. Remote Server:" + RemoteServer + " Error:" + ex.Message, LogLevel.ERROR);
                Logger.WriteException(ex);
                return new SIP_Test_Result("no response", 0.00, String.Empty);
            }
        }

    }

}
