namespace Microsoft.SmartDevice.DeviceAgentTransport
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// COM visible interface of DeviceAgentTransport COM Object
    /// </summary>
    [ComImport]
    [Guid("BD6A1F9F-086E-41DF-BAD2-6C7B24825DCF")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IDevicePacketStream
    {
        /// <summary>
        /// Reads a packet from the stream
        /// </summary>
        /// <param name="pPacket">Packet to be read from the stream</param>
        void Read([MarshalAs(UnmanagedType.Interface)] out IPacket pPacket);

        /// <summary>
        /// Writes the packet to the stream
        /// </summary>
        /// <param name="pPacket">Packet to be written to the stream</param>
        void Write([In][MarshalAs(UnmanagedType.Interface)] IPacket pPacket);

        /// <summary>
        /// Determine if there are any packets pending in this stream
        /// </summary>
        /// <returns>True if there are packets pending; False otherwise</returns>
        [return: MarshalAs(UnmanagedType.VariantBool)]
        bool IsPacketAvailable();

        /// <summary>
        /// Sets/Gets DevicePacketStream in buffering mode. When buffering mode is ON, calls to
        /// Read packet does not timeout
        /// </summary>
        bool Buffering { get; [param: In] set; }

        /// <summary>
        /// Determines if the underlying socket is connected. If not connected, any Read/Write calls will fail
        /// </summary>
        /// <returns>True of socket is connected; False otherwise</returns>
        [return: MarshalAs(UnmanagedType.VariantBool)]
        bool IsConnected();

        /// <summary>
        /// Disconnects the underlying socket
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Returns the max packet size of a packet that can be transmitted on the underlying transport
        /// </summary>
        int MaxPacketSize { get; }
    }
}
