/*
 * Accepts the device's reply to the write-audio start request; the reply has no fields to decode.
 */
using Brivono.RCPlus.Protocals.Messaging;
using Brivono.Utils;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    public class WriteAudioStartResponseMessage : ResponseMessage
    {
        private static readonly BitFormatter formatter = new BitFormatter(false);

        public WriteAudioStartResponseMessage()
            : base(MessageIds.WriteAudioStart_Resp)
        {
        }

        /// <summary>
        /// The start response has no body to read.
        /// </summary>
        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            // Returning offset unchanged consumes nothing from the buffer.
            return offset;
        }
    }
}
