/*
 * Runs the device side of remote control over the smart-device agent transport. Start queues
 * StartHandler, which gets the transport, announces two stream IDs and starts two pool work items.
 * One reads string commands and runs profiler actions; the other drains a shared blocking queue
 * and writes each item as length-prefixed packets. PostSnapshot and PostMessage only enqueue, so
 * callers do not wait on the link.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.SmartDevice.DeviceAgentTransport;
using DALRORO.Utility;

namespace DALRORO.Profiler.RemoteControl
{
  internal class RemoteControlNetCF : IRemoteControl
  {
    /// <summary>
    /// When idle, the send loop waits 2 s in Dequeue and then sleeps 1 s more before it rechecks
    /// IsRunning and the stream.
    /// </summary>
    private const int s_OutgoingMessageQueueDequeueTimeout = 2000; // 2000ms -> 2s
    private const int s_OutgoingMessageQueueRetryInterval = 1000; // 1000ms -> 1s
    /// <summary>
    /// This is the upper bound on a packet's Count; the room in the first packet is reduced by the
    /// length prefix already written into it.
    /// </summary>
    private const int s_PacketMaxSize = 400;
    
    /// <summary>
    /// PostSnapshot and PostMessage fill this queue from any thread, and HandleSendMessage is the
    /// only code that empties it.
    /// </summary>
    BlockingQueue<PushedContent> m_OutgoingMessageQueue =
      new BlockingQueue<PushedContent>();

    public bool IsRunning
    {
      get { return m_IsRunning; }
      private set { m_IsRunning = value; }
    }
    bool m_IsRunning;


    private bool m_IsConnected;

    public bool IsConnected
    {
      get { return m_IsConnected; }
      private set { m_IsConnected = value; }
    }

    public void Start()
    {
      if (IsRunning) return;

      // The flag is set before queueing so the send loop, which tests IsRunning, does not exit at
      // once.
      IsRunning = true;
      
      ThreadPool.QueueUserWorkItem(StartHandler);
    }

    public void Stop()
    {
      if (!IsRunning) return;

      // This only clears the flag: the send loop stops at its next check, but RequestHandler is
      // not told and keeps reading until its stream disconnects or throws.
      IsRunning = false;
      
      RuntimeLogger.Log.Info("RemoteControlNetCF stopped");
    }

    private void StartHandler(object state)
    {
      RuntimeLogger.Log.Info("RemoteControlNetCF starting");

      IDeviceAgentTransport transport;

      try
      {
        transport = DeviceAgentTransportFactory.GetAgentTransport();
      }
      catch (Exception ex)
      {
        string errorMessage;
          // The message is lowercased so the DLL name matches in any letter case; when the name is
          // present, the error is refined by checking for the file beside this assembly.
          if (ex.Message.ToLower().IndexOf("deviceagenttransport.dll") < 0)
            errorMessage =
              string.Format
                ("RemoteControlNetCF failed at GetAgentTransport: {0}",
                 ex.Message.Trim());
          else
          {
            string myAssemblyDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            FileInfo file = new FileInfo(Path.Combine(myAssemblyDir, "DeviceAgentTransport.dll"));
            if (file.Exists == false)
              errorMessage = "The DLL 'DeviceAgentTransport.dll' is missing";
            else
            {
              errorMessage = "The DLL 'DeviceAgentTransport.dll' failed to load. Maybe it does not match this hardware-platform? Size is " + file.Length;
            }
            errorMessage = errorMessage + ". Full exception message is: " +
                           ex.Message.Trim();
          }
        RuntimeLogger.Log.Error(errorMessage);
        // This clears IsRunning, so a later Start can try again.
        Stop();
        return;
      }

      RuntimeLogger.Log.Info("RemoteControlNetCF awaiting connections");

      // Both stream IDs are announced before either handler calls AcceptConnectionEx on them.
      transport.AcknowledgeLaunch(2, new string[] {
        RuntimeConfig.RemoteAgentRequestID, RuntimeConfig.RemoteAgentObserveID
      });


      ThreadPool.QueueUserWorkItem(RequestHandler, transport);
      ThreadPool.QueueUserWorkItem(SendMessageHandler, transport);
    }

    private void RequestHandler(object state)
    {
      IDevicePacketStream stream = null;

      try
      {
        IDeviceAgentTransport transport = state as IDeviceAgentTransport;
        transport.AcceptConnectionEx
          (RuntimeConfig.RemoteAgentRequestID, out stream);

        RuntimeLogger.Log.Info("RemoteControlNetCF RequestHandler connected");

        while (stream.IsConnected())
        {
          IPacket p;
          stream.Read(out p);

          // A packet may hold several strings; each one is read and handled in order until the
          // packet ends.
          while (!p.IsEndOfPacket())
          {
            string command = p.ReadString();
            HandleCommand(command);
          }
        }
      }
      catch (Exception ex)
      {
        RuntimeLogger.Log.Warning
          ("RemoteControlNetCF RequestHandler failed: {0}", ex.Message);
      }
      if (stream != null) stream.Disconnect();
      RuntimeLogger.Log.Info("RemoteControlNetCF RequestHandler disconnected");
    }

    private void HandleCommand(string command)
    {
      RuntimeLogger.Log.Info("RemoteControlNetCF: HandleCommand {0}", command);

      try
      {
        switch (command)
        {
          case "methodtrace-on":
          case "methodtrace-off":
            //Not needed in DA-API - the connection itself will turn on/off the trace
            break;
            
          case "takesnapshot":
            Runtime.TakeProfileSnapshot();
            break;

          case "clearcounters":
            Runtime.ClearProfileSnapshot();
            break;

          // The snapshot is taken before Shutdown so the final counters are reported.
          case "shutdown":
            Runtime.TakeProfileSnapshot();
            Runtime.Shutdown();
            break;

          default:
            RuntimeLogger.Log.Warning
              ("RemoteControlNetCF: unrecognized command {0}", command);
            break;
        }
      }
      catch (Exception ex)
      {
        // A failing command is logged, and the read loop goes on to the next command.
        RuntimeLogger.Log.Exception
          ("RemoteControlNetCF: " + command + " failed", ex);
      }
      RuntimeLogger.Log.Info
        ("RemoteControlNetCF: HandleCommand {0} completed", command);
    }

    private void SendMessageHandler(object state)
    {
      IDevicePacketStream stream = null;

      try
      {
        IDeviceAgentTransport transport = state as IDeviceAgentTransport;
        transport.AcceptConnectionEx
          (RuntimeConfig.RemoteAgentObserveID, out stream);

        // The flag is set only after the observe stream is accepted, and it is cleared on every
        // exit path below.
        IsConnected = true;
        RuntimeLogger.Log.Info
          ("RemoteControlNetCF SendMessageHandler connected");

        while (IsRunning && stream.IsConnected())
        {
          HandleSendMessage(stream);
        }
      }
      catch (Exception ex)
      {
        RuntimeLogger.Log.Warning
          ("RemoteControlNetCF: SendMessageHandler failed: {0}", ex.Message);
      }
      if (stream != null) stream.Disconnect();
      IsConnected = false;
      RuntimeLogger.Log.Info
        ("RemoteControlNetCF SendMessageHandler disconnected");
    }

    private void HandleSendMessage(IDevicePacketStream stream)
    {
      PushedContent message
        = m_OutgoingMessageQueue.Dequeue(s_OutgoingMessageQueueDequeueTimeout);
      if (message == null)
      {
        // When the queue is empty, the loop pauses if still running, then returns so the caller
        // rechecks IsRunning and the connection.
        if (IsRunning) Thread.Sleep(s_OutgoingMessageQueueRetryInterval);
        return;
      }

      try
      {
        int messageLength = message.Content.Length;
        IPacket p = PacketFactory.GetNewPacket();
        // The total length goes first so the receiver knows how many bytes to collect across
        // packets.
        p.WriteInt32(messageLength);

        int posInMessage = 0;
        while (posInMessage < messageLength)
        {
          // Each chunk is the smaller of the bytes left and the room left in the packet; if Count
          // is 4 after the prefix, a 1000-byte message goes out as 396, 400 and 204 bytes.
          int chunkLength
            = Math.Min
              (messageLength - posInMessage,
               s_PacketMaxSize - p.Count);

          byte[] chunk = new byte[chunkLength];
          Array.Copy(message.Content, posInMessage, chunk, 0, chunkLength);
          p.WriteBytes(chunk, (uint) chunkLength);
          stream.Write(p);

          p = PacketFactory.GetNewPacket();
          posInMessage += chunkLength;
        }

        // This runs only after every chunk has been written; on an exception the message is
        // dropped after a pause and OnCompleted is not called.
        message.OnCompleted();
      }
      catch
      {
        Thread.Sleep(s_OutgoingMessageQueueRetryInterval);
      }
    }

    public void PostSnapshot
      (string report, string filename,
       SnapshotCompletedHandler snapshotCompleted,
       PostSnapshotCompletedHandler postCompleted)
    {
      byte[] content = System.Text.Encoding.UTF8.GetBytes(report);
      PushedContent message
        = new PushedSnapshot(content, filename, snapshotCompleted, postCompleted);

      m_OutgoingMessageQueue.Enqueue(message);
    }

    public void PostMessage
      (DALRORO.Utility.Logging.LogLevel level, string message)
    {
      byte[] content = MessageFormatter.FormatMessage(level, message);
      PushedContent msg = new PushedContent(content);

      m_OutgoingMessageQueue.Enqueue(msg);
    }
  }
}
