namespace DALRORO.Utility.SimpleHttpServer.Client.Net
{
    /// <summary>
    /// Receives the bytes read from a socket.
    /// </summary>
    internal interface ISimpleSocketDataReceiver
    {
        /// <summary>
        /// Called for each piece read, and with a length of 0 when the peer has closed.
        /// </summary>
        /// <returns>true when the receiver has all it expects and reading should stop.</returns>
        bool OnDataReceived(byte[] buffer, int offset, int length);
    }
}
