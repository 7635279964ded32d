/*
 * Hosts the agent's WebSocket server and the shared table of connected users. Start creates a
 * listener on the given address and port, optionally with TLS using the embedded certificate,
 * starts it and resets lstConnUsers to an empty table. RegisterAuthService must come after Start,
 * because it adds the CAPAgentService endpoint at /agentcomms only while the server is listening.
 * Stop and IsServiceRunning report false when no server exists or it is not listening, and every
 * method logs exceptions and returns false instead of throwing.
 */
using ApplicationLogger;
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using WebSocketSharp.Server;
using pilot_agent.WebSock.Interface;
using System.Collections.Generic;
using pilot_agent.Model;

namespace pilot_agent.WebSock.Service
{
    public class CommsService : ICommsService
    {
        private WebSocketServer objWebSockServer;
        
        public bool Start(string ipAddr, int port, bool RunSecure)
        {
            try
            {
                Logger.WriteLog("Starting Rainbow Pilot Agent on IP:" + ipAddr + " Port:" + port.ToString(),LogLevel.INFO);

                // The third argument makes the listener secure; its certificate is configured
                // below, before Start is called.
                if (RunSecure)
                    objWebSockServer = new WebSocketServer(IPAddress.Parse(ipAddr), port, true);
                else
                    objWebSockServer = new WebSocketServer(IPAddress.Parse(ipAddr), port, false);

                string passPhrase = "CERT_PASSPHRASE_PLACEHOLDER";
                if (RunSecure)
                {
                    // A missing resource gives null here, and building the certificate from it
                    // fails, so Start returns false.
                    byte[] binaryData = Security.Cert.ReadCert_Amigo();
                    objWebSockServer.SslConfiguration.ServerCertificate = new X509Certificate2(binaryData, passPhrase);
                    
                    // Clients are not asked for a certificate, while revocation checking stays on
                    // for the TLS exchange.
                    objWebSockServer.SslConfiguration.ClientCertificateRequired = false;
                    objWebSockServer.SslConfiguration.CheckCertificateRevocation = true;
                }

              objWebSockServer.Start();

                Logger.WriteLog("Rainbow Pilot Agent started on IP:" + ipAddr + " Port:" + port.ToString(),LogLevel.INFO);

                // The table is replaced only after the server has started, so users recorded
                // before a restart are dropped. It stays null until the first successful Start.
                CommsService.lstConnUsers = new Dictionary<string, ConnUser>();

                return true;
            }
            catch (Exception objException)
            {
                Logger.WriteLog(objException.Message, LogLevel.ERROR);
                Logger.WriteException(objException);
                return false;
            }
        }

        public bool Stop()
        {
            try
            {
                if (objWebSockServer == null)
                    return false;
                if (objWebSockServer.IsListening == false)
                    return false;

                objWebSockServer.Stop();

                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteLog(ex.Message, LogLevel.ERROR);
                Logger.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        /// Keyed by user ID. The field is static, so all CommsService instances and the JobProcess
        /// worker share the one table.
        /// </summary>
        public static Dictionary<string, ConnUser> lstConnUsers;

        public bool RegisterAuthService()
        {
            try
            {
                if (objWebSockServer == null)
                    return false;
                if (objWebSockServer.IsListening == false)
                    return false;

                // Maps the CAPAgentService behaviour to the /agentcomms path on the running
                // server.
                objWebSockServer.AddWebSocketService<CAPAgentService>("/agentcomms");
            
                Logger.WriteLog("Service has been started.",LogLevel.INFO);
                Logger.WriteLog("Agent Comms subscribed.",LogLevel.INFO);

                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteLog(ex.Message, LogLevel.ERROR);
                Logger.WriteException(ex);
                return false;
            }
        }
        
        public bool IsServiceRunning()
        {
            try
            {
                if (objWebSockServer == null)
                    return false;

                return objWebSockServer.IsListening;
            }
            catch (Exception ex)
            {
                Logger.WriteLog(ex.Message, LogLevel.ERROR);
                Logger.WriteException(ex);
                return false;
            }
        }
    }
}
