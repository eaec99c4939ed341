namespace Microsoft.SmartDevice.DeviceAgentTransport
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// COM visible interface of DeviceAgentTransport COM Object
    /// </summary>
    [ComImport]
    [Guid("A28F4830-7032-44FE-9038-C215AC298C22")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IDeviceAgentTransport
    {
        /// <summary>
        /// API to acknowledge the device service's startup
        /// </summary>
        /// <param name="arraySize">Size of the array being passed in</param>
        /// <param name="szServiceIds">An array of service Ids encoded in UTF-16</param>
        void AcknowledgeLaunch([In] uint arraySize, [In][MarshalAs(UnmanagedType.LPArray, SizeParamIndex=0)] string[] szServiceIds);

        /// <summary>
        /// Primary API to be leveraged by the sockets component to create a new bi-directional socket 
        /// for exchanging packets
        /// </summary>
        /// <param name="szServiceId">Unique service id encoded in UTF-16 for the connection</param>
        /// <param name="pDevicePacketStream">The de-vice packet stream that will be returned to the client</param>
        void AcceptConnectionEx([In][MarshalAs(UnmanagedType.LPWStr)] string szServiceId,
                                [MarshalAs(UnmanagedType.Interface)]out IDevicePacketStream pDevicePacketStream);

        /// <summary>
        /// Register for shutdown callbacks from the DeviceAgentTransport
        /// </summary>
        /// <param name="pCallback">A custom object that implements the IAgentTransportShutdownCallback interface.
        /// This object can be used by the framework to call back on this object when an expected shutdown event occurs
        /// </param>
        /// <param name="pUnknown">This parameter should be passed if the pCallback object aggregates another object.
        /// Otherwise, it should be NULL</param>
        void RegisterShutdownCallback([In][MarshalAs(UnmanagedType.Interface)] IAgentTransportShutdownCallback pCallback,
                                      [In][MarshalAs(UnmanagedType.IUnknown)] object pUnknown);

        /// <summary>
        /// Unregister from shutdown callbacks from the DeviceAgentTransport
        /// </summary>
        /// <param name="pCallback">A custom object that implements the IAgentTransportShutdownCallback interface.
        /// This object is registered using the RegisterShutdownCallback API and needs to be unregistered if not needed</param>
        void UnregisterShutdownCallback([In][MarshalAs(UnmanagedType.Interface)] IAgentTransportShutdownCallback pCallback);
    };
}
