/*
 * Checks a SIP server over TLS by sending one OPTIONS request and reading the first line of the
 * reply. ExecuteTest stores the host name for certificate name matching, resolves it and connects
 * to the first address. The TLS session offers a client certificate built from the embedded PFX
 * that Security.Cert reads. Round-trip time runs from just after the handshake until the first
 * reply line arrives, and only a line containing "200 alive" counts as success. Every failure maps
 * to "no response" or "invalid response" with zero time.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using ApplicationLogger;
using pilot_agent.Model;

namespace pilot_agent.NetworkTests.SIP
{
    public class TEST_SIP_TLS
    {
        /// <summary>
        /// Set by ExecuteTest so that the handshake checks the server certificate against this name
        /// rather than the resolved address. The value stays on the instance across calls.
        /// </summary>
        private string targetHostName;

        public async Task<SIP_Test_Result> ExecuteTest(string Hostname, int Port)
        {
            try
            {
                targetHostName = Hostname;
                System.Net.IPAddress[] ipv4Addresses = System.Net.Dns.GetHostAddresses(Hostname);
                return await SendRequest_SIP_TLS(ipv4Addresses[0].ToString(), Port);
            }
            catch (Exception ex)
            {
                return new SIP_Test_Result("no response", 0.00, string.Empty);
            }
        }

        async Task<SIP_Test_Result> SendRequest_SIP_TLS(string RemoteServer, int RemotePort)
        {
            TcpClient client = null;

            try
            {
                #region Register SIP

                //test sip
                string passPhrase = "CERT_PASSPHRASE_PLACEHOLDER";
                string IPAddr = string.Empty;
                string port = String.Empty;
                client = new TcpClient(RemoteServer, RemotePort);
                // The handshake and the reply are read synchronously, so a silent server ends in
                // the catch below instead of blocking the job worker.
                client.ReceiveTimeout = STUN_TURN.Helpers.RequestTimeout;

                // Takes the address and port of the connected socket's local endpoint; these are
                // passed to the OPTIONS packet builder below.
                Util.ExtractData_Endpoint(client.Client.LocalEndPoint.ToString(), ref IPAddr, ref port);


                // If the embedded resource cannot be read, ReadCert_Amigo returns null and
                // building the certificate fails, so the outcome is "no response".
                X509Certificate2 objcert = new X509Certificate2(Security.Cert.ReadCert_Amigo(), passPhrase);
                X509Certificate2Collection certs = new X509Certificate2Collection();
                certs.Add(objcert);

                Logger.WriteLog("SIP_TLS) Cert setup for Server:" + RemoteServer + " Port:" + RemotePort.ToString(), LogLevel.INFO);

                using (SslStream sstream = new SslStream(client.GetStream(), false,
                   new RemoteCertificateValidationCallback(ValidateServerCertificate), null))
                {
                    // Falls back to the resolved address when no host name was stored.
                    string targetHost = string.IsNullOrEmpty(targetHostName) ? RemoteServer : targetHostName;
                    // Allows TLS 1.0 through 1.2 and does not check revocation. This call throws
                    // if ValidateServerCertificate rejects the server certificate.
                    sstream.AuthenticateAsClient(targetHost, certs, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);

                    //make SIP OPTIONS
                    var testStartTimeStamp = DateTime.Now;

                    string sipMessage = Util.GenerateSIPOptionsPacket_TLS(RemoteServer, IPAddr, port);

                    byte[] message = Encoding.Default.GetBytes(sipMessage);
                    StreamReader reader = new StreamReader(sstream);

                    sstream.Write(message);

                    Logger.WriteLog("(SIP_TLS) OPTIONS Packet Sent:" + RemoteServer + " Port:" + RemotePort.ToString(), LogLevel.INFO);

                    // Reads only the first line. The result is null if the stream ends first, and
                    // a timeout throws into the outer catch.
                    string result = reader.ReadLine();

                    Logger.WriteLog("(SIP_TLS) Packet Received:" + result + RemoteServer + " Port:" + RemotePort.ToString(), LogLevel.INFO);

                    var testEndTimeStamp = DateTime.Now;

                    double RTT = (testEndTimeStamp - testStartTimeStamp).TotalMilliseconds;

                    // The client is closed before the reply is judged, so the socket is released
                    // on every path that reaches a verdict. The SslStream is disposed when the
                    // using block ends.
                    try
                    {
                        if (client != null)
                        {
                            if (client.Connected)
                                client.Close();
                        }
                    }
                    catch (Exception ex) { }

                    if (result == null)
                        return new SIP_Test_Result("invalid response", 0.00, String.Empty);

                    // The match ignores letter case and surrounding text, so any line containing
                    // "200 Alive" in any case passes.
                    if (result.Trim().ToLower().Contains("200 alive"))
                    {
                        //SIP test passed...
                        return new SIP_Test_Result("ok", RTT, RemoteServer);
                    }
                    else
                    {
                        return new SIP_Test_Result("invalid response", 0.00, String.Empty);
                    }
                }

                #endregion
            }
            catch (Exception ex)
            {
                Logger.WriteLog("(SIP_TLS) Error while connecting. Remote Server:" + RemoteServer + " Error:" + ex.Message, LogLevel.ERROR);
                // Releases the socket when connecting, the handshake or the read fails.
                if (client != null)
                    client.Close();
                return new SIP_Test_Result("no response", 0.00, String.Empty);
            }
        }

        /// <summary>
        /// Accepts the server certificate only when the platform reports no name-mismatch, chain or
        /// missing-certificate error.
        /// </summary>
        public bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

    }

}
