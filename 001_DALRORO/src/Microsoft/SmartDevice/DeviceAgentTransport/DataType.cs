/*
 * Lists the type codes that IPacket.ReadDataType reports for a packet's next element; InvalidType
 * is zero.
 */
using System.Runtime.InteropServices;

namespace Microsoft.SmartDevice.DeviceAgentTransport
{
    [Guid("CAE2339D-C752-4365-B987-E5E452E77A61")]
    internal enum DataType
    {
        InvalidType = 0x0,
        ByteType = 0x1,
        Int32Type = 0x2,
        CharType = 0x3,
        BoolType = 0x4,
        ByteArrayType = 0x5,
        StringType = 0x6,
    }
}
