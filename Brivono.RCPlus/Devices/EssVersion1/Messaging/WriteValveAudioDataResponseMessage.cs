/*
 * Reply to a valve-audio data write. It carries no body, so ReadBody hands back the offset it
 * received.
 */
using Brivono.RCPlus;
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    public class WriteValveAudioDataResponseMessage : ResponseMessage
    {
        public WriteValveAudioDataResponseMessage()
            : base(MessageIds.WriteValveAudioDataResponse)
        {
        }

        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            return offset;
        }
    }
}
