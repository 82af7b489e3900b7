/*
 * Reply to an audio data write. It carries no body, so ReadBody returns the offset it was given.
 */
using Brivono.RCPlus;

namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    public class WriteAudioDataResponseMessage : ResponseMessage
    {
        public WriteAudioDataResponseMessage()
            : base(MessageIds.WriteAudioDataResponse)
        {
        }

        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            return offset;
        }
    }
}
