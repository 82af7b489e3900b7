/*
 * Sends an argument-free flash-space request with a 5000 timeout and returns what LargeRead yields
 * as a DeviceFlashInfo.
 */
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    public class ReadFlashSpaceAction : DeviceAction<DeviceFlashInfo>
    {
        public override DeviceFlashInfo Execute(CommContext context, params object[] arguments)
        {
            return context.LargeRead<DeviceFlashInfo>(new ReadFlashSpaceRequestMessage(), 5000);
        }
    }
}
