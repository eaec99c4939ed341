/*
 * Sends the profiler's messages and snapshots to a remote server and carries out commands the
 * server pushes back. Posting only enqueues content. A thread-pool worker started by Start posts
 * each item and retries every second until the server answers OK. Stop clears the running flag and
 * the client, which ends both the retry loop and the worker.
 */
using System.Text;
using System.IO;			// find special-path, File-stuff
using System.Net;			// For sending

using DALRORO.Utility.Logging;
using DALRORO.Utility;
using DALRORO.Utility.SimpleHttpServer.Common;
using DALRORO.Utility.SimpleHttpServer.TwoWayClient;
using System.Threading;

namespace DALRORO.Profiler.RemoteControl {
	/// <summary>
	/// Handles client-side connection and sending of messages.
	/// </summary>
	internal class RemoteControlClientImpl : IRemoteControl {
		/// <summary>
		/// In milliseconds.
		/// </summary>
		private int m_OutgoingMessageQueueDequeueTimeout = 2000;
		/// <summary>
		/// With the 2000 ms dequeue timeout, an idle worker notices Stop after roughly three
		/// seconds at most.
		/// </summary>
		private int m_OutgoingMessageQueueRetryInterval = 1000;

		/// <summary>
		/// Content posted before Start stays here until a worker runs. Items go out one at a time,
		/// so a failing item holds up every later one.
		/// </summary>
		private BlockingQueue<PushedContent> m_OutgoingMessageQueue = new BlockingQueue<PushedContent>();
		/// <summary>
		/// The worker copies this into a local on each attempt, so Stop can null it at any time.
		/// </summary>
		private ITwoWayClient m_client = new TwoWayClient();

		/// <summary>
		/// Read only in Start, so changing host or port takes effect at the next Start.
		/// </summary>
		public string ServerHost { get; set; }
		public int ServerPort { get; set; }
		// Can only send messages after Start() and before calling Stop()

		#region IRemoteControl Members

		void IRemoteControl.Start() {
			// Stop drops the client, so a start after a stop observes with a new one.
			if (m_client == null) {
				m_client = new TwoWayClient();
			}
			m_client.Address = new HttpAddress(ServerHost, ServerPort);
			m_client.ObserveUrlEvent += OnObserveUrlEvent;
			m_client.AddUrlObserver("/observe-profiler");

			m_running = true;
			// Running must be set before the worker is queued, or its loop would end at once.
			ThreadPool.QueueUserWorkItem(ProcessMessageQueueThreadEntry);
		}

		void IRemoteControl.Stop() {
			m_running = false;
			if (m_client != null) {
				// Clearing the address first means a worker that already copied the client sees a
				// null endpoint and sleeps, then finds m_client null and stops.
				m_client.Address = null;
			}
			m_client = null;
		}

		bool m_running;
		bool IRemoteControl.IsRunning { get { return m_running; } }
		/// <summary>
		/// True whenever Start has run without a later Stop; the network is never checked.
		/// </summary>
		bool IRemoteControl.IsConnected { get { return m_client != null && m_running; } }

		void IRemoteControl.PostSnapshot(string report, string filename, SnapshotCompletedHandler snapshotCompleted, PostSnapshotCompletedHandler postCompleted) {
			byte[] reportData = Encoding.UTF8.GetBytes(report);
			PushedContent pc = new PushedSnapshot(reportData, filename, snapshotCompleted, postCompleted);
			PostOutgoingMessage(pc);
		}

		void IRemoteControl.PostMessage(LogLevel level, string message) {
			byte[] messageData = MessageFormatter.FormatMessage(level, message);
			PushedContent pc = new PushedContent(messageData);
			PostOutgoingMessage(pc);
		}
		#endregion

		private void PostOutgoingMessage(PushedContent pc) {
			m_OutgoingMessageQueue.Enqueue(pc);
		}

		private void ProcessMessageQueueThreadEntry(object state) {
			while (m_running) {
				PushedContent pc = m_OutgoingMessageQueue.Dequeue(m_OutgoingMessageQueueDequeueTimeout);
				if (pc == null) {
					// No message, but not stopping yet
					if (m_running) {
						Thread.Sleep(m_OutgoingMessageQueueRetryInterval);
					}
				} else {
					// Retries the same item until an OK. If Stop ends the loop first, the item is
					// dropped without OnCompleted.
					while (true) {
						ITwoWayClient client = m_client;
						if (client == null) {
							// stopped
							break;
						}
						HttpAddress endpoint = client.Address;
						if (endpoint == null) {
							Thread.Sleep(m_OutgoingMessageQueueRetryInterval);
						} else {
							try {
								HttpStatusCode status = client.Post(endpoint, "/request-to-profiler", pc.Content);
								if (status == HttpStatusCode.OK) {
									pc.OnCompleted();
									break;
								}
							} catch { }
							// failed, go for next iteration
							Thread.Sleep(m_OutgoingMessageQueueRetryInterval);
						}
					}
				}
			}
			RuntimeLogger.Log.Info("ProcessMessageQueueThreadEntry done");
		}

		private void OnObserveUrlEvent(object sender, ObserveUrlEventArgs ebase) {
			if(ebase==null) return;
			if (ebase is ObserveUrlOKEventArgs) {
				ObserveUrlOKEventArgs e = ebase as ObserveUrlOKEventArgs;
				// The whole body must match exactly, so any extra whitespace makes a command
				// unknown.
				string command = Encoding.UTF8.GetString(e.Content, 0, e.Content.Length);
				switch(command) {
				case "<takesnapshot/>": {
						string filename = Private.GenerateUniqueReportFilename();
						RuntimeLogger.Log.Info("TakeProfileSnapshot");
						// No completion handler is passed, so nothing waits for this snapshot the
						// way TakeSnapshot does.
						Runtime.TakeProfileSnapshot(filename, true, "DALRORO Profiler remote", null);
					} break;
				case "<clearcounters/>":
					RuntimeLogger.Log.Info("ClearProfileSnapshot");
					Runtime.ClearProfileSnapshot();
					break;
				default:
					RuntimeLogger.Log.Warning("Unknown remote command: '{0}'", command);
					break;
				}
			} else if (ebase is ObserveUrlErrorEventArgs) {
				 ObserveUrlErrorEventArgs e = ebase as ObserveUrlErrorEventArgs;
				 RuntimeLogger.Log.Warning("Unhandled remote command: {0}", e.Message);
			} else {
				throw new RuntimeException("Unknown url-observation {0}", ebase.GetType());
			}
		}
	}
}
