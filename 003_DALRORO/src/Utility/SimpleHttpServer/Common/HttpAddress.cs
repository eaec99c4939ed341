/*
 * An immutable host and port pair with value equality, so two instances naming the same endpoint
 * compare equal and hash alike.
 */
using System;

namespace DALRORO.Utility.SimpleHttpServer.Common
{
	class HttpAddress
	{
		public readonly string Host;
		public readonly int Port;

		public HttpAddress(string host, int port)
		{
			this.Host = host;
			this.Port = port;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is HttpAddress))
				return false;

			var addr = (HttpAddress)obj;

			// Hosts are compared with string equality, which is ordinal and case-sensitive, so
			// "Host" and "host" differ.
			if (Host != addr.Host)
				return false;

			if (Port != addr.Port)
				return false;

			return true;
		}

		public override int GetHashCode()
		{
			// A null host hashes to 0, as Equals and ToString accept it.
			return (Host == null ? 0 : Host.GetHashCode()) ^ Port.GetHashCode();
		}

		public override string ToString()
		{
			return String.Format("{0}:{1}",
				Host ?? "(nohost)",
				Port);
		}
	}
}
