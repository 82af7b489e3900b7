/*
 * Runs the flash-space query as a device action: it sends a new ReadFlashSpaceRequestMessage
 * through the context's LargeRead and returns the DeviceFlashInfo that comes back.
 */
using Brivono.RCPlus;
using Brivono.RCPlus.Protocals.Messaging;
using Brivono.RCPlus.Devices;

namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    public class ReadFlashSpaceAction : DeviceAction<DeviceFlashInfo>
    {
        public override DeviceFlashInfo Execute(CommContext context, params object[] arguments)
        {
            return context.LargeRead<DeviceFlashInfo>(new ReadFlashSpaceRequestMessage(), 5000);
        }
    }
}
