using Brivono.RCPlus.Protocals.Messaging;
using Brivono.Utils;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    public class WriteAudioStartResponseMessage : ResponseMessage
    {
        private static readonly BitFormatter formatter = new BitFormatter(false);

        public WriteAudioStartResponseMessage()
            : base(MessageIds._179write_audio_start_response)
        {
        }

        /// <summary>
        /// The start response has no body to read.
        /// </summary>
        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            return offset;
        }
    }
}
