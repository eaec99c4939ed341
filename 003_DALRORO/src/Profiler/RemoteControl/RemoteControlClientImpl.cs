/*
 * Carries profiler traffic between the running application and a remote control server over HTTP.
 * Start points the client at the configured host and port, observes "/observe-profiler" for
 * incoming commands, and starts a pool worker. PostMessage and PostSnapshot wrap UTF-8 bytes in
 * PushedContent objects and enqueue them on a BlockingQueue. The worker drains that queue, posting
 * each item to "/request-to-profiler" until the server answers OK or the client is dropped. Stop
 * clears m_running and releases the client, which ends both of the worker's loops.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

using DALRORO.Utility;
using DALRORO.Profiler;
using DALRORO.Profiler.Common;

using DALRORO.Utility.SimpleHttpServer.Common;
using DALRORO.Utility.SimpleHttpServer.TwoWayClient;

using System.Threading;
using DALRORO.Utility.Logging;

using DALRORO.Profiler.RemoteControl;

namespace DALRORO.Profiler.RemoteControl
{
    class SnapshotContext
    {
        public string Filename { get; set; }
        public PostSnapshotCompletedHandler PostSnapshotCompleted { get; set; }
        public SnapshotCompletedHandler SnapshotCompleted { get; set; }
    }

    static class MessageFormatter
    {
        public static byte[] FormatMessage(DALRORO.Utility.Logging.LogLevel level, string message)
        {
            // PROFILER_MESSAGE:
            /* <message type="info">PROFILER_MESSAGE #8: Setting TinyMethodAction=All</message>*/

            string type = string.Empty;
            // Levels without a case here, such as Off, leave type empty, so the element is written
            // as type=''.
            switch (level)
            {
                case DALRORO.Utility.Logging.LogLevel.Trace:
                    type = "trace";
                    break;
                case DALRORO.Utility.Logging.LogLevel.Info:
                    type = "info";
                    break;
                case DALRORO.Utility.Logging.LogLevel.Warning:
                    type = "warning";
                    break;
                case DALRORO.Utility.Logging.LogLevel.Error:
                    type = "error";
                    break;
            }

            // The text is escaped before it is placed between the tags, so markup characters in a
            // log message cannot break the XML element.
            string formattedMessage = DALRORO.Profiler.Common.ContentHelper.EscapeXml(message);
            string xmlMessage = String.Format("<message type='{0}'>{1}</message>", type, formattedMessage);

            return Encoding.UTF8.GetBytes(xmlMessage);
        }
    }

    /// <summary>
    /// One queued outgoing payload. The worker calls OnCompleted only after the server has answered
    /// OK; the base version does nothing.
    /// </summary>
    class PushedContent
    {
        public PushedContent(byte[] content)
        {
            Content = content;
        }

        public byte[] Content { get; private set; }

        public virtual void OnCompleted()
        { }
    }

    class PushedSnapshot : PushedContent
    {
        private readonly string m_Filename;
        private readonly SnapshotCompletedHandler m_SnapshotCompleted;
        private readonly PostSnapshotCompletedHandler m_PostCompleted;

        public PushedSnapshot(byte[] content, string filename, SnapshotCompletedHandler snapshotCompleted, PostSnapshotCompletedHandler postCompleted)
            : base(content)
        {
            m_Filename = filename;
            m_SnapshotCompleted = snapshotCompleted;
            m_PostCompleted = postCompleted;
        }

        /// <summary>
        /// Runs only after an OK response, so success is always reported as true, and the original
        /// snapshot handler is passed on with the filename.
        /// </summary>
        public override void OnCompleted()
        {
            m_PostCompleted(true, m_Filename, m_SnapshotCompleted);
        }
    }

    class RemoteControlClientImpl : IRemoteControl
    {
        // The rest of the infrastructure must be thread-safe
        public string ServerHost { get; set; }
        public int ServerPort { get; set; }

        /// <summary>
        /// The worker waits up to 2000 ms for an item and then sleeps 1000 ms, so an idle worker
        /// re-checks m_running about every 3 seconds. The 1000 ms interval is also the pause
        /// between failed send attempts.
        /// </summary>
        int m_OutgoingMessageQueueDequeueTimeout = 2000;
        int m_OutgoingMessageQueueRetryInterval = 1000;

        BlockingQueue<PushedContent> m_OutgoingMessageQueue = new BlockingQueue<PushedContent>();

        /// <summary>
        /// Set by Start and cleared by Stop. The worker loop and IsRunning/IsConnected read it.
        /// </summary>
        bool m_running;

        // Implementation

        // Reference to the HTTP-client responsible for sending and receiving information
        ITwoWayClient m_client = new TwoWayClient();

        void IRemoteControl.Start()
        {
            // Stop drops the client, so a start after a stop observes with a new one.
            if (m_client == null)
            {
                m_client = new TwoWayClient();
            }
            m_client.Address = new HttpAddress(ServerHost, ServerPort);
            // Commands arriving on the observed URL are dispatched to OnObserveUrlEvent.
            m_client.ObserveUrlEvent += new EventHandler<ObserveUrlEventArgs>(OnObserveUrlEvent);
            m_client.AddUrlObserver("/observe-profiler");
            m_running = true;

            // Each Start queues its own worker thread, which drains the shared queue.
            ThreadPool.QueueUserWorkItem(ProcessMessageQueueThreadEntry);
        }

        void IRemoteControl.Stop()
        {
            m_running = false;

            ITwoWayClient client = m_client;
            if (client != null)
            {
                // The address is cleared before the client is dropped. A worker that already holds
                // this client then sees a null address, loops, re-reads m_client as null, and
                // abandons its item.
                client.Address = null;
                m_client = null;
            }
        }

        bool IRemoteControl.IsRunning
        {
            get { return m_running; }
        }

        bool IRemoteControl.IsConnected
        {
            // Reports only that Start has run without a later Stop. It does not check that the
            // server is reachable.
            get { return m_client != null && m_running; }
        }

        void IRemoteControl.PostSnapshot(string report, string filename, SnapshotCompletedHandler snapshotCompleted, PostSnapshotCompletedHandler postCompleted)
        {
            // The report is kept as bytes together with both handlers until a send succeeds. That
            // is when PushedSnapshot.OnCompleted passes them on.
            byte[] reportBytes = Encoding.UTF8.GetBytes(report);

            PushedContent pi = new PushedSnapshot(reportBytes, filename, snapshotCompleted, postCompleted);

            PostOutgoingMessage(pi);
        }


        void IRemoteControl.PostMessage(DALRORO.Utility.Logging.LogLevel level, string message)
        {
            byte[] content = MessageFormatter.FormatMessage(level, message);

            PushedContent pc = new PushedContent(content);

            PostOutgoingMessage(pc);
        }


        /// <summary>
        /// Queue a message to be sent to the remote server
        /// </summary>
        /// <param name="pc"></param>
        private void PostOutgoingMessage(PushedContent pc)
        {
            m_OutgoingMessageQueue.Enqueue(pc);
        }

        private void ProcessMessageQueueThreadEntry(object state)
        {
            while (m_running)
            {
                // Returns null when the wait times out. Items still queued when m_running turns
                // false are never sent.
                PushedContent itemToTransmit = m_OutgoingMessageQueue.Dequeue(m_OutgoingMessageQueueDequeueTimeout);

                if (itemToTransmit == null)
                { // Dequeue timed out. Do regular checks...

                    if (m_running)
                        Thread.Sleep(m_OutgoingMessageQueueRetryInterval);

                    continue; // do "outer" while-loop check
                }
                // else: Proceed to try sending the item.

                while (true) // The inner loop. Keep trying 
                {
                    // The field is read once into a local, because Stop can set m_client to null
                    // at any moment from another thread.
                    ITwoWayClient clientSafe = m_client;

                    if (clientSafe == null)
                    { // Stopped - give up sending
                        break;
                    }

                    HttpAddress addressSafe = clientSafe.Address;

                    // A null address means the client is not configured for sending, so the worker
                    // waits and checks again without giving up the item.
                    if (addressSafe == null)
                    {
                        Thread.Sleep(m_OutgoingMessageQueueRetryInterval);
                        continue; // continue inner loop.
                    }
                    //else: Try sending

                    try
                    {
                        // A status other than OK leaves the item in hand. The code falls through
                        // to the sleep below and posts the same content again.
                        HttpStatusCode status = clientSafe.Post(addressSafe, "/request-to-profiler", itemToTransmit.Content);

                        if (status == HttpStatusCode.OK)
                        {
                            itemToTransmit.OnCompleted();
                            break; // All OK - proceed sending the next message
                        }
                    }
                    catch // any error - try again
                    {
                        //No-op except: Avoid aggressive looping if there is wrong with the connection
                    }

                    Thread.Sleep(m_OutgoingMessageQueueRetryInterval); // Something went wrong - wait a little and retry same message
                }
            } // while(m_running)

            RuntimeLogger.Log.Info("ProcessMessageQueueThreadEntry done");
        }

        void OnObserveUrlEvent(object sender, ObserveUrlEventArgs ebase)
        {
            if (ebase == null)
            { // Cannot happen...
                return;
            }

            if (ebase is ObserveUrlOKEventArgs)
            {
                ObserveUrlOKEventArgs e = ebase as ObserveUrlOKEventArgs;

                // The command is matched on the exact decoded text. Any added whitespace or
                // attribute falls to the default branch and is only logged as unknown.
                string contentText = Encoding.UTF8.GetString(e.Content, 0, e.Content.Length);

                //
                // PROFILER COMMANDS
                //
                switch (contentText)
                {
                    case "<takesnapshot/>":
                        string filenameProf = Private.GenerateUniqueReportFilename();
                        RuntimeLogger.Log.Info("TakeProfileSnapshot");
                        // No completion handler is passed here, unlike the snapshot taken in
                        // Private.TakeSnapshot.
                        DALRORO.Profiler.Runtime.TakeProfileSnapshot(filenameProf, true, "DALRORO Profiler remote", null);
                        break;
                    case "<clearcounters/>":
                        RuntimeLogger.Log.Info("ClearProfileSnapshot");
                        DALRORO.Profiler.Runtime.ClearProfileSnapshot();
                        break;
                    default:
                        RuntimeLogger.Log.Warning("Unknown remote command: '{0}'", contentText);
                        break;
                }
            }
            else if (ebase is ObserveUrlErrorEventArgs)
            {
                ObserveUrlErrorEventArgs e = ebase as ObserveUrlErrorEventArgs;

                // Observation errors are only logged as warnings, and observing continues.
                RuntimeLogger.Log.Warning("Unhandled remote command: {0}", e.Message);
            }
            else
            { // Cannot happen...
                throw new RuntimeException("Unknown url-observation {0}", ebase.GetType().ToString());
            }
        }
    }

    public static class RemoteControlPolicy
    {
        internal static IRemoteControl CreateRemoteControl()
        {
            // Host and port are copied from RuntimeConfig at creation time. Start later builds the
            // client address from these copies.
            return new RemoteControlClientImpl()
            {
                ServerPort = DALRORO.Profiler.RuntimeConfig.Instance.ServerControlPort,
                ServerHost = DALRORO.Profiler.RuntimeConfig.Instance.ServerControlHost
            };
        }
    }
}
