/*
 * Holds the allocation-model code that the PacketFactory static constructor passes to
 * SetAllocationModel.
 */
namespace Microsoft.SmartDevice.DeviceAgentTransport
{
    using System;

    internal static class AllocationModel
    {
        public static UInt32 COMAllocation = 1;
    }
}
