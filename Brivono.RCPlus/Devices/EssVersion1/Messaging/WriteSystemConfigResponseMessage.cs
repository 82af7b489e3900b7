/*
 * Handles the configuration write reply, which has no body, so ReadBody consumes no bytes and
 * returns the offset unchanged.
 */
using System.Linq;

namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    public class WriteSystemConfigResponseMessage : ResponseMessage
    {
        public WriteSystemConfigResponseMessage()
            : base(MessageIds.WriteSystemConfigReply)
        {
        }

        // unpack message response body from buffer
        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            return offset;
        }
    }
}
