namespace Microsoft.SmartDevice.DeviceAgentTransport
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Simple factory class to get an instance of DeviceAgentTransport
    /// </summary>
    internal static class DeviceAgentTransportFactory
    {
        /// <summary>
        /// Native method to get a new DeviceAgentTransport object
        /// </summary>
        /// <param name="transport">The Device Agent Transport object</param>
        [DllImport("DeviceAgentTransport.dll", EntryPoint = "GetDeviceAgentTransport")]
        private static extern void GetDeviceAgentTransport([MarshalAs(UnmanagedType.IUnknown)]out object transport);

        /// <summary>
        /// Static method to return an instance of the DeviceAgentTransport
        /// </summary>
        /// <returns>Returns a <see cref="IDeviceAgentTransport"/></returns>
        public static IDeviceAgentTransport GetAgentTransport()
        {
            // The native call hands back an IUnknown; the cast asks it for IDeviceAgentTransport
            // and throws if unsupported.
            object transport;
            GetDeviceAgentTransport(out transport);
            return (IDeviceAgentTransport)transport;
        }
    }
}
