using System;
using System.Net;
using System.Net.Sockets;

namespace DALRORO.Utility.SimpleHttpServer.Client.Net
{
	/// <summary>
	/// One request over one TCP connection: sends the request and hands what comes back to a
	/// receiver until it has the whole response or the peer closes.
	/// </summary>
	internal class SimpleSocket : IDisposable
	{
		private readonly Socket m_socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
		private readonly string m_host;
		private readonly int m_port;

		public SimpleSocket(string host, int port)
		{
			m_host = host;
			m_port = port;
		}

		/// <summary>
		/// The receiver gets each piece read, and a length of 0 when the peer closes.
		/// </summary>
		/// <param name="timeout">Milliseconds for the whole exchange; negative means no limit.</param>
		/// <exception cref="WebException">The connection failed or the timeout passed.</exception>
		public void SendReceive(byte[] request, ISimpleSocketDataReceiver receiver, int timeout)
		{
			int deadline = Environment.TickCount + timeout;
			try
			{
				m_socket.Connect(m_host, m_port);
				m_socket.Send(request);
				byte[] buffer = new byte[4096];
				while (true)
				{
					if (timeout >= 0)
					{
						int left = deadline - Environment.TickCount;
						if (left <= 0)
						{
							throw new SocketException((int)SocketError.TimedOut);
						}
						m_socket.ReceiveTimeout = left;
					}
					int received = m_socket.Receive(buffer);
					if (receiver.OnDataReceived(buffer, 0, received) || received == 0)
					{
						return;
					}
				}
			}
			catch (SocketException e)
			{
				WebExceptionStatus status = e.SocketErrorCode == SocketError.TimedOut ? WebExceptionStatus.Timeout : WebExceptionStatus.ConnectFailure;
				throw new WebException(e.Message, e, status, null);
			}
		}

		public void Dispose()
		{
			m_socket.Close();
		}
	}
}
