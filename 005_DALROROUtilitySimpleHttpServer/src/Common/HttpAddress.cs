/*
 * Holds a host and port pair as an immutable value that is equal by both fields, so it works as a
 * dictionary key, and prints as "host:port".
 */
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
            if ( !(obj is HttpAddress) )
            {
                return false;
            }
            HttpAddress a = (HttpAddress)obj;
            // Hosts are compared with the string operator, which is ordinal and case-sensitive, so
            // "Local" and "local" differ.
            if (Host != a.Host)
            {
                return false;
            }
            if (Port != a.Port)
            {
                return false;
            }
            return true;
        }
        public override int GetHashCode()
        {
            // A null host hashes to 0, as Equals and ToString accept it.
            return (Host == null ? 0 : Host.GetHashCode()) ^ Port.GetHashCode();
        }

        public override string ToString()
        {
            // Example: host "localhost" with port 8080 gives "localhost:8080".
            return string.Format("{0}:{1}", Host ?? "(nohost)", Port);
        }
    }
}
