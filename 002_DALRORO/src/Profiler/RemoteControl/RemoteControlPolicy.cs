using DALRORO.Profiler.RemoteControl;
using System.Windows;
using System.Net.Sockets;

namespace DALRORO.Profiler.RemoteControl
{
	/// <summary>
	/// Contains the policy for automatically starting up the remote control client.
	/// </summary>
    public static class RemoteControlPolicy
    {
        /// <summary>
        /// Each call builds a new client that reads host and port from RuntimeConfig.Instance at
        /// that moment. Later config changes do not reach an existing client.
        /// </summary>
        internal static IRemoteControl CreateRemoteControl()
        {
			var result = new RemoteControlClientImpl();
            result.ServerPort = RuntimeConfig.Instance.ServerControlPort;
            result.ServerHost = RuntimeConfig.Instance.ServerControlHost;
            return result;        
        }       
    }
}
