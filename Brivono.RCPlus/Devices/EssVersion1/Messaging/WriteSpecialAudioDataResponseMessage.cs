/*
 * Reply to a special-audio data write. It carries no body, so ReadBody hands back the offset it
 * received.
 */
using Brivono.RCPlus;
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    public class WriteSpecialAudioDataResponseMessage : ResponseMessage
    {
        public WriteSpecialAudioDataResponseMessage()
            : base(MessageIds.WriteSpecialAudioDataResponse)
        {
        }

        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            return offset;
        }
    }
}
