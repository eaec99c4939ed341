using System;
using DALRORO.Utility.SimpleHttpServer.Client;
using DALRORO.Utility.SimpleHttpServer.Common;

namespace DALRORO.Utility.SimpleHttpServer.TwoWayClient
{
	/// <summary>
	/// HTTP client that also keeps requesting the observed URLs of its Address and raises
	/// ObserveUrlEvent with each answer.
	/// </summary>
	internal interface ITwoWayClient : IHttpClient
	{
		/// <summary>
		/// The server observed; null stops observing.
		/// </summary>
		HttpAddress Address { get; set; }

		event EventHandler<ObserveUrlEventArgs> ObserveUrlEvent;

		void AddUrlObserver(string url);

		void RemoveUrlObserver(string url);

		/// <summary>
		/// Milliseconds an observing request waits; negative means no limit.
		/// </summary>
		int ObserveTimeout { get; set; }

		/// <summary>
		/// Milliseconds between attempts after a failed request.
		/// </summary>
		int ConnectRetryInterval { get; set; }
	}
}
