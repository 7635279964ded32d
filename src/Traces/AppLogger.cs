/*
 * Configures the shared Logger with every log category, a trace folder under the user's local
 * application data and rolling log files, then writes a start-up line. InitialiseTraces returns
 * false only if that final log write throws, because errors during configuration are swallowed.
 * DownloadLogs copies every trace file whose name starts with the log file name into a new
 * date-stamped folder under the chosen directory, then confirms with a message box.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ApplicationLogger;

namespace pilot_agent.Traces
{
    static class AppLogger
    {
        internal static bool InitialiseTraces()
        {
            try
            {
                #region Setup the Traces

                //Set Debug Log file path and other parameters
                try
                {
                    Logger.EnableCOMMSLOG = true;
                    Logger.EnableDBLOG = true;
                    Logger.EnableGENERALLOG = true;
                    Logger.EnableTELEPHONYLOG = true;
                    Logger.EnableERRORLOG = Logger.EnableSECURELOG = true;

                    Logger.FilePath =

                    Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData)
                        + @"\" + "pilot_agent_traces";

                    Logger.LogFileName = "pilot_agent_traces";
                    Logger.LogFileSize = 1000;
                    Logger.NoOfLogFiles = 30;
                    Logger.ActivateOptions();
                }
                catch (Exception) { }

                #endregion


                Logger.WriteLog("Traces Initialised. Application Version:" + frmPilotAgent.AppVersion + ". Ready to conduct tests.", LogLevel.INFO);
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        internal static void DownloadLogs(string DestDirectory)
        {
            try
            {
                // The short date follows the current culture's format. Slashes are replaced
                // because they would split the path, but other separators such as dots or dashes
                // are kept.
                var folderName = "rainbow-pilot-agent-traces-" + DateTime.Now.ToShortDateString();
                folderName = folderName.Replace('/' , '_');

                DestDirectory = DestDirectory + @"\" + folderName;
                // An existing folder from an earlier download on the same day is reused.
                if (!Directory.Exists(DestDirectory))
                    Directory.CreateDirectory(DestDirectory);

                var lstTraces = Directory.GetFiles(Logger.FilePath, Logger.LogFileName + "*");
                for (int i = 0; i < lstTraces.Length; i++)
                {
                    try
                    {
                        FileInfo info = new FileInfo(lstTraces[i]);
                        var strDestPath = DestDirectory + @"\" + info.Name;
                        // Existing copies are overwritten, so a repeat download on the same day
                        // refreshes them. A file that fails to copy is logged, and the loop goes
                        // on to the rest.
                        File.Copy(lstTraces[i], strDestPath, true);
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteLog(ex.Message, LogLevel.ERROR);
                        Logger.WriteException(ex);
                    }
                }

                // The message is shown even when some copies failed, because those errors were
                // only logged.
                MessageBox.Show("Trace file(s) have been saved to selected location." + Environment.NewLine + Environment.NewLine + DestDirectory, 
                                 "Rainbow Pilot Agent",MessageBoxButtons.OK,MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                Logger.WriteLog(ex.Message, LogLevel.ERROR);
                Logger.WriteException(ex);
            }
        }
    }
}
