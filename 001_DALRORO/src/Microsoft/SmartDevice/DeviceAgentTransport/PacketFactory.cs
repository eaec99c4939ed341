namespace Microsoft.SmartDevice.DeviceAgentTransport
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Simple factory class to get an instance of a packet
    /// </summary>
    internal static class PacketFactory
    {
        [DllImport("DeviceAgentTransport.dll", EntryPoint = "GetNewPacket")]
        private static extern void GetNewPacket([MarshalAs(UnmanagedType.IUnknown)]out object packet);

        [DllImport("DeviceAgentTransport.dll", EntryPoint = "SetAllocationModel")]
        private static extern void SetAllocationModel([In]UInt32 allocationModel);

        /// <summary>
        /// Static c'tor
        /// </summary>
        static PacketFactory()
        {
            // Runs once before the first GetNewPacket, so every packet is made under this
            // allocation model.
            SetAllocationModel(AllocationModel.COMAllocation);
        }

        /// <summary>
        /// Static method to return an instance of a packet
        /// </summary>
        /// <returns>Returns a new Packet instance</returns>
        public static IPacket GetNewPacket()
        {
            // The returned object is a COM object; the cast queries it for IPacket and throws if
            // unsupported.
            object packetObject;
            GetNewPacket(out packetObject);
            return (IPacket)packetObject;
        }
    }
}
