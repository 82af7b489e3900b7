/*
 * Fetches a DeviceInfo by sending an empty-bodied request through the context's large-read path,
 * with a timeout of 20000.
 */
using Brivono.RCPlus.Protocals;
namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    public class ReadDeviceInfoAction : DeviceAction<DeviceInfo>
    {
        public override DeviceInfo Execute(CommContext context, params object[] arguments)
        {
            return context.LargeRead<DeviceInfo>(new ReadDeviceInfoRequestMessage(), 20000);
        }
    }
}
