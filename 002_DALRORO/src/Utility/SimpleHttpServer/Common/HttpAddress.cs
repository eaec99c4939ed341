/*
 * Holds an immutable host and port pair with value equality, so two instances naming the same
 * endpoint compare equal and hash alike.
 */
using DALRORO.Utility.SimpleHttpServer.Client;

namespace DALRORO.Utility.SimpleHttpServer.Common
{
	internal class HttpAddress
	{
		public readonly string Host;
		public readonly int Port;

		public HttpAddress(string host, int port)
		{
			Host = host;
			Port = port;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is HttpAddress))
			{
				return false;
			}
			var other = (HttpAddress)obj;
			// Uses ordinal string equality, so "LocalHost" and "localhost" differ.
			if (Host != other.Host) { return false; }
			if (Port != other.Port) { return false; }
			return true;
		}

		public override int GetHashCode()
		{
			return (Host == null ? 0 : Host.GetHashCode()) ^ Port.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("{0}:{1}", Host ?? "(nohost)", Port);

		}
	}
}
