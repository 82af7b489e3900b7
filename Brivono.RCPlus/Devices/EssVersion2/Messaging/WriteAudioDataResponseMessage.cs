/*
 * Matches WriteAudioData_Resp replies; ReadBody consumes no bytes and leaves Data unset, so
 * nothing from the body reaches the caller.
 */
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    public class WriteAudioDataResponseMessage : ResponseMessage
    {
        public WriteAudioDataResponseMessage()
            : base(MessageIds.WriteAudioData_Resp)
        {
        }

        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            return offset;
        }
    }
}
