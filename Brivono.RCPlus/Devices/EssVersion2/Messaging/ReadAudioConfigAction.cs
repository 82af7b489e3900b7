/*
 * Reads one vehicle's audio configuration, taking the vehicle id as the first argument cast to
 * byte, and decodes the returned bytes with AudioConfig.FromBytes from offset 0.
 */
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    public class ReadAudioConfigAction : DeviceAction<AudioConfig>
    {
        public override AudioConfig Execute(CommContext context, params object[] arguments)
        {
            byte[] buffer = context.LargeRead<byte[]>(new ReadAudioConfigRequestMessage((byte)arguments[0]), 5000);
            AudioConfig audioConfig = new AudioConfig();
            audioConfig.FromBytes(buffer, 0);
            return audioConfig;
        }
    }
}
