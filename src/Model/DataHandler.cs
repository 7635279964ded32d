/*
 * Defines the messages exchanged with clients, plus helpers that build the JSON and SIP text the
 * network tests use. A messagebo carries a numeric messagetype, its own identifier, the identifier
 * of the request it answers, the app version and a list of testexec entries. Each testexec
 * collects portdata results through SetPorts. Util's two GetTransportMessage overloads serialize
 * either a new response or a received message turned into a test report, and each gives the
 * message a new GUID identifier. Both overloads return an empty string if serialization fails, and
 * the remaining helpers split endpoint text, build SIP OPTIONS requests and format times for logs.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using pilot_agent.WebSock.Service;
using ApplicationLogger;
using pilot_agent.WebSock.Interface;
using pilot_agent.Model;

namespace pilot_agent.Model
{
    /// <summary>
    /// These values are written as plain ints into messagebo.msgType, so renumbering a member
    /// changes the JSON that is sent.
    /// </summary>
    [Serializable]
    public enum messagetype
    {
        StartTest = 0,
        TestReport = 1,
        StartSession = 2,
        StopSession = 3,
        InvalidData = 4,
        SessionStarted = 5,
        SessionStopped = 6,
        SessionNotStarted = 7,
        StopSingleTest = 8,
        StopAllTests = 9,
        SingleTestStopped = 10,
        StopFailed_AlreadyProcessed = 11,
        StopFailed_InProcess = 12,
        AllTestsStopped = 13
    }

    /// <summary>
    /// Pairs a message with the user it belongs to and its current ProcessingState.
    /// </summary>
    [Serializable]
    public class JobBO
    {
        public string UserID = string.Empty;

        public messagebo data;

        public ProcessingState pState;
    }

    [Serializable]
    public class messagebo
    {
        /// <summary>
        /// -1 marks an unset type, since every messagetype value is zero or above.
        /// </summary>
        public int msgType = -1;
        public string msgIdentifier = String.Empty;
        public List<testexec> tests = new List<testexec>();
        /// <summary>
        /// Holds the msgIdentifier of the message this one answers, and both GetTransportMessage
        /// overloads fill it.
        /// </summary>
        public string reqIdentifier = String.Empty;
        /// <summary>
        /// Read from frmPilotAgent.AppVersion when the object is constructed, and the report
        /// overload of GetTransportMessage sets it again before sending.
        /// </summary>
        public string version = frmPilotAgent.AppVersion;
    }

    [Serializable]
    public class testexec
    {
        public string ip = string.Empty;        //TEST IP
        public string hostname = string.Empty;

        public string type = String.Empty; // SIP, WSS
        public string protocol = String.Empty; //TCP, UDP
        /// <summary>
        /// Both constructors leave this null until the first SetPorts call, so a test with no port
        /// results serializes ports as null rather than as an empty list.
        /// </summary>
        public List<portdata> ports;

        public testexec()
        {
        }

        public testexec(string hostname_, string ip_, string type_, string protocol_)
        {
            hostname = hostname_;
            ip = ip_;
            ports = null;
            type = type_;
            protocol = protocol_;
        }

        /// <summary>
        /// Appends one result per call and creates the list on first use, so calling twice for the
        /// same port adds two entries. The int rtt is stored widened to double.
        /// </summary>
        public void SetPorts(int port, string status, string publicip_, int rtt_)
        {
            if (ports == null)
            {
                ports = new List<portdata>();
            }
            ports.Add(new portdata(status, port, publicip_, rtt_));
        }
    }

    [Serializable]
    public class portdata
    {
        public int port = 0;

        public double rtt = 0;

        public string status = string.Empty;

        public string publicip = string.Empty;

        /// <summary>
        /// The arguments come in the order status, port, publicip, rtt, which differs from
        /// SetPorts, where port comes first.
        /// </summary>
        public portdata(string status_, int port_, string publicip_, double rtt_)
        {
            status = status_;
            port = port_;
            publicip = publicip_;
            rtt = rtt_;
        }
    }

    public abstract class Util
    {
        /// <summary>
        /// Builds a new outgoing message: a fresh GUID as msgIdentifier, the caller's reqIdentifier
        /// echoed back, and the version from the field default. A null tests list leaves the
        /// default empty list, so the JSON shows [].
        /// </summary>
        public static string GetTransportMessage(string reqIdentifier, messagetype msgType, List<testexec> tests)
        {
            string resultObj = string.Empty;
            try
            {
                messagebo objResp = new messagebo();
                objResp.msgType = (int)msgType;
                objResp.reqIdentifier = reqIdentifier;
                objResp.msgIdentifier = Guid.NewGuid().ToString();

                if (tests != null)
                {
                    objResp.tests = tests;
                }

                resultObj = JsonConvert.SerializeObject(objResp, Formatting.Indented);
                Logger.WriteLog("****** Response Message To Send:" + resultObj, LogLevel.INFO);
                return resultObj;
            }
            catch (Exception Exc_)
            {
                Logger.WriteLog(Exc_.Message, LogLevel.WARN);
                Logger.WriteException(Exc_);
            }

            // Reached only after an exception, so callers get an empty string rather than an
            // error.
            return resultObj;
        }

        public static string GetAppVersion()
        {
            try
            {
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch(Exception obj)
            {
                Logger.WriteLog(obj.Message, LogLevel.WARN);
                Logger.WriteException(obj);
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        /// <summary>
        /// Turns a received message into a TestReport in place, changing the object the caller
        /// passed in. The old msgIdentifier must be copied to reqIdentifier before the new GUID
        /// overwrites it, or the reply loses its link to the request. For example, an incoming
        /// msgIdentifier A goes out with reqIdentifier A and a new msgIdentifier B.
        /// </summary>
        public static string GetTransportMessage(messagebo obj, string UserID)
        {
            string resultObj = string.Empty;
            try
            {
                obj.msgType = (int)messagetype.TestReport;
                obj.reqIdentifier = obj.msgIdentifier;
                obj.msgIdentifier = Guid.NewGuid().ToString();
                obj.version = frmPilotAgent.AppVersion;
                resultObj = JsonConvert.SerializeObject(obj, Formatting.Indented);
                Logger.WriteLog("Sending Data To User ID: " + UserID + " Data:"+ resultObj, LogLevel.INFO);
                return resultObj;
            }
            catch (Exception Exc_)
            {
                Logger.WriteLog(Exc_.Message, LogLevel.WARN);
                Logger.WriteException(Exc_);
            }

            return resultObj;
        }

        public static void ExtractData_Endpoint(string Endpoint, ref string IP, ref string Port)
        {
            try
            {
                string[] SplitData = Endpoint.Split(":".ToCharArray());
                IP = SplitData[0];
                Port = SplitData[1];
            }
            catch (Exception exc_)
            {
                Logger.WriteLog(exc_.Message, LogLevel.WARN);
                Logger.WriteException(exc_);
                IP = "127.0.0.1";//And just to make sure it will fail
                Port = "66651"; //Just to make sure it will fail
            }
        }

        /// <summary>
        /// Builds a SIP OPTIONS request with fixed branch, tag and Call-ID values and an empty
        /// body. LocalParty goes into Via, From and Contact, and RemoteParty into the request line
        /// and To. Lines are joined with Environment.NewLine, and a final blank line ends the
        /// headers.
        /// </summary>
        public static string GenerateSIPOptionsPacket_UDP(string RemoteParty, string LocalParty, string LocalPort)
        {
            string sipMessage = string.Empty;
            try
            {
                sipMessage = "OPTIONS sip:" + RemoteParty + " SIP/2.0" + Environment.NewLine;
                sipMessage = sipMessage + "Via: SIP/2.0/UDP " + LocalParty + ";branch=z9hG4bK268426673" + Environment.NewLine;
                sipMessage = sipMessage + "Max-Forwards: 70" + Environment.NewLine;
                sipMessage = sipMessage + "From: <sip:" + LocalParty + ">;tag=712761364" + Environment.NewLine;
                sipMessage = sipMessage + "To: <sip:" + RemoteParty + ">" + Environment.NewLine;
                sipMessage = sipMessage + "Call-ID: 7b7a7d43-285a-845d-8574-748c298e8741" + Environment.NewLine;
                sipMessage = sipMessage + "CSeq: 1 OPTIONS" + Environment.NewLine;
                sipMessage = sipMessage + "Contact: <sip:" + LocalParty + ">" + Environment.NewLine;
                sipMessage = sipMessage + "Accept: application/sdp" + Environment.NewLine;
                sipMessage = sipMessage + "User-Agent: rainbow-pilot" + Environment.NewLine;
                sipMessage = sipMessage + "Allow: INVITE, ACK, BYE, CANCEL, OPTIONS, MESSAGE, INFO, UPDATE, REGISTER, PRACK, NOTIFY" + Environment.NewLine;
                sipMessage = sipMessage + "Allow-Events: talk, hold, conference, refer" + Environment.NewLine;
                sipMessage = sipMessage + "Supported: 100rel, timer, path, replaces" + Environment.NewLine;
                sipMessage = sipMessage + "Content-Length: 0" + Environment.NewLine;
                sipMessage = sipMessage + Environment.NewLine;
            }
            catch (Exception obj_)
            {
                Logger.WriteLog(obj_.Message, LogLevel.WARN);
                Logger.WriteException(obj_);
            }

            return sipMessage;
        }

        /// <summary>
        /// Builds the same request as the UDP builder, except that the Via transport is TLS and the
        /// Call-ID value differs.
        /// </summary>
        public static string GenerateSIPOptionsPacket_TLS(string RemoteParty, string LocalParty, string LocalPort)
        {
            string sipMessage = string.Empty;
            try
            {
                sipMessage = "OPTIONS sip:" + RemoteParty + " SIP/2.0" + Environment.NewLine;
                sipMessage = sipMessage + "Via: SIP/2.0/TLS " + LocalParty + ";branch=z9hG4bK268426673" + Environment.NewLine;
                sipMessage = sipMessage + "Max-Forwards: 70" + Environment.NewLine;
                sipMessage = sipMessage + "From: <sip:" + LocalParty + ">;tag=712761364" + Environment.NewLine;
                sipMessage = sipMessage + "To: <sip:" + RemoteParty + ">" + Environment.NewLine;
                sipMessage = sipMessage + "Call-ID: 7b7a7d43-567a-105d-9987-748c298a8749" + Environment.NewLine;
                sipMessage = sipMessage + "CSeq: 1 OPTIONS" + Environment.NewLine;
                sipMessage = sipMessage + "Contact: <sip:" + LocalParty + ">" + Environment.NewLine;
                sipMessage = sipMessage + "Accept: application/sdp" + Environment.NewLine;
                sipMessage = sipMessage + "User-Agent: rainbow-pilot" + Environment.NewLine;
                sipMessage = sipMessage + "Allow: INVITE, ACK, BYE, CANCEL, OPTIONS, MESSAGE, INFO, UPDATE, REGISTER, PRACK, NOTIFY" + Environment.NewLine;
                sipMessage = sipMessage + "Allow-Events: talk, hold, conference, refer" + Environment.NewLine;
                sipMessage = sipMessage + "Supported: 100rel, timer, path, replaces" + Environment.NewLine;
                sipMessage = sipMessage + "Content-Length: 0" + Environment.NewLine;
                sipMessage = sipMessage + Environment.NewLine;
            }
            catch (Exception obj_)
            {
                Logger.WriteLog(obj_.Message, LogLevel.WARN);
                Logger.WriteException(obj_);
            }

            return sipMessage;
        }

        /// <summary>
        /// Fields are not zero-padded and milliseconds follow a colon, so 09:05:03.007 comes out as
        /// "9:5:3:7".
        /// </summary>
        public static string GetTime_Log(DateTime dTime)
        {
            return dTime.Hour.ToString() + ":" + dTime.Minute.ToString() + ":" + dTime.Second.ToString() + ":" + dTime.Millisecond.ToString();
        }
    }//Abstract Class Ends 
}//NameSpace Ends
