namespace Microsoft.SmartDevice.DeviceAgentTransport
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Helpers for moving data out of native memory.
    /// </summary>
    internal static class InteropUtils
    {
        /// <summary>
        /// Helper API to convert from native IntPtr to CLR byte array
        /// </summary>
        /// <param name="ppArray">Pointer to the memory representing the IntPtr</param>
        /// <param name="arraySize">Size of the memory pointed to by ppArray IntPtr</param>
        public static byte[] ConvertIntPtrToByteArray(IntPtr ppArray, int arraySize)
        {
            // arraySize must match the native block; more bytes than it holds reads past its end.
            byte[] byteArray = new byte[arraySize];
            Marshal.Copy(ppArray, byteArray, 0, arraySize);
            // Frees the native buffer after copying, so the caller owns only the managed array and
            // must not use or free the pointer again.
            Marshal.FreeCoTaskMem(ppArray);
            return byteArray;
        }
    }
}
