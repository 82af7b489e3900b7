using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    /// <summary>
    /// Flash space request with an empty body.
    /// </summary>
    public class ReadFlashSpaceRequestMessage : RequestMessage
    {
        public ReadFlashSpaceRequestMessage()
            : base(MessageIds._60read_flash_space, MessageIds._188read_flash_space_response)
        {
        }

        protected override int WriteBody(byte[] buffer, int offset)
        {
            return offset;
        }
    }
}
