namespace Microsoft.SmartDevice.DeviceAgentTransport
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// COM visible interface of DeviceAgentTransport COM Object
    /// </summary>
    [ComImport]
    [Guid("2F6015CC-2710-4AA1-9408-EAD056B555E1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IPacket
    {
        /// <summary>
        /// Writes a byte to the packet
        /// </summary>
        /// <param name="in_byte">Byte to be written to the packet</param>
        void WriteByte(byte in_byte);

        /// <summary>
        /// Reads a byte from the packet
        /// </summary>
        /// <returns>Byte read from the packet</returns>
        byte ReadByte();

        /// <summary>
        /// Writes a 32 bit integer to the packet
        /// </summary>
        /// <param name="in_int32">Int to be written to the packet</param>
        void WriteInt32(int in_int32);

        /// <summary>
        /// Reads a 32 bit integer from the packet
        /// </summary>
        /// <returns>Int read from the packet</returns>
        int ReadInt32();

        /// <summary>
        /// Writes a boolean to the packet
        /// </summary>
        /// <param name="in_bool">Boolean to be written to the packet</param>
        void WriteBool(
            [MarshalAs(UnmanagedType.VariantBool)] 
            [In] bool in_bool);

        /// <summary>
        /// Reads a boolean from the packet
        /// </summary>
        /// <returns>Boolean read from the packet</returns>
        [return: MarshalAs(UnmanagedType.VariantBool)]
        bool ReadBool();

        /// <summary>
        /// Writes a unicode string object to the packet
        /// </summary>
        /// <param name="in_string">Unicode string to be written to the packet</param>
        void WriteString(
            [MarshalAs(UnmanagedType.LPWStr)]
            [In] string in_string);

        /// <summary>
        /// Reads a unicode string from the packet
        /// </summary>
        /// <returns>Unicode string read from the packet</returns>
        [return: MarshalAs(UnmanagedType.LPWStr)]
        string ReadString();

        /// <summary>
        /// Writes a unicode character to the packet
        /// </summary>
        /// <param name="in_wchar">Unicode character to be written to the packet in UTF-16 encoding</param>
        void WriteChar(char in_wchar);

        /// <summary>
        /// Reads a unicode character from the packet
        /// </summary>
        /// <returns>Unicode character read from the packet in UTF-16 encoding</returns>
        char ReadChar();

        /// <summary>
        /// Writes a byte array packet
        /// </summary>
        /// <param name="buffer">Byte buffer read from the packet</param>
        /// <param name="in_bufferSize">Size of the buffer destiged</param>
        void WriteBytes(
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)]
            [In] byte[] buffer, 
            [In]uint in_bufferSize);

        /// <summary>
        /// Reads a byte array packet
        /// </summary>
        /// <param name="ppbuffer">Byte buffer read from the packet as an IntPtr</param>
        /// <param name="in_readSize">Size of the buffer destiged</param>
        void ReadBytes(
            [Out]out IntPtr ppbuffer,
            [Out]out uint in_readSize);

        /// <summary>
        /// Peaks and returns the data type of the next element in the packet
        /// </summary>
        /// <returns>Data type of the next element in the packet</returns>
        [return: MarshalAs(UnmanagedType.I4)]
        DataType ReadDataType();

        /// <summary>
        /// Returns the number of elements in the packet
        /// </summary>
        /// <returns>Number of elements in the packet</returns>
        int Count { get; }

        /// <summary>
        /// Rewinds the packet to the start
        /// </summary>
        void Reset();

        /// <summary>
        /// Determines if packet is at the end of the packet
        /// </summary>
        /// <returns>True if at the end of the packet; False otherwise</returns>
        [return: MarshalAs(UnmanagedType.VariantBool)]
        bool IsEndOfPacket();
    }
}
