using System.Linq;
using Brivono.Utils;

namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    // response message to run to boot loader
    public class RunToBootLoaderResponseMessage : ResponseMessage
    {
        /// <summary>
        /// ReadBody never sets this, so it stays false after parsing.
        /// </summary>
        public bool IsBootLoader
        {
            get;
            set;
        }

        public RunToBootLoaderResponseMessage()
            : base(MessageIds.RunToBootLoaderReply)
        {
        }

        // unpack message response body from buffer
        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            // no message body
            return offset;
        }
    }
}
