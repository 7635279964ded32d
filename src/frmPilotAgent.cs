/*
 * Runs the agent's window. On load it sets up traces and reads the listen address, port and secure
 * flag from the app settings. It then starts the comms service with its auth endpoint, starts the
 * job worker on that service, and shows the outcome. A one-second timer polls the service and a
 * static flag that the job side sets. Closing the window stops the worker before the service.
 */
using ApplicationLogger;
using pilot_agent.Model;
using pilot_agent.NetworkTests;
using pilot_agent.Traces;
using pilot_agent.WebSock.Service;
using System;
using System.Configuration;
using System.Windows.Forms;

namespace pilot_agent
{
    /// <summary>
    /// Main window: starts the traces, the WebSocket server and the job worker, and shows their state.
    /// </summary>
    public partial class frmPilotAgent : Form
    {
        /// <summary>
        /// Read once, when the class is first used, and shown in lblVersion by the load handler.
        /// </summary>
        public static string AppVersion = Util.GetAppVersion();

        /// <summary>
        /// Set when a first job is queued; the timer tells the user and clears it.
        /// </summary>
        public static bool ShowPop_TestStarted = false;

        private readonly CommsService objCommsService = new CommsService();
        private readonly JobProcess objJobProcess = new JobProcess();
        /// <summary>
        /// Starts as Stopped and becomes Running only when Start and RegisterAuthService both
        /// return true; once the timer sets it back to Stopped, nothing in this form sets it to
        /// Running again.
        /// </summary>
        private ServerState State = ServerState.Stopped;

        public frmPilotAgent()
        {
            InitializeComponent();
        }

        private void frmPilotAgent_Load(object sender, EventArgs e)
        {
            // Called outside the try, so an exception from it is not caught by this handler.
            AppLogger.InitialiseTraces();

            try
            {
                string ListenIP = ConfigurationManager.AppSettings["ListenIP"];
                // A missing setting converts to 0 or false; text that is not a number or boolean
                // throws, and the catch logs it with the state left Stopped.
                int ListenPort = Convert.ToInt32(ConfigurationManager.AppSettings["ListenPort"]);
                bool RunSecure = Convert.ToBoolean(ConfigurationManager.AppSettings["RunSecure"]);

                lblAddress.Text = (RunSecure ? "wss://" : "ws://") + ListenIP + ":" + ListenPort.ToString() + "/agentcomms";

                if (objCommsService.Start(ListenIP, ListenPort, RunSecure) && objCommsService.RegisterAuthService())
                    State = ServerState.Running;

                // Reached whenever the two calls above return without throwing, even if either
                // returned false.
                objJobProcess.Start(objCommsService);
            }
            catch (Exception ex)
            {
                Logger.WriteLog(ex.Message, LogLevel.ERROR);
                Logger.WriteException(ex);
            }

            Logger.WriteLog("Server State:" + State.ToString(), LogLevel.INFO);
            lblState.Text = "Server: " + State.ToString();
            lblVersion.Text = "Version: " + AppVersion;
            tmrStatus.Start();
        }

        private void tmrStatus_Tick(object sender, EventArgs e)
        {
            if (ShowPop_TestStarted)
            {
                // Cleared before the label and balloon are updated, so each setting of the flag
                // gives one notice, at most one tick late.
                ShowPop_TestStarted = false;
                lblStatus.Text = "Tests started at " + DateTime.Now.ToLongTimeString();
                notifyIcon.ShowBalloonTip(3000, "Rainbow Pilot Agent", "Tests have started.", ToolTipIcon.Info);
            }

            // The service is polled every tick.
            if (!objCommsService.IsServiceRunning())
                State = ServerState.Stopped;
            lblState.Text = "Server: " + State.ToString();
        }

        private void btnSaveTraces_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dlgFolder = new FolderBrowserDialog())
            {
                if (dlgFolder.ShowDialog(this) == DialogResult.OK)
                    AppLogger.DownloadLogs(dlgFolder.SelectedPath);
            }
        }

        private void frmPilotAgent_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The timer stops first so that no tick polls the service during shutdown; the worker,
            // which was handed the service, stops before the service does.
            tmrStatus.Stop();
            notifyIcon.Visible = false;
            objJobProcess.Stop();
            objCommsService.Stop();
            Logger.WriteLog("Rainbow Pilot Agent closed.", LogLevel.INFO);
        }
    }
}
