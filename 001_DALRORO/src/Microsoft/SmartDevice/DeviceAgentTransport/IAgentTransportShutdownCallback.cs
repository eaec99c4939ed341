namespace Microsoft.SmartDevice.DeviceAgentTransport
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Interface to denote callbacks made by DeviceAgentTransport for shutdown
    /// </summary>
    [ComImport]
    [Guid("1ECA6EBC-4B7A-4BA6-8516-DB38DF0045A5")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IAgentTransportShutdownCallback
    {
        /// <summary>
        /// Method denoting an implementor of this callback has shutdown. This method is supposed to be called by 
        /// DeviceAgentTransport when it receives an indication from the device that the application on the device
        /// is shutting down
        /// </summary>
        /// <param name="pUnknown">An implementor of this interface should pass itself as a parameter in order to 
        /// distinguish itself when unregistering. Since C# circumvents IUnknown delegation, the implementor of 
        /// this interface can use its static QueryInterface function and pass the IUnknown via static QueryInterface</param>
        void Shutdown([In][MarshalAs(UnmanagedType.IUnknown)] object pUnknown);
    }
}
