/*
 * Asks the device for its flash space figures, which ReadFlashSpaceResponseMessage decodes from a
 * 33-byte reply.
 */
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    /// <summary>
    /// Flash space request with an empty body.
    /// </summary>
    public class ReadFlashSpaceRequestMessage : RequestMessage
    {
        public ReadFlashSpaceRequestMessage()
            : base(MessageIds.ReadFlashSpace, MessageIds.ReadFlashSpace_Resp)
        {
        }

        protected override int WriteBody(byte[] buffer, int offset)
        {
            // Returning offset unchanged makes the body zero bytes, so only the message id is
            // sent.
            return offset;
        }
    }
}
