/*
 * Accepts JSON requests over a WebSocket connection, records which session IDs have started a
 * session in CommsService.lstConnUsers, and turns StartTest requests into JobBO entries. Each
 * entry is stored in JobProcess.lstTestJobs under its msgIdentifier and also appended to
 * JobProcess.queuejobs. ProcessTest takes a dequeued job and passes every test/port pair to
 * ExecuteTests, which hands each pair to a protocol-specific async void runner.
 * CheckForTestsCompletion then polls the shared port objects until every status is filled or a
 * deadline passes. Each runner writes its status, rtt and publicip straight into the portdata
 * object it was given, and that is how results reach the report sent back. Stop requests change a
 * job's pState or remove its entry, and ProcessTest checks that state before replying.
 */
using WebSocketSharp.Server;
using WebSocketSharp;
using System;
using ApplicationLogger;
using pilot_agent.Model;
using System.Threading;
using System.Collections.Generic;
using pilot_agent.NetworkTests.STUN_TURN;
using pilot_agent.NetworkTests;
using pilot_agent.NetworkTests.SFU;
using pilot_agent.NetworkTests.SIP;
using System.Threading.Tasks;
using System.Linq;
using Logger = ApplicationLogger.Logger;
using LogLevel = ApplicationLogger.LogLevel;

namespace pilot_agent.WebSock.Service
{
    /// <summary>
    /// CAP Service - Websocket handling and Test Executions
    /// </summary>
    public class CAPAgentService : WebSocketBehavior
    {
        /// <summary>
        /// Instance-level lock taken around the additions and removals this handler makes to
        /// CommsService.lstConnUsers; the ContainsKey lookups and the removal in OnClose run
        /// without it.
        /// </summary>
        private readonly object objLock = new object();
        /// <summary>
        /// Copied from Helpers and passed to every Helpers.AwaitWithTimeout call below, so all
        /// network attempts share one limit.
        /// </summary>
        private const int RequestTimeout = Helpers.RequestTimeout;

        /// <summary>
        /// Processing any received request string from the Websocket
        /// This functions receives Start Session / Test Request / End Session / Stop Test requests and processes accordingly
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMessage(MessageEventArgs e)
        {
            // Stays null when deserialization throws, which makes the second try block return
            // without processing anything further.
            messagebo obj = null;
            try
            {
                obj = Newtonsoft.Json.JsonConvert.DeserializeObject<messagebo>(e.Data);

            }
            catch (Exception ex)
            {
                Logger.WriteLog(ex.Message, LogLevel.Error);
                Logger.WriteException(ex);

                // The reply to unparseable data carries an empty identifier because no
                // msgIdentifier could be read from it.
                Send(Util.GetTransportMessage(String.Empty, messagetype.InvalidData, null));
            }

            try
            {
                // Also true when e.Data is the JSON literal null, which deserializes without
                // throwing; in that case nothing at all is sent back.
                if (obj == null)
                {
                    return;
                }

                Logger.WriteLog("**** Request Received from User:" + ID + " Message:" + e.Data, LogLevel.Info);

                // msgType arrives as an int and is compared against messagetype values cast to
                // int; a value that matches no branch gets no reply.
                if (obj.msgType == (int)messagetype.StartSession)
                {
                    lock (objLock)
                    {
                        // Keyed by this WebSocket session's ID, which every later request is
                        // checked against through IsUserExist_Request; the ConnUser keeps a
                        // reference to this behavior instance.
                        CommsService.lstConnUsers.Add(ID, new ConnUser(ID, this));

                        Logger.WriteLog("Session started for User:" + ID, LogLevel.Info);
                    }
                    // Sent after the lock is released, so the network write does not happen while
                    // holding it.
                    Send(Util.GetTransportMessage(obj.msgIdentifier, messagetype.SessionStarted, null));
                }
                else if (obj.msgType == (int)messagetype.StopSession)
                {
                    // IsUserExist_Request sends SessionNotStarted when the ID is missing. The
                    // inner ContainsKey repeats the test just before removal, and only when it
                    // passes does the client get SessionStopped.
                    if (IsUserExist_Request(obj, (messagetype)obj.msgType))
                    {
                        if (CommsService.lstConnUsers.ContainsKey(ID))
                        {
                            lock (objLock)
                            {
                                CommsService.lstConnUsers.Remove(ID);
                            }
                            Send(Util.GetTransportMessage(obj.msgIdentifier, messagetype.SessionStopped, null));

                            Logger.WriteLog("Session stopped for User:" + ID, LogLevel.Info);
                        }
                    }
                }
                else if (obj.msgType == (int)messagetype.StartTest)
                {
                    if (IsUserExist_Request(obj, (messagetype)obj.msgType))
                    {
                        // The job holds the whole received message; its tests and ports are later
                        // filled in place with results while ProcessTest runs.
                        JobBO jobbo = new JobBO();
                        jobbo.data = obj;
                        jobbo.UserID = ID;

                        // Keyed by the client-supplied msgIdentifier, which a later StopSingleTest
                        // sends back as reqIdentifier to find this job.
                        JobProcess.lstTestJobs.Add(jobbo.data.msgIdentifier, jobbo);
                        JobProcess.queuejobs.Enqueue(jobbo);

                        // A count of 1 right after enqueueing means the queue was empty before, so
                        // the flag on frmPilotAgent is raised only when this job is the only one
                        // queued.
                        if (JobProcess.queuejobs.Count == 1)
                        {
                            frmPilotAgent.ShowPop_TestStarted = true;
                        }

                        Logger.WriteLog("Job enqueued for User: " + ID + " Queue Count:" + JobProcess.queuejobs.Count, LogLevel.Info);
                        Logger.WriteLog("Worldwide Connectivity Test Jobs Count :" + JobProcess.lstTestJobs.Count, LogLevel.Info);
                    }
                }
                else if (obj.msgType == (int)messagetype.StopSingleTest)
                {
                    if (IsUserExist_Request(obj, (messagetype)obj.msgType))
                    {
                        // reqIdentifier names the job to stop, while msgIdentifier tags the reply
                        // to this stop request itself.
                        StopTest(obj.reqIdentifier, obj.msgIdentifier, true);
                    }
                }
                else if (obj.msgType == (int)messagetype.StopAllTests)
                {
                    if (IsUserExist_Request(obj, (messagetype)obj.msgType))
                    {
                        // The acknowledgement goes out before any job is examined, and it is sent
                        // even when this user has no jobs.
                        Send(Util.GetTransportMessage(obj.msgIdentifier, messagetype.AllTestsStopped, null));

                        // Matches are collected first, so StopTest's removals from lstTestJobs do
                        // not happen while its Values are being enumerated.
                        List<JobBO> lstObjectsToBeRemoved = new List<JobBO>();
                        foreach (JobBO x in JobProcess.lstTestJobs.Values)
                        {
                            if (x.UserID == ID)
                            {
                                lstObjectsToBeRemoved.Add(x);
                            }
                        }

                        foreach (JobBO x in lstObjectsToBeRemoved)
                        {
                            // shouldSendMessage is false, so the AllTestsStopped reply above is
                            // the only message. Each job is still handled by the same state rules
                            // as a single stop.
                            StopTest(x.data.msgIdentifier, obj.msgIdentifier, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception after parsing, including one from Send or from a shared
                // collection, is logged here and the request gets no further reply.
                Logger.WriteLog(ex.Message, LogLevel.Error);
                Logger.WriteException(ex);
            }
        }

        /// <summary>
        /// Performs Stop Test Request
        /// </summary>
        /// <param name="reqIdentifier">Request Identifier to be stopped</param>
        /// <param name="msgIdentifier">Wss Request Message ID</param>
        /// <param name="shouldSendMessage">Specifies whether message has to be sent or not</param>
        private void StopTest(string reqIdentifier, string msgIdentifier, bool shouldSendMessage)
        {
            try
            {
                Logger.WriteLog("Start - Request Received to Stop Test:" + reqIdentifier + " For User:" + ID, LogLevel.Info);

                // A missing key means the job was already finished and removed by ProcessTest, or
                // removed by an earlier stop; the client is told StopFailed_AlreadyProcessed.
                if (!JobProcess.lstTestJobs.ContainsKey(reqIdentifier))
                {
                    if (shouldSendMessage)
                    {
                        Send(Util.GetTransportMessage(msgIdentifier, messagetype.StopFailed_AlreadyProcessed, null));
                    }

                    Logger.WriteLog("Finish - Stop Test Request Processing Finished:" + reqIdentifier + " Already Finished For User:" + ID, LogLevel.Info);
                }
                else if (JobProcess.lstTestJobs[reqIdentifier].pState == ProcessingState.InProcess)
                {
                    // A running test is not interrupted. InProcess_NoResponseRequired makes
                    // ProcessTest skip sending the result when the tests finish, and the entry is
                    // still removed there. A second stop on the same job then matches neither
                    // InProcess nor Pending, so it gets no reply and no finish log line.
                    JobProcess.lstTestJobs[reqIdentifier].pState = ProcessingState.InProcess_NoResponseRequired;

                    if (shouldSendMessage)
                    {
                        Send(Util.GetTransportMessage(msgIdentifier, messagetype.StopFailed_InProcess, null));
                    }

                    Logger.WriteLog("Finish - Stop Test Request Processing Finished:" + reqIdentifier + " Already Started For User:" + ID, LogLevel.Info);
                }
                else if (JobProcess.lstTestJobs[reqIdentifier].pState == ProcessingState.Pending)
                {
                    // A pending job loses only its lstTestJobs entry here; this method does not
                    // take the JobBO out of queuejobs.
                    JobProcess.lstTestJobs.Remove(reqIdentifier);
                    Logger.WriteLog("Finish - Stop Test Request Processing Finished:" + reqIdentifier + " Forcefull Test Stopped For User:" + ID, LogLevel.Info);

                    if (shouldSendMessage)
                    {
                        Send(Util.GetTransportMessage(msgIdentifier, messagetype.SingleTestStopped, null));
                    }

                    Logger.WriteLog("Worldwide Connectivity Test Jobs Count :" + JobProcess.lstTestJobs.Count, LogLevel.Info);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog(ex.Message, LogLevel.Error);
                Logger.WriteException(ex);
            }
        }

        /// <summary>
        /// Checks whether the User which sent this request is alive and present in the list. Sends error message if session is not started.
        /// </summary>
        /// <param name="obj">received object</param>
        /// <param name="msgType">type of the message received</param>
        /// <returns>show or not function execution should happen</returns>
        private bool IsUserExist_Request(messagebo obj, messagetype msgType)
        {
            try
            {
                // Registration is checked by session ID only; obj is used just to echo its
                // msgIdentifier in the SessionNotStarted reply.
                if (!CommsService.lstConnUsers.ContainsKey(ID))
                {
                    Logger.WriteLog("Message:" + msgType.ToString() + " not processed. Session not started for User: " + ID, LogLevel.Info);

                    Send(Util.GetTransportMessage(obj.msgIdentifier, messagetype.SessionNotStarted, null));
                    return false;
                }
            }
            catch (Exception ex)
            {
                // If the lookup or the send throws, the error is logged and execution falls
                // through to return true, so the caller carries on processing the request.
                Logger.WriteLog(ex.Message, LogLevel.Error);
                Logger.WriteException(ex);
            }
            return true;
        }

        /// <summary>
        /// Opening the socket registers nothing; until StartSession arrives, IsUserExist_Request
        /// refuses every other request type.
        /// </summary>
        protected override void OnOpen()
        { }

        /// <summary>
        /// processes test job request
        /// </summary>
        /// <param name="objDequeued">Job to be processed</param>
        public void ProcessTest(JobBO objDequeued)
        {
            try
            {
                // The report below gives the message a new msgIdentifier, so the job's key is kept.
                string jobIdentifier = objDequeued.data.msgIdentifier;
                // ExecuteTests only starts the per-port runners, which are async void and hand
                // control back at their first pending await. CheckForTestsCompletion is what
                // blocks this thread until the runners have written their statuses.
                ExecuteTests(objDequeued.data);
                CheckForTestsCompletion(objDequeued.data);

                // A job stopped while running shows InProcess_NoResponseRequired here, and its
                // result is not sent. If the entry has already gone, the indexer throws, the catch
                // logs it, and neither the send nor the removal runs.
                if (JobProcess.lstTestJobs[jobIdentifier].pState != ProcessingState.InProcess_NoResponseRequired)
                {
                    // This overload builds the report from the message whose ports now hold
                    // results, together with the session ID.
                    Send(Util.GetTransportMessage(objDequeued.data, ID));
                }

                // Once the entry is gone, a later stop request for this job is answered with
                // StopFailed_AlreadyProcessed.
                JobProcess.lstTestJobs.Remove(jobIdentifier);

                Logger.WriteLog("Processing completed for Test:" + objDequeued.data.msgIdentifier + " For User ID:" + objDequeued.UserID + ". Job Finished.", LogLevel.Info);
                Logger.WriteLog("Worldwide Connectivity Test Jobs Count :" + JobProcess.lstTestJobs.Count, LogLevel.Info);

            }
            catch (Exception ex)
            {
                Logger.WriteLog(ex.Message, LogLevel.Error);
                Logger.WriteException(ex);
            }
        }

        /// <summary>
        /// Checks whether all the tests are completed or not
        /// </summary>
        /// <param name="message">Test Message Object</param>
        private void CheckForTestsCompletion(messagebo message)
        {
            Logger.WriteLog("CheckForTestsCompletion", LogLevel.Info);

            bool testscompleted = false;
            // Start time of the wait, used for the deadline check inside the loop.
            DateTime dt = DateTime.Now;

            // Counts one request per port across all tests, and the deadline is iTotalRequests *
            // 500 seconds. For example, tests with 3 and 1 ports give 4 requests and a limit of
            // 2000 seconds.
            int iTotalRequests = 0;
            try
            {
                //Calculating total number of requests
                for (int iTestCounter = 0; iTestCounter < message.tests.Count; iTestCounter++)
                {
                    // A test whose ports list throws while being counted is logged and skipped, so
                    // it adds nothing to the total.
                    try
                    {
                        for (int iPortsCounter = 0; iPortsCounter < message.tests[iTestCounter].ports.Count; iPortsCounter++)
                        {
                            iTotalRequests++;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteLog(ex.Message, LogLevel.Error);
                        Logger.WriteException(ex);
                    }
                }

                // Each pass sleeps 60 ms, then exits if the previous pass saw every status set or
                // the deadline has passed, and otherwise rescans. Completion therefore costs one
                // more 60 ms sleep before the loop ends. With zero ports the limit is 0 seconds,
                // so the loop ends on its first pass.
                while (true)
                {
                    Thread.Sleep(60);
                    if (testscompleted == true)
                        break;

                    if ((DateTime.Now - dt).TotalSeconds > (iTotalRequests * 500))
                        break;

                    testscompleted = true;
                    for (int iTestCounter = 0; iTestCounter < message.tests.Count; iTestCounter++)
                    {
                        for (int iPortsCounter = 0; iPortsCounter < message.tests[iTestCounter].ports.Count; iPortsCounter++)
                        {
                            // A non-null status means the port's runner has written its outcome; a
                            // status already present in the received JSON counts the same way.
                            if (message.tests[iTestCounter].ports[iPortsCounter].status == null)
                            {
                                testscompleted = false;
                                // This break leaves only the ports loop; the tests loop keeps
                                // going, but the flag stays false for this pass.
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception here, for example from a null tests list, ends the wait at once,
                // and ProcessTest continues with whatever statuses exist.
                Logger.WriteLog(ex.Message, LogLevel.Error);
                Logger.WriteException(ex);
            }
        }

        /// <summary>
        /// Processes the job and fills the responses
        /// </summary>
        /// <param name="message">Test Message object containing the data</param>
        private void ExecuteTests(messagebo message)
        {
            try
            {
                for (int iTestCounter = 0; iTestCounter < message.tests.Count; iTestCounter++)
                {
                    for (int iPortsCounter = 0; iPortsCounter < message.tests[iTestCounter].ports.Count; iPortsCounter++)
                    {
                        // Matching uses lower-cased protocol and type. A null in either marks
                        // every port of that test invalid before any ToLower call is made.
                        if (message.tests[iTestCounter].protocol == null || message.tests[iTestCounter].type == null)
                        {
                            message.tests[iTestCounter].ports[iPortsCounter].status = "invalid test command";
                        }
                        else if (message.tests[iTestCounter].protocol.ToLower() == "udp" && message.tests[iTestCounter].type.ToLower() == "turn")
                        {
                            // TURN tests read the test's ip field, while the SIP branches below
                            // read hostname.
                            Perform_TURN_UDP(message.tests[iTestCounter].ip, message.tests[iTestCounter].ports[iPortsCounter]);
                        }
                        else if (message.tests[iTestCounter].protocol.ToLower() == "tcp" && message.tests[iTestCounter].type.ToLower() == "turn")
                        {
                            Perform_TURN_TCP(message.tests[iTestCounter].ip, message.tests[iTestCounter].ports[iPortsCounter]);

                        }
                        else if (message.tests[iTestCounter].protocol.ToLower() == "tls" && message.tests[iTestCounter].type.ToLower() == "turn")
                        {
                            // TLS with TURN goes through the same TCP runner as plain TCP; nothing
                            // TLS-specific is passed to it.
                            Perform_TURN_TCP(message.tests[iTestCounter].ip, message.tests[iTestCounter].ports[iPortsCounter]);

                        }
                        else if (message.tests[iTestCounter].protocol.ToLower() == "udp" && message.tests[iTestCounter].type.ToLower() == "sfu")
                        {
                            // SFU is recognised only over UDP; any other protocol with type sfu
                            // reaches the final else.
                            Perform_SFU_UDP(message.tests[iTestCounter].ip, message.tests[iTestCounter].ports[iPortsCounter]);
                        }
                        else if (message.tests[iTestCounter].protocol.ToLower() == "udp" && message.tests[iTestCounter].type.ToLower() == "sip")
                        {
                            Perform_SIP_UDP(message.tests[iTestCounter].hostname, message.tests[iTestCounter].ports[iPortsCounter]);
                        }
                        else if (message.tests[iTestCounter].protocol.ToLower() == "tls" && message.tests[iTestCounter].type.ToLower() == "sip")
                        {
                            Perform_SIP_TLS(message.tests[iTestCounter].hostname, message.tests[iTestCounter].ports[iPortsCounter]);
                        }
                        else if ((message.tests[iTestCounter].protocol.ToLower() == "http" || message.tests[iTestCounter].protocol.ToLower() == "https") && message.tests[iTestCounter].type.ToLower() == "sip")
                        {
                            // Both http and https reach one runner, which receives the protocol
                            // string as it arrived, not the lower-cased form.
                            Perform_SIP_RDD_HTTP_HTTPs(message.tests[iTestCounter].hostname, message.tests[iTestCounter].ports[iPortsCounter], message.tests[iTestCounter].protocol);
                        }
                        else
                        {
                            // Unsupported combinations get a status immediately, so
                            // CheckForTestsCompletion does not wait on those ports.
                            message.tests[iTestCounter].ports[iPortsCounter].status = "invalid test command";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure here, for example a null ports list, stops dispatch for every
                // remaining port, and their statuses stay as they were received.
                Logger.WriteLog(ex.Message, LogLevel.Error);
                Logger.WriteException(ex);
            }
        }


        /// <summary>
        /// Performs TURN/TCP-TLS Test
        /// </summary>
        /// <param name="ip">Host name/IP Address to be tested</param>
        /// <param name="pdata">Port data object</param>
        private async void Perform_TURN_TCP(string ip, portdata pdata)
        {
            try
            {
                // Trim throws on a null ip, and the outer catch then records "no response" for the
                // port.
                ip = ip.Trim();

                Logger.WriteLog("*** Start TURN + TCP/TLS Test For IP:" + ip + " Port:" + pdata.port + " User ID:" + ID + " ****", LogLevel.Info);

                string[] hosts = new string[] { "stun://" + ip + ":" + pdata.port };

                // The request carries only a SOFTWARE attribute set to PILOT_AGENT before it is
                // handed to the TCP client.
                SMessage req = new SMessage();
                SAttribute softwareAttr = new SAttribute(AttributeType.SOFTWARE, req);
                AttributeSoftware.SetSoftware(softwareAttr, "PILOT_AGENT");
                req.attributes.Add(softwareAttr);
                TEST_TURN_TCP_TLS objTCPClient = new TEST_TURN_TCP_TLS();

                await Task.WhenAll(hosts.Select(async (host) =>
                {
                    try
                    {
                        // Timing starts before the call, so the RTT covers the whole awaited
                        // ExecuteTest call, not only the reply.
                        DateTime dTime_SendTime = DateTime.Now;
                        SMessage smResp = await Helpers.AwaitWithTimeout(objTCPClient.ExecuteTest(req, host), RequestTimeout);

                        double RTT_MS = (DateTime.Now - dTime_SendTime).TotalMilliseconds;
                        // Response should have changed our ip/port
                        var xma = AttributeXorMappedAddress.GetXorMappedAddress(smResp.attributes.First(a => a.Type == AttributeType.XOR_MAPPED_ADDRESS));
                        // First throws when the response lacks either address attribute, and the
                        // catch below then records "no response".
                        var ma = AttributeMappedAddress.GetMappedAddress(smResp.attributes.First(a => a.Type == AttributeType.MAPPED_ADDRESS));
                        // Addresses are compared by their string forms. A mismatch marks the port
                        // "invalid response" and leaves publicip and rtt untouched.
                        if (xma.ToString() != ma.ToString())
                        {
                            pdata.status = "invalid response";

                            Logger.WriteLog("*** End (Failure) TURN + TCP/TLS Test For IP:" + ip + " Port:" + pdata.port + "Status:" + pdata.status + " User ID:" + ID + " ****", LogLevel.Info);
                        }
                        else
                        {
                            pdata.status = "ok";
                            pdata.publicip = xma.Address.ToString();
                            // Rounded to whole milliseconds, so 37.6 is stored as 38.
                            pdata.rtt = Convert.ToInt32(Math.Round(RTT_MS, 0));

                            Logger.WriteLog("*** End (Success) TURN + TCP/TLS Test For IP:" + ip + " Port:" + pdata.port + " User ID:" + ID + "Status:" + pdata.status + " Public IP:" + pdata.publicip + " User ID:" + ID + " ****", LogLevel.Info);
                        }

                    }
                    catch (Exception ex)
                    {
                        Logger.WriteLog(ex.Message, LogLevel.Error);
                        Logger.WriteException(ex);
                        // Timeouts, connection errors and missing attributes all end here with the
                        // same status.
                        pdata.status = "no response";

                        Logger.WriteLog("*** End (Failure) TURN + TCP/TLS Test For IP:" + ip + " Port:" + pdata.port + "Status:" + pdata.status + " User ID:" + ID + " ****", LogLevel.Info);
                    }
                })
                );
            }
            catch (Exception ex)
            {
                Logger.WriteLog(ex.Message, LogLevel.Error);
                Logger.WriteException(ex);
                pdata.status = "no response";
            }
        }


        /// <summary>
        /// Performs SFU/UDP Test
        /// </summary>
        /// <param name="ip">ip address to be tested</param>
        /// <param name="pdata">port data object</param>
        private async void Perform_SFU_UDP(string ip, portdata pdata)
        {
            List<SFU_Test_Result> lstResult = new List<SFU_Test_Result>();
            // Five attempts run one after another, and every outcome, success or failure, adds
            // exactly one entry to lstResult.
            int retriesToBePerformed = 5;

            try
            {
                ip = ip.Trim();

                Logger.WriteLog("*** Start SFU + UDP Test For IP:" + ip + " Port:" + pdata.port + " User ID:" + ID + " ****", LogLevel.Info);

                TEST_SFU_UDP objSFUClient = new TEST_SFU_UDP();


                for (int index = 1; index <= retriesToBePerformed; index++)
                {
                    try
                    {
                        Logger.WriteLog("*** Start (Attempt:" + index + ") SFU + UDP Test For IP:" + ip + " Port:" + pdata.port + " User ID:" + ID + " ****", LogLevel.Info);

                        var result = await Helpers.AwaitWithTimeout(objSFUClient.ExecuteTest(ip, pdata.port), RequestTimeout);

                        lstResult.Add(result);

                        if (index < retriesToBePerformed)
                        {
                            Logger.WriteLog("300 ms interval added for SFU + UDP. Attempt:" + index, LogLevel.Info);
                            // Blocks the current thread for 300 ms between attempts; the last
                            // attempt skips the wait.
                            Thread.Sleep(300);
                        }
                        else
                        {
                            Logger.WriteLog("0 ms interval added for SFU + UDP. Attempt:" + index, LogLevel.Info);
                        }

                        Logger.WriteLog("*** End (Success) (Attempt:" + index + ") SFU + UDP Test For IP:" + ip + " Port:" + pdata.port + " Response:" + result.output + " rtt:" + result.rtt + " User ID:" + ID + " ****", LogLevel.Info);
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteLog(ex.Message, LogLevel.Error);
                        Logger.WriteException(ex);

                        // A failed attempt is stored with output "no response" and rtt 0, and the
                        // exact "ok" check below keeps it out of the average.
                        lstResult.Add(new SFU_Test_Result("no response", 0));
                        Logger.WriteLog("*** End (Failure) (Attempt:" + index + ") SFU + UDP Test For IP:" + ip + " Port:" + pdata.port + "Status:" + pdata.status + " User ID:" + ID + " ****", LogLevel.Info);
                    }
                }

                //Calculate average value
                double avgValue = 0;
                bool isAtleastOneIterationSucceeded = false;
                string sResponseString = string.Empty;
                int successfulAttempts = 0;

                foreach (SFU_Test_Result obj in lstResult)
                {
                    try
                    {
                        if (obj.output == "ok")
                        {
                            // Only outputs exactly equal to "ok" count as successes, and each such
                            // rtt is rounded to 5 decimals before summing.
                            avgValue += Math.Round(obj.rtt, 5);
                            successfulAttempts++;

                            isAtleastOneIterationSucceeded = true;
                        }

                        // Takes each output in turn until one equal to "ok", ignoring case, is
                        // seen, and that value then sticks. For example, outputs no response, ok,
                        // timeout leave "ok".
                        if (sResponseString == string.Empty || sResponseString.ToLower() != "ok")
                        {
                            sResponseString = obj.output;
                        }
                    }
                    catch (Exception) { }
                }

                Logger.WriteLog("SFU + UDP Test For Hostname:" + ip + " Port:" + pdata.port + " User ID:" + ID + ". Successful Attempts:" + successfulAttempts, LogLevel.Info);

                // If all five attempts fail, successfulAttempts stays 0, and returning here avoids
                // dividing by it. The end line is logged before returning because the final log
                // below is skipped.
                if (!isAtleastOneIterationSucceeded)
                {
                    pdata.rtt = 0;
                    pdata.status = "no response";

                    Logger.WriteLog("*** End SFU + UDP Test For IP:" + ip + " Port:" + pdata.port + " User ID:" + ID + " ****", LogLevel.Info);
                    return;
                }

                avgValue = avgValue / successfulAttempts;

                // Averages of at least 1 are rounded to whole units, and smaller ones keep 3
                // decimals. For example, 12.3 and 13.9 average 13.1 and are stored as 13, while
                // 0.4 and 0.6 are stored as 0.5.
                if (avgValue >= 1)
                {

                    pdata.rtt = Math.Round(avgValue, 0);
                }
                else
                {
                    pdata.rtt = Math.Round(avgValue, 3);
                }

                // This branch needs at least one exact "ok", and that value sticks in
                // sResponseString, so the status written here is an ok value.
                pdata.status = sResponseString;
            }
            catch (Exception ex)
            {
                Logger.WriteLog(ex.Message, LogLevel.Error);
                Logger.WriteException(ex);
                pdata.status = "no response";
            }

            Logger.WriteLog("*** End SFU + UDP Test For IP:" + ip + " Port:" + pdata.port + " User ID:" + ID + " ****", LogLevel.Info);
        }

        /// <summary>
        /// Performs SIP/UDP Test
        /// </summary>
        /// <param name="ip">Host name/IP Address to be tested</param>
        /// <param name="pdata">Port Data Object</param>
        private async void Perform_SIP_UDP(string ip, portdata pdata)
        {
            List<SIP_Test_Result> lstResult = new List<SIP_Test_Result>();
            // At most two attempts, and the loop stops early on an output equal to "ok" ignoring
            // case.
            int retriesToBePerformed = 2;
            try
            {
                ip = ip.Trim();

                Logger.WriteLog("*** Start SIP + UDP Test For Host name:" + ip + " Port:" + pdata.port + " User ID:" + ID + " ****", LogLevel.Info);

                TEST_SIP_UDP obj_SIP_UDP_Client = new TEST_SIP_UDP();

                for (int index = 1; index <= retriesToBePerformed; index++)
                {
                    try
                    {
                        Logger.WriteLog("*** Start (Attempt:" + index + ") SIP + UDP Test For Hostname:" + ip + " Port:" + pdata.port + " User ID:" + ID + " ****", LogLevel.Info);

                        var result = await Helpers.AwaitWithTimeout(obj_SIP_UDP_Client.ExecuteTest(ip, pdata.port), RequestTimeout);

                        lstResult.Add(result);
                        Logger.WriteLog("*** End (Success) (Attempt:" + index + ") SIP + UDP Test For Hostname:" + ip + " Port:" + pdata.port + " response:" + result.output + " rtt:" + result.rtt + " ip address:" + result.ipaddress + " User ID:" + ID + " ****", LogLevel.Info);

                        if (result.output.ToLower() == "ok")//break out of loop when response is received
                        {
                            break;
                        }
                        else
                        {
                            // A non-ok reply on either attempt, including the last, blocks the
                            // thread for 5 seconds; an exception skips this wait.
                            Thread.Sleep(5000);//wait for 5 seconds and retry
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteLog(ex.Message, LogLevel.Error);
                        Logger.WriteException(ex);

                        // A failure adds a "no response" entry with an empty address, and the loop
                        // goes straight to the next attempt.
                        lstResult.Add(new SIP_Test_Result("no response", 0, string.Empty));
                        Logger.WriteLog("*** End (Failure) (Attempt:" + index + ") SIP + UDP Test For Hostname:" + ip + " Port:" + pdata.port + "Status:" + pdata.status + " User ID:" + ID + " ****", LogLevel.Info);
                    }
                }

                //Calculate average value
                double avgValue = 0;
                bool isAtleastOneIterationSucceeded = false;
                string sResponseString = string.Empty;
                int successfulAttempts = 0;

                foreach (SIP_Test_Result obj in lstResult)
                {
                    try
                    {
                        if (obj.output == "ok")
                        {
                            // Successful rtts are rounded to 3 decimals and summed, and the
                            // address from the last successful attempt becomes publicip.
                            avgValue += Math.Round(obj.rtt, 3);
                            successfulAttempts++;
                            pdata.publicip = obj.ipaddress;
                            isAtleastOneIterationSucceeded = true;
                        }

                        if ((sResponseString == string.Empty || sResponseString.ToLower() != "ok"))
                        {
                            sResponseString = obj.output;
                        }
                    }
                    catch (Exception) { }
                }

                Logger.WriteLog("SIP + UDP Test For Hostname:" + ip + " Port:" + pdata.port + " User ID:" + ID + ". Successful Attempts:" + successfulAttempts, LogLevel.Info);

                // With no success, publicip is cleared along with rtt, so the port reports no
                // address.
                if (!isAtleastOneIterationSucceeded)
                {
                    pdata.publicip = string.Empty;
                    pdata.rtt = 0;
                    pdata.status = "no response";
                }
                else
                {
                    avgValue = avgValue / successfulAttempts;
                    // The average is rounded to whole milliseconds and stored as an int; for
                    // example, 40.2 and 41.0 average 40.6 and are stored as 41.
                    pdata.rtt = Convert.ToInt32(Math.Round(avgValue, 0));
                    pdata.status = sResponseString;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog(ex.Message, LogLevel.Error);
                Logger.WriteException(ex);
                pdata.status = "no response";
            }

            Logger.WriteLog("*** End SIP + UDP Test For IP:" + ip + " Port:" + pdata.port + " response:" + pdata.status + " rtt:" + pdata.rtt + " ip address:" + pdata.publicip + " User ID:" + ID + " ****", LogLevel.Info);
        }

        /// <summary>
        /// Performs SIP/TLS Test
        /// </summary>
        /// <param name="ip">Host name/IP Address to be tested</param>
        /// <param name="pdata">Port data object</param>
        private async void Perform_SIP_TLS(string ip, portdata pdata)
        {
            List<SIP_Test_Result> lstResult = new List<SIP_Test_Result>();

            // A single attempt, so the aggregation below reduces to that one result, with its rtt
            // rounded to an int.
            int retriesToBePerformed = 1;
            try
            {
                ip = ip.Trim();

                Logger.WriteLog("*** Start SIP + TLS Test For Host name:" + ip + " Port:" + pdata.port + " User ID:" + ID + " ****", LogLevel.Info);
                TEST_SIP_TLS obj_SIP_TLS_Client = new TEST_SIP_TLS();

                for (int index = 1; index <= retriesToBePerformed; index++)
                {
                    try
                    {
                        Logger.WriteLog("*** Start (Attempt:" + index + ") SIP + TLS Test For Hostname:" + ip + " Port:" + pdata.port + " User ID:" + ID + " ****", LogLevel.Info);

                        // ExecuteTest receives the hostname and port, and a timeout or error lands
                        // in the catch below as "no response".
                        var result = await Helpers.AwaitWithTimeout(obj_SIP_TLS_Client.ExecuteTest(ip, pdata.port), RequestTimeout);

                        lstResult.Add(result);
                        Logger.WriteLog("*** End (Success) (Attempt:" + index + ") SIP + TLS Test For Hostname:" + ip + " Port:" + pdata.port + " response:" + result.output + " rtt:" + result.rtt + " ip address:" + result.ipaddress + " User ID:" + ID + " ****", LogLevel.Info);

                    }
                    catch (Exception ex)
                    {
                        Logger.WriteLog(ex.Message, LogLevel.Error);
                        Logger.WriteException(ex);

                        lstResult.Add(new SIP_Test_Result("no response", 0, string.Empty));
                        Logger.WriteLog("*** End (Failure) (Attempt:" + index + ") SIP + TLS Test For Hostname:" + ip + " Port:" + pdata.port + "Status:" + pdata.status + " User ID:" + ID + " ****", LogLevel.Info);
                    }
                }

                //Calculate average value
                double avgValue = 0;
                bool isAtleastOneIterationSucceeded = false;
                string sResponseString = string.Empty;
                int successfulAttempts = 0;

                foreach (SIP_Test_Result obj in lstResult)
                {
                    try
                    {
                        if (obj.output == "ok")
                        {
                            avgValue += Math.Round(obj.rtt, 3);
                            successfulAttempts++;
                            pdata.publicip = obj.ipaddress;
                            isAtleastOneIterationSucceeded = true;
                        }

                        if ((sResponseString == string.Empty || sResponseString.ToLower() != "ok"))
                        {
                            sResponseString = obj.output;
                        }
                    }
                    catch (Exception) { }
                }

                Logger.WriteLog("SIP + TLS Test For Hostname:" + ip + " Port:" + pdata.port + " User ID:" + ID + ". Successful Attempts:" + successfulAttempts, LogLevel.Info);

                if (!isAtleastOneIterationSucceeded)
                {
                    pdata.publicip = string.Empty;
                    pdata.rtt = 0;
                    pdata.status = "no response";
                }
                else
                {
                    avgValue = avgValue / successfulAttempts;
                    pdata.rtt = Convert.ToInt32(Math.Round(avgValue, 0));
                    pdata.status = sResponseString;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog(ex.Message, LogLevel.Error);
                Logger.WriteException(ex);
                pdata.status = "no response";
            }
            Logger.WriteLog("*** End SIP + TLS Test For IP:" + ip + " Port:" + pdata.port + " response:" + pdata.status + " rtt:" + pdata.rtt + " ip address:" + pdata.publicip + " User ID:" + ID + " ****", LogLevel.Info);
        }

        /// <summary>
        /// Performs REST/HTTP/HTTPs Test
        /// </summary>
        /// <param name="ip">Host name/IP Address to be tested</param>
        /// <param name="pdata">Port data object</param>
        /// <param name="protocol">http/https protocol specifier</param>
        private async void Perform_SIP_RDD_HTTP_HTTPs(string ip, portdata pdata, string protocol)
        {
            List<SIP_Test_Result> lstResult = new List<SIP_Test_Result>();
            // Five attempts back to back, with no pause and no early exit on success.
            int retriesToBePerformed = 5;
            try
            {
                ip = ip.Trim();

                Logger.WriteLog("*** Start SIP + RDD (Protocol:" + protocol + ". Test For Host name:" + ip + " Port:" + pdata.port + " User ID:" + ID + " ****", LogLevel.Info);
                TEST_SIP_RDD_HTTP_HTTPs obj_SIP_RDD_Client = new TEST_SIP_RDD_HTTP_HTTPs();
                for (int index = 1; index <= retriesToBePerformed; index++)
                {
                    try
                    {
                        Logger.WriteLog("*** Start (Attempt:" + index + ") SIP + RDD Test For Hostname:" + ip + " Port:" + pdata.port + " User ID:" + ID + " ****", LogLevel.Info);

                        // protocol is passed through unchanged, so the client receives http or
                        // https exactly as the test specified it.
                        var result = await Helpers.AwaitWithTimeout(obj_SIP_RDD_Client.ExecuteTest(ip, pdata.port, protocol), RequestTimeout);

                        lstResult.Add(result);
                        Logger.WriteLog("*** End (Success) (Attempt:" + index + ") SIP + RDD Test For Hostname:" + ip + " Port:" + pdata.port + " response:" + result.output + " rtt:" + result.rtt + " ip address:" + result.ipaddress + " User ID:" + ID + " ****", LogLevel.Info);
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteLog(ex.Message, LogLevel.Error);
                        Logger.WriteException(ex);

                        lstResult.Add(new SIP_Test_Result("no response", 0, string.Empty));
                        Logger.WriteLog("*** End (Failure) (Attempt:" + index + ") SIP + RDD Test For Hostname:" + ip + " Port:" + pdata.port + "Status:" + pdata.status + " User ID:" + ID + " ****", LogLevel.Info);
                    }
                }

                //Calculate average value
                double avgValue = 0;
                bool isAtleastOneIterationSucceeded = false;
                string sResponseString = string.Empty;
                int successfulAttempts = 0;

                foreach (SIP_Test_Result obj in lstResult)
                {
                    try
                    {
                        if (obj.output == "ok")
                        {
                            avgValue += Math.Round(obj.rtt, 3);
                            successfulAttempts++;
                            pdata.publicip = obj.ipaddress;
                            isAtleastOneIterationSucceeded = true;
                        }

                        if ((sResponseString == string.Empty || sResponseString.ToLower() != "ok"))
                        {
                            sResponseString = obj.output;
                        }
                    }
                    catch (Exception) { }
                }

                Logger.WriteLog("SIP + RDD (Protocol:" + protocol + ". Test For Hostname:" + ip + " Port:" + pdata.port + " User ID:" + ID + ". Successful Attempts:" + successfulAttempts, LogLevel.Info);

                if (!isAtleastOneIterationSucceeded)
                {
                    pdata.publicip = string.Empty;
                    pdata.rtt = 0;
                    pdata.status = "no response";
                }
                else
                {
                    avgValue = avgValue / successfulAttempts;
                    // For example, successful rtts of 100.4 and 99.8 average 100.1 and are stored
                    // as 100.
                    pdata.rtt = Convert.ToInt32(Math.Round(avgValue, 0));
                    pdata.status = sResponseString;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog(ex.Message, LogLevel.Error);
                Logger.WriteException(ex);
                pdata.status = "no response";
            }

            Logger.WriteLog("*** End SIP + RDD (Protocol:" + protocol + ". Test For IP:" + ip + " Port:" + pdata.port + " response:" + pdata.status + " rtt:" + pdata.rtt + " ip address:" + pdata.publicip + " User ID:" + ID + " ****", LogLevel.Info);
        }

        /// <summary>
        /// Websocket has been closed. Stops the tests that are currently running and clears the data of the user.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClose(CloseEventArgs e)
        {
            try
            {
                // Only the session entry is removed here; this method does not touch entries in
                // JobProcess for this ID.
                if (CommsService.lstConnUsers.ContainsKey(ID))
                {
                    Logger.WriteLog("User:" + ID + " Disconnected. Reason: " + e.Reason, LogLevel.Info);
                    CommsService.lstConnUsers.Remove(ID);

                    Logger.WriteLog("Total Connected Clients: " + CommsService.lstConnUsers.Count, LogLevel.Info);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog(ex.Message, LogLevel.Error);
                Logger.WriteException(ex);
            }
        }

        /// <summary>
        /// Performs TURN/UDP Test
        /// </summary>
        /// <param name="ip">IP Address received</param>
        /// <param name="pdata">Port data object</param>
        private async void Perform_TURN_UDP(string ip, portdata pdata)
        {
            List<TURN_UDP_Test_Result> lstResult = new List<TURN_UDP_Test_Result>();
            // Five attempts, with a 600 ms blocking pause between them. Each attempt calls the
            // Task-returning overload below, which is selected by the int port argument.
            int retriesToBePerformed = 5;

            try
            {
                ip = ip.Trim();

                for (int index = 1; index <= retriesToBePerformed; index++)
                {
                    try
                    {
                        Logger.WriteLog("*** Start (Attempt:" + index + ") TURN + UDP Test For Hostname:" + ip + " Port:" + pdata.port + " User ID:" + ID + " ****", LogLevel.Info);

                        // The overload returns a result instead of throwing for errors inside its
                        // STUN exchange, so one entry is added either way; exceptions that still
                        // reach the catch add a "no response" entry.
                        var result = await Helpers.AwaitWithTimeout(Perform_TURN_UDP(ip, pdata.port), RequestTimeout);

                        lstResult.Add(result);
                        Logger.WriteLog("*** End (Success) (Attempt:" + index + ") TURN + UDP Test For Hostname:" + ip + " Port:" + pdata.port + " response:" + result.output + " rtt:" + result.rtt + " public ip address:" + result.ipaddress + " User ID:" + ID + " ****", LogLevel.Info);

                        if (index < retriesToBePerformed)
                        {
                            Logger.WriteLog("600 ms interval added for TURN + UDP. Attempt:" + index, LogLevel.Info);
                            Thread.Sleep(600);
                        }
                        else
                        {
                            Logger.WriteLog("0 ms interval added for TURN + UDP. Attempt:" + index, LogLevel.Info);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteLog(ex.Message, LogLevel.Error);
                        Logger.WriteException(ex);

                        lstResult.Add(new TURN_UDP_Test_Result("no response", 0, string.Empty));
                        Logger.WriteLog("*** End (Failure) (Attempt:" + index + ") TURN + UDP Test For Hostname:" + ip + " Port:" + pdata.port + "Status:" + pdata.status + " User ID:" + ID + " ****", LogLevel.Info);
                    }
                }

                //Calculate average value
                double avgValue = 0;
                bool isAtleastOneIterationSucceeded = false;
                string sResponseString = string.Empty;
                int successfulAttempts = 0;

                foreach (TURN_UDP_Test_Result obj in lstResult)
                {
                    try
                    {
                        if (obj.output == "ok")
                        {
                            // Each successful rtt is rounded to 3 decimals and summed, and the
                            // last successful attempt's address becomes publicip.
                            avgValue += Math.Round(obj.rtt, 3);
                            successfulAttempts++;
                            pdata.publicip = obj.ipaddress;
                            isAtleastOneIterationSucceeded = true;
                        }

                        if ((sResponseString == string.Empty || sResponseString.ToLower() != "ok"))
                        {
                            sResponseString = obj.output;
                        }
                    }
                    catch (Exception) { }
                }

                Logger.WriteLog("TURN + UDP Test For Hostname:" + ip + " Port:" + pdata.port + " User ID:" + ID + ". Successful Attempts:" + successfulAttempts, LogLevel.Info);

                if (!isAtleastOneIterationSucceeded)
                {
                    pdata.publicip = string.Empty;
                    pdata.rtt = 0;
                    pdata.status = "no response";
                }
                else
                {
                    avgValue = avgValue / successfulAttempts;
                    // For example, two successes of 20.4 and 21.6 plus three failures give 42.0
                    // over 2, stored as 21.
                    pdata.rtt = Convert.ToInt32(Math.Round(avgValue, 0));
                    pdata.status = sResponseString;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog(ex.Message, LogLevel.Error);
                Logger.WriteException(ex);
                pdata.status = "no response";
            }

            Logger.WriteLog("*** End TURN + UDP Test For IP:" + ip + " Port:" + pdata.port + " response:" + pdata.status + " rtt:" + pdata.rtt + " ip address:" + pdata.publicip + " User ID:" + ID + " ****", LogLevel.Info);
        }

        /// <summary>
        /// Performs TURN/UDP Test
        /// </summary>
        /// <param name="ip">Host name/IP Address to be tested</param>
        /// <param name="port">Port</param>
        private async Task<TURN_UDP_Test_Result> Perform_TURN_UDP(string ip, int port)
        {
            // These locals are captured by the lambda below, which writes the outcome into them.
            // The final return reads them after WhenAll completes.
            string publicipaddress = string.Empty;
            double RTT_MS = 0;
            string status = string.Empty;

            try
            {
                ip = ip.Trim();
                string[] hosts = new string[] { "stun://" + ip + ":" + port };

                SMessage req = new SMessage();
                SAttribute softwareAttr = new SAttribute(AttributeType.SOFTWARE, req);
                AttributeSoftware.SetSoftware(softwareAttr, "PILOT_AGENT");
                req.attributes.Add(softwareAttr);
                TEST_TURN_UDP objUDPClient = new TEST_TURN_UDP();
                await Task.WhenAll(hosts.Select(async (host) =>
                {
                    try
                    {
                        // Unlike the TCP runner, timing here stops as soon as the response
                        // arrives, before the attributes are parsed.
                        DateTime dTime_SendTime = DateTime.Now;
                        SMessage smResp = await Helpers.AwaitWithTimeout(objUDPClient.SendRequest(req, host), RequestTimeout);
                        DateTime dTime_ResponseReceived = DateTime.Now;

                        // Response should have changed our ip/port
                        var xma = AttributeXorMappedAddress.GetXorMappedAddress(smResp.attributes.First(a => a.Type == AttributeType.XOR_MAPPED_ADDRESS));
                        var ma = AttributeMappedAddress.GetMappedAddress(smResp.attributes.First(a => a.Type == AttributeType.MAPPED_ADDRESS));

                        if (xma.ToString() != ma.ToString())
                        {
                            // A mismatch leaves RTT_MS at 0 and publicipaddress empty, so the
                            // result reports rtt 0 with no address.
                            status = "invalid response";
                            Logger.WriteLog("TURN + UDP Test For IP:" + ip + " Port:" + port + "Status:invalid response. IP Address mismatch" + " User ID:" + ID, LogLevel.Info);
                        }
                        else
                        {
                            publicipaddress = xma.Address.ToString();
                            RTT_MS = (dTime_ResponseReceived - dTime_SendTime).TotalMilliseconds;
                            status = "ok";
                            Logger.WriteLog("TURN + UDP Test For IP:" + ip + " Port:" + port + " Status:ok. Public IP Address:" + publicipaddress + " User ID:" + ID, LogLevel.Info);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteLog(ex.Message, LogLevel.Error);
                        Logger.WriteException(ex);
                        // Errors inside the exchange are reported as "timeout", and the caller
                        // counts that as a failed attempt because it is not "ok".
                        status = "timeout";
                        Logger.WriteLog("End (Failure) TURN + UDP Test For IP:" + ip + " Port:" + port + "Status:no response" + " User ID:" + ID, LogLevel.Info);
                    }

                    // This value goes into the array WhenAll produces, and that array is
                    // discarded; the method's result is rebuilt from the captured locals at the
                    // end.
                    return new TURN_UDP_Test_Result(status, RTT_MS, publicipaddress);
                })
                );
            }
            catch (Exception ex)
            {
                Logger.WriteLog(ex.Message, LogLevel.Error);
                Logger.WriteException(ex);

                // Reached when, for example, ip is null and Trim throws; the caller treats this as
                // a failed attempt.
                return new TURN_UDP_Test_Result("no response", 0, string.Empty);
            }

            return new TURN_UDP_Test_Result(status, RTT_MS, publicipaddress);
        }
    }
}
