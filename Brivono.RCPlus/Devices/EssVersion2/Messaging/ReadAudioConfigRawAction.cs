/*
 * Sends the same request as ReadAudioConfigAction but returns the reply bytes undecoded, with no
 * AudioConfig parsing.
 */
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    public class ReadAudioConfigRawAction : DeviceAction<byte[]>
    {
        public override byte[] Execute(CommContext context, params object[] arguments)
        {
            byte vehicleId = (byte)arguments[0];
            return context.LargeRead<byte[]>(new ReadAudioConfigRequestMessage(vehicleId), 5000);
        }
    }
}
