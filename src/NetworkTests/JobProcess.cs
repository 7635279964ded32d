/*
 * Runs queued test jobs on a single background worker thread. Start replaces the shared static
 * queue and worker thread, and the worker then takes JobBO items out of queuejobs one at a time
 * through ProcessingQueue's polling Dequeue. Each job is checked against lstTestJobs, keyed by the
 * job's msgIdentifier, and against CommsService.lstConnUsers, keyed by UserID. Only a job that is
 * still listed, for a user who is still connected, is handed to that user's session through
 * ProcessTest. Stop clears the shared running flag and aborts the worker thread.
 */
using ApplicationLogger;
using pilot_agent.Model;
using pilot_agent.WebSock.Interface;
using pilot_agent.WebSock.Service;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace pilot_agent.NetworkTests
{
    public class JobProcess
    {
        //The Queue object
        internal static ProcessingQueue queuejobs = null;
        /// <summary>
        /// Static, so every JobProcess instance shares one worker thread, and Stop aborts whichever
        /// thread the last Start created.
        /// </summary>
        static Thread thrdJobs = null;

        /// <summary>
        /// The worker loop reads this flag, and so does ProcessingQueue.Dequeue through a ref.
        /// Clearing it in Stop therefore ends both the outer loop and the wait on an empty queue.
        /// </summary>
        static bool State_JobsProcessing = true;
        public void Start(ICommsService objService)
        {
            try
            {
                _commsService = objService;

                // Stop runs first so that a worker left by an earlier Start is aborted before the
                // static queue and thread fields are overwritten.
                Stop();
                // Stop has just cleared the flag, so it must be set again before the new thread
                // starts, or the new loop would exit at once.
                State_JobsProcessing = true;

                // A new queue replaces the old one, so any jobs still queued from before are
                // discarded. The worker polls every 30 ms while the queue is empty and pauses 10
                // ms after each dequeue.
                queuejobs = new ProcessingQueue(30, 10);

                //JobTaskThread...we have a single thread which will handle the dequeue job processing 
                thrdJobs = new Thread(jobProcessingHandler);
                thrdJobs.Start();
            }
            catch (Exception ex)
            {
                Logger.WriteLog(ex.Message, LogLevel.ERROR);
                Logger.WriteException(ex);
            }
        }

        public void Stop()
        {
            try
            {
                State_JobsProcessing = false;
                if (thrdJobs != null)
                    thrdJobs.Abort();
            }
            catch (Exception ex)
            {
                Logger.WriteLog(ex.Message, LogLevel.ERROR);
                Logger.WriteException(ex);
            }
        }

        /// <summary>
        /// Holds jobs keyed by msgIdentifier. The worker processes a dequeued job only while its
        /// key is still here, and removes the key once the job's user has disconnected.
        /// </summary>
        internal static Dictionary<string, JobBO> lstTestJobs = new Dictionary<string, JobBO>();

        private ICommsService _commsService;

        //Dequeue and process task
        void jobProcessingHandler()
        {
            try
            {
                //process Job queues while we are running
                while (State_JobsProcessing)
                {
                    try
                    {
                        // Waits by polling until an item arrives or State_JobsProcessing turns
                        // false. The cast assumes that every queued item is a JobBO.
                        JobBO objJobBO = (JobBO)queuejobs.Dequeue(ref State_JobsProcessing);
                        Logger.WriteLog("Job dequeued for User: " + objJobBO.UserID + " Queue Count:" + queuejobs.Count.ToString(), LogLevel.INFO);

                        //Check if Job is still in lstProcessing List...
                        if (lstTestJobs.ContainsKey(objJobBO.data.msgIdentifier) == false)
                        {
                            Logger.WriteLog("Processing for Test:" + objJobBO.data.msgIdentifier + " For User ID:" + objJobBO.UserID + " is not required. Job Already Stopped.", LogLevel.INFO);
                            continue;
                        }

                        //Check if User is still connected ?...
                        if (CommsService.lstConnUsers.ContainsKey(objJobBO.UserID) == false)
                        {
                            Logger.WriteLog("Processing for Test:" + objJobBO.data.msgIdentifier + " For User ID:" + objJobBO.UserID + " is not required. User Already Disconnected.", LogLevel.INFO);

                            // Once the entry is gone, the first check skips any later queued job
                            // with the same msgIdentifier.
                            lstTestJobs.Remove(objJobBO.data.msgIdentifier);

                            Logger.WriteLog("Worldwide Connectivity Test Jobs Count :" + lstTestJobs.Count.ToString(), LogLevel.INFO);

                            continue;
                        }

                        //Set State to InProcess
                        if (lstTestJobs[objJobBO.data.msgIdentifier].pState == ProcessingState.Pending)
                            lstTestJobs[objJobBO.data.msgIdentifier].pState = ProcessingState.InProcess;

                        Thread.Sleep(100);                       

                        // The session is looked up by UserID again here, at hand-over time, so it
                        // is the session of the user's current connection entry.
                        CommsService.lstConnUsers[objJobBO.UserID].objSession.ProcessTest(objJobBO);

                    }
                    catch (Exception ex)
                    {
                        // Exceptions whose message is the thread-abort text are not logged, which
                        // keeps the abort raised by Stop out of the error log.
                        if (ex.Message != "Thread was being aborted.")
                        {
                            Logger.WriteLog(ex.Message, LogLevel.ERROR);
                            Logger.WriteLog(ex.StackTrace, LogLevel.ERROR);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A thread abort is raised again at the end of the inner catch, so it reaches this
                // handler too and is filtered the same way.
                if (ex.Message != "Thread was being aborted.")
                {
                    Logger.WriteLog(ex.Message, LogLevel.ERROR);
                    Logger.WriteException(ex);
                }
            }
        }
    }

    //Derived Queue
    class ProcessingQueue : Queue
    {
        /// <summary>
        /// Milliseconds between checks while the queue is empty.
        /// </summary>
        private int BlockingSleep;
        /// <summary>
        /// Milliseconds paused after each successful dequeue.
        /// </summary>
        private int NormalSleep;

        public ProcessingQueue(int bSleep, int nSleep)
        {
            try
            {
                BlockingSleep = bSleep;
                NormalSleep = nSleep;
            }
            catch (Exception) { }
        }
        /// <summary>
        /// The ref parameter aliases the caller's flag, so a change made elsewhere is seen at the
        /// next loop check. If the flag turns false while the queue is empty, the method returns
        /// the fresh plain object rather than a queued item.
        /// </summary>
        public object Dequeue(ref bool bRunning)
        {
            object objjob = new object();
            try
            {
                //if the Queue is empty, what you want to do here is to wait for it to come back to life
                while (this.Count <= 0 && bRunning != false)
                {
                    Thread.Sleep(this.BlockingSleep);
                }
                if (this.Count > 0)
                {
                    // Calls the base no-argument Queue.Dequeue, which removes and returns the
                    // oldest item.
                    objjob = this.Dequeue();
                    Thread.Sleep(this.NormalSleep);
                }
            }
            catch (Exception) { }
            return objjob;
        }
    }
}
