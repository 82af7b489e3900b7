/*
 * Reply to a break-audio data write. It carries no body, so ReadBody returns the offset unchanged.
 */
using Brivono.RCPlus;

namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    public class WriteBreakAudioDataResponseMessage : ResponseMessage
    {
        public WriteBreakAudioDataResponseMessage()
            : base(MessageIds.WriteBreakAudioDataResponse)
        {
        }

        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            return offset;
        }
    }
}
